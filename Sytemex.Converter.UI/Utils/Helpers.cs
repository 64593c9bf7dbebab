/*
 * Static helpers shared by the converter's UI: they run storyboards, convert durations kept as
 * whole microseconds, and turn dropped paths into file lists. A drop is split into existing files
 * and existing folders, folders add only their top-level files, and BuildFileListFromDrop also
 * keeps only extensions of the current mode, audio or video. The extension lists come from the
 * same pattern strings used for file dialog filters and are built on first use. Other helpers pick
 * the nearest supported sample rate, read a Shell detail of a video, build icon and image bitmaps,
 * and strip text down to safe name characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media.Animation;
using System.Globalization;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using Shell32;
using Sytemex.Converter.UI.Model;


namespace Sytemex.Converter.UI.Utils
{
    public static class Helpers
    {
        private static List<string> _lstVideoExt = null;
        private static List<string> _lstAudioExt = null;

        /// <summary>
        /// Durations are counted in microseconds, so one second is 1,000,000 units.
        /// </summary>
        private const int AV_TIME_BASE = 1000000;

        public static void ShowAnimation(
            string storyBoard,
            DependencyObject target,
            FrameworkElement whereToLookForStoryBoard)
        {
            if (whereToLookForStoryBoard == null) return;

            // FindResource throws when the key is absent, so this check catches only a resource
            // that is not a storyboard.
            var storyboard = whereToLookForStoryBoard.FindResource(storyBoard) as Storyboard;
            if (storyboard == null) return;

            if (target != null)
            {
                // Every child timeline is retargeted so one shared storyboard can animate
                // whichever element is passed in.
                foreach (Timeline animation in storyboard.Children)
                {
                    Storyboard.SetTarget(animation, target);
                }
            }

            whereToLookForStoryBoard.BeginStoryboard(storyboard);
        }


        public static string DurationToStr(long duration)
        {
            // Whole seconds are split into hours, minutes and seconds, and any fraction is
            // dropped: 3,725,000,000 gives 3725 seconds and "01:02:05". Hours do not wrap, so 100
            // hours prints as "100".
            return string.Format(CultureInfo.InvariantCulture, "{0:D2}:{1:D2}:{2:D2}",
                                  (((duration / AV_TIME_BASE) / 60) / 60),
                                  (((duration / AV_TIME_BASE) / 60) % 60),
                                  ((duration / AV_TIME_BASE) % 60));
        }

        public static long TimeSpanToLongDuration(TimeSpan timeLength)
        {
            // Fractions below a microsecond are truncated: 1.5 seconds gives 1,500,000.
            return (long)(timeLength.TotalSeconds * AV_TIME_BASE);
        }

        public static TimeSpan LongDurationToTimeSpan(long duration)
        {
            // A tick is 100 nanoseconds, so one microsecond is 10 ticks: 1,500,000 gives
            // 15,000,000 ticks, which is 1.5 seconds.
            return new TimeSpan(duration * 10);
        }

        public static string[] GetMultipleFilenameByDragEvent(DragEventArgs e)
        {
            if (e == null) return new string[] { };


            var returnValue = new List<string>();

            // A drop with no file data yields an empty array rather than null.
            var dropItems = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (dropItems == null) return returnValue.ToArray();

            string[] filesOnly = Helpers.IdentifyFiles(dropItems);
            string[] foldersOnly = Helpers.IdentifyFolders(dropItems);

            // Unlike BuildFileListFromDrop, nothing is filtered by type here; dropped files come
            // first, then the contents of each folder in drop order.
            returnValue.AddRange(filesOnly);

            foreach (string fullPathFolderName in foldersOnly)
            {
                DirectoryInfo directory = new DirectoryInfo(fullPathFolderName);
                // GetFiles without options lists only the folder's top level, so subfolders are
                // not searched.
                returnValue.AddRange(Array.ConvertAll<FileInfo, string>(directory.GetFiles(), x => x.FullName));
            }
            return returnValue.ToArray();
        }

        public static string[] BuildFileListFromDrop(string[] dropItems)
        {
            var returnValue = new List<string>();

            string[] filesOnly = Helpers.IdentifyFiles(dropItems);
            string[] foldersOnly = Helpers.IdentifyFolders(dropItems);

            // Only files with an extension of the current mode are kept, both for loose files and
            // for folder contents.
            returnValue.AddRange(VerifyFiles(filesOnly));

            foreach (string fullPathFolderName in foldersOnly)
            {
                DirectoryInfo directory = new DirectoryInfo(fullPathFolderName);
                var files = VerifyFiles(Array.ConvertAll<FileInfo, string>(directory.GetFiles(), x => x.FullName));
                returnValue.AddRange(files);
            }
            return returnValue.ToArray();
        }

        public static string GetSignleFilenameByDragEvent(DragEventArgs e)
        {
            var names = GetMultipleFilenameByDragEvent(e);
            if (names != null && names.Length > 0)
                return names[0];

            // An empty string, not null, means the drop held no usable path.
            return string.Empty;
        }

        #region private methods

        private static string[] VerifyFiles(string[] files)
        {
            var returnValue = new List<string>();

            // The mode flag picks which list applies, so a video file dropped in audio mode is
            // dropped from the result.
            var extensions = Config.IsAudio ? ExtensionsAudio : ExtensionsVideo;

            foreach (var item in files)
            {
                var fileInfo = new FileInfo(item);
                // Extensions are lowercased before matching, so "Song.MP3" matches ".mp3"; a file
                // without an extension yields an empty string and never matches.
                if (extensions.Contains(fileInfo.Extension.ToLowerInvariant()))
                    returnValue.Add(item);
            }
            return returnValue.ToArray();
        }
        public static void StartUri(Uri uri)
        {
            if (uri == null) return;
            // The URI goes to the shell, which opens it with its default handler.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri.AbsoluteUri));
        }

        internal static string GetVideoFilesFormatsFilter()
        {
            // Gives a file dialog filter in the form description, bar, patterns.
            return "Video files" + '|' + GetVideoFilesExtensions();
        }

        internal static string GetAudioFilesFormatsFilter()
        {
            return "Audio files" + '|' + GetAudioFilesExtensions();
        }

        internal static string GetAudioFilesExtensions()
        {
            return "*.aac;*.ac3;*.aea;*.amr;*.ape;*.flac;*.mp2;*.mp3;*.wav;*.wma;*.aiff;*.dts;*.ogg;*.rm;*.voc";
        }

        internal static string GetVideoFilesExtensions()
        {
            return "*.avi;*.divx;*.mpeg;*.mpg;*.mkv;*.mp4;*.m4v;*.mp4v;*.mov;*.flv;*.ts;*.m2ts;*.ogm;*.ogv;*.wmv;*.asf;*.3gp;*.3gpp";
        }

        /// <summary>
        /// Returns an empty string for empty input, for a path without a backslash (Substring then
        /// throws and the error is logged) and for a file not found in its folder.
        /// </summary>
        public static string GetVideoNameByFile(string file)
        {
            if (string.IsNullOrEmpty(file)) return string.Empty;

            try
            {
                var shell = new ShellClass();

                var objFolder = shell.NameSpace(file.Substring(0, file.LastIndexOf('\\')));

                FolderItems items = objFolder.Items();
                foreach (FolderItem2 item in items)
                {
                    if (item.Path != file)
                        continue;

                    // Returns the Shell detail column at index 21 for the item whose path equals
                    // the input exactly.
                    return objFolder.GetDetailsOf(item, 21);

                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteError("Helpers::GetVideoNameByFile", "Couldn't find video name.", ex);
            }
            return string.Empty;
        }

        public static BitmapImage CreateFileImage(string file)
        {
            var myBitmapImage = new BitmapImage();
            myBitmapImage.BeginInit();
            myBitmapImage.StreamSource = new MemoryStream();

            // The icon Windows associates with the file is encoded as PNG into a memory stream,
            // and the bitmap is decoded from that stream at EndInit.
            using (var icon = System.Drawing.Icon.ExtractAssociatedIcon(file))
            using (var bitmap = icon.ToBitmap())
                bitmap.Save(myBitmapImage.StreamSource, ImageFormat.Png);
            myBitmapImage.StreamSource.Position = 0;
            myBitmapImage.EndInit();

            return myBitmapImage;
        }

        public static string CleanInput(string input)
        {
            //Replace spaces with _
            if (string.IsNullOrEmpty(input))
                return string.Empty;
            input = input.Replace(' ', '_');
            // After spaces become underscores, every character other than a word character, dot,
            // at sign or hyphen is removed: "my file (1).mp4" becomes "my_file_1.mp4".
            return Regex.Replace(input, @"[^\w\.@-]", "");
        }

        internal static BitmapImage CreateImageFromPath(string path)
        {
            try
            {
                var bi = new BitmapImage();
                bi.BeginInit();
                // A relative or malformed path makes the Uri constructor throw, which is logged
                // and gives null.
                bi.UriSource = new Uri(path);
                bi.EndInit();

                return bi;
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteError("TryCreateImageFromPath", "Error while creating bitmap image from file", ex);
                return null;
            }
        }

        internal static int GetCorrectSampleRate(int inputSampleRate)
        {
			int[] rates = new int[]
						{
							8000,
							11025,
							16000,
							22050,
							32000,
							44056,
							44100,
							47250,
							48000,
							50000,
							50400,
							88200,
							96000,
							176400,
							192000,
							352800,
							2822400,
							5644800
						};
            // A supported rate is returned unchanged; any other goes to the nearest one in the
            // table.
            if (rates.Contains(inputSampleRate))
                return inputSampleRate;

            return GetClosestSampleRate(rates, inputSampleRate);

        }

        /// <summary>
        /// Scans the table keeping the rate with the smallest absolute difference, for example
        /// 45000 gives 44100. Because only a strictly smaller difference replaces the best, a tie
        /// keeps the earlier, lower rate: 49000 gives 48000.
        /// </summary>
        private static int GetClosestSampleRate(int[] rates, int sampleRate)
        {
            int closestRate = 0;
            int dif = int.MaxValue;
            int currdif = int.MaxValue;
            foreach (var item in rates)
            {
                // Abs diff between values
                currdif = Math.Abs(item - sampleRate);
                //If current diff is smaller than previous
                if (currdif < dif)
                {
                    // Set closest number
                    closestRate = item;
                    // save new diff
                    dif = currdif;
                }
            }

            return closestRate;
        }

        /// <summary>
        /// Built once from the video pattern string: "*.avi" becomes ".avi", matching the form of
        /// FileInfo.Extension.
        /// </summary>
        private static List<string> ExtensionsVideo
        {
            get
            {
                if (_lstVideoExt == null)
                {
                    _lstVideoExt = new List<string>();
                    string[] ext = GetVideoFilesExtensions().Split(';');
                    FillListWithExtensions(ext, _lstVideoExt);
                }
                return _lstVideoExt;
            }
        }

        private static void FillListWithExtensions(string[] ext, IList<string> list)
        {
            if (ext != null)
                foreach (var item in ext)
                {
                    // Removing the asterisk leaves the dot and extension, the form VerifyFiles
                    // compares against.
                    list.Add(item.Replace("*", ""));
                }
        }

        private static List<string> ExtensionsAudio
        {
            get
            {
                if (_lstAudioExt == null)
                {
                    _lstAudioExt = new List<string>();
                    string[] ext = GetAudioFilesExtensions().Split(';');
                    FillListWithExtensions(ext, _lstAudioExt);
                }
                return _lstAudioExt;
            }
        }

        /// <summary>
        /// A path counts as a folder only if it exists at the time of the check; paths that are
        /// neither files nor folders are left out by both helpers.
        /// </summary>
        private static string[] IdentifyFolders(string[] dropItems)
        {
            var returnValue = new List<string>();

            foreach (string path in dropItems)
            {
                if (Directory.Exists(path))
                    returnValue.Add(path);
            }

            return returnValue.ToArray();
        }

        private static string[] IdentifyFiles(string[] dropItems)
        {
            var returnValue = new List<string>();

            foreach (string path in dropItems)
            {
                if (File.Exists(path))
                    returnValue.Add(path);
            }

            return returnValue.ToArray();
        }

        #endregion

    }
}
