/*
 * Code-behind for the file list view; it binds to the shared FileListFormVM and handles reordering
 * by drag, dropping files from outside, and two kinds of popups. Reordering removes the dragged
 * file from FilesController when dragging starts and inserts it after the target item when
 * dragging finishes, while _isDraggingStarted suppresses the preview popup. A drop splits the
 * dropped paths into accepted and rejected, shows an alert with the rejected ones, and adds the
 * accepted files only when AppVM raises OnAlertClosed. Hovering a video thumbnail opens the shared
 * TapePopup next to its list item. The subtitle button builds a new popup on each click and
 * remembers its button and file so the popup can be shown again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Sytemex.Converter.UI.Model;
using Sytemex.Converter.UI.ViewModel;
using System.Linq;
using Sytemex.Converter.UI.Utils;
using System.Windows;
using Sytemex.Converter.UI.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Mouse = System.Windows.Input.Mouse;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Linq.Expressions;

namespace Sytemex.Converter.UI
{
    /// <summary>
    /// Класс реализует View формы FileListForm
    /// "Логику" формы смотреть в классе FileListFormVM
    /// </summary>
    public partial class FileListForm : UserControl
    {
        /// <summary>
        /// The shared view model instance, also set as this control's DataContext.
        /// </summary>
        private FileListFormVM _viewModel;
        /// <summary>
        /// Created on DragEnter; when it is set, ListFiles_Drop tells lstFiles the drop happened.
        /// </summary>
        private FilePreviewAdorner _adorner;
        /// <summary>
        /// File taken out of FilesController between the start and the finish of a reorder drag.
        /// </summary>
        private FileForConvert _draggedItem;
        /// <summary>
        /// True during a reorder drag; VideoFileImage_MouseEnter reads it through IsDragging to
        /// skip the popup.
        /// </summary>
        private bool _isDraggingStarted = false;
        /// <summary>
        /// Button and file of the last subtitle popup; PopupForm_Closed and the parameterless
        /// ShowSubtitlePopup read them, so the private overload must have run first.
        /// </summary>
        private ToggleButton _lastBtn;
        private FileForConvert _lastFileForConvert;
        private Popup _popupForm;
        /// <summary>
        /// Blocks a second opening while the popup is being positioned; cleared after opening or on
        /// error.
        /// </summary>
        private bool _popupIsLoading=false;
        private Image _popupImage;
        /// <summary>
        /// Accepted paths from the last drop, held until the alert closes.
        /// </summary>
        private string[] _droppedFiles;

        public FileListForm()
        {
            InitializeComponent();
            this._viewModel = FileListFormVM.Instance;
            // TapePopup is the single reused preview popup.
            this._popupForm = TapePopup;
            this.DataContext = this._viewModel;

            // Reorder events from the list control drive the remove-and-insert sequence below.
            lstFiles.StartedDragging += ListFiles_StartedDragging;
            lstFiles.FinishedDragging += ListFiles_FinishedDragging;
            // Drop handling finishes in Instance_OnAlertClosed, which this event triggers.
            AppVM.Instance.OnAlertClosed += Instance_OnAlertClosed;
        }

        #region List content drag and drop

        private void ListFiles_FinishedDragging(object sender, FinishedDraggingEventArgs e)
        {
            // A null or non-file AfterItem becomes null here and is passed to InsertFile as it is.
            FileForConvert afterItem = e.AfterItem as FileForConvert;

            FilesController.Instance.InsertFile(this._draggedItem, afterItem);

            // Both are reset so the next hover can open the preview popup again.
            this._draggedItem = null;
            this._isDraggingStarted = false;

        }

        private void ListFiles_StartedDragging(object sender, StartedDraggingEventArgs e)
        {
            // Items that are not FileForConvert are ignored: nothing is removed and the dragging
            // flag stays false.
            if (e.DraggingItem as FileForConvert == null)
                return;

            _isDraggingStarted = true;
            this._draggedItem = e.DraggingItem as FileForConvert;
            // Removed now and put back by ListFiles_FinishedDragging at the drop position.
            FilesController.Instance.RemoveFile(this._draggedItem);
        }
        #endregion

        /// <summary>
        /// Перерисовываем (заново рассчитываем максимальное количество элементов для списка)
        /// </summary>
        /// <param name="sizeInfo"></param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Stores the new height in a static on FilesController, truncated to int, so 412.7
            // becomes 412.
            FilesController.HightFileListWorkArea = (int)sizeInfo.NewSize.Height;

        }

        #region Files Image Popup

        /*событие закрытия всплывающей формы */
        private void PopupForm_Closed(object sender, EventArgs e)
        {
            //Восстанавливается состояние кнопки согласно свойству SelFileForConvert.IsContentSubtitle
            _lastBtn.IsChecked = _lastFileForConvert.IsContentSubtitle;
        }

        #region Popup

        /// <summary>
        /// Opens the preview only when the main window is visible, no reorder drag is running,
        /// Config.IsAudio is false, and the sender is an Image bound to a FileForConvert.
        /// </summary>
        private void VideoFileImage_MouseEnter(object sender, MouseEventArgs e)
        {

            //Выходим если форма скрыта
            if (!AppVM.Instance.MainFormIsVisible) return;

            //Если форма в режиме перетаскивания файла, то тоже выходим
            if (IsDragging()) return;

            if (Config.IsAudio) return;

            Image image = sender as Image;

            //Если здесь null - что-то пошло не так
            if (image == null)
                return;

            // The is check rejects both null and any other data type.
            if (image.DataContext == null || !(image.DataContext is FileForConvert))
                return;

            FileForConvert fileForConvert = image.DataContext as FileForConvert;


            _popupImage = image;

            Logger.Instance.WriteInfo(string.Format("Mouse enter. {0}", fileForConvert.FileInfo.FullName));
            //Выводим на экран popup форму с доп. возможностями  
            ShowImageVideoFilePopup(image, fileForConvert);
          

        }

        /// <summary>
        /// Показ выпадающей формы с возможностями выбора видеофрейма и т.п.
        /// </summary>
        private void ShowImageVideoFilePopup(Image videoFrameImage, FileForConvert fileForConvert)
        {

            try
            {
                //Если в данный момент Popup в процессе загрузки - выходим
                if (_popupIsLoading) return;
                // A new opening happens only when the popup is closed or not visible; if it is
                // already open and visible, hovering another thumbnail does nothing.
                if (!this._popupForm.IsOpen || this._popupForm.Visibility != Visibility.Visible)
                {
                    //пытаемся закрыть popup если он еще не закрыт
                    _popupForm.IsOpen = false;

                    //Выставляем признак, указывающий что тапе-форма еще не до конца загружена
                    _popupIsLoading = true;
                    //Координтата изображения относительно окна
                    Logger.Instance.WriteInfo("ShowImageVideoFilePopup()", "Popup is opening");
                    // The parent Border, if there is one, is used only to log its screen position.
                    Border border = videoFrameImage.Parent as Border;
                    Point imageScreenPostion =
                       videoFrameImage.PointToScreen(new Point(0d, 0d));


                    bool bordersExist = false;
                    Point borderScreenPos = new Point(0.0, 0.0);
                    if (border != null)
                    {
                        bordersExist = true;
                        borderScreenPos = border.PointToScreen(new Point(0.0, 0.0));
                    }

                    Logger.Instance.WriteInfo("ShowImageVideoFilePopup()", "Image position on the screen: " + imageScreenPostion.ToString());
                    if (bordersExist)
                        Logger.Instance.WriteInfo("ShowImageVideoFilePopup()", "Border image position on the screen: " + borderScreenPos.ToString());

                    Logger.Instance.WriteInfo("ShowImageVideoFilePopup()", "Form left coordinate: " + AppVM.Instance.Left.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    //Определеям координаты самой формы в окне
                    UIElement listBoxItem = lstFiles.ItemContainerGenerator.ContainerFromItem( fileForConvert ) as UIElement;
                    // ContainerFromItem gives null when the item has no generated container; the
                    // exception that follows is caught below, which also resets _popupIsLoading.
                    Point itemScreenPos = listBoxItem.PointToScreen(new Point(0.0, 0.0));
                    Logger.Instance.WriteInfo("ShowImageVideoFilePopup()", "Element position: {0} x {1}", itemScreenPos.X, itemScreenPos.Y);

                    //Задаем родительский элемент, относительно которого выставляем координаты popup формы

                    this._popupForm.Placement = PlacementMode.Relative;
                    // With relative placement the offsets are measured from the list item's
                    // top-left corner, so the popup sits 25 units above the item.
                    this._popupForm.PlacementTarget = listBoxItem;
                    this._popupForm.VerticalOffset = -25;
                    // In right-to-left layout HorizontalOffset is not recalculated and keeps its
                    // earlier value.
                    this._popupForm.FlowDirection = AppVM.FlowDirection; 

                    //Определяем смещение по горизонтали (слева направо)...
                    if (_popupForm.FlowDirection == FlowDirection.LeftToRight)
                        this._popupForm.HorizontalOffset = CalculatePopupHorizontalOffset(AppVM.Instance.Left ,
                            //Смещение начала ListBoxItem формы (не image!) относительно Windows формы
                            itemScreenPos.X);
                    // Each opening gets a new ImageTypeVideoFormVM for the hovered file.
                    this._popupForm.DataContext = new ImageTypeVideoFormVM(fileForConvert);
                    this._popupForm.IsOpen = true;
                    Logger.Instance.WriteInfo("ShowImageVideoFilePopup()", "Popup is opened");
                    // After this, leaving the popup's main border closes it; TapePopupForm_Closed
                    // detaches that handler again.
                    _popupIsLoading = false ;

                    //Добавляем событие отслеживания выхода за пределы выпадающей формы
                    TypePopupMainBorder.MouseLeave += TapeImagesVideoForm_MouseLeave;
                }

            }
            catch (Exception ex)
            {
                // Reset so that the next hover can try again.
                _popupIsLoading = false;
                Logger.Instance.WriteError("ShowImageVideoFilePopup()", "Error while forming and starting popup", ex);
            }
        }

        private double CalculatePopupHorizontalOffset(double windowLocationX, double listBoxItemLocationX)
        {
            // Window left minus the item's screen X; with the window at 100 and the item at 340
            // this gives -240, which puts the popup's left edge at the window's left edge.
            return windowLocationX - listBoxItemLocationX;
        }

        private bool IsDragging( )
        {
            return _isDraggingStarted;
        }

        private void TapePopupForm_Closed(object sender, EventArgs e)
        {
            // Detaching on close keeps repeated openings from adding the handler more than once.
            TypePopupMainBorder.MouseLeave -= TapeImagesVideoForm_MouseLeave;
        }

        private void TapePopupForm_Opened(object sender, EventArgs e)
        {
            Popup popup = sender as Popup;
            if ( popup == null)
            {
                
                
                return;
            }

            try
            {
                bool closePopup=false;
                Logger.Instance.WriteInfo("ShowImageVideoFilePopup.Opened()");
                Logger.Instance.WriteInfo("ShowImageVideoFilePopup.Opened() " + popup.HorizontalOffset + "x" + popup.VerticalOffset);
                //Получить координаты экрана верхнего конца границы tape-popup формы
                Point borderScreenPoint = TypePopupMainBorder.PointToScreen(new Point(0.0, 0.0));
                Logger.Instance.WriteInfo("ShowImageVideoFilePopup.Opened() " + borderScreenPoint);


                // If the main window was hidden while the popup opened, it is closed again
                // straight away.
                if (!AppVM.Instance.MainFormIsVisible)
                {
                    Logger.Instance.WriteInfo("ShowImageVideoFilePopup.Opened() MainForm invisible");
                    closePopup = true;

                }


                if (closePopup)
                {
                    ClosePopup(popup);
                    
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteError("_popupForm_Opened()", "Error ", ex);
            }
        }
 

        private void ClosePopup(Popup popup)
        {
            if ( popup == null)
            {
                return;
            }
            // The handler is detached before closing, and the popup is closed only if its
            // Visibility is Visible.
            TypePopupMainBorder.MouseLeave -= TapeImagesVideoForm_MouseLeave;
            if (popup != null && popup.Visibility == Visibility.Visible) 
                popup.IsOpen = false;


        }

        /// <summary>
        /// Закрытие выпадающей формы при выходе указателя мыши за её пределы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TapeImagesVideoForm_MouseLeave(object sender, MouseEventArgs e)
        {
            // Any mouse leave from the border closes the preview.
            _popupForm.IsOpen = false;
        }

        #endregion
        #endregion

        private void btnSubtitle_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton btnSubtitle = sender as ToggleButton;
            if (btnSubtitle == null)
                return;
            // CommandParameter must be the row's ListBoxItem, and its DataContext must be a
            // FileForConvert; anything else is ignored.
            if (btnSubtitle.CommandParameter == null || !(btnSubtitle.CommandParameter is ListBoxItem))
                return;
            ListBoxItem listBoxItem = btnSubtitle.CommandParameter as ListBoxItem;
            object dataContext = listBoxItem.DataContext;

            if (dataContext == null || !(dataContext is FileForConvert))
                return;

            FileForConvert fileForConvert = dataContext as FileForConvert;

            // The click has already toggled IsChecked; it is set back to the file's subtitle state
            // so the button shows the data, not the click.
            btnSubtitle.IsChecked = fileForConvert.IsContentSubtitle;

            ShowSubtitlePopup(btnSubtitle, fileForConvert);
        }

        //метод показа формы субтитров
        private void ShowSubtitlePopup(ToggleButton btn, FileForConvert fileForConvert)
        {
            _lastBtn = btn;
            _lastFileForConvert = fileForConvert;

            // A new Popup on every call; StaysOpen false closes it on an outside click, which
            // fires PopupForm_Closed and resyncs the button.
            Popup popup = new Popup();
            popup.Child = new SubtitleForm( fileForConvert, this);
            popup.StaysOpen = false;
            popup.AllowsTransparency = true;
            popup.PlacementTarget = btn;
            popup.Placement = PlacementMode.Bottom;
            // The popup is shown 4 units below the button and moved 336 units to the left.
            popup.VerticalOffset = 4;
            popup.HorizontalOffset = -336;
            popup.Closed += PopupForm_Closed;
            popup.IsOpen = true;
        }
        //метод вызова метода ShowSubtitlePopup() из класса SubtitleFormVM
        internal void ShowSubtitlePopup()
        {
            // Uses the stored button and file; before any subtitle popup has been shown both are
            // null.
            ShowSubtitlePopup(_lastBtn, _lastFileForConvert);
        }

        //Перетаскивание НАД lstFiles
        private void ListFiles_Drop(object sender, DragEventArgs e)
        {
            string[] dragEventFiles = Helpers.GetMultipleFilenameByDragEvent(e);
            // dragEventFiles holds every dropped path; BuildFileListFromDrop returns the accepted
            // ones.
            _droppedFiles = Helpers.BuildFileListFromDrop(dragEventFiles);

            // Rejected paths are those not in the accepted set: if a.mp4 and b.txt are dropped and
            // only a.mp4 is accepted, the alert lists b.txt.
            string[] exceptFiles = dragEventFiles.Except(_droppedFiles).ToArray();

            // The accepted files are not added here; Instance_OnAlertClosed adds them once AppVM
            // reports that the alert has closed.
            AppVM.Instance.ShowFileAlertForm(exceptFiles);
            if (_adorner != null)
                lstFiles.Dropped();

            // Reset here and in DragLeave after being set in DragEnter.
            FilesController.IsDragFilesEnabled = false;
        }

        /// <summary>
        /// Получить из модели объект, потянув за который была осуществлено перетаскивание
        /// </summary>
        /// <param name="source"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        private static object GetDataFromListBox(ListBox source, Point point)
        {
            // Walks up the visual tree from the hit element until the generator maps an element to
            // an item; returns null when the hit test misses, the walk reaches the ListBox itself,
            // or the parents run out.
            UIElement element = source.InputHitTest(point) as UIElement;
            if (element != null)
            {
                object data = DependencyProperty.UnsetValue;
                while (data == DependencyProperty.UnsetValue)
                {
                    if (element != null)
                    {
                        data = source.ItemContainerGenerator.ItemFromContainer(element);

                        if (data == DependencyProperty.UnsetValue)
                        {
                            element = VisualTreeHelper.GetParent(element) as UIElement;
                        }
                        // Reaching the ListBox means the point was not over any item.
                        if (element == source)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }

                if (data != DependencyProperty.UnsetValue)
                {
                    return data;
                }
            }

            return null;
        }

        private void ListFiles_DragEnter(object sender, DragEventArgs e)
        {
            // Only one file name from the drag feeds the preview adorner.
            string fileName = Helpers.GetSignleFilenameByDragEvent(e);

            this._adorner = new FilePreviewAdorner(this.lstFiles, fileName);

            lstFiles.ForceDragging = true;
            lstFiles.ForceDrag = this._adorner;
            // Placed on the list's adorner layer so the preview is drawn over the items.
            lstFiles.AdornerLayer.Add(this._adorner);
            // Stays true for the whole external drag.
            FilesController.IsDragFilesEnabled = true;
          
        }

        private void ListFiles_DragLeave(object sender, DragEventArgs e)
        {
            // Leaving the list ends the forced drag and drops the adorner reference.
            lstFiles.Dropped();
            lstFiles.ForceDragging = false;
            lstFiles.ForceDrag = null;
            FilesController.IsDragFilesEnabled = false;
     
           

        }

        void Instance_OnAlertClosed(object sender, EventArgs e)
        {
            // Adds files only when there are accepted ones, then swaps in an empty array so a
            // later alert close does not add them twice.
            if(_droppedFiles != null && _droppedFiles.Length > 0)
                FilesController.AddFiles(false, _droppedFiles);

            _droppedFiles = new string[] { };
        }

        private void VideoFileImage_MouseMove(object sender, MouseEventArgs e)
        {
            //Проверки
            if (_popupForm == null) return;
            //повторно вызывается popup если он открыт
            if (_popupForm.IsOpen)
            { //если окно открыто
       
                // Reopens only when the popup is open but not visible and not in the middle of
                // loading.
                if (_popupForm.Visibility != Visibility.Visible && !_popupIsLoading)
                {
                    //для перерасчета положения закрывается окно и открывается снова
                    _popupForm.IsOpen = false;
                    _popupForm.IsOpen = true;
                }
            } 
            Logger.Instance.WriteInfo("Mouse move.");

        }

        /// <summary>
        /// Обработчик поворота колеса в ListBox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Passes the wheel event on to the scroll viewer.
            scrollVeiwerDevices.MouseWheel();
        }



        private void TextBox_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter moves focus to the file list, and the key is marked handled so it goes no
            // further.
            if (e.Key == Key.Return)
            {
                lstFiles.Focus();
                e.Handled = true;
            }
        }
    }
}
