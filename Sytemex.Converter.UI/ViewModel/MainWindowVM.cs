/*
 * Backs the main window's bindings. It provides a maximize toggle that fits only the window's top
 * and height to the current screen's working area and later restores them. It also controls the
 * visibility of the maximize button and its hover shadow, swaps the "like" image on hover, and
 * exposes commands that add files, clear the list or open links. Most setters notify only on a
 * real change, but MaximizeButtonStyle always notifies. Showing the start form restores the normal
 * size and collapses the maximize button, while the work or convert form shows it again.
 */
#region Using directives

using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using Sytemex.Converter.UI.Model;
using Sytemex.Converter.UI.Utils;

#endregion

namespace Sytemex.Converter.UI.ViewModel
{
    internal class MainWindowVM : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Static, so each new instance's constructor overwrites the styles for all instances.
        /// </summary>
        private static Style _maximizeButtonStyleDefault;
        private static Style _maximizeButtonStyleMaxed;
        private static BitmapImage _likeFacebookImageNormal;
        private static BitmapImage _likeFacebookImageOver;

        private MainWindow _mainWindow;
        private double _windowHeight;
        private Style _maximizeButtonStyle;
        private BitmapImage _likeFacebookImageCurrent;

        private readonly int _deltaShadow = 15;
        private readonly int _winMinHeight = 650;
        private bool _isMaximaze = false;
        /// <summary>
        /// Saved by SetMaxSizeWindow and restored by SetNormalSizeWindow. The restore runs only
        /// after a save, because only SetMaxSizeWindow sets _isMaximaze.
        /// </summary>
        private double _topNormal = 0.0;
        private double _heightNormal = 0.0;
        private Visibility _sizeWindowButtonVisibility = Visibility.Visible;
        private Visibility _sizeWindowButtonShadowVisibility = Visibility.Hidden;

        #endregion

        #region Properties

        private int WinMinHeightConstant
        {
            // 650 + 15 * 2 = 680. This is used as the starting height and as the height after
            // ResetState.
            get { return _winMinHeight + _deltaShadow * 2; }
        }

        internal int MinHeight
        {
            get { return WinMinHeightConstant; }
        }

        public double WindowHeight
        {
            get { return _windowHeight; }
            internal set
            {
                if (_windowHeight == value) return;
                _windowHeight = value;
                OnPropertyChanged ("WindowHeight");
            }
        }

        public Visibility SizeWindowButtonVisibility
        {
            // Reports Hidden while maximized, whatever the field holds. That is why
            // BtnMaximazeExecute raises this notification itself.
            get { return _isMaximaze ? Visibility.Hidden : _sizeWindowButtonVisibility; }
            private set
            {
                if (_sizeWindowButtonVisibility == value) return;
                _sizeWindowButtonVisibility = value;
                OnPropertyChanged ("SizeWindowButtonVisibility");
                // IsEnableMaximazeButton reads the same field, so it is notified here too.
                OnPropertyChanged ("IsEnableMaximazeButton");
                // Hiding or collapsing the button also collapses its shadow, which the shadow
                // setter accepts because the value is not Visible.
                if (value != Visibility.Visible)
                    SizeWindowButtonShadowVisibility = Visibility.Collapsed;
            }
        }

        public bool IsEnableMaximazeButton
        {
            // Reads the field, not the property, so the button stays enabled while maximized even
            // though it reports Hidden.
            get { return _sizeWindowButtonVisibility == Visibility.Visible; }
        }

        public Visibility SizeWindowButtonShadowVisibility
        {
            get { return _sizeWindowButtonShadowVisibility; }
            private set
            {
                if (_sizeWindowButtonShadowVisibility == value) return;
                // Visible is refused unless the button itself reports Visible, so hovering while
                // maximized or on the start form shows no shadow.
                if (value == Visibility.Visible && SizeWindowButtonVisibility != Visibility.Visible) return;
                _sizeWindowButtonShadowVisibility = value;
                OnPropertyChanged ("SizeWindowButtonShadowVisibility");
            }
        }

        public static FlowDirection FlowDirection
        {
            get { return AppVM.FlowDirection; }
        }

        public static XmlLanguage CurrentLanguage
        {
            // Built from the current UI culture's IETF tag, for example "de-DE", so language-aware
            // formatting in bindings follows that culture.
            get { return XmlLanguage.GetLanguage (Thread.CurrentThread.CurrentUICulture.IetfLanguageTag); }
        }

        public Style MaximizeButtonStyle
        {
            get { return _maximizeButtonStyle; }
            set
            {
                _maximizeButtonStyle = value;
                OnPropertyChanged ("MaximizeButtonStyle");
            }
        }

        public BitmapImage LikeFacebookImage
        {
            get
            {
                // The first read loads both static images and starts with the normal one.
                if (_likeFacebookImageCurrent == null)
                {
                    SetLikeImage ();
                    _likeFacebookImageCurrent = _likeFacebookImageNormal;
                }
                return _likeFacebookImageCurrent;
            }
            set
            {
                // Compared by reference, so switching between the two cached images notifies,
                // while a repeated hover does not.
                if (ReferenceEquals (_likeFacebookImageCurrent, value)) return;
                _likeFacebookImageCurrent = value;
                OnPropertyChanged ("LikeFacebookImage");
            }
        }

        #endregion

        #region Constructor

        public MainWindowVM (MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            _windowHeight = WinMinHeightConstant;
            // FindResource throws if a key is missing, and "as Style" yields null if a resource
            // isn't a Style.
            _maximizeButtonStyleDefault = _mainWindow.FindResource ("MaximizeButton") as Style;
            _maximizeButtonStyleMaxed = _mainWindow.FindResource ("MaximizeMaxedButton") as Style;
            MaximizeButtonStyle = _maximizeButtonStyleDefault;
        }

        #endregion

        #region Commands

        public ICommand ClearListCommand
        {
            get { return Commands.GetOrCreateCommand<ICommand> (() => ClearListCommand, ClearList); }
        }

        public ICommand AddFileCommand
        {
            get { return Commands.GetOrCreateCommand<ICommand> (() => AddFileCommand, AddFile); }
        }

        public ICommand GetThemeCommand
        {
            get { return Commands.GetOrCreateCommand (() => GetThemeCommand, GetThemeClick); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Restores the normal size first, which acts only when maximized, and then forces 680, so
        /// a larger saved height isn't kept.
        /// </summary>
        internal void ResetState ()
        {
            SetNormalSizeWindow ();
            WindowHeight = WinMinHeightConstant;
            LikeFacebookImage = _likeFacebookImageNormal;
        }

        internal void SizeWindowButtonMouseEnter ()
        {
            SizeWindowButtonShadowVisibility = Visibility.Visible;
        }

        internal void SizeWindowButtonMouseLeave ()
        {
            SizeWindowButtonShadowVisibility = Visibility.Hidden;
        }

        internal void SetStartForm ()
        {
            ResetState ();
            // Collapsing the button also collapses its shadow through the property setter.
            SizeWindowButtonVisibility = Visibility.Collapsed;
        }

        internal void SetWorkOrConvertForm ()
        {
            SizeWindowButtonVisibility = Visibility.Visible;
        }

        private System.Drawing.Rectangle GetCurrentScreenWorkingArea ()
        {
            // Picks the screen holding the largest part of the window, so maximizing fits the
            // monitor the window is on.
            System.Windows.Forms.Screen screen =
                System.Windows.Forms.Screen.FromHandle (new WindowInteropHelper (_mainWindow).Handle);
            return screen.WorkingArea;
        }

        internal static void LinkToSiteExecuted (Uri uri)
        {
            Helpers.StartUri (uri);
        }

        /// <summary>
        /// Takes the context menu as its parameter so it can close it before the file dialog opens.
        /// </summary>
        private void AddFile (object contextMenu)
        {
            CloseContextMenu (contextMenu);
            FilesController.AddFilesByDialog (false);
        }

        private static void CloseContextMenu (object contextMenu)
        {
            ContextMenu menu = contextMenu as ContextMenu;
            if (menu != null)
                menu.IsOpen = false;
        }

        /// <summary>
        /// Empties the file list and then returns the application to the start form.
        /// </summary>
        private void ClearList (object contextMenu)
        {
            CloseContextMenu (contextMenu);
            FilesController.Instance.ClearCollection ();
            AppVM.Instance.ShowStartForm ();
        }

        internal void BtnMaximazeExecute ()
        {
            // Both branches return early if the state already matches, so the toggle only ever
            // flips _isMaximaze once.
            if (_isMaximaze)
                SetNormalSizeWindow ();
            else
                SetMaxSizeWindow ();
            OnPropertyChanged ("SizeWindowButtonVisibility");
        }

        private void SetNormalSizeWindow ()
        {
            // Returns early if not maximized, so the saved top and height are only applied after a
            // real maximize.
            if (!_isMaximaze) return;
            _isMaximaze = false;
            _mainWindow.Top = _topNormal;
            WindowHeight = _heightNormal;
            MaximizeButtonStyle = _maximizeButtonStyleDefault;
        }

        private void SetMaxSizeWindow ()
        {
            if (_isMaximaze) return;
            _isMaximaze = true;
            _topNormal = _mainWindow.Top;
            _heightNormal = WindowHeight;
            // Shifted up by the shadow width and made taller by both margins, so the visible area
            // fills the screen's working area (taskbar excluded). The working area is in pixels,
            // the window in device-independent units.
            System.Drawing.Rectangle workingArea = GetCurrentScreenWorkingArea ();
            // M22 is the vertical scale from device pixels to device-independent units. At 150%
            // scaling it is about 0.667, so a 1040-pixel-high working area gives about 693.3 + 30
            // = 723.3 in height, and a top of 0 gives -15.
            double fromDevice = PresentationSource.FromVisual (_mainWindow).CompositionTarget.TransformFromDevice.M22;
            _mainWindow.Top = workingArea.Top * fromDevice - _deltaShadow;
            WindowHeight = workingArea.Height * fromDevice + 2 * _deltaShadow;
            MaximizeButtonStyle = _maximizeButtonStyleMaxed;
        }

        /// <summary>
        /// Both images are loaded from absolute URIs kept in resources and stored in static fields,
        /// so every instance shares them.
        /// </summary>
        private static void SetLikeImage ()
        {
            _likeFacebookImageNormal = new BitmapImage ();
            _likeFacebookImageNormal.BeginInit ();
            _likeFacebookImageNormal.UriSource = new Uri (Properties.Resources.ButtonLikeNormal, UriKind.Absolute);
            _likeFacebookImageNormal.EndInit ();

            _likeFacebookImageOver = new BitmapImage ();
            _likeFacebookImageOver.BeginInit ();
            _likeFacebookImageOver.UriSource = new Uri (Properties.Resources.ButtonLikeOver, UriKind.Absolute);
            _likeFacebookImageOver.EndInit ();
        }

        internal void ButtonLikeMouseEnter ()
        {
            LikeFacebookImage = _likeFacebookImageOver;
        }

        internal void ButtonLikeMouseLeave ()
        {
            LikeFacebookImage = _likeFacebookImageNormal;
        }

        internal static void ButtonLikeMouseLeftButtonDown ()
        {
            // The target address comes from resources and is opened through Helpers.StartUri.
            LinkToSiteExecuted (new Uri (Properties.Resources.ButtonLikeLink));
        }

        internal static void GetThemeClick ()
        {
            // The active language is inserted as a path segment into a fixed address, formatted
            // with invariant culture.
            string link = string.Format (CultureInfo.InvariantCulture, "http://converter.example/{0}/themes",
                                         Config.Instance.ActiveLanguage);
            LinkToSiteExecuted (new Uri (link));
        }

        #endregion
    }
}
