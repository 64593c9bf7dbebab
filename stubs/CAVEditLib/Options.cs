// Replacement for CAVEditLib (see Types.cs): the options of the next task, handed on to ffmpeg as arguments.
namespace CAVEditLib
{
    public class CInputOptions : ICInputOptions
    {
        public string FileName { get; set; }

        public string FileFormat { get; set; }

        public long TimeStart { get; set; }

        public void Init()
        {
            FileName = null;
            FileFormat = null;
            TimeStart = 0;
        }

        internal CInputOptions Copy()
        {
            return (CInputOptions)MemberwiseClone();
        }
    }

    public class COutputOptions : ICOutputOptions
    {
        public COutputOptions()
        {
            Init();
        }

        public string FileName { get; set; }

        public string FileFormat { get; set; }

        /// <summary>The extension of the output file.</summary>
        public string FileExt { get; set; }

        public string VideoCodec { get; set; }

        public string VideoPreset { get; set; }

        public int VideoBitrate { get; set; }

        public string FrameRate { get; set; }

        public string FrameSize { get; set; }

        public string FrameAspectRatio { get; set; }

        public int PadTop { get; set; }

        public int PadBottom { get; set; }

        public int PadLeft { get; set; }

        public int PadRight { get; set; }

        public bool DisableVideo { get; set; }

        public string AudioCodec { get; set; }

        public int AudioBitrate { get; set; }

        public int AudioChannels { get; set; }

        public int AudioSampleRate { get; set; }

        public int AudioVolume { get; set; }

        public bool DisableAudio { get; set; }

        public string AudioLanguage { get; set; }

        public bool DisableSubtitle { get; set; }

        public string SubtitleLanguage { get; set; }

        /// <summary>A subtitle file burnt into the video.</summary>
        public string SubtitleFile { get; set; }

        public COptionTargetType TargetType { get; set; }

        public long TimeStart { get; set; }

        public long TimeLength { get; set; }

        public bool CopyTimestamp { get; set; }

        /// <summary>Further options as name=value pairs.</summary>
        public string ExtOptions { get; set; }

        public CMetaInfo Info { get; private set; }

        public void Init()
        {
            FileName = FileFormat = FileExt = VideoCodec = VideoPreset = null;
            FrameRate = FrameSize = FrameAspectRatio = AudioCodec = AudioLanguage = SubtitleLanguage = SubtitleFile = ExtOptions = null;
            VideoBitrate = AudioBitrate = AudioChannels = AudioSampleRate = -1;
            PadTop = PadBottom = PadLeft = PadRight = 0;
            AudioVolume = 256;
            DisableVideo = DisableAudio = DisableSubtitle = CopyTimestamp = false;
            TargetType = COptionTargetType.eTargetTypeNone;
            TimeStart = TimeLength = 0;
            Info = new CMetaInfo();
        }

        internal COutputOptions Copy()
        {
            var copy = (COutputOptions)MemberwiseClone();
            copy.Info = Info.Copy();
            return copy;
        }
    }
}
