/*
 * Holds application-wide UI state and startup and shutdown work as a singleton reached through
 * Instance. The constructor records the current thread's dispatcher and creates the web manager.
 * It picks the UI language from config, falling back to the OS UI culture, and hands the logger
 * and log folder to the conversion wrapper. InitializeSystem runs the static startup sequence in a
 * fixed order: optional console redirection, environment logging, merging of the basic XAML
 * resources and loading a skin, which must come after the resources. SetMainWindow attaches the
 * main window, which most form-switching methods then use directly. Close (also used by Dispose)
 * ends the console log and disposes the logger.
 */
using System;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Threading;
using Sytemex.Converter.ConversionCore;
using Sytemex.Converter.UI.Model;
using Sytemex.Converter.UI.Skins;
using Sytemex.Converter.UI.Utils;
using File=System.IO.File;
using WindowStartupLocation=System.Windows.WindowStartupLocation;
using Application=System.Windows.Application;
using FlowDirection=System.Windows.FlowDirection;

namespace Sytemex.Converter.UI.ViewModel
{
	public sealed class AppVM : IDisposable
	{
		#region Fields
		/// <summary>
		/// While false, SetConsoleOut returns at once and console output is left where it was.
		/// </summary>
		private static bool _redirectConsoleToFile = false;
		/// <summary>
		/// Only consulted when the application runs from a path starting with "C:\Program Files";
		/// true sends logs to the temp folder instead of local application data.
		/// </summary>
		private static bool _setWriteFileToTemp = true;
		private static StreamWriter _consoleWriter = null;
		/// <summary>
		/// The constructor also assigns this, so constructing an AppVM directly makes it the
		/// instance that Instance returns.
		/// </summary>
		private static AppVM _appVM = null;
		/// <summary>
		/// Stays null when no skin is configured or no matching file is found.
		/// </summary>
		private static Skin _skin = null;
		private MainWindow _mainWindow = null;
		/// <summary>
		/// DoEvents pumps this dispatcher, so the instance has to be created on the UI thread for
		/// DoEvents to process UI work.
		/// </summary>
		private Dispatcher _uiDispatcher = null;
		private WebManager _web = null;
		private static string _strConsoleFile = null;
		#endregion Fields

		#region Constructors
		public AppVM()
		{
			_uiDispatcher = Dispatcher.CurrentDispatcher;
			_appVM = this;
			_web = new WebManager(CultureInfo.CurrentUICulture.ToString(), AppVersion, Config.Instance.LastCheckDateAndTime);

			// With no saved language, the two-letter code of the OS UI culture is stored, e.g.
			// "en-US" becomes "en".
			if (String.IsNullOrEmpty(Config.Instance.ActiveLanguage))
			{
				Config.Instance.ActiveLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
			}

			// Changes only the constructing thread's UI culture; FlowDirection and
			// culture-dependent text read it from there.
			SetLanguage(Config.Instance.ActiveLanguage);
			// Gives the conversion wrapper the shared logger and the same log folder the console
			// log uses; that folder is created if missing.
			InitializeCAVWrapper();
		}
		#endregion Constructors

		#region Properties
		public static AppVM Instance
		{
			get
			{
				// The first access runs the full constructor, including language selection and web
				// manager creation.
				if (_appVM == null)
				{
					_appVM = new AppVM();
				}
				return _appVM;
			}
		}
		#endregion Properties

		/// <summary>
		/// A single delegate shared by every DoEvents call.
		/// </summary>
		private static DispatcherOperationCallback _exitFrameCallback = new DispatcherOperationCallback(ExitFrame);

		#region Methods
		private static void InitializeCAVWrapper()
		{
			CAVWrapper.Logger = Logger.Instance;
			CAVWrapper.LogFolder = GetFolderForSaveLog();
		}

		/// <summary>
		/// Logs version, executable timestamp, OS, CPU count, CLR version, base directory, render
		/// tier and screen geometry; any exception is logged and swallowed so startup continues.
		/// </summary>
		private static void TestEnvironment()
		{
			try
			{
				Logger.Instance.WriteInfo("TestEnvironment()", "Application Version = " + AppVersion);
				FileInfo fi = new FileInfo(Application.ResourceAssembly.Location);
				if ((fi != null) && (fi.Exists))
				{
					Logger.Instance.WriteInfo("TestEnvironment()", "Sytemex.Converter.UI.exe: Date = " + fi.LastWriteTime.ToLongDateString() + " " + fi.LastWriteTime.ToLongTimeString());
				}
				Logger.Instance.WriteInfo("TestEnvironment()", "OSVersion = " + Environment.OSVersion);
				Logger.Instance.WriteInfo("TestEnvironment()", "ProcessorCount = " + Environment.ProcessorCount);
				Logger.Instance.WriteInfo("TestEnvironment()", "CLR Version = " + Environment.Version);
				Logger.Instance.WriteInfo("TestEnvironment()", "BaseDirectory = " + AppDomain.CurrentDomain.BaseDirectory);
				Logger.Instance.WriteInfo("TestEnvironment()", "RenderCapability.Tier = " + RenderCapability.Tier);
				// RenderCapability.Tier keeps the tier level in its high word, so shifting by 16
				// gives 0, 1 or 2.
				Logger.Instance.WriteInfo("TestEnvironment()", "RenderCapability.Tier = " + (RenderCapability.Tier >> 16));

				// get screens info
				Screen[] screens = Screen.AllScreens;
				Logger.Instance.WriteInfo("TestEnvironment()", "ScreenCount = " + screens.Length);
				Screen primaryScreen = Screen.PrimaryScreen;
				Logger.Instance.WriteInfo("TestEnvironment()", "PrimaryScreen.WorkingArea = " + primaryScreen.WorkingArea);
				Logger.Instance.WriteInfo("TestEnvironment()", "PrimaryScreen.Bounds = " + primaryScreen.Bounds);
				Logger.Instance.WriteInfo("TestEnvironment()", "PrimaryScreen.BitsPerPixel = " + primaryScreen.BitsPerPixel);

				// Counts only non-primary screens, so with three screens the two secondary ones
				// are logged as Screen(1) and Screen(2) whatever their position in the array.
				int screenNumb = 1;
				foreach (Screen screen in screens)
				{
					// Output the working area.
					if (screen != primaryScreen)
					{
						Logger.Instance.WriteInfo("TestEnvironment()", "Screen(" + screenNumb + ").WorkingArea = " + screen.WorkingArea);
						Logger.Instance.WriteInfo("TestEnvironment()", "Screen(" + screenNumb + ").Bounds = " + screen.Bounds);
						screenNumb++;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.WriteError("TestEnvironment()", "Error while getting environment settings: ", ex);
			}
		}

		/// <summary>
		/// Static and independent of Instance; needs Application.Current, because the resource and
		/// skin steps write into its resources.
		/// </summary>
		public static void InitializeSystem()
		{
			SetConsoleOut();
			TestEnvironment();
			AddBasicResources();
			InitializeSkin();
		}

		// USED ONLY FOR BASIC RESOURCES!!!

		private static void AddBasicResources()
		{
			// When two merged dictionaries define the same key, the one added later wins, so
			// reordering these lines can change which style applies.
			AddMergedResourceDictionaryFromUri("ImageSources.xaml");
			AddMergedResourceDictionaryFromUri("Styles/DefaultStyles.xaml");
			AddMergedResourceDictionaryFromUri("Styles/ButtonStyles.xaml");
			AddMergedResourceDictionaryFromUri("Styles/ContextMenuStyles.xaml");
			AddMergedResourceDictionaryFromUri("Styles/WindowStyles.xaml");
			AddMergedResourceDictionaryFromUri("Styles/BorderStyles.xaml");
			AddMergedResourceDictionaryFromUri("Styles/TextBlockStyles.xaml");
			AddMergedResourceDictionaryFromUri("Styles/ListBoxStyles.xaml");
			AddMergedResourceDictionaryFromUri("Styles/ExpanderStyles.xaml");
			AddMergedResourceDictionaryFromUri("Styles/VerticalScrollBarStyles.xaml");
			AddMergedResourceDictionaryFromUri("Styles/ProgressBarStyles.xaml");
			AddMergedResourceDictionaryFromUri("Styles/ComboBoxStyles.xaml");
			AddMergedResourceDictionaryFromUri("Styles/SliderStyles.xaml");
			AddMergedResourceDictionaryFromUri("Styles/TextBoxStyles.xaml");
			AddMergedResourceDictionaryFromUri("Styles/Brushes.xaml");
			AddMergedResourceDictionaryFromUri("Styles/RadioButtonStyle.xaml");
			AddMergedResourceDictionaryFromUri("Styles/GroupBoxStyles.xaml");
			AddMergedResourceDictionaryFromUri("FormStyles/MainWindowStyles.xaml");
			AddMergedResourceDictionaryFromUri("FormStyles/StartFormStyle.xaml");
			AddMergedResourceDictionaryFromUri("FormStyles/FileListFormStyles.xaml");
			AddMergedResourceDictionaryFromUri("FormStyles/FileNotSupportedAlertFormStyles.xaml");
			AddMergedResourceDictionaryFromUri("FormStyles/LanguageChangeConfirmationFormStyles.xaml");
			AddMergedResourceDictionaryFromUri("FormStyles/SetConvertParametersFormStyles.xaml");
			AddMergedResourceDictionaryFromUri("FormStyles/ConvertFormStyles.xaml");
			AddMergedResourceDictionaryFromUri("FormStyles/ConvertParametersWorkFormStyles.xaml");
			AddMergedResourceDictionaryFromUri("FormStyles/StopConvertMessageFormStyle.xaml");
			AddMergedResourceDictionaryFromUri("FormStyles/SubtitleFormStyles.xaml");
			AddMergedResourceDictionaryFromUri("FormStyles/TapeImagesVideoFormStyles.xaml");
			AddMergedResourceDictionaryFromUri("FormStyles/ConvertSuccessfullMessageFormStyles.xaml");
			AddMergedResourceDictionaryFromUri("FormStyles/OptionsFormStyles.xaml");
			AddMergedResourceDictionaryFromUri("FormStyles/WaitItemsAddinFormStyles.xaml");
			AddMergedResourceDictionaryFromUri("FormStyles/WorkFormStyles.xaml");
			AddMergedResourceDictionaryFromUri("FormStyles/UpdateWindowStyles.xaml");

			// Add throws if a key already exists, so this method can only succeed once per
			// application.
			Application.Current.Resources.Add("MainWindowProductNameReal", AudioVideoSharedResources.MainWindowProductName);
			Application.Current.Resources.Add("MainWindowProductVersionReal",
			                                  AudioVideoSharedResources.MainWindowProductVersion);
			Application.Current.Resources.Add("VideoQualityTextReal",
			                                  AudioVideoSharedResources.VideoQualityText);
			Application.Current.Resources.Add("OptionsProductNameReal",
			                                  AudioVideoSharedResources.OptionsProductName);

		}

		private static void AddMergedResourceDictionaryFromUri(string partialResourcePath)
		{
			Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
			                                                     	{
			                                                     		Source = new Uri(
			                                                     			"pack://application:,,,/SytemexAudioConverterUI;component/Resources/" + partialResourcePath,
			                                                     			UriKind.RelativeOrAbsolute)
			                                                     	});
		}

// should be called after adding resources from ImageSource files
		private static void InitializeSkin()
		{
			try
			{
				// With no configured skin, the merged default resources are all that apply.
				if (string.IsNullOrEmpty(Config.Instance.CurrentSkinFileName))
					return;

				string skinFileName = Config.Instance.CurrentSkinFileName;
				// Appends ".dll" unless it is already present in any case, e.g. "Blue" gives
				// "Blue.dll" and "Blue.DLL" stays unchanged.
				skinFileName += skinFileName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ? "" : ".dll";
				string path = Path.Combine(Config.SkinsFolder, skinFileName);
				// Looks first in Config.SkinsFolder, where ChangeSkin copies themes, then in a
				// Skins folder under the base directory; if neither file exists, nothing is loaded
				// and nothing is logged.
				if (!File.Exists(path))
					path = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Skins"), skinFileName);
				if (File.Exists(path))
				{
					_skin = new DirectAssemblySkin("Simple", path);
					_skin.Load();
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.WriteError("InitializeSkin()", "Error Initialize Skin: ", ex);
			}
		}

		/// <summary>
		/// Installs a theme file but does not load it; only InitializeSkin, run from
		/// InitializeSystem, reads CurrentSkinFileName.
		/// </summary>
		public static void ChangeSkin(string skinFileName)
		{
			try
			{
				FileInfo file = new FileInfo(skinFileName);

				DirectoryInfo destinationDirInfo = new DirectoryInfo(Config.SkinsFolder);
				if (!destinationDirInfo.Exists)
				{
					destinationDirInfo.Create();
				}
				// For example, "Dark.hfactheme" is copied as "Dark.dll" and stored in config as
				// "Dark".
				string newFileName = file.Name.Replace(".hfactheme", ".dll");

				// Overwrite is allowed, so reinstalling the same theme replaces the earlier copy;
				// if the copy throws, the source file is not deleted.
				File.Copy(skinFileName, Path.Combine(destinationDirInfo.FullName, newFileName), true);
				file.Delete();
				Config.Instance.CurrentSkinFileName = newFileName.Replace(".dll", "");

				Config.Instance.Save();

				// Shown only after copy, delete and save all succeed; the right-to-left options
				// are added when the current UI culture reads right to left.
				System.Windows.Forms.MessageBox.Show(Properties.Resources.SkinChangeSuccess, string.Empty,
				                                     MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1,
				                                     Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft
				                                     	? System.Windows.Forms.MessageBoxOptions.RtlReading | System.Windows.Forms.MessageBoxOptions.RightAlign
				                                     	: 0);
			}

			catch (Exception ex)
			{
				Logger.Instance.WriteError("ChangeSkin", "Change skin error", ex);
			}
		}

		#region Dispose

		/// <summary>
		/// Delegates to the static Close, so it ends process-wide logging rather than anything tied
		/// to this instance.
		/// </summary>
		public void Dispose()
		{
			Close();
		}

		private static void SetConsoleOut()
		{
			if (!_redirectConsoleToFile)
				return;
			if (_consoleWriter != null)
				return; // console log already opened
			try
			{
				string strFolder = GetFolderForSaveLog();
				string strFileName = @"Sytemex.VideoConvertor.Console.log";
				// GetFolderForSaveLog returns a path ending in a backslash, so plain concatenation
				// forms the full path; the second StreamWriter argument appends to an existing
				// file.
				string strNameOut = strFolder + strFileName;
				// Only the bare file name is kept, and the startup line below reports it.
				_strConsoleFile = strFileName;
				_consoleWriter = new StreamWriter(strNameOut, true);
				// AutoFlush makes each line reach the file even if ConsoleWriterClose never runs.
				_consoleWriter.AutoFlush = true;
			}
			catch (Exception ex)
			{
				// The redirect has not happened yet, so this goes to the original console, and the
				// block below is skipped because the writer is still null.
				Console.WriteLine("SetConsoleOut(): " + ex.Message);
			}

			if (_consoleWriter != null)
			{
				DateTime dt = DateTime.Now;
				// Date in the current culture's short format plus unpadded time parts, e.g.
				// 9:05:03.007 becomes "9:5:3.7".
				string strDT = String.Format(CultureInfo.InvariantCulture,
				                             "{0} {1}:{2}:{3}.{4} ",
				                             dt.ToShortDateString(),
				                             dt.Hour,
				                             dt.Minute,
				                             dt.Second,
				                             dt.Millisecond);

				Console.SetOut(_consoleWriter);
				Console.WriteLine("{0} - all console logs are sent to file '{1}'", strDT, _strConsoleFile);
			}
		}

		/// <summary>
		/// The base directory is matched ordinally and case-sensitively against "C:\Program Files",
		/// which also matches "C:\Program Files (x86)"; other locations keep the base directory. A
		/// Sytemex.Log subfolder is created if missing, and the path is returned with a trailing
		/// backslash.
		/// </summary>
		internal static string GetFolderForSaveLog()
		{
			string strRootFolder = AppDomain.CurrentDomain.BaseDirectory;

			string strRootFolderSave;
			if (strRootFolder.StartsWith(@"C:\Program Files", StringComparison.Ordinal))
			{
				if (_setWriteFileToTemp)
				{
					strRootFolderSave = Path.GetTempPath();
				}
				else
				{
					strRootFolderSave = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				}
			}
			else
			{
				strRootFolderSave = strRootFolder;
			}
			DirectoryInfo rootDir = new DirectoryInfo(strRootFolderSave);
			DirectoryInfo logDir = new DirectoryInfo(rootDir.FullName + @"\Sytemex.Log");
			// Exceptions from Create are not caught here; SetConsoleOut catches them, while the
			// constructor path through InitializeCAVWrapper does not.
			if (!logDir.Exists)
				logDir.Create();
			return logDir.FullName + @"\";
		}

		private static void LoggerInstanceClose()
		{
			Logger.Instance.Dispose();
		}

		private static void ConsoleWriterClose()
		{
			// Nothing to close when redirection was off or opening the file failed.
			if (_consoleWriter == null)
				return;

			DateTime dt = DateTime.Now;
			string strDT = String.Format(CultureInfo.InvariantCulture,
			                             "{0} {1}:{2}:{3}.{4} ",
			                             dt.ToShortDateString(),
			                             dt.Hour,
			                             dt.Minute,
			                             dt.Second,
			                             dt.Millisecond);
			_consoleWriter.WriteLine("{0} - console is closed", strDT);
			_consoleWriter.WriteLine();
			_consoleWriter.Flush();
			_consoleWriter.Close();
		}

		/// <summary>
		/// The console log is closed before the logger is disposed.
		/// </summary>
		internal static void Close()
		{
			ConsoleWriterClose();
			LoggerInstanceClose();
		}

		#endregion Dispose

		/// <summary>
		/// CanClose is false until SetMainWindow runs, so before that Exit does nothing;
		/// MainWindow_Closing can still cancel the close.
		/// </summary>
		internal void Exit()
		{
			if (CanClose)
				_mainWindow.Close();
		}

		/// <summary>
		/// Runs at Background priority, after the higher-priority work already queued, then ends
		/// the frame pushed by DoEvents.
		/// </summary>
		private static object ExitFrame(object state)
		{
			DispatcherFrame frame = state as DispatcherFrame;
			frame.Continue = false;
			return null;
		}

		/// <summary>
		/// Pushes a nested frame that processes queued dispatcher work until ExitFrame clears
		/// Continue; going through Instance creates the AppVM if none exists yet.
		/// </summary>
		public static void DoEvents()
		{
			DispatcherFrame frame = new DispatcherFrame();
			DispatcherOperation exitOperation = Instance._uiDispatcher.BeginInvoke(DispatcherPriority.Background, _exitFrameCallback, frame);
			Dispatcher.PushFrame(frame);
			// If the frame ended some other way, the pending callback is aborted so it cannot
			// later stop an unrelated frame.
			if (exitOperation.Status != DispatcherOperationStatus.Completed)
			{
				exitOperation.Abort();
			}
		}

		#region Events
		public event EventHandler OnClosing;
		public event EventHandler OnAlertClosed;
		internal event EventHandler OnLostFocus;
		#endregion Events

		#region Properties
		/// <summary>
		/// Set to true by SetMainWindow; Exit checks it.
		/// </summary>
		public bool CanClose
		{
			get;
			set;
		}

		internal WebManager Web
		{
			get
			{
				return _web;
			}
		}
		#endregion Properties

		#endregion Methods


		#region Delegates
		internal event EventHandler ShowingCollectionDataForm;
		internal event EventHandler HidingCollectionDataForm;
		#endregion Delegates

		#region Methods
		private void MainWindow_Activated(object sender, EventArgs e)
		{
			MainFormIsVisible = true;
		}

		/// <summary>
		/// Besides clearing the visibility flag, raises OnLostFocus with a null sender and null
		/// arguments.
		/// </summary>
		private void MainWindow_Deactivated(object sender, EventArgs e)
		{
			MainFormIsVisible = false;

			if (OnLostFocus != null)
				OnLostFocus(null, null);
		}

		internal void ShowFileListToConvert()
		{
			if (_mainWindow != null)
				_mainWindow.SetWorkForm();
		}

		/// <summary>
		/// Must run before SetConvertForm, ShowStartForm, SetWaitForm and the other form methods,
		/// which use _mainWindow without a null check.
		/// </summary>
		internal void SetMainWindow(MainWindow mainWindow)
		{
			_mainWindow = mainWindow;
			_mainWindow.Activated += MainWindow_Activated;
			_mainWindow.Deactivated += MainWindow_Deactivated;
			_mainWindow.Closing += MainWindow_Closing;
			CanClose = true;
		}

		private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The close is cancelled only while a conversion runs and someone listens to
			// OnClosing; with no subscriber the window closes even during conversion.
			if (OnClosing != null && FilesController.Instance.IsConverting)
			{
				OnClosing(this, null);
				e.Cancel = true;
			}
		}

		internal bool MainFormIsVisible { get; set; }

		internal void SetConvertForm()
		{
			_mainWindow.SetConvertForm();
		}

		internal void ShowStartForm()
		{
			_mainWindow.SetStartForm();
		}

		internal void SetWaitForm()
		{
			_mainWindow.SetWaitForm();
		}

		internal void RemoveWaitForm()
		{
			_mainWindow.RemoveWaitForm();
		}

		private static void SetLanguage(string languageISOCode)
		{
			try
			{
				// For example, "pt" becomes "pt-BR"; a code that GetCultureInfo rejects throws, is
				// logged, and leaves the culture unchanged.
				languageISOCode = GetCorrectIsoCode(languageISOCode);

				Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(languageISOCode);
			}
			catch (Exception ex)
			{
				Logger.Instance.WriteError("SetLanguage()", "Error while setting culture", ex);
			}
		}

		public static Version AppVersion
		{
			get
			{
				return Application.ResourceAssembly.GetName().Version;
			}
		}

		/// <summary>
		/// Reads the calling thread's culture, so it reflects SetLanguage only on the thread where
		/// that ran.
		/// </summary>
		internal static FlowDirection FlowDirection
		{
			get
			{
				if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
					return FlowDirection.RightToLeft;
				else
					return FlowDirection.LeftToRight;
			}
		}

		/// <summary>
		/// Both edges are inset by DeltaShadow: with Left 100, ActualWidth 500 and DeltaShadow 10,
		/// Left returns 110 and Right returns 590; both return 0 before SetMainWindow.
		/// </summary>
		public double Left
		{
			get
			{
				if (_mainWindow == null) return 0;
				return _mainWindow.Left + _mainWindow.DeltaShadow;
			}
		}

		public double Right
		{
			get
			{
				if (_mainWindow == null) return 0;
				return _mainWindow.Left + _mainWindow.ActualWidth - _mainWindow.DeltaShadow;
			}
		}

		internal void CloseFileAlertForm()
		{
			_mainWindow.CloseFileAlertForm();
			// Raised after the alert form has already been closed.
			if (OnAlertClosed != null)
				OnAlertClosed(this, null);
		}

		internal void ShowFileAlertForm(string[] files)
		{
			_mainWindow.ShowFileAlertForm(files);
		}

		private static string GetCorrectIsoCode(string code)
		{
			// Exact, case-sensitive matches that expand these bare codes to specific culture
			// names; any other code, including "ZH", is returned unchanged.
			if (code == "zh") return "zh-CN";
			if (code == "pt") return "pt-BR";
			if (code == "sr") return "sr-Latn-CS";
			if (code == "bs") return "bs-Latn-BA";
			return code;
		}

		internal void ShowCollectionDataForm()
		{
			_mainWindow.ShowCollectionDataForm();
			// Subscribers are notified after the main window has already switched forms; the same
			// order applies when hiding.
			if (ShowingCollectionDataForm != null)
				ShowingCollectionDataForm(this, null);
		}

		internal void HideCollectionDataForm()
		{
			_mainWindow.HideCollectionDataForm();
			if (HidingCollectionDataForm != null)
				HidingCollectionDataForm(this, null);
		}
		#endregion Methods
	}
}
