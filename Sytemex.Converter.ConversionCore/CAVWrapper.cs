/*
 * Wraps one CAVEditLib COM converter in static state shared by the whole process. Initialize
 * creates the converter, running regsvr32 once if creation fails. It then sets the license, loads
 * the AV library and creates a Windows Forms timer. StartConvert applies the thread and log
 * settings, then starts the converter and the timer. Each timer tick polls every task and raises
 * OnProgressInfo and OnTerminateInfo. StartConvert uses the converter and timer without null
 * checks, so Initialize must have succeeded first.
 */
using CAVEditLib;
using System;
using System.Globalization;
using System.Windows.Forms;

namespace Sytemex.Converter.ConversionCore
{
    public delegate void ProgressInfoEventHandler(ICProgressInfo info);

    public delegate void TerminateInfoEventHandler(ICTerminateInfo info);

    /// <summary>
    /// Provides the static member for CAVConverter.
    /// </summary>
    public static class CAVWrapper
    {
        #region CONSTATNES

        /// <summary>
        /// Appended to the application base directory in LoadConversionLibrary to find the AV
        /// library folder.
        /// </summary>
        private const string LIBAV_PATH = @"\LibAV";
        private const string CAVEDIT_LIB_NAME = "CAVEditLib.dll";
        /// <summary>
        /// Passed with KEY to SetLicenseKey right after the converter is created.
        /// </summary>
        private const string SEED = "LICENSE_NAME_PLACEHOLDER";
        private const string KEY = "LICENSE_KEY_PLACEHOLDER";
        private static bool _isLoadedConversionLibrary;
        private static Timer _timerConvert;
        private static ICAVConverter _converter = null;
        private static readonly string _logFileName = "LogCAV.txt";
        private static CLogLevel _logLevel = CLogLevel.clVerboseAll;
        private static CThreadPriority _threadPriority = CThreadPriority.tpBelowNormal;
        /// <summary>
        /// Processor count plus one, e.g. 8 processors give 9 threads; Initialize recomputes the
        /// same value through GetCountThreads.
        /// </summary>
        private static int _threadCount = Environment.ProcessorCount + 1;

        #endregion

        #region EVENTS

        /// <summary>
        /// Raised from the timer tick once per task on each tick, on the thread whose message loop
        /// drives the timer.
        /// </summary>
        public static event ProgressInfoEventHandler OnProgressInfo;

        /// <summary>
        /// Raised only for tasks whose terminate info is not null.
        /// </summary>
        public static event TerminateInfoEventHandler OnTerminateInfo;

        #endregion EVENTS

        /// <summary>
        /// Concatenated directly with the log file name, so it needs a trailing path separator for
        /// the log to land inside the folder.
        /// </summary>
        public static string LogFolder { get; set; }

        /// <summary>
        /// Must be assigned before Initialize, because converter creation and registration write to
        /// it without a null check.
        /// </summary>
        public static ILogger Logger { get; set; }

        /// <summary>
        /// CAVEditLib.ICAVConverter object
        /// </summary>
        public static ICAVConverter Converter
        {
            get
            {
                return _converter;
            }
        }

        #region FUNCTIONS

        public static void Initialize()
        {
            // With no converter nothing is set up; the callers check Converter for null.
            if (!OpenConverter(true)) return;
            _converter.SetLicenseKey(SEED, KEY);
            LoadConversionLibrary();
            // No interval is set, so the Windows Forms default of 100 ms applies.
            _timerConvert = new Timer();
            _timerConvert.Tick += new EventHandler(TimerConvert_Tick);
            _threadCount = GetCountThreads();
        }


        public static void StartConvert()
        {
            _converter.ThreadPriority = _threadPriority;
            _converter.LogPath = CAVWrapper.LogFolder + _logFileName;
            _converter.LogLevel = _logLevel;
            CAVWrapper.Logger.WriteInfo("ViderRender.StartConvert()", string.Format(CultureInfo.InvariantCulture,
                    "mConverter Params: ThreadPriority='{0}' LogPath='{1}'  LogLevel='{2}' mThreadCount='{3}'",
                    _converter.ThreadPriority, _converter.LogPath, _converter.LogLevel, _threadCount));
            // Polling starts only after the converter has been started with _threadCount threads.
            _converter.Start(_threadCount);
            _timerConvert.Start();
        }

        public static void StopConvert()
        {
            // Does nothing when no converter exists, e.g. after a failed Initialize.
            if (_converter == null) return;

            _converter.Stop(true);
            StopTimer();
        }

        public static void StopTimer()
        {
            if (_timerConvert != null) _timerConvert.Stop();
        }

        #region PRIVATE

        /// <summary>
        /// Recursion is at most two levels deep. Initialize passes true, and the retry after a
        /// successful registration passes false. A second COMException is then logged and returns
        /// false instead of registering again.
        /// </summary>
        private static bool OpenConverter(bool first)
        {
            try
            {
                _converter = new CAVConverterClass();
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                if (first)
                {
                    if (RegisterCAVEditLib())
                    {
                        Logger.WriteWarning("OpenConverter()", "CAVEditLib registered successfully.");
                        return OpenConverter(false);
                    }
                    else
                    {
                        Logger.WriteError("OpenConverter()", "CAVEditLib Com object registration failed.");
                        return false;
                    }

                }
                else
                {
                    Logger.WriteError("OpenConverter()", "Error creating converter", ex);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs regsvr32 silently on CAVEditLib.dll from the application base directory. Returns
        /// true only for exit code 0, and false if any exception is thrown.
        /// </summary>
        private static bool RegisterCAVEditLib()
        {
            bool result = true;
            try
            {
                Logger.WriteWarning("ViderRender.RegisterCAVEditLib()", "Started registering CAVEditLib.dll");
                System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
                string libPath = AppDomain.CurrentDomain.BaseDirectory + CAVEDIT_LIB_NAME;
                String regsvr32 = Environment.SystemDirectory + @"\regsvr32.exe";

                Logger.WriteInfo(string.Format(CultureInfo.CurrentUICulture, "Looking for caveditlib in {0}", libPath));
                Logger.WriteInfo(string.Format(CultureInfo.CurrentUICulture, "Looking for regsvr32 in {0}", regsvr32));

                info.Arguments = "\"" + libPath + "\" /s";
                info.FileName = regsvr32;
                info.CreateNoWindow = true;
                info.RedirectStandardOutput = true;
                info.UseShellExecute = false;
                Logger.WriteInfo(string.Format(CultureInfo.CurrentUICulture, "StartInfo: {0} : {1}", info.FileName, info.Arguments));
                using (var p = System.Diagnostics.Process.Start(info))
                {
                    // Output is drained before WaitForExit so a full redirected pipe cannot block the
                    // child process. regsvr32 exits with 0 only when the library was registered.
                    while (!p.StandardOutput.EndOfStream)
                        Logger.WriteInfo("Registration: " + p.StandardOutput.ReadLine());

                    p.WaitForExit();
                    result = p.ExitCode == 0;
                }

                Logger.WriteInfo("Registration CAVEDITLIB complete.");
            }
            catch (Exception ex)
            {
                Logger.WriteError("ViderRender.RegisterCAVEditLib()", "Error while registering CAVEditLib.dll", ex);
                result = false;
            }
            return result;
        }

        private static void TimerConvert_Tick(object sender, EventArgs e)
        {
            // Skips polling when there is no converter or no positive thread count.
            if (_converter == null || _threadCount <= 0) return;

            // Each index from 0 to TasksCount - 1 is polled; with 3 tasks, progress is raised
            // three times per tick.
            for (var i = 0; i < _converter.TasksCount; i++)
            {
                ICProgressInfo info = _converter.get_ProgressInfo(i);
                if (OnProgressInfo != null) OnProgressInfo(info);
                ICTerminateInfo terminateInfo = _converter.get_TerminateInfo(i);
                if (terminateInfo != null && OnTerminateInfo != null) OnTerminateInfo(terminateInfo);
            }
        }

        private static int GetCountThreads()
        {
            return System.Environment.ProcessorCount + 1;
        }

        /// <summary>
        /// Uses an AV library that is already loaded. Otherwise it loads from the LibAV folder and
        /// only logs a failure, so Initialize continues either way.
        /// </summary>
        private static void LoadConversionLibrary()
        {
            if (_converter == null) return;

            _isLoadedConversionLibrary = _converter.AVLibLoaded();

            if (!_isLoadedConversionLibrary)
            {
                var dir = AppDomain.CurrentDomain.BaseDirectory + LIBAV_PATH;
                _isLoadedConversionLibrary = _converter.LoadAVLib(dir);
                if (!_isLoadedConversionLibrary)
                {
                    Logger.WriteError("ViderRender.AddFileToConvert()", "Couldn't load AVLib from path: " + dir);
                }
            }
        }

        /// <summary>
        /// Clears converter tasks and disposes the timer but keeps the converter reference.
        /// </summary>
        public static void FreeResources()
        {
            if (_converter != null)
                _converter.ClearTasks();
            if (_timerConvert != null)
                _timerConvert.Dispose();
        }
        #endregion PRIVATE

        #endregion FUNCTIONS

    }
}
