// Replacement for the COM library CAVEditLib, which cannot be had here: the shapes that the
// project's code calls. The work is handed on to Debian's ffmpeg and ffprobe (CAVConverterClass).
using System;

namespace CAVEditLib
{
    public enum CLogLevel
    {
        clVerboseAll
    }

    public enum CThreadPriority
    {
        tpBelowNormal
    }

    public enum COptionTargetType
    {
        eTargetTypeNone
    }

    public interface ICProgressInfo
    {
        /// <summary>Position reached in the input, in microseconds.</summary>
        long CurrentDuration { get; }
    }

    public interface ICTerminateInfo
    {
        int TaskIndex { get; }

        /// <summary>True when the task failed.</summary>
        bool Exception { get; }

        string ExceptionMsg { get; }
    }

    public class CVideoStreamInfo
    {
        public int BitRate { get; set; }

        public int Height { get; set; }

        public int Width { get; set; }
    }

    public class CAudioStreamInfo
    {
        public int BitRate { get; set; }

        public string CodecName { get; set; }

        public string Language { get; set; }

        public int SampleRate { get; set; }
    }

    public class CSubtitleStreamInfo
    {
        public string Language { get; set; }
    }

    public class CFileStreamInfo
    {
        public string Title { get; set; }

        public string Author { get; set; }

        public string Copyright { get; set; }

        public string Comment { get; set; }

        public string Album { get; set; }

        public int Year { get; set; }

        public int Track { get; set; }

        /// <summary>In microseconds.</summary>
        public long Duration { get; set; }
    }

    public class CMetaInfo
    {
        public string Title { get; set; }

        public string Author { get; set; }

        public string Copyright { get; set; }

        public string Comment { get; set; }

        public string Album { get; set; }

        public int Year { get; set; }

        public int Track { get; set; }

        public DateTime TimeStamp { get; set; }

        internal CMetaInfo Copy()
        {
            return (CMetaInfo)MemberwiseClone();
        }
    }

    public interface ICAVPrope
    {
        string FileName { get; }

        string FormatName { get; }

        string ForceFormat { get; }

        string LastErrMsg { get; }

        CFileStreamInfo FileStreamInfo { get; }

        int AudioStreamCount { get; }

        int SubtitleStreamCount { get; }

        int FirstAudioStreamIndex { get; }

        int FirstSubtitleStreamIndex { get; }

        CAudioStreamInfo FirstAudioStreamInfo { get; }

        CVideoStreamInfo FirstVideoStreamInfo { get; }

        bool LoadFile(string fileName, string forceFormat);

        void CloseFile();

        CAudioStreamInfo get_AudioStreamInfos(int index);

        CSubtitleStreamInfo get_SubtitleStreamInfos(int index);

        /// <summary>A picture (IPictureDisp) of the loaded file's frame at the given time in microseconds, or null.</summary>
        object TakeSnapshot(long time);
    }

    public interface ICInputOptions
    {
        string FileName { get; set; }

        string FileFormat { get; set; }

        /// <summary>In microseconds.</summary>
        long TimeStart { get; set; }

        void Init();
    }

    public interface ICOutputOptions
    {
        string FileName { get; set; }

        string FileFormat { get; set; }

        string VideoCodec { get; set; }

        string VideoPreset { get; set; }

        int VideoBitrate { get; set; }

        string FrameRate { get; set; }

        string FrameSize { get; set; }

        string FrameAspectRatio { get; set; }

        int PadTop { get; set; }

        int PadBottom { get; set; }

        int PadLeft { get; set; }

        int PadRight { get; set; }

        bool DisableVideo { get; set; }

        string AudioCodec { get; set; }

        int AudioBitrate { get; set; }

        int AudioChannels { get; set; }

        int AudioSampleRate { get; set; }

        int AudioVolume { get; set; }

        bool DisableAudio { get; set; }

        string AudioLanguage { get; set; }

        string SubtitleLanguage { get; set; }

        COptionTargetType TargetType { get; set; }

        /// <summary>In microseconds.</summary>
        long TimeStart { get; set; }

        /// <summary>In microseconds.</summary>
        long TimeLength { get; set; }

        CMetaInfo Info { get; }

        void Init();
    }

    public interface ICAVConverter
    {
        CAVPrope AVPrope { get; }

        CInputOptions InputOptions { get; }

        COutputOptions OutputOptions { get; }

        string LastErrMsg { get; }

        int TasksCount { get; }

        string LogPath { get; set; }

        CLogLevel LogLevel { get; set; }

        CThreadPriority ThreadPriority { get; set; }

        void SetLicenseKey(string name, string key);

        bool AVLibLoaded();

        bool LoadAVLib(string path);

        int AddTask(string inputFileName, string outputFileName);

        void ClearTasks();

        void Start(int threadCount);

        void Stop(bool wait);

        void Pause();

        void Resume();

        ICProgressInfo get_ProgressInfo(int index);

        ICTerminateInfo get_TerminateInfo(int index);
    }
}
