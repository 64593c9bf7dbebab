/*
 * Tests how files enter the list. Helpers.BuildFileListFromDrop filters dropped paths, and
 * FilesInput.AddFiles probes each file and adds it to FilesController's static collection. Record
 * collects every OnProcessedFile event in the order it is raised, so tests can check the Started,
 * Current, Finished sequence. The FilesController and VideoRenderer singletons outlive each test.
 * Dispose therefore unhooks the event and drops the renderer. The class shares the "CAVWrapper"
 * collection with the core conversion tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Sytemex.Converter.ConversionCore;
using Sytemex.Converter.UI.Model;
using Sytemex.Converter.UI.Utils;
using Xunit;

namespace Sytemex.Converter.Tests
{
    /// <summary>Jobs 2 and 3: files added through FilesInput into the list, and the drop filter.</summary>
    [Collection("CAVWrapper")]
    public class FilesTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "files-" + Guid.NewGuid().ToString("N"));
        private readonly List<AddingFilesEventArgs> _events = new List<AddingFilesEventArgs>();

        public FilesTests()
        {
            Directory.CreateDirectory(_dir);
            // The event is static, so it is removed in Dispose to stop later instances recording
            // into this list.
            FilesInput.OnProcessedFile += Record;
        }

        public void Dispose()
        {
            FilesInput.OnProcessedFile -= Record;
            ForgetVideoRenderer();
            Directory.Delete(_dir, true);
        }

        // In video mode (the default), loose files and a folder's top level keep only video extensions.
        [Fact]
        public void DropKeepsOnlyTheModesFilesOfFilesAndFolderTopLevel()
        {
            string folder = Directory.CreateDirectory(Path.Combine(_dir, "folder")).FullName;
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            // b.MKV shows the extension check ignores case. c.mp3 is audio, and "e" has no
            // extension.
            string[] loose = Touch(_dir, "a.mp4", "b.MKV", "c.mp3", "d.txt", "e");
            // h.mp4 sits in a subfolder and so lies below the top level that is read.
            string[] inFolder = Touch(folder, "f.avi", "g.doc", Path.Combine("sub", "h.mp4"));

            // gone.avi does not exist. The expected result keeps the input order, with the
            // folder's files at the folder's position.
            string[] kept = Helpers.BuildFileListFromDrop(new[] { loose[0], loose[1], loose[2], loose[3], loose[4], folder, Path.Combine(_dir, "gone.avi") });

            Assert.Equal(new[] { loose[0], loose[1], inFolder[0] }, kept);
        }

        // Each file is probed and reported (Started, Current, Finished), and the rows reach the list.
        [Fact]
        public void AddedFilesAreProbedAndListed()
        {
            string clip = MakeClip();

            FilesInput.AddFiles(new[] { clip });

            // A single file gives exactly three events.
            Assert.Equal(3, _events.Count);
            Assert.Equal(1, ((StartedAddingFilesEventArgs)_events[0]).Count);
            FileForConvert file = ((AddingCurrentFileEventArgs)_events[1]).File;
            var finished = (FinishedAddingFilesEventArgs)_events[2];
            Assert.False(finished.IsInterrupted);
            Assert.Equal(new[] { file }, finished.Files);
            // For the 2-second clip the duration is expected at about 2000000 µs.
            Assert.InRange(file.Duration, 1500000, 2500000);
            Assert.Equal("AAC", file.FormatAudio);
            Assert.Equal(160, file.VideoOriginalWidth);
            Assert.Equal("clip", file.NameVideo);
            // The collection is a shared singleton that may still hold rows from earlier tests, so
            // the test checks Contains rather than a count.
            Assert.Contains(file, FilesController.Instance.FileForConvertCollection);
        }

        // A file the probe cannot read is left out; the readable file after it is still listed.
        [Fact]
        public void UnreadableFileIsNotListed()
        {
            // An empty file with a video extension cannot be probed.
            string broken = Touch(_dir, "broken.mp4")[0];
            string clip = MakeClip();

            FilesInput.AddFiles(new[] { broken, clip });

            var finished = (FinishedAddingFilesEventArgs)_events[_events.Count - 1];
            Assert.Equal(new[] { clip }, finished.Files.Select(file => file.FileInfo.FullName));
        }

        // Stop on the wait form: the run ends before the next file and adds nothing.
        [Fact]
        public void StoppedAddingAddsNothing()
        {
            string clip = MakeClip();
            // Counted first because the singleton keeps rows added by other tests.
            int before = FilesController.Instance.GetCountFiles();
            // Added after Record, so the Current event is recorded before Interrupt is called.
            FilesInput.OnProcessedFile += StopOnFirstFile;
            try
            {
                FilesInput.AddFiles(new[] { clip, clip });
            }
            finally
            {
                FilesInput.OnProcessedFile -= StopOnFirstFile;
            }

            var finished = (FinishedAddingFilesEventArgs)_events[_events.Count - 1];
            Assert.True(finished.IsInterrupted);
            // The events are Started, Current for the first clip, and Finished. The second clip is
            // never reported.
            Assert.Equal(3, _events.Count);
            // Even the first clip, which was probed, is not added.
            Assert.Equal(before, FilesController.Instance.GetCountFiles());
        }

        // A listed row's name is locked while files are dragged in over the list, and while it converts.
        [Fact]
        public void RowNameIsLockedWhileFilesAreDraggedInOrConverting()
        {
            var file = new FileForConvert(new FileInfo(Path.Combine(_dir, "x.mp4")));
            var changed = new List<string>();
            file.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            FilesController.Instance.FileForConvertCollection.Add(file);
            try
            {
                // IsDragFilesEnabled is static, so the finally block resets it for later tests.
                FilesController.IsDragFilesEnabled = true;
                Assert.False(file.IsEnabledChangeVideoName);
            }
            finally
            {
                FilesController.IsDragFilesEnabled = false;
                FilesController.Instance.FileForConvertCollection.Remove(file);
            }
            Assert.True(file.IsEnabledChangeVideoName);
            // One change notification is expected when dragging is enabled and one when it is
            // disabled.
            Assert.Equal(new[] { "IsEnabledChangeVideoName", "IsEnabledChangeVideoName" }, changed);
            // The row is no longer in the list here, yet starting a conversion still locks its
            // name.
            file.IsConvertProcessStarted = true;
            Assert.False(file.IsEnabledChangeVideoName);
        }

        // The probing VideoRenderer is a singleton on CAVWrapper's static events: it is taken off them and
        // dropped, so that later converter tests start without it.
        private static void ForgetVideoRenderer()
        {
            // Reads the private static singleton field. It is null when no test in this instance
            // created the renderer.
            FieldInfo instance = typeof(VideoRenderer).GetField("_object", BindingFlags.NonPublic | BindingFlags.Static);
            object renderer = instance.GetValue(null);
            if (renderer == null)
                return;
            // Delegates built for the same target and method compare equal, so -= removes the
            // handlers the renderer subscribed.
            CAVWrapper.OnProgressInfo -= (ProgressInfoEventHandler)Handler(typeof(ProgressInfoEventHandler), renderer, "OnProgressInfo");
            CAVWrapper.OnTerminateInfo -= (TerminateInfoEventHandler)Handler(typeof(TerminateInfoEventHandler), renderer, "OnTerminateInfo");
            instance.SetValue(null, null);
        }

        private static Delegate Handler(Type type, object target, string name)
        {
            return Delegate.CreateDelegate(type, target, target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance));
        }

        private void Record(object sender, AddingFilesEventArgs e)
        {
            _events.Add(e);
        }

        private static void StopOnFirstFile(object sender, AddingFilesEventArgs e)
        {
            if (e is AddingCurrentFileEventArgs)
                FilesInput.Interrupt();
        }

        /// <summary>
        /// Makes a 2-second 160x120 clip with sine audio. -shortest ends it with the shorter input,
        /// and -y overwrites the clip when a test calls this again.
        /// </summary>
        private string MakeClip()
        {
            string output = Path.Combine(_dir, "clip.mp4");
            string args = "-v error -y -f lavfi -i testsrc=d=2:s=160x120:r=10 -f lavfi -i sine=d=2 -shortest \"" + output + "\"";
            using (var process = Process.Start(new ProcessStartInfo("ffmpeg", args) { UseShellExecute = false }))
                process.WaitForExit();
            return output;
        }

        /// <summary>
        /// Creates empty files and returns their full paths in the order the names were given.
        /// </summary>
        private static string[] Touch(string dir, params string[] names)
        {
            return Array.ConvertAll(names, name =>
            {
                string path = Path.Combine(dir, name);
                File.WriteAllText(path, "");
                return path;
            });
        }
    }
}
