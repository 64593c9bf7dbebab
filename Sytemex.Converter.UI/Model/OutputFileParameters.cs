/*
 * Holds the settings for one conversion and turns them into concrete values: bitrates checked
 * against the source, the real file extension for a chosen output type, and an output path. Every
 * property starts from a named default in the constructor. Negative bitrate values are sentinels:
 * -1 keeps the source rate and -2 lets the rate fall back. The extension is derived once from
 * OutputFileType and then cached. File names are built from folder, source name, device name and
 * suffix, and when a file of that name already exists a "_(new_N)" part is added, using the first
 * N that is free.
 */
using System;
using System.Globalization;
using System.IO;
using CAVEditLib;

namespace Sytemex.Converter.UI.Model
{
    /// <summary>
    /// container of file conversion properties.
    /// </summary>
    internal class OutputFileParameters
    {
        /// <summary>
        /// Matched by substring search, so ".vcd", ".svcd" and ".dvd" all count as DVD-style types.
        /// </summary>
        private static string VIDEO_FILTER_DVD = ".vcd.svcd.dvd";

        /// <summary>
        /// -1 keeps the source audio bitrate; -2 (auto) is turned back into -1 by GetAudioBitrate.
        /// </summary>
        internal static readonly int AUDIO_BITRATE_ORIGINAL = -1;
        internal static readonly int AUDIO_BITRATE_AUTO = -2;
        internal static readonly int VIDEO_BITRATE_ORIGINAL = -1;
        internal static readonly int VIDEO_BITRATE_AUTO = -2;

        // 000
        internal static readonly string OUTPUT_FILE_TYPE_DEFAULT = null;
        // 001
        internal static readonly bool IS_CUSTOM_DEFAULT = false;
        // 002
        internal static readonly bool IS_NO_AUDIO_DEFAULT = false;
        // 003
        internal static readonly int AUDIO_VOLUME_DEFAULT = 255;
        // 004
        internal static readonly int VIDEO_BITRATE_DEFAULT = VIDEO_BITRATE_ORIGINAL;
        // 005
        internal static readonly int AUDIO_BITRATE_DEFAULT = AUDIO_BITRATE_ORIGINAL;
        // 006
        internal static readonly string VIDEO_ENCODER_DEFAULT = null;
        // 007
        internal static readonly string AUDIO_ENCODER_DEFAULT = null;
        // 008
        internal static readonly FrameSize FRAME_SIZE_DEFAULT = null;
        // 009
        internal static readonly FrameSize FRAME_SIZE_RECOMMENDED_DEFAULT = null;
        // 010
        internal static readonly string OUTPUT_FOLDER_DEFAULT = string.Empty;
        // 011
        internal static readonly string VIDEO_NAME_DEFAULT = string.Empty;
        // 012
        internal static readonly long TIME_LENGTH_DEFAULT = unchecked((long) 0x8000000000000000);
        // 013
        internal static readonly long TIME_START_DEFAULT = unchecked((long) 0x8000000000000000);
        // 014
        internal static readonly string SIMPLE_FILENAME_DEFAULT = string.Empty;
        // 015
        internal static readonly string DEVICE_NAME_DEFAULT = string.Empty;
        // 016
        internal static readonly bool IS_USE_MP4_EXTENSION_DEFAULT = false;
        // 017
        internal static readonly int AUDIO_CHANNELS_DEFAULT = -1;
        // 018
        internal static readonly int AUDIO_SAMPLERATE_DEFAULT = -1;
        // 019
        internal static readonly int? FRAME_RATE_DEFAULT = null;
        // 020
        internal static readonly COptionTargetType TARGET_TYPE_DEFAULT = COptionTargetType.eTargetTypeNone;
        // 021
        internal static readonly int QUALITY_SCALE_DEFAULT = 31;
        // 022
        internal static readonly string OUTPUT_FILE_SUFFIX_DEFAULT = string.Empty;
        // 023
        internal static readonly bool SHOULD_RESCALE_DEFAULT = true;

        /// <summary>
        /// Decides whether codecs come from VideoEncoder/AudioEncoder or from the per-type preset
        /// chosen by OutputFileType.
        /// </summary>
        internal bool IsCustom { get; set; }
        internal bool IsNoAudio { get; set; }
        /// <summary>
        /// A type key such as ".psp", ".ipod" or ".mp3"; IsAudioOnly and OutputFileExtention both
        /// read it.
        /// </summary>
        internal string OutputFileType { get; set; }
        internal int AudioVolume { get; set; }
        internal int VideoBitrate { get; set; }
        internal int AudioBitrate { get; set; }
        internal string VideoEncoder { get; set; }
        internal string AudioEncoder { get; set; }
        /// <summary>
        /// The size to encode at; when it differs from FrameSizeRecommended the rest is filled with
        /// padding.
        /// </summary>
        internal FrameSize FrameSize { get; set; }
        internal FrameSize FrameSizeRecommended { get; set; }
        internal string OutputFolder { get; set; }
        internal string VideoName { get; set; }
        /// <summary>
        /// -1 disables the time range; any other value makes the output that long, starting at
        /// TimeStart.
        /// </summary>
        internal long TimeLength { get; set; }
        internal long TimeStart { get; set; }
        /// <summary>
        /// When set, the output path is OutputFolder plus this name as given, with no uniqueness
        /// check.
        /// </summary>
        internal string SimpleFileName { get; set; }
        internal string DeviceName { get; set; }
        /// <summary>
        /// When true, the text after the last dot of the final name is replaced by ".mp4".
        /// </summary>
        internal bool IsUseMp4Extension { get; set; }
        internal int AudioChannels { get; set; }
        internal int AudioSampleRate { get; set; }
        internal int? FrameRate { get; set; }
        internal COptionTargetType TargetType { get; set; }
        internal int QualityScale { get; set; }
        internal string OutputFileSuffix { get; set; }
        internal bool ShouldRescale { get; set; }


        /// <summary>
        /// generate default value
        /// 
        /// </summary>
        internal OutputFileParameters()
        {
            IsNoAudio = IS_NO_AUDIO_DEFAULT;
            AudioBitrate = AUDIO_BITRATE_DEFAULT;
            AudioChannels = AUDIO_CHANNELS_DEFAULT;
            AudioEncoder = AUDIO_ENCODER_DEFAULT;
            AudioSampleRate = AUDIO_SAMPLERATE_DEFAULT;
            AudioVolume = AUDIO_VOLUME_DEFAULT;
            DeviceName = DEVICE_NAME_DEFAULT;
            FrameRate = FRAME_RATE_DEFAULT;
            FrameSize = FRAME_SIZE_DEFAULT;
            FrameSizeRecommended = FRAME_SIZE_RECOMMENDED_DEFAULT;
            IsCustom = IS_CUSTOM_DEFAULT;
            IsUseMp4Extension = IS_USE_MP4_EXTENSION_DEFAULT;
            OutputFileSuffix = OUTPUT_FILE_SUFFIX_DEFAULT;
            OutputFileType = OUTPUT_FILE_TYPE_DEFAULT;
            OutputFolder = OUTPUT_FOLDER_DEFAULT;
            QualityScale = QUALITY_SCALE_DEFAULT;
            ShouldRescale = SHOULD_RESCALE_DEFAULT;
            SimpleFileName = SIMPLE_FILENAME_DEFAULT;
            TargetType = TARGET_TYPE_DEFAULT;
            TimeLength = TIME_LENGTH_DEFAULT;
            TimeStart = TIME_START_DEFAULT;
            VideoBitrate = VIDEO_BITRATE_DEFAULT;
            VideoEncoder = VIDEO_ENCODER_DEFAULT;
            VideoName = VIDEO_NAME_DEFAULT;
        }

        /// <summary>
        /// -1 returns the source rate. -2, 0, or a request at or above the source rate returns -1.
        /// Anything else is returned as requested. Example: source 1000000, request 800000 gives
        /// 800000; request 1200000 gives -1.
        /// </summary>
        internal int GetVideoBitrate(int originalVideoBitrate)
        {
            if (VideoBitrate == VIDEO_BITRATE_ORIGINAL)
                return originalVideoBitrate;
            if (VideoBitrate == VIDEO_BITRATE_AUTO || VideoBitrate == 0 || VideoBitrate >= originalVideoBitrate)
                return VIDEO_BITRATE_DEFAULT;
            return VideoBitrate;
        }

        /// <summary>
        /// Like GetVideoBitrate, except that a request equal to the source rate is kept. Example:
        /// source 128000, request 128000 gives 128000; request 192000 gives -1.
        /// </summary>
        internal int GetAudioBitrate(int originalAudioBitrate)
        {
            if (AudioBitrate == AUDIO_BITRATE_ORIGINAL)
                return originalAudioBitrate;

            if (AudioBitrate == AUDIO_BITRATE_AUTO || AudioBitrate == 0 || originalAudioBitrate < AudioBitrate)
                return AUDIO_BITRATE_DEFAULT;
            return AudioBitrate;
        }

        /// <summary>
        /// Cache for OutputFileExtention; empty means not yet computed.
        /// </summary>
        private string _outputFileExtention = "";

        /// <summary>
        /// Text after the last dot on the text of output file.
        /// </summary>
        internal string OutputFileExtention
        {
            get
            {
                // Computed on first read and then kept, so a later change to OutputFileType does
                // not change the extension.
                if (string.IsNullOrEmpty(_outputFileExtention))
                    _outputFileExtention = GetOutputFileExtention(OutputFileType);
                return _outputFileExtention;
            }
        }

        /// <summary>
        /// Maps type keys to real extensions: ".psp" to "_psp.mp4", ".ipod" and ".ipodmpeg" to
        /// ".mp4", ".rm10" to "_rv10.rm". Other keys pass through unchanged.
        /// </summary>
        private static string GetOutputFileExtention(string fileExt)
        {
            if (fileExt == ".psp") // special output option
                fileExt = "_psp.mp4";
            else if(fileExt == ".ipod" || fileExt == ".ipodmpeg")
                fileExt = ".mp4";
            else if (fileExt == ".rm10") // special output option
                fileExt = "_rv10.rm";
            else if (fileExt == ".rm20") // special output option
                fileExt = "_rv20.rm";

            if (fileExt.Length > 0 && VIDEO_FILTER_DVD.IndexOf(fileExt, StringComparison.Ordinal) >= 0)
            {
                // Turns a DVD-style key into a suffixed MPEG name, e.g. ".svcd" becomes
                // "_svcd.mpg".
                fileExt = "_" + fileExt.Substring(1);
                fileExt += ".mpg";
            }
            return fileExt;
        }

        /// <summary>
        /// Whether the output file is audio.
        /// </summary>
        internal bool IsAudioOnly
        {
            get
            {
                // The comparison ignores case, so ".Mp3" and ".WAV" also count as audio-only.
                return OutputFileType.ToUpperInvariant() == ".MP3" || OutputFileType.ToUpperInvariant() == ".WAV";
            }
        }

        internal string GetOutputVideoFileName()
        {
            string extention = OutputFileExtention;

            // Without a SimpleFileName the suffix is "_" + device (spaces to underscores) + "_" +
            // optional suffix with "_" + extension. Example: video "clip.avi", device "My Phone",
            // suffix "hq", type ".ipod" give "folder\clip_My_Phone_hq_.mp4".
            string outputTmp = string.IsNullOrEmpty(SimpleFileName) 
                ? GenerateOutputFileName(OutputFolder, VideoName, "_" + DeviceName.Replace(' ', '_') + "_" +
                        (string.IsNullOrEmpty(OutputFileSuffix) ? string.Empty : OutputFileSuffix + "_") + extention)
                : (OutputFolder + "\\" + SimpleFileName);
            if (IsUseMp4Extension)
                outputTmp = outputTmp.Substring(0, outputTmp.LastIndexOf('.')) + ".mp4";
            return outputTmp;
        }
        /// <summary>
        /// The combined name has its text after the last dot replaced by the extension, and its
        /// directory part is dropped, so only the folder argument decides the location.
        /// </summary>
        internal static string GenerateOutputAudioFileName(string outputFolder, string inputFileName, string extension)
        {
            var fileNameWithoutPath = Path.ChangeExtension(inputFileName, extension);
            var fileNameWithPath = outputFolder + "\\" + Path.GetFileNameWithoutExtension(fileNameWithoutPath);

            // If "name.ext" exists, N counts up from 1 until "name_(new_N).ext" is free, e.g.
            // "song.mp3" taken gives "song_(new_1).mp3".
            if (File.Exists(fileNameWithPath + extension))
            {
                var idx = 1;
                while (File.Exists(fileNameWithPath + "_(new_" + idx.ToString(CultureInfo.InvariantCulture) + ")" + extension))
                    idx += 1;
                fileNameWithPath = fileNameWithPath + "_(new_" + idx.ToString(CultureInfo.InvariantCulture) + ")" + extension;
            }
            else
                fileNameWithPath += extension;
            return fileNameWithPath;
        }

        /// <summary>
        /// Keeps only the part after the last backslash and before the last dot of the input name,
        /// then appends fileExtTmp, which already carries any separator and the extension.
        /// </summary>
        internal static string GenerateOutputFileName(string outputFolder, string inputFileName, string fileExtTmp)
        {
            string fileName;
            string fileNameTmp = inputFileName;
            int sepIndex = 0;
            sepIndex = fileNameTmp.LastIndexOf('\\');
            // Index 0 is not treated as a separator, so a leading backslash or dot stays in the
            // name.
            if (sepIndex > 0)
                fileNameTmp = fileNameTmp.Substring(sepIndex + 1);
            sepIndex = fileNameTmp.LastIndexOf('.');
            if (sepIndex > 0)
                fileName = outputFolder + "\\" + fileNameTmp.Substring(0, sepIndex);
            else
                fileName = outputFolder + "\\" + fileNameTmp;

            string fileNameWithoutExt = fileName;
            fileName += fileExtTmp;
            string uniqueFileName = fileName;
            // On a clash the "_(new_N)" part goes between the name and fileExtTmp, e.g.
            // "out\clip_x.mp4" taken gives "out\clip_(new_1)_x.mp4".
            if (File.Exists(fileName))
            {
                int count = 1;
                while (File.Exists(fileNameWithoutExt + "_(new_" + count.ToString(CultureInfo.InvariantCulture) + ")" + fileExtTmp))
                    count++;

                uniqueFileName = fileNameWithoutExt + "_(new_" + count.ToString(CultureInfo.InvariantCulture) + ")" + fileExtTmp;
            }
            
            return uniqueFileName;
        }

    }
}
