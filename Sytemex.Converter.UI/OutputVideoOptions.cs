/*
 * Configures a conversion engine's input and output options from the probed source file and a set
 * of chosen output parameters. A caller first passes the converter to SetConverter, and every
 * other method then reads its probe results (AVPrope) and its InputOptions and OutputOptions.
 * SetOutputOptions runs one fixed sequence: Init, copy source metadata, video settings (per-type
 * preset or custom encoder, frame rate, bitrate, scaling with centered padding), audio settings,
 * first-stream languages, time range, and finally file name and extra flags. SetOutputAudioOptions
 * is a shorter path for audio output that keeps the source audio bitrate and builds a name that
 * does not overwrite an existing file.
 */
using System;
using System.Globalization;
using CAVEditLib;

namespace Sytemex.Converter.UI
{
    /// <summary>
    /// Take the output settings, fix them and return converted output settings.
    /// </summary>
    public class OutputVideoOptions
    {
        /// <summary>
        /// Set only by SetConverter; every other instance method dereferences it, so SetConverter
        /// must be called before any of them.
        /// </summary>
        private ICAVConverter _converter;
        /// <summary>
        /// Leaves the converter unset; SetConverter has to follow before the object is used.
        /// </summary>
        public OutputVideoOptions()
        {
            
        }
        public void SetConverter(ICAVConverter converter)
        {
            
            _converter = converter;
        }
        /// <summary>
        /// Prepares the converter's input options for the probed file: Init first, then the probed
        /// file name and its forced format are assigned.
        /// </summary>
        public ICInputOptions InitInputOptions()
        {
            ICInputOptions inputOptions = _converter.InputOptions;
            inputOptions.Init();
            inputOptions.FileName = _converter.AVPrope.FileName;
            inputOptions.FileFormat = _converter.AVPrope.ForceFormat;
            return inputOptions;
        }

        /// <summary>
        /// Set the output options for an audio file. The output file name is built from the audio name
        /// and the device name (spaces replaced by underscores) with the given extension,
        /// and the audio bitrate of the input is kept.
        /// </summary>
        /// <param name="outputFolder"></param>
        /// <param name="audioName"></param>
        /// <param name="deviceName"></param>
        /// <param name="extension"></param>
        internal void SetOutputAudioOptions(string outputFolder, string audioName, string deviceName, string extension)
        {
            var outputOptions = _converter.OutputOptions;
            outputOptions.Init();
            // The bitrate of the first audio stream of the source is read before any output value
            // is assigned and is kept as the output bitrate.
            int inputBitRate = _converter.AVPrope.FirstAudioStreamInfo.BitRate;
            // Any dot anywhere counts, so "mp3" becomes ".mp3" while ".mp3" is left as it is.
            if(!extension.Contains("."))
                extension = "." + extension;
            // The device name has its spaces replaced by underscores, e.g. audio "song" and device
            // "My Phone" give "song_My_Phone" plus the extension, with "_(new_N)" added when that
            // file already exists.
            outputOptions.FileName = Model.OutputFileParameters.GenerateOutputAudioFileName(outputFolder, audioName  + "_" + deviceName.Replace(' ', '_'), extension);
            outputOptions.AudioVolume = Model.OutputFileParameters.AUDIO_VOLUME_DEFAULT;
            outputOptions.AudioBitrate = inputBitRate;
        }
        /// <summary>
        /// The steps run in a fixed order after Init. Video settings come before audio settings, so
        /// the sample rate, channels, bitrate and volume set by a per-type preset in
        /// SetVideoCodecLight are replaced by the values from the parameters, while codec choices
        /// stay.
        /// </summary>
        internal void SetOutputOptions(Model.OutputFileParameters outputFileParameters)
        {
            var outputOptions = _converter.OutputOptions;
            var inputFileInfo = _converter.AVPrope.FileStreamInfo;
            outputOptions.Init();
            FillOutputInfo(outputOptions, inputFileInfo);
            SetVideoParameters(outputOptions, outputFileParameters);
            SetAudioParameters(outputOptions, outputFileParameters);
            SetLanguages(outputOptions);
            // Uses the converter's input options as well, because the start of the range is
            // applied on the input side.
            SetTimeFrame(outputOptions,_converter.InputOptions, outputFileParameters);
            outputOptions.FileExt = outputFileParameters.OutputFileExtention;
            // The file name is taken after FileExt is set; both come from the cached
            // OutputFileExtention of the parameters.
            outputOptions.FileName = outputFileParameters.GetOutputVideoFileName();
            outputOptions.CopyTimestamp = false;
            outputOptions.DisableSubtitle = true;
            // Only MP3 and WAV count as audio-only here; ".wma" turns video off inside the
            // per-type preset instead.
            if (outputFileParameters.IsAudioOnly)
                outputOptions.DisableVideo = true;

            // Replaces any earlier extra options; with the default QualityScale the string is
            // "qscale=31".
            outputOptions.ExtOptions = "qscale=" + outputFileParameters.QualityScale;
        }
        /// <summary>
        /// Only the language of the first audio stream and of the first subtitle stream is copied;
        /// when a count is zero the language is left as Init set it.
        /// </summary>
        private void SetLanguages(ICOutputOptions outputOptions)
        {
            if (_converter.AVPrope.AudioStreamCount > 0)
                outputOptions.AudioLanguage = _converter.AVPrope.get_AudioStreamInfos(0).Language;
            if (_converter.AVPrope.SubtitleStreamCount > 0)
                outputOptions.SubtitleLanguage = _converter.AVPrope.get_SubtitleStreamInfos(0).Language;
        }
        /// <summary>
        /// A TimeLength of -1 means no range is applied. Otherwise the output starts at 0 and runs
        /// for TimeLength, while the input is seeked to TimeStart, so the cut is taken from
        /// TimeStart onward.
        /// </summary>
        private static void SetTimeFrame(ICOutputOptions outputOptions, ICInputOptions inputOptions, Model.OutputFileParameters parameters)
        {
            if (parameters.TimeLength != -1)
            {
                outputOptions.TimeStart = 0;
                outputOptions.TimeLength = parameters.TimeLength;
                inputOptions.TimeStart = parameters.TimeStart;
            }
        }
        /// <summary>
        /// Skipped for audio-only output, so no video codec, frame rate, bitrate or size is set
        /// then.
        /// </summary>
        private void SetVideoParameters(ICOutputOptions options, Model.OutputFileParameters parameters)
        {
            if (parameters.IsAudioOnly)
                return;
            SetVideoCodecLight(options, parameters);
            // Null or -1 leaves the frame rate as Init or the preset set it (e.g. "15000/1001" for
            // .psp); any other value is written as an integer with the invariant culture, e.g. 25
            // gives "25".
            if (parameters.FrameRate != null && parameters.FrameRate != -1)
                options.FrameRate = ((int)parameters.FrameRate).ToString(CultureInfo.InvariantCulture);
            // Cleared here so that only Rescale, when a frame size has an aspect ratio, sets it.
            options.FrameAspectRatio = null;
            // The requested bitrate is checked against the first video stream of the source; see
            // GetVideoBitrate for the cases.
            options.VideoBitrate = parameters.GetVideoBitrate(_converter.AVPrope.FirstVideoStreamInfo.BitRate);
            options.TargetType = parameters.TargetType;
            if (parameters.ShouldRescale)
                Rescale(parameters.FrameSize, parameters.FrameSizeRecommended, options);
        }

        private void SetAudioParameters(ICOutputOptions options, Model.OutputFileParameters parameters)
        {
            options.DisableAudio = parameters.IsNoAudio;
            // Checked against the source rate of the first audio stream; see GetAudioBitrate.
            options.AudioBitrate = parameters.GetAudioBitrate(_converter.AVPrope.FirstAudioStreamInfo.BitRate);
            options.AudioChannels = parameters.AudioChannels;
            options.AudioSampleRate = parameters.AudioSampleRate;
            options.AudioVolume = parameters.AudioVolume;
            SetAudioCodec(options, parameters);
        }

        /// <summary>
        /// With no frame size nothing is changed. A named size code wins over width and height,
        /// e.g. width 640 and height 360 with no code give "640x360".
        /// </summary>
        private static void Rescale(Model.FrameSize frameSize, Model.FrameSize frameSizeRecommended, ICOutputOptions outputOptions)
        {
            if (frameSize != null)
            {
                string frameSizeString = string.IsNullOrEmpty(frameSize.Code) ? frameSize.Width + "x" + frameSize.Height : frameSize.Code;
                outputOptions.FrameSize = frameSizeString;

                if (frameSize.FrameAspectRatio != null)
                    outputOptions.FrameAspectRatio = frameSize.FrameAspectRatio.AspectRatioString;

                // Padding is added only when the chosen size differs from the recommended one in
                // either dimension.
                if (frameSizeRecommended.Width != frameSize.Width || frameSizeRecommended.Height != frameSize.Height)
                    SetPaddings(outputOptions, frameSize, frameSizeRecommended);
            }
        }

        /// <summary>
        /// Splits the size difference in two and puts any odd pixel on the right or bottom.
        /// Example: recommended 720x480, current 641x360 gives left 39, right 40, top 60, bottom
        /// 60.
        /// </summary>
        private static void SetPaddings(ICOutputOptions outputOptions, Model.FrameSize current, Model.FrameSize recommended)
        {
            var padLeft = (recommended.Width - current.Width)/2;
            var padTop = (recommended.Height - current.Height)/2;
            outputOptions.PadTop = padTop;
            outputOptions.PadLeft = padLeft;
            outputOptions.PadBottom = recommended.Height - current.Height - padTop;
            outputOptions.PadRight = recommended.Width - current.Width - padLeft;
        }

        /// <summary>
        /// Acts only for custom profiles with an encoder named. The match ignores case, and a name
        /// outside the five listed leaves the codec as it was.
        /// </summary>
        private static void SetAudioCodec(ICOutputOptions outputOptions, Model.OutputFileParameters outputFileParameters)
        {
            if (outputFileParameters.IsCustom)
            {
                if (!string.IsNullOrEmpty(outputFileParameters.AudioEncoder))
                {
                    string codec = outputFileParameters.AudioEncoder.ToUpperInvariant();
                    if (codec == "AAC")
                        outputOptions.AudioCodec = "libfaac";
                    else if (codec == "AC3")
                        outputOptions.AudioCodec = "ac3";
                    else if (codec == "FLAC")
                        outputOptions.AudioCodec = "flac";
                    else if (codec == "MP3")
                        outputOptions.AudioCodec = "libmp3lame";
                    else if (codec == "COPY")
                        outputOptions.AudioCodec = "copy";
                }
            }
        }

        /// <summary>
        /// Set video parameters without resizing.
        /// </summary>
        /// <param name="outputOptions"></param>
        /// <param name="outputFileParameters"></param>
        private static void SetVideoCodecLight(ICOutputOptions outputOptions, Model.OutputFileParameters outputFileParameters)
        {
            // Custom profiles take the encoder named by the user; all other profiles get the
            // preset for their OutputFileType.
            if (outputFileParameters.IsCustom)
                SetCodecSettingsCustom(outputOptions, outputFileParameters);
            else
                SetSpecialOutputOptionDependOnOutputFormat(outputOptions, outputFileParameters.OutputFileType);
        }

        /// <summary>
        /// Change VideoCodec in custom profile.
        /// </summary>
        /// <param name="outputOptions"></param>
        /// <param name="outputFileParameters"></param>
        private static void SetCodecSettingsCustom(ICOutputOptions outputOptions, Model.OutputFileParameters outputFileParameters)
        {
            // The encoder name is copied as given. Only an exact, case-sensitive "libx264" also
            // gets the default x264 preset.
            outputOptions.VideoCodec = outputFileParameters.VideoEncoder;
            if (outputOptions.VideoCodec == "libx264")
                outputOptions.VideoPreset = "libx264-default";
        }

        /// <summary>
        /// Fill Output Title, Album etc from media info.
        /// </summary>
        /// <param name="outputOptions"></param>
        /// <param name="inputFileInfo"></param>
        private static void FillOutputInfo(ICOutputOptions outputOptions, CFileStreamInfo inputFileInfo)
        {
            // With no stream info the metadata is left as Init set it. TimeStamp is the local time
            // of the conversion, not a value taken from the source.
            if (inputFileInfo != null)
            {
                outputOptions.Info.Title = inputFileInfo.Title;
                outputOptions.Info.Author = inputFileInfo.Author;
                outputOptions.Info.Copyright = inputFileInfo.Copyright;
                outputOptions.Info.Comment = inputFileInfo.Comment;
                outputOptions.Info.Album = inputFileInfo.Album;
                outputOptions.Info.Year = inputFileInfo.Year;
                outputOptions.Info.Track = inputFileInfo.Track;
                outputOptions.Info.TimeStamp = DateTime.Now;
            }
        }

        /// <summary>
        /// Modify output options for a different output type.
        /// </summary>
        /// <param name="outputOptions"></param>
        /// <param name="fileExt"></param>
        private static void SetSpecialOutputOptionDependOnOutputFormat(ICOutputOptions outputOptions, string fileExt)
        {
            // The keys are output type names such as ".psp" or ".ipod", not final extensions, and
            // the match is case-sensitive. A type that matches no branch leaves the options as
            // Init left them.
            if (fileExt == ".mpg") //dvd
            {
                outputOptions.VideoCodec = "libxvid";
            }
            else if (fileExt == ".flv" || fileExt == ".swf")
            {
                // FLV and SWF accept only 11025, 22050 or 44100 Hz here; any other rate, including
                // one not yet set, becomes 22050.
                if (outputOptions.AudioSampleRate != 11025 && outputOptions.AudioSampleRate != 22050 &&
                    outputOptions.AudioSampleRate != 44100)
                    outputOptions.AudioSampleRate = 22050;
            }
            else if (fileExt == ".ogg")
            {
                outputOptions.AudioCodec = "libvorbis";
                outputOptions.VideoCodec = "libtheora";
            }
            else if (fileExt == ".psp")
            {
                outputOptions.FileFormat = "psp";
                outputOptions.VideoCodec = "mpeg4";
                outputOptions.AudioCodec = "libfaac";
                outputOptions.AudioSampleRate = 24000;
                // A rational frame rate string, used instead of an integer value.
                outputOptions.FrameRate = "15000/1001";
            }
            else if (fileExt == ".ipod")
            {
                outputOptions.VideoCodec = "libx264";
                outputOptions.VideoPreset = "libx264-default";
                outputOptions.AudioCodec = "libfaac";
            }
            else if (fileExt == ".ipodmpeg")
            {
                outputOptions.VideoCodec = "libxvid";
                outputOptions.AudioCodec = "libfaac";
            }
            else if (fileExt == ".rm10")
            {
                outputOptions.VideoCodec = "rv10";
            }
            else if (fileExt == ".rm20")
            {
                outputOptions.VideoCodec = "rv20";
            }
            else if (fileExt == ".mp4")
            {
                outputOptions.VideoCodec = "libxvid";
            }
            else if (fileExt == ".wmv")
            {
                outputOptions.VideoCodec = "wmv2";
                outputOptions.AudioCodec = "wmav2";
            }
            else if (fileExt == ".mkv")
            {
                outputOptions.VideoCodec = "libx264";
                outputOptions.VideoPreset = "libx264-default";
            }
            else if (fileExt == ".wma")
            {
                outputOptions.DisableVideo = true;
                outputOptions.AudioCodec = "wmav2";
            }
            else if (fileExt == ".3gp")
            {
                // A fixed low-rate mono preset with a 128x96 frame. The later audio step assigns
                // channels, rate and bitrate again from the parameters.
                outputOptions.AudioChannels = 1;
                outputOptions.AudioSampleRate = 8000;
                outputOptions.AudioBitrate = 7400;
                outputOptions.FrameSize = "128x96";
            }
            else if (fileExt == ".avi")
            {
                outputOptions.VideoCodec = "libxvid"; 
            }
        }
        #region Parameter Constants

        private const int AV_TIME_BASE = 1000000;
        private const string AUDIO_FILTER = "aac ac3 mp2 mp3 wav wma";
        private const string SAME_AS_INPUT = "<same as input>";
        private const string VIEW_ACTUAL = "Click to view current picture in actual size";
        private const int MAX_VCD_VIDEO_BITRATE = 1150000;
        private const int MAX_SVCD_VIDEO_BITRATE = 1500000;
        private const int MAX_MPEG2_VIDEO_BITRATE = 8000000;
        private const int MAX_MP4_VIDEO_BITRATE = 600000;
        private const int MAX_AVI_VIDEO_BITRATE = 8000000;
        private const int SCALE_INDEX = 4;
        private const int ROTATE_INDEX = 5;
        private const int PTS_INDEX = 6;


        private const string DEFAULT_SCALE = "320:240";
        private const string DEFAULT_ROTATE = "45";
        private const string DEFAULT_PTS = "0.5*PTS";
        private const long AV_NOPTS_VALUE = unchecked((long) 0x8000000000000000);
        private const ulong AV_NOPTS_VALUE2 = 0x8000000000000000;
        #endregion
    }
}
