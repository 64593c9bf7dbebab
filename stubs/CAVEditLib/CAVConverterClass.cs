// Replacement for CAVEditLib (see Types.cs): hands each task on to an ffmpeg process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace CAVEditLib
{
    public class CAVConverterClass : ICAVConverter
    {
        private readonly List<ConvertTask> _tasks = new List<ConvertTask>();
        private readonly Queue<ConvertTask> _queue = new Queue<ConvertTask>();
        private readonly object _logLock = new object();
        private int _running;
        private int _threadCount = 1;
        private bool _stopped;
        private string _licenseName;
        private string _licenseKey;

        public CAVConverterClass()
        {
            AVPrope = new CAVPrope();
            InputOptions = new CInputOptions();
            OutputOptions = new COutputOptions();
        }

        public CAVPrope AVPrope { get; private set; }
        public CInputOptions InputOptions { get; private set; }
        public COutputOptions OutputOptions { get; private set; }
        public string LastErrMsg { get; private set; }
        public int TasksCount { get { lock (_tasks) return _tasks.Count; } }
        public string LogPath { get; set; }
        public CLogLevel LogLevel { get; set; }
        public CThreadPriority ThreadPriority { get; set; }

        /// <summary>Only keeps the pair; nothing is checked.</summary>
        public void SetLicenseKey(string name, string key)
        {
            _licenseName = name;
            _licenseKey = key;
        }

        public bool AVLibLoaded()
        {
            return AVLib.Ffmpeg != null && AVLib.Ffprobe != null;
        }

        public bool LoadAVLib(string path)
        {
            AVLib.Load(path);
            return AVLibLoaded();
        }

        public int AddTask(string inputFileName, string outputFileName)
        {
            if (string.IsNullOrEmpty(inputFileName) || string.IsNullOrEmpty(outputFileName))
            {
                LastErrMsg = "Input and output file names are required.";
                return -1;
            }
            var input = InputOptions.Copy();
            var output = OutputOptions.Copy();
            input.FileName = inputFileName;
            output.FileName = outputFileName;
            lock (_tasks)
            {
                _tasks.Add(new ConvertTask { Index = _tasks.Count, Arguments = BuildArguments(input, output) });
                return _tasks.Count - 1;
            }
        }

        public void ClearTasks()
        {
            lock (_tasks)
            {
                _tasks.Clear();
                _queue.Clear();
            }
        }

        /// <summary>Runs the queued tasks, at most threadCount at once.</summary>
        public void Start(int threadCount)
        {
            lock (_tasks)
            {
                _stopped = false;
                _threadCount = Math.Max(1, threadCount);
                foreach (var task in _tasks)
                    if (!task.Queued)
                    {
                        task.Queued = true;
                        _queue.Enqueue(task);
                    }
                StartQueued();
            }
        }

        public void Stop(bool wait)
        {
            lock (_tasks)
            {
                _stopped = true;
                while (_queue.Count > 0)
                {
                    var task = _queue.Dequeue();
                    task.Terminate = new TerminateInfo(task.Index, "Stopped.");
                }
                foreach (var task in _tasks)
                {
                    task.Stopped = true;
                    if (task.Process != null && task.Terminate == null)
                        try { task.Process.Kill(); } catch (InvalidOperationException) { }
                }
                while (wait && _running > 0)
                    Monitor.Wait(_tasks);
            }
        }

        public void Pause()
        {
            Signal(true);
        }

        public void Resume()
        {
            Signal(false);
        }

        public ICProgressInfo get_ProgressInfo(int index)
        {
            lock (_tasks) return new ProgressInfo { CurrentDuration = _tasks[index].Current };
        }

        public ICTerminateInfo get_TerminateInfo(int index)
        {
            lock (_tasks) return _tasks[index].Terminate;
        }

        #region ffmpeg

        private static string BuildArguments(CInputOptions input, COutputOptions output)
        {
            var args = new List<string> { "-hide_banner", "-nostdin", "-nostats", "-y", "-loglevel", "level+verbose", "-progress", "pipe:1" };
            if (input.TimeStart > 0) args.AddRange(new[] { "-ss", Seconds(input.TimeStart) });
            Add(args, "-f", input.FileFormat);
            args.AddRange(new[] { "-i", input.FileName });

            if (output.DisableVideo)
                args.Add("-vn");
            else
            {
                // ffmpeg's own choice for .mpg, MPEG-1, refuses rates such as 10 or 15 fps; MPEG-2 takes them.
                Add(args, "-c:v", string.IsNullOrEmpty(output.VideoCodec) && string.Equals(Path.GetExtension(output.FileName), ".mpg", StringComparison.OrdinalIgnoreCase)
                    ? "mpeg2video" : output.VideoCodec);
                if (output.VideoPreset != "libx264-default") Add(args, "-preset", output.VideoPreset);
                Add(args, "-b:v", output.VideoBitrate);
                Add(args, "-r", output.FrameRate);
                Add(args, "-aspect", output.FrameAspectRatio);
                var filters = new List<string>();
                if (!string.IsNullOrEmpty(output.SubtitleFile))
                    filters.Add("subtitles='" + output.SubtitleFile.Replace("\\", "/").Replace(":", "\\:") + "'");
                if (!string.IsNullOrEmpty(output.FrameSize)) filters.Add("scale=s=" + output.FrameSize);
                if (output.PadTop > 0 || output.PadBottom > 0 || output.PadLeft > 0 || output.PadRight > 0)
                    filters.Add(string.Format(CultureInfo.InvariantCulture, "pad=iw+{0}:ih+{1}:{2}:{3}",
                        output.PadLeft + output.PadRight, output.PadTop + output.PadBottom, output.PadLeft, output.PadTop));
                if (filters.Count > 0) args.AddRange(new[] { "-vf", string.Join(",", filters) });
            }
            if (output.DisableAudio)
                args.Add("-an");
            else
            {
                Add(args, "-c:a", output.AudioCodec == "libfaac" ? "aac" : output.AudioCodec);
                Add(args, "-b:a", output.AudioBitrate);
                Add(args, "-ac", output.AudioChannels);
                Add(args, "-ar", output.AudioSampleRate);
                // 256 is the unchanged volume; callers use 255 for the same.
                if (output.AudioVolume >= 0 && Math.Abs(output.AudioVolume - 256) > 1 && output.AudioCodec != "copy")
                    args.AddRange(new[] { "-af", "volume=" + (output.AudioVolume / 256.0).ToString("0.###", CultureInfo.InvariantCulture) });
                if (!string.IsNullOrEmpty(output.AudioLanguage)) args.AddRange(new[] { "-metadata:s:a:0", "language=" + output.AudioLanguage });
            }
            if (output.DisableSubtitle)
                args.Add("-sn");
            else if (!string.IsNullOrEmpty(output.SubtitleLanguage))
                args.AddRange(new[] { "-metadata:s:s:0", "language=" + output.SubtitleLanguage });

            if (output.TimeStart > 0) args.AddRange(new[] { "-ss", Seconds(output.TimeStart) });
            if (output.TimeLength > 0) args.AddRange(new[] { "-t", Seconds(output.TimeLength) });
            if (output.CopyTimestamp) args.Add("-copyts");
            var info = output.Info;
            AddMeta(args, "title", info.Title);
            AddMeta(args, "artist", info.Author);
            AddMeta(args, "copyright", info.Copyright);
            AddMeta(args, "comment", info.Comment);
            AddMeta(args, "album", info.Album);
            if (info.Year > 0) AddMeta(args, "date", info.Year.ToString(CultureInfo.InvariantCulture));
            if (info.Track > 0) AddMeta(args, "track", info.Track.ToString(CultureInfo.InvariantCulture));
            if (info.TimeStamp != default(DateTime)) AddMeta(args, "creation_time", info.TimeStamp.ToString("s", CultureInfo.InvariantCulture));
            // Further options as name=value pairs; "qscale" bounds the quantizer (ffmpeg's -qmax), so
            // the bitrate still rules.
            foreach (var pair in (output.ExtOptions ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                args.Add("-" + (parts[0].Trim() == "qscale" ? "qmax" : parts[0].Trim()));
                if (parts.Length > 1) args.Add(parts[1].Trim());
            }
            Add(args, "-f", output.FileFormat);
            args.Add(output.FileName);
            return AVLib.Join(args);
        }

        private static void Add(List<string> args, string name, string value)
        {
            if (!string.IsNullOrEmpty(value)) args.AddRange(new[] { name, value });
        }

        private static void Add(List<string> args, string name, int value)
        {
            if (value > 0) args.AddRange(new[] { name, value.ToString(CultureInfo.InvariantCulture) });
        }

        private static void AddMeta(List<string> args, string name, string value)
        {
            if (!string.IsNullOrEmpty(value)) args.AddRange(new[] { "-metadata", name + "=" + value });
        }

        private static string Seconds(long microseconds)
        {
            return (microseconds / 1000000.0).ToString("0.######", CultureInfo.InvariantCulture);
        }

        /// <summary>Called under the lock.</summary>
        private void StartQueued()
        {
            while (!_stopped && _running < _threadCount && _queue.Count > 0)
            {
                var task = _queue.Dequeue();
                _running++;
                new Thread(() => Run(task)) { IsBackground = true }.Start();
            }
        }

        private void Run(ConvertTask task)
        {
            string lastError = null, lastLine = null;
            int exitCode = -1;
            try
            {
                var process = new Process { StartInfo = new ProcessStartInfo(AVLib.Ffmpeg ?? "ffmpeg", task.Arguments)
                {
                    UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true
                } };
                lock (_tasks)
                {
                    if (task.Stopped) throw new OperationCanceledException();
                    process.Start();
                    task.Process = process;
                }
                if (ThreadPriority == CThreadPriority.tpBelowNormal)
                    try { process.PriorityClass = ProcessPriorityClass.BelowNormal; } catch (SystemException) { }
                var errors = new Thread(() =>
                {
                    string line;
                    while ((line = process.StandardError.ReadLine()) != null)
                    {
                        if (line.Length == 0) continue;
                        lastLine = line;
                        if (line.Contains("[error] ") || line.Contains("[fatal] ")) lastError = line;
                        WriteLog(line);
                    }
                }) { IsBackground = true };
                errors.Start();
                string progress;
                long time;
                while ((progress = process.StandardOutput.ReadLine()) != null)
                    if (progress.StartsWith("out_time_us=", StringComparison.Ordinal) &&
                        long.TryParse(progress.Substring(12), NumberStyles.Integer, CultureInfo.InvariantCulture, out time))
                        task.Current = Math.Max(0, time);
                errors.Join();
                process.WaitForExit();
                exitCode = process.ExitCode;
            }
            catch (Exception ex)
            {
                lastError = ex is OperationCanceledException ? null : ex.Message;
            }
            lock (_tasks)
            {
                string message = task.Stopped ? "Stopped." : exitCode == 0 ? null
                    : (lastError ?? lastLine ?? "ffmpeg ended with code " + exitCode).Replace("[error] ", "").Replace("[fatal] ", "");
                task.Terminate = new TerminateInfo(task.Index, message);
                _running--;
                StartQueued();
                Monitor.PulseAll(_tasks);
            }
        }

        private void WriteLog(string line)
        {
            if (string.IsNullOrEmpty(LogPath)) return;
            lock (_logLock)
                try { File.AppendAllText(LogPath, line + Environment.NewLine); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
        }

        private void Signal(bool pause)
        {
            lock (_tasks)
                foreach (var task in _tasks)
                    if (task.Process != null && task.Terminate == null)
                        try
                        {
                            if (Environment.OSVersion.Platform == PlatformID.Unix)
                                Process.Start("kill", (pause ? "-STOP " : "-CONT ") + task.Process.Id).WaitForExit();
                            else if (pause)
                                NtSuspendProcess(task.Process.Handle);
                            else
                                NtResumeProcess(task.Process.Handle);
                        }
                        catch (InvalidOperationException) { }
        }

        [DllImport("ntdll.dll")]
        private static extern int NtSuspendProcess(IntPtr process);

        [DllImport("ntdll.dll")]
        private static extern int NtResumeProcess(IntPtr process);

        #endregion

        private class ConvertTask
        {
            public int Index;
            public string Arguments;
            public bool Queued;
            public bool Stopped;
            public Process Process;
            public long Current;
            public TerminateInfo Terminate;
        }

        private class ProgressInfo : ICProgressInfo
        {
            public long CurrentDuration { get; set; }
        }

        private class TerminateInfo : ICTerminateInfo
        {
            public TerminateInfo(int index, string message)
            {
                TaskIndex = index;
                Exception = message != null;
                ExceptionMsg = message;
            }

            public int TaskIndex { get; private set; }
            public bool Exception { get; private set; }
            public string ExceptionMsg { get; private set; }
        }
    }

    /// <summary>Finds ffmpeg and ffprobe and runs them.</summary>
    internal static class AVLib
    {
        internal static string Ffmpeg = Find("ffmpeg", null);
        internal static string Ffprobe = Find("ffprobe", null);

        internal static void Load(string dir)
        {
            Ffmpeg = Find("ffmpeg", dir) ?? Ffmpeg;
            Ffprobe = Find("ffprobe", dir) ?? Ffprobe;
        }

        private static string Find(string name, string dir)
        {
            var dirs = dir != null ? new[] { dir } : (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator);
            foreach (var d in dirs)
                foreach (var file in new[] { name, name + ".exe" })
                    try
                    {
                        var path = Path.Combine(d, file);
                        if (File.Exists(path)) return path;
                    }
                    catch (ArgumentException) { }
            return null;
        }

        internal static string Join(IEnumerable<string> args)
        {
            var text = new StringBuilder();
            foreach (var arg in args)
                text.Append(text.Length > 0 ? " " : "").Append("\"").Append(arg.Replace("\"", "\\\"")).Append("\"");
            return text.ToString();
        }

        /// <summary>Runs the tool to its end; returns its exit code, standard output and error.</summary>
        internal static int Run(string exe, string arguments, out string output, out string error)
        {
            var process = Process.Start(new ProcessStartInfo(exe, arguments)
            {
                UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true
            });
            string err = null;
            var errors = new Thread(() => err = process.StandardError.ReadToEnd()) { IsBackground = true };
            errors.Start();
            output = process.StandardOutput.ReadToEnd();
            errors.Join();
            process.WaitForExit();
            error = err;
            return process.ExitCode;
        }
    }
}
