// Replacement for CAVEditLib (see Types.cs): probes a file with ffprobe, takes snapshots with ffmpeg.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace CAVEditLib
{
    public class CAVPrope : ICAVPrope
    {
        private readonly List<CAudioStreamInfo> _audioStreams = new List<CAudioStreamInfo>();
        private readonly List<CSubtitleStreamInfo> _subtitleStreams = new List<CSubtitleStreamInfo>();

        public CAVPrope()
        {
            CloseFile();
        }

        public string FileName { get; private set; }
        public string FormatName { get; private set; }
        public string ForceFormat { get; private set; }
        public string LastErrMsg { get; private set; }
        public CFileStreamInfo FileStreamInfo { get; private set; }
        public int AudioStreamCount { get { return _audioStreams.Count; } }
        public int SubtitleStreamCount { get { return _subtitleStreams.Count; } }
        public int FirstAudioStreamIndex { get; private set; }
        public int FirstSubtitleStreamIndex { get; private set; }
        public CAudioStreamInfo FirstAudioStreamInfo { get; private set; }
        public CVideoStreamInfo FirstVideoStreamInfo { get; private set; }

        /// <summary>Reads the file's format and streams; false with LastErrMsg when ffprobe cannot read it.</summary>
        public bool LoadFile(string fileName, string forceFormat)
        {
            CloseFile();
            string output, error;
            try
            {
                var format = string.IsNullOrEmpty(forceFormat) ? "" : AVLib.Join(new[] { "-f", forceFormat }) + " ";
                if (AVLib.Run(AVLib.Ffprobe ?? "ffprobe", "-v error -print_format json -show_format -show_streams " + format +
                    AVLib.Join(new[] { fileName }), out output, out error) != 0)
                {
                    LastErrMsg = string.IsNullOrEmpty(error) ? "ffprobe cannot read " + fileName : error.Trim();
                    return false;
                }
            }
            catch (Exception ex)
            {
                LastErrMsg = ex.Message;
                return false;
            }
            var json = (IDictionary<string, object>)new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(output);
            var fileFormat = Get(json, "format") as IDictionary<string, object>;
            var tags = Get(fileFormat, "tags") as IDictionary<string, object>;
            double duration;
            double.TryParse(Text(fileFormat, "duration"), NumberStyles.Float, CultureInfo.InvariantCulture, out duration);
            FileName = fileName;
            ForceFormat = forceFormat;
            FormatName = Text(fileFormat, "format_name") ?? "";
            FileStreamInfo = new CFileStreamInfo
            {
                Title = Text(tags, "title"),
                Author = Text(tags, "artist") ?? Text(tags, "author"),
                Copyright = Text(tags, "copyright"),
                Comment = Text(tags, "comment"),
                Album = Text(tags, "album"),
                Year = Number(Text(tags, "date") ?? Text(tags, "year")),
                Track = Number(Text(tags, "track")),
                Duration = (long)(duration * 1000000)
            };
            bool video = false;
            foreach (IDictionary<string, object> stream in (Get(json, "streams") as object[]) ?? new object[0])
            {
                var index = Number(Text(stream, "index"));
                var language = Text(Get(stream, "tags") as IDictionary<string, object>, "language");
                switch (Text(stream, "codec_type"))
                {
                    case "audio":
                        if (_audioStreams.Count == 0) FirstAudioStreamIndex = index;
                        _audioStreams.Add(new CAudioStreamInfo
                        {
                            CodecName = Text(stream, "codec_name") ?? "",
                            BitRate = Number(Text(stream, "bit_rate")),
                            SampleRate = Number(Text(stream, "sample_rate")),
                            Language = language
                        });
                        break;
                    case "video":
                        if (!video)
                            FirstVideoStreamInfo = new CVideoStreamInfo
                            {
                                BitRate = Number(Text(stream, "bit_rate")),
                                Width = Number(Text(stream, "width")),
                                Height = Number(Text(stream, "height"))
                            };
                        video = true;
                        break;
                    case "subtitle":
                        if (_subtitleStreams.Count == 0) FirstSubtitleStreamIndex = index;
                        _subtitleStreams.Add(new CSubtitleStreamInfo { Language = language });
                        break;
                }
            }
            if (_audioStreams.Count > 0) FirstAudioStreamInfo = _audioStreams[0];
            return true;
        }

        /// <summary>Forgets the loaded file; the stream infos stay readable as empty ones.</summary>
        public void CloseFile()
        {
            FileName = FormatName = ForceFormat = null;
            FileStreamInfo = new CFileStreamInfo();
            FirstAudioStreamIndex = FirstSubtitleStreamIndex = -1;
            FirstAudioStreamInfo = new CAudioStreamInfo();
            FirstVideoStreamInfo = new CVideoStreamInfo();
            _audioStreams.Clear();
            _subtitleStreams.Clear();
        }

        public CAudioStreamInfo get_AudioStreamInfos(int index)
        {
            return _audioStreams[index];
        }

        public CSubtitleStreamInfo get_SubtitleStreamInfos(int index)
        {
            return _subtitleStreams[index];
        }

        /// <summary>The frame at the given time (microseconds) as a COM picture, or null.</summary>
        public object TakeSnapshot(long time)
        {
            if (FileName == null) return null;
            var png = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            try
            {
                string output, error;
                var args = new List<string> { "-hide_banner", "-nostdin", "-v", "error", "-y",
                    "-ss", (time / 1000000.0).ToString("0.######", CultureInfo.InvariantCulture) };
                if (!string.IsNullOrEmpty(ForceFormat)) args.AddRange(new[] { "-f", ForceFormat });
                args.AddRange(new[] { "-i", FileName, "-frames:v", "1", png });
                if (AVLib.Run(AVLib.Ffmpeg ?? "ffmpeg", AVLib.Join(args), out output, out error) != 0 || !File.Exists(png))
                {
                    LastErrMsg = error;
                    return null;
                }
                using (var image = Image.FromFile(png))
                using (var copy = new Bitmap(image))
                    return PictureHost.ToPicture(copy);
            }
            finally
            {
                if (File.Exists(png)) File.Delete(png);
            }
        }

        private static object Get(IDictionary<string, object> values, string key)
        {
            object value;
            return values != null && values.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>Tag names differ in case between containers, so the match ignores case.</summary>
        private static string Text(IDictionary<string, object> values, string key)
        {
            if (values != null)
                foreach (var pair in values)
                    if (string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase) && pair.Value != null)
                        return Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
            return null;
        }

        /// <summary>The leading digits, e.g. "3/12" gives 3, "2009-05-01" gives 2009.</summary>
        private static int Number(string text)
        {
            int value = 0;
            for (int i = 0; text != null && i < text.Length && char.IsDigit(text[i]) && value < int.MaxValue / 10; i++)
                value = value * 10 + (text[i] - '0');
            return value;
        }

        private sealed class PictureHost : AxHost
        {
            private PictureHost() : base(string.Empty)
            {
            }

            internal static object ToPicture(Image image)
            {
                return GetIPictureDispFromPicture(image);
            }
        }
    }
}
