namespace Sytemex.Converter.UI {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Shapes;
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("CodeGenerator", "1.0.0.0")]
    public class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        private Sytemex.Converter.UI.ViewModel.MainWindowVM _mainWindowVM;
        
        private StartForm _startForm;
        
        private WorkForm _workForm;
        
        private ConvertForm _convertForm;
        
        private WaitItemsAddingForm _waitForm;
        
        private LanguageChangeConfirmationForm _languageChangedForm;
        
        private FileNotSupportedAlertForm _notSupportedAlertForm;
        
        private CollectionDataForm _collectionDataForm;
        
        private System.Windows.Controls.UserControl _previousForm;
        
        private OptionsForm _optionsForm;
        
        internal System.Windows.Controls.Border MainBorder;
        
        internal System.Windows.Controls.Primitives.ToggleButton btnSetting;
        
        internal System.Windows.Controls.Button btnMinimize;
        
        internal System.Windows.Controls.Button btnMaximize;
        
        internal System.Windows.Controls.Button btnExit;
        
        internal System.Windows.Controls.Grid WorkPanel;
        
        internal System.Windows.Controls.Primitives.ToggleButton btnReverseSizeWindow;
        
        internal System.Windows.Shapes.Rectangle SizeRectangle;
        
        internal System.Windows.Controls.Image ImgLikeFacebook;
        
        private bool _contentLoaded;

        internal readonly int DeltaShadow = 15;
        private bool _isWiden = false;
        private double _deltaY = 0;
        
        public MainWindow()
        {
            _mainWindowVM = new ViewModel.MainWindowVM(this);
            this.DataContext = _mainWindowVM;
            InitializeComponent();
            ViewModel.AppVM.Instance.SetMainWindow(this);
            _waitForm = new WaitItemsAddingForm();
            _languageChangedForm = new LanguageChangeConfirmationForm(this);

            btnReverseSizeWindow.MouseEnter += SizeWindowButton_MouseEnter;
            btnReverseSizeWindow.MouseLeave += SizeWindowButton_MouseLeave;
            Activated += MainWindow_Activated;

            SizeRectangle.MouseLeftButtonDown += SizeRectangle_MouseLeftButtonDown;
            SizeRectangle.MouseLeftButtonUp += SizeRectangle_MouseLeftButtonUp;
            SizeRectangle.MouseMove += SizeRectangle_MouseMove;
            SizeRectangle.MouseEnter += SizeRectangle_MouseEnter;
            SizeRectangle.MouseLeave += SizeRectangle_MouseLeave;
            SetStartForm();
            Utils.Logger.Instance.WriteInfo("MainWindow.ctor()", "Main window initialized.");
        }

        private void DownloadNewVersion()
        {
            Model.WebManager wm = ViewModel.AppVM.Instance.Web;
            var updateDialogResult = ShowUpdateDialog(wm.NewExeVersion.ToString(), this);
            if (updateDialogResult)
            {
                // Update confirmed
                if (!wm.DownloadNewVersion())
                    Utils.Logger.Instance.WriteError("Update", "Couldn't download new version. Exception: " + wm.LastException.Message);
				else
				{
                    Close_Executed(null, null);
					Process.Start(wm.DownloadLocation);
				}
			}
        }

        private void MainWindow_Activated(object sender, EventArgs e)
        {
            RefreshFocus();
        }

        private void SizeRectangle_MouseMove(object sender, MouseEventArgs e)
        {
            
            {
                if (_isWiden)
                {
                    SizeRectangle.CaptureMouse();
                    var mousePos = e.GetPosition(this);
                    var y = mousePos.Y;
                    
                    var yResult = y + _deltaY;
                    if (yResult >= _mainWindowVM.MinHeight)
                        _mainWindowVM.WindowHeight = yResult;
                    else
                        _mainWindowVM.WindowHeight = _mainWindowVM.MinHeight;
                }
            }
        }

        private void SizeRectangle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isWiden = false;
            SizeRectangle.ReleaseMouseCapture();
            _deltaY = 0d;
        }

        private void SizeRectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isWiden = true;
            var mousePos = e.GetPosition(this);
            _deltaY = this.Height - mousePos.Y;
        }

        private void SizeRectangle_MouseLeave(object sender, MouseEventArgs e)
        {
            _mainWindowVM.SizeWindowButtonMouseLeave();
            btnReverseSizeWindow.IsChecked = false;

        }

        private void SizeRectangle_MouseEnter(object sender, MouseEventArgs e)
        {
            _mainWindowVM.SizeWindowButtonMouseEnter();
            btnReverseSizeWindow.IsChecked = true;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            //if mouse on facebook like button
            if (e.OriginalSource is System.Windows.Controls.Image && ((System.Windows.Controls.Image)e.OriginalSource).Name == "ImgLikeFacebook")
            {
                e.Handled = true;
            }
            else if (!(this._mainWindowVM.SizeWindowButtonShadowVisibility == Visibility.Visible))
            {
                try
                {
                    this.DragMove();
                }
                catch (Exception ex)
                {
                    Utils.Logger.Instance.WriteError("MainWindow::OnMouseLeftButtonDown", "Drag move exception", ex);
                }

            }
            else             
                    e.Handled = false;
        }

        internal void SetStartForm()
        {
            try
            {
                if (_startForm == null)
                {
                    _startForm = new StartForm(this);
                    _startForm.Margin = new Thickness() { Bottom = 0, Left = 0, Right = 0, Top = 0 };
                }
                SetForm(_startForm);
                _mainWindowVM.SetStartForm();
            }
            catch (Exception ex)
            { Utils.Logger.Instance.WriteError("MainWindow.SetStartForm()", "Error while initializing start form", ex); }
        }

        private void SizeWindowButton_MouseLeave(object sender, MouseEventArgs e)
        {
            _mainWindowVM.SizeWindowButtonMouseLeave();
        }

        private void SizeWindowButton_MouseEnter(object sender, MouseEventArgs e)
        {
            _mainWindowVM.SizeWindowButtonMouseEnter();
        }

        private void LinkToSite_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.MainWindowVM.LinkToSiteExecuted(e.Parameter as Uri);
            e.Handled = true;
        }

        internal void SetWorkForm()
        {
            try
            {
                // check existing
                if (_workForm == null)
                {
                    _workForm = new WorkForm(this);
                    _workForm.Margin = new Thickness() { Bottom = 0, Left = 0, Right = 0, Top = 0 };
                }
                SetForm(_workForm);
                _workForm.Reset();
                _mainWindowVM.SetWorkOrConvertForm();
            }
            catch(Exception ex)
            { Utils.Logger.Instance.WriteError("MainWindow.SetWorkForm()", "Error while setting work form", ex); }
        }

        private void Minimize_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Maximize_Executed(object sender, ExecutedRoutedEventArgs e)
        {
   		     _mainWindowVM.BtnMaximazeExecute();
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
           ViewModel.AppVM.Instance.Exit();
        }

        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            if (_optionsForm == null)
                _optionsForm = new OptionsForm(this);
            if (WorkPanel.Children.Contains(_optionsForm))
                CloseOptionForm();
            else
                WorkPanel.Children.Add(_optionsForm);
        }

        internal void CloseOptionForm()
        {
            if (WorkPanel.Children.Contains(_optionsForm))
            {
                WorkPanel.Children.Remove(_optionsForm);
                btnSetting.IsChecked = false;
                if (Model.Config.Instance.HasChanged)
                {
                    WorkPanel.Children.Add(_languageChangedForm);
                    Model.Config.Instance.HasChanged = false;
                }
            }
        }

        internal void CloseLanguageChangeConfirmationForm()
        {
            if (WorkPanel.Children.Contains(_languageChangedForm))
            {
                WorkPanel.Children.Remove(_languageChangedForm);
                btnSetting.IsChecked = false;
            }
        }

        internal void SetWaitForm()
        {
            if (!WorkPanel.Children.Contains(_waitForm))
                WorkPanel.Children.Add(_waitForm);
        }

        internal void RemoveWaitForm()
        {
            if (WorkPanel.Children.Contains(_waitForm))
                WorkPanel.Children.Remove(_waitForm);
        }

        internal void SetConvertForm()
        {
            try
            {
                // check existing
                if (_convertForm == null)
                {
                    _convertForm = new ConvertForm();
                    _convertForm.Margin = new Thickness() { Bottom = 0, Left = 0, Right = 0, Top = 0 };
                }
                SetForm(_convertForm);
                _mainWindowVM.SetWorkOrConvertForm();
                _convertForm.StartConvert();
            }
            catch (Exception ex)
            {
                Utils.Logger.Instance.WriteError("MainWindow.SetConvertForm()", "Error while setting conversion form", ex);
            }
        }

        private void SetForm(UserControl form)
        {
            if(WorkPanel.Children.Count > 0)
                _previousForm = WorkPanel.Children[0] as UserControl;
            if (!(form is WorkForm) && WorkPanel.Children.Contains(_workForm))
            {
                WorkPanel.Children.Remove(_workForm);
                if (WorkPanel.Children.Contains(_collectionDataForm))
                    WorkPanel.Children.Remove(_collectionDataForm);
                _collectionDataForm = null;
            }
            if (!(form is StartForm) && WorkPanel.Children.Contains(_startForm))
                WorkPanel.Children.Remove(_startForm);
            if (!(form is ConvertForm) && WorkPanel.Children.Contains(_convertForm))
                WorkPanel.Children.Remove(_convertForm);
            if (!(form is WaitItemsAddingForm) && WorkPanel.Children.Contains(_waitForm))
                WorkPanel.Children.Remove(_waitForm);
            WorkPanel.Children.Add(form);
        }

        internal void RestorePreviousForm()
        {
            SetForm(_previousForm);
        }

        private void CheckUpdates(bool force)
        {
            Model.WebManager wm = ViewModel.AppVM.Instance.Web;

            Model.UpdateCheckStatus updateStatus = wm.CheckUpdates(force);
            Utils.Logger.Instance.WriteInfo("MainWindow.CheckUpdates() update status = " + updateStatus.ToString());

            //callback есть проблема с многопоточностью
            if (updateStatus == Model.UpdateCheckStatus.YourVersionIsOld)
                Application.Current.Dispatcher.Invoke(new Action(() => DownloadNewVersion()));
        }

        public static bool ShowUpdateDialog(string version, Window owner)
        {
            var win = new UpdateWindow();

            win.Version = version;
            win.Owner = owner;

            var ownerTitle = owner.Title;
            owner.Title = win.Title;

            var result = win.ShowDialog();

            owner.Title = ownerTitle;

            return result.GetValueOrDefault();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Show();

                //create chech Update thread
                if (Model.Config.Instance.CheckUpdates)
                    System.Threading.ThreadPool.QueueUserWorkItem(state => this.CheckUpdates(false));
            }
            catch (Exception ex)
            {
                Utils.Logger.Instance.WriteError("Window_Loaded", "Error while showing main window: ", ex);
                this.Close();
            }
        }

        private void Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            _mainWindowVM.ButtonLikeMouseEnter();
        }

        private void Button_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            _mainWindowVM.ButtonLikeMouseLeave();
            
        }

        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ViewModel.MainWindowVM.ButtonLikeMouseLeftButtonDown();
        }

        internal void RefreshFocus()
        {
            if (WorkPanel.Children.Count == 0)
                return;
            else
            {
                var lastIdx = WorkPanel.Children.Count - 1;
                var form = WorkPanel.Children[lastIdx] as WorkForm;
                if (form != null)
                    form.RefreshFocus();
            }
        }

        internal void CloseFileAlertForm()
        {
            if (WorkPanel.Children.Contains(_notSupportedAlertForm))
                WorkPanel.Children.Remove(_notSupportedAlertForm);
        }

        internal void ShowFileAlertForm(string[] files)
        {
            if (_notSupportedAlertForm == null)
                _notSupportedAlertForm = new FileNotSupportedAlertForm();
            _notSupportedAlertForm.SetFiles(files);
            if (!WorkPanel.Children.Contains(_notSupportedAlertForm))
            {
                WorkPanel.Children.Add(_notSupportedAlertForm);
                _notSupportedAlertForm.Shown();
            }
        }

        private void BtnGetTheme_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.MainWindowVM.GetThemeClick();
        }

        internal void ShowCollectionDataForm()
        {
            if (_collectionDataForm == null)
            {
                _collectionDataForm = new CollectionDataForm();
                this.WorkPanel.Children.Add(_collectionDataForm);
            }
            Utils.Helpers.ShowAnimation("AniShowCollectionDataForm", _collectionDataForm, this);
        }

        internal void HideCollectionDataForm()
        {
            if (_collectionDataForm == null)
                return;
            Utils.Helpers.ShowAnimation("AniHideCollectionDataForm", _collectionDataForm, this);
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/SytemexAudioConverterUI;component/mainwindow.xaml", System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            ((MainWindow)(target)).Loaded += new System.Windows.RoutedEventHandler(this.Window_Loaded);
            return;
            case 2:
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.Minimize_Executed);
            return;
            case 3:
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.Maximize_Executed);
            return;
            case 4:
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.Close_Executed);
            return;
            case 5:
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.LinkToSite_Executed);
            return;
            case 6:
            this.MainBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 7:
            this.btnSetting = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            this.btnSetting.Click += new System.Windows.RoutedEventHandler(this.btnSetting_Click);
            return;
            case 8:
            this.btnMinimize = ((System.Windows.Controls.Button)(target));
            return;
            case 9:
            this.btnMaximize = ((System.Windows.Controls.Button)(target));
            return;
            case 10:
            this.btnExit = ((System.Windows.Controls.Button)(target));
            return;
            case 11:
            this.WorkPanel = ((System.Windows.Controls.Grid)(target));
            return;
            case 12:
            this.btnReverseSizeWindow = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            return;
            case 13:
            this.SizeRectangle = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 14:
            ((System.Windows.Controls.Border)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.Button_MouseEnter);
            ((System.Windows.Controls.Border)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.Button_MouseLeave);
            ((System.Windows.Controls.Border)(target)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Border_MouseLeftButtonDown);
            return;
            case 15:
            this.ImgLikeFacebook = ((System.Windows.Controls.Image)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
