/*
 * Runs real conversions through the static CAVWrapper. The constructor sets the logger and log
 * folder before calling Initialize, then subscribes to the progress and terminate events. Each
 * test resets options, queues a task with AddTask and starts it. Pump then polls the Windows Forms
 * message loop until the terminate event arrives, or until progress starts, within 60 seconds.
 * Dispose stops any run, unsubscribes and frees resources. Because this state is static, the class
 * shares the "CAVWrapper" collection, which xUnit does not run in parallel.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using CAVEditLib;
using Sytemex.Converter.ConversionCore;
using Xunit;

namespace Sytemex.Converter.Tests
{
    /// <summary>Converting through CAVWrapper on the ffmpeg-backed CAVEditLib.</summary>
    [Collection("CAVWrapper")]
    public class CoreConversionTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "core-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Holds the highest progress reported. For a 2-second input the checks expect about
        /// 2000000, so the unit is microseconds.
        /// </summary>
        private long _progress;
        /// <summary>
        /// Stays null until the terminate event fires, and Convert waits on that.
        /// </summary>
        private ICTerminateInfo _terminate;

        public CoreConversionTests()
        {
            Directory.CreateDirectory(_dir);
            // The test logger fails the test on any WriteError call.
            CAVWrapper.Logger = new TestLogger();
            // A trailing separator is needed because the file name "LogCAV.txt" is appended to
            // LogFolder directly.
            CAVWrapper.LogFolder = _dir + Path.DirectorySeparatorChar;
            CAVWrapper.Initialize();
            CAVWrapper.OnProgressInfo += OnProgress;
            CAVWrapper.OnTerminateInfo += OnTerminate;
        }

        public void Dispose()
        {
            // Stops any task still running, for example after a failed test, before the handlers
            // are removed and resources freed.
            CAVWrapper.StopConvert();
            CAVWrapper.OnProgressInfo -= OnProgress;
            CAVWrapper.OnTerminateInfo -= OnTerminate;
            CAVWrapper.FreeResources();
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ConvertsVideoWithMappedCodecsAndPadding()
        {
            var input = Path.Combine(_dir, "in.avi");
            Ffmpeg("-f lavfi -i testsrc=d=2:s=160x120:r=10 -f lavfi -i sine=d=2 -c:v mpeg4 -c:a mp2 " + input);
            var output = Path.Combine(_dir, "out.mp4");
            var options = CAVWrapper.Converter.OutputOptions;
            // Init resets options left on the shared static converter by earlier tests.
            options.Init();
            options.VideoCodec = "libx264";
            options.VideoPreset = "libx264-default";
            options.AudioCodec = "libfaac";
            // 160x90 with 15 rows padded at the top and 15 at the bottom makes 90 + 15 + 15 = 120,
            // so the output is expected at 160x120.
            options.FrameSize = "160x90";
            options.PadTop = options.PadBottom = 15;
            options.ExtOptions = "qscale=31";
            // The first task is expected at index 0.
            Assert.Equal(0, CAVWrapper.Converter.AddTask(input, output));

            Convert();

            Assert.False(_terminate.Exception, _terminate.ExceptionMsg);
            Assert.InRange(_progress, 1500000, 2500000);
            var probe = CAVWrapper.Converter.AVPrope;
            Assert.True(probe.LoadFile(output, ""), probe.LastErrMsg);
            // Requesting libfaac is expected to produce an aac stream.
            Assert.Equal("aac", probe.FirstAudioStreamInfo.CodecName);
            Assert.Equal(160, probe.FirstVideoStreamInfo.Width);
            Assert.Equal(120, probe.FirstVideoStreamInfo.Height);
            Assert.InRange(probe.FileStreamInfo.Duration, 1800000, 2300000);
            Assert.True(new FileInfo(CAVWrapper.LogFolder + "LogCAV.txt").Length > 0);
        }

        [Fact]
        public void UnreadableInputEndsWithException()
        {
            var input = Path.Combine(_dir, "bad.mp4");
            File.WriteAllText(input, "not a video");
            // The probe fails first, and the task is still queued so the test can see how the run
            // ends.
            Assert.False(CAVWrapper.Converter.AVPrope.LoadFile(input, ""));
            Assert.NotEmpty(CAVWrapper.Converter.AVPrope.LastErrMsg);
            CAVWrapper.Converter.OutputOptions.Init();
            CAVWrapper.Converter.AddTask(input, Path.Combine(_dir, "bad.mp3"));

            Convert();

            Assert.True(_terminate.Exception);
            Assert.Contains("Invalid data", _terminate.ExceptionMsg);
        }

        [Fact]
        public void StopConvertEndsLongTask()
        {
            CAVWrapper.Converter.InputOptions.Init();
            // With lavfi as the input format, the task's input string is a filter graph. The
            // 600-second 720p source is long enough to still be running when it is stopped.
            CAVWrapper.Converter.InputOptions.FileFormat = "lavfi";
            CAVWrapper.Converter.OutputOptions.Init();
            CAVWrapper.Converter.OutputOptions.VideoCodec = "libx264";
            CAVWrapper.Converter.AddTask("testsrc=d=600:s=1280x720", Path.Combine(_dir, "long.mkv"));
            CAVWrapper.StartConvert();
            Pump(() => _progress > 0);

            CAVWrapper.StopConvert();

            // The terminate info for task 0 is read directly from the converter after StopConvert.
            var info = CAVWrapper.Converter.get_TerminateInfo(0);
            Assert.NotNull(info);
            Assert.True(info.Exception);
            // The progress must lie between 1 µs and 300 s, which means the task started but did
            // not finish.
            Assert.InRange(CAVWrapper.Converter.get_ProgressInfo(0).CurrentDuration, 1, 300000000);
        }

        private void Convert()
        {
            CAVWrapper.StartConvert();
            Pump(() => _terminate != null);
        }

        /// <summary>
        /// Polls every 20 ms and processes pending Windows Forms messages between polls. The test
        /// fails after 60 seconds.
        /// </summary>
        private static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "timed out");
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        private void OnProgress(ICProgressInfo info)
        {
            // Max keeps the highest value even if a report arrives out of order.
            _progress = Math.Max(_progress, info.CurrentDuration);
        }

        private void OnTerminate(ICTerminateInfo info)
        {
            _terminate = info;
        }

        private static void Ffmpeg(string arguments)
        {
            // -y overwrites an existing output, and any non-zero exit code fails the test.
            using (var process = Process.Start(new ProcessStartInfo("ffmpeg", "-v error -y " + arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>
        /// Discards info and warnings but turns every error into a test failure.
        /// </summary>
        private class TestLogger : ILogger
        {
            public void WriteInfo(string text) { }
            public void WriteInfo(string text, params object[] parameters) { }
            public void WriteInfo(string procedureName, string text) { }
            public void WriteInfo(string procedureName, string text, params object[] parameters) { }
            public void WriteWarning(string procedureName, string text) { }
            public void WriteError(string procedureName, string text) { Assert.Fail(procedureName + ": " + text); }
            public void WriteError(string procedureName, string text, Exception exception) { Assert.Fail(procedureName + ": " + text); }
        }
    }
}
