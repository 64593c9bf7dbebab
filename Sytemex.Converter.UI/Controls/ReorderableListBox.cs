/*
 * Extends a list box so users can reorder entries by dragging with the left mouse button, with
 * glow and preview adorners shown while a drag runs. A left press arms dragging, and the selection
 * change that follows records the picked item and builds its preview. The first mouse move adds
 * the adorners and raises StartedDragging, and the release removes them and raises
 * FinishedDragging with the item under the cursor. Handlers of these two events move the data. A
 * separate path, switched on by ForceDragging, shows a preview and a row glow while files are
 * dragged in from outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media;
using Sytemex.Converter.UI.Model;
using Sytemex.Converter.UI.ViewModel;

namespace Sytemex.Converter.UI.Controls
{
    /// <summary> 
    /// Public class that extended the standard list box to include drag and 
    /// drop reordering functionality. 
    /// </summary> 
    public sealed class ReorderableListBox : ListBox
    {
        #region Private Fields
        // End point of the drag operation 
        private Point _endPoint;

        // Has object been moved yet? 
        private bool _firstMove;

        // Has the drag operation started? 
        private bool _dragging;

        // Flag indicates whether an item is selected yet (on first click)
        private bool _dragItemSelected;

        // Adorner layer
        private AdornerLayer _adornerLayer;


        /// <summary>
        /// Preview of the dragged item, built anew for each drag in OnSelectionChanged and set back
        /// to null whenever the adorners are cleared.
        /// </summary>
        private DropPreviewAdorner _overlayElement;
        #endregion
        
        /// <summary>
        /// Index of the dragged item at the moment it was picked, so that handlers can tell where
        /// it came from.
        /// </summary>
        private int _originalItemIndex;

        #region Events
        /// <summary>
        /// Raised once per drag, on the first mouse move after an item was picked, with the
        /// selected item.
        /// </summary>
        public event EventHandler<StartedDraggingEventArgs> StartedDragging;
        /// <summary>
        /// Raised on release only if the mouse actually moved, so a plain click does not count as a
        /// reorder; it carries the data item under the release point, or null.
        /// </summary>
        public event EventHandler<FinishedDraggingEventArgs> FinishedDragging;


        #endregion

        #region Properties
        public int OriginalItemIndex
        {
            get { return _originalItemIndex; }
            set { _originalItemIndex = value; }
        }

        /// <summary>
        /// Looked up lazily because the adorner layer of an ancestor is only found once the control
        /// sits in a visual tree, and then cached.
        /// </summary>
        public AdornerLayer AdornerLayer
        {
            get 
            {
                if (_adornerLayer != null)
                    return _adornerLayer;

                _adornerLayer = AdornerLayer.GetAdornerLayer(this);
                return AdornerLayer;  
            }
        }

        /// <summary> 
        /// Gets whether dragging is in process. 
        /// </summary> 
        public bool IsDragging
        {
            get { return _dragging; }
            // The setter lets outside code cancel an armed drag before the selection change or the
            // first move.
            set { _dragging = value; }
        }

        /// <summary> 
        /// Gets the end point of the drag operation. 
        /// </summary> 
        public Point EndPoint
        {
            // Set by FinishDragging when a picked item is released; it keeps the previous value
            // after a click that picked nothing.
            get { return _endPoint; }
        }
        #endregion

        #region Methods
        /// <summary> 
        /// Raises the System.Windows.FrameworkElement.Initialized event. This method is 
        /// invoked whenever IsInitialized is set to true internally. 
        /// </summary> 
        /// <param name="e">The System.Windows.RoutedEventArgs that contains the event data.</param> 
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Preview events tunnel before the list box handles the click, so the left press arms
            // dragging before the clicked item becomes selected.
            this.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            this.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
            this.PreviewMouseRightButtonDown += ReorderableListBox_PreviewMouseRightButtonDown;
            this.SelectionChanged += OnSelectionChanged;
            this.DragOver += ReorderableListBox_DragOver;
            this.PreviewMouseMove += OnPreviewMouseMove;
            this.SourceUpdated += new EventHandler<DataTransferEventArgs>(ReorderableListBox_SourceUpdated);
            // One glow marks the hovered row during outside drags and the other marks the target
            // slot during internal reordering.
            _glowEffectAdorner = new GlowAdorner(this, 70);
            _glowIndicator = new GlowAdorner(this, 2);
            // Losing application focus can leave a drag unfinished, so any shown adorners are
            // taken down.
            AppVM.Instance.OnLostFocus += new EventHandler(Instance_OnLostFocus);
        }

        private void Instance_OnLostFocus(object sender, EventArgs e)
        {
            ClearAdorner();
        }
        private void ReorderableListBox_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            ClearAdorner();
        }

        #endregion

        #region Methods to stop dragging

        /// <summary>
        /// Called when the selection of the current object changes
        /// It's used to prepare the overlay for the currently dragged item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs only for the first selection change after a left press; later changes within
            // the same drag are ignored because _dragItemSelected is already set.
            if (_dragging && !_dragItemSelected)
            {
                if (this.SelectedIndex < 0)
                    return;
                //get selected object
                var item = (ListBoxItem)this.ItemContainerGenerator.ContainerFromIndex(this.SelectedIndex);
                // Empty entries cannot be dragged: dragging is disarmed and the selection is
                // cleared, and the selection changes this raises return at once since _dragging is
                // now false.
                if (!(item.DataContext as FileForConvert).IsNotEmpty)
                {
                    _dragging = false;
                    if(this.Items.Count > 0)
                        this.SelectedIndex = 0;
                    this.SelectedIndex = -1;
                    return;
                }
                _dragItemSelected = true;

                // Recorded before the move so handlers still know the start position after the
                // list changes.
                _originalItemIndex = this.SelectedIndex;
                if (item != null)
                {
                    // The top of the picked row in list box coordinates is where both adorners
                    // start.
                    var point = item.TranslatePoint(new Point(0, 0), this);

                    // Adorners left from an earlier drag are taken off the layer before the new
                    // preview replaces the old one.
                    this.RemoveAdorner(_overlayElement);
                    this.RemoveAdorner(_glowIndicator);
                    this._overlayElement = new DropPreviewAdorner(this, item);


                    _glowIndicator.TopOffset = point.Y;
                    _overlayElement.TopOffset = point.Y;
                    // The adorners are not shown yet; the first mouse move shows them, so a plain
                    // click never shows a preview.
                    _firstMove = true;
                }

            }
        }

        /// <summary> 
        /// Called on left mouse click to check whether to set drag
        /// on or off. 
        /// </summary>
        void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                _dragging = true;
        }

        void ReorderableListBox_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right press cancels an armed drag so a context click does not start a reorder.
            _dragging = false;
        }

        /// <summary> 
        /// Called on left mouse up to stop dragging
        /// </summary> 
        void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.FinishDragging(e.GetPosition(this));
        }

        /// <summary>
        /// Handled the end of the dragging, performs all necessary steps to finish the dragging process
        /// </summary>
        /// <param name="endpoint"></param>
        private void FinishDragging(Point endpoint)
        {
            // The adorners come off in every case, even when no item was picked, so none stay on
            // screen.
            this.RemoveAdorner(_glowIndicator);
            this.RemoveAdorner(_overlayElement);
            this._overlayElement = null;
            //Stop dragging if IsDragging is true, and reset indicator
            if (_dragging && _dragItemSelected)
            {
                _dragging = false;
                _dragItemSelected = false;
                _endPoint = endpoint;
                
                //if dragging started we raise event
                if (!_firstMove)
                    if (FinishedDragging != null)
                        FinishedDragging(this, new FinishedDraggingEventArgs(GetItemByPoint(this._endPoint)));
            }
        }

        /// <summary>
        /// Hit tests the point and walks up the visual tree until an element is a generated item
        /// container, then returns that container's data item; it returns null when the walk
        /// reaches the list box itself or runs out of parents, for example over empty space or the
        /// scroll bar.
        /// </summary>
        private object GetItemByPoint(Point point)
        {
            var item = this.InputHitTest(point) as UIElement;
            
            if (item != null)
            {
                object val = DependencyProperty.UnsetValue;
                while (val == DependencyProperty.UnsetValue)
                {
                    if (item != null)
                    {
                        val = this.ItemContainerGenerator.ItemFromContainer(item);
                        if (val == DependencyProperty.UnsetValue)
                        {
                            item = VisualTreeHelper.GetParent(item) as UIElement;
                        }

                        if (item == this) 
                        {
                            return null;
                        }
                    }
                    else
                        return null;
                }
  
                //check if item is the unset value
                if (val == DependencyProperty.UnsetValue)
                {
                    return null;
                }
                else
                {
                    return val;
                }
            }
            return null;
        }

        /// <summary> 
        /// Called when the mouse is moved detect drag operations and update 
        /// point where mouse is. 
        /// </summary>
        void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Only a press that armed dragging counts; a move with the button already up takes the
            // else branch.
            if (e.LeftButton == MouseButtonState.Pressed && _dragging)
            {
                //check that the overlay element has been added to the adorner
                if (_overlayElement != null)
                {
                    // On first move, show the adorners and tell that dragging has started
                    if (_firstMove)
                    {
                        AddAdorner(this._glowIndicator);
                        //add the overlay element after we know if the user dragged an object
                        AddAdorner(_overlayElement);

                        // Event to tell the underlying code that dragging has been started
                        if (StartedDragging != null)
                            StartedDragging(this, new StartedDraggingEventArgs(this.SelectedItem));

                        _firstMove = false;
                    }

                    var point = e.GetPosition(this);
                    // Rows are taken as 70 units high, so the row index is the floored quotient: a
                    // cursor at Y 155 gives row 2 and places the slot glow at 140.
                    double current = Math.Floor(point.Y / 70);
                    var item = GetItemByPoint(point) as FileForConvert;

                    // If the current item is not of type fileForConvert, no need to move the indicator
                    if (item != null)
                    {
                        var currentItem = this.ItemContainerGenerator.ContainerFromItem(item);
                        int location = this.ItemContainerGenerator.IndexFromContainer(currentItem);
                        // The slot glow moves only while the hovered item's index does not pass
                        // the count given by FilesController.
                        if (location <= FilesController.Instance.GetCountFiles())
                            this._glowIndicator.TopOffset = (current) * 70;
                    }

                    // The preview follows the cursor freely, while the slot glow snaps to row
                    // edges.
                    _overlayElement.TopOffset = point.Y;
                }
            }
            else if (_dragging)
            {
                // The button was released where no left up reached this control, so the drag is
                // finished at the current point.
                FinishDragging(e.GetPosition(this));
            }
        }

        public void ClearAdorner()
        {
            RemoveAdorner(this._glowIndicator);
            RemoveAdorner(_overlayElement);
            this._overlayElement = null;
        }


        #endregion
        #region Drag Preview Adorner
        /// <summary>
        /// The IsSet flag keeps an adorner from being added twice to the layer, since several paths
        /// try to show the same instance.
        /// </summary>
        private void AddAdorner(SimpleMovingAdorner adorner)
        {
            if (adorner != null && !adorner.IsSet)
            {
                AdornerLayer.Add(adorner);
                adorner.IsSet = true;
            }
        }
        /// <summary>
        /// Removes only adorners marked as added, so calling this repeatedly or with null does
        /// nothing.
        /// </summary>
        private void RemoveAdorner(SimpleMovingAdorner adorner)
        {
            if (adorner != null && adorner.IsSet)
            {
                this.AdornerLayer.Remove(adorner);
                adorner.IsSet = false;
                adorner = null;
            }
        }
        #endregion
        #region Drag from outside support
        private void ReorderableListBox_DragOver(object sender, DragEventArgs e)
        {
            //force drag preview glow adorner
            if (ForceDragging)
            {
                var point = e.GetPosition(this);             
                // Centres the outside preview on the cursor: at point (100, 200) with a 40 by 30
                // preview it sits at left 80 and top 185.
                this.ForceDrag.TopOffset = (point.Y) - (ForceDrag.RenderSize.Height / 2);
                this.ForceDrag.LeftOffset = (point.X) - (ForceDrag.RenderSize.Width / 2);

                var item = this.InputHitTest(point) as Border;
                // The glow shows only over a Border whose data is a non-empty FileForConvert;
                // anywhere else it is removed.
                if (item != null && item.DataContext is FileForConvert && (item.DataContext as FileForConvert).IsNotEmpty)
                {
                    var listBoxItem = this.ItemContainerGenerator.ContainerFromItem(item.DataContext) as ListBoxItem;
                    // The glow is rebuilt only when the hovered row changes, since DragOver fires
                    // repeatedly while the cursor stays over one row.
                    if (_currentGlowIndex != this.ItemContainerGenerator.IndexFromContainer(listBoxItem))
                    {
                        _currentGlowIndex = this.Items.IndexOf(listBoxItem);

                        var relativeItemPoint = this.TranslatePoint(point, listBoxItem);
                        // Subtracting the cursor's offset inside the row leaves the row's top
                        // edge, so the glow lines up with the row.
                        _glowEffectAdorner.TopOffset = point.Y - relativeItemPoint.Y;

                        this.RemoveGlowEffect();
                        // Removing before adding keeps the glow from being on the layer twice.
                        this.AddGlowEffect();
                    }

                }
                else
                {
                    this.RemoveGlowEffect();
                }
            }
        }
        /// <summary>
        /// Starts at -1 so the first hovered row always counts as a change.
        /// </summary>
        private int _currentGlowIndex = -1;
        // Glow effect that moves along in the itemslist
        private GlowAdorner _glowEffectAdorner;
        private GlowAdorner _glowIndicator;

        private void RemoveGlowEffect()
        {
            // Removes the glow only if the layer currently holds it, so it can be called on every
            // DragOver.
            if (this.AdornerLayer.GetAdorners(this).Contains(_glowEffectAdorner))
                this.AdornerLayer.Remove(_glowEffectAdorner);
        }
        private void AddGlowEffect()
        {
        	this.AdornerLayer.Add(_glowEffectAdorner);
        }
        #endregion

        #region preview drag
        /// <summary>
        /// Set by outside code to switch DragOver into showing ForceDrag and the row glow.
        /// </summary>
        public bool ForceDragging { get; set; }

        public FilePreviewAdorner ForceDrag { get; set; }

        /// <summary>
        /// Ends an outside drag by taking the preview and row glow off the layer.
        /// </summary>
        internal void Dropped()
        {
            this.AdornerLayer.Remove(ForceDrag);
            this.AdornerLayer.Remove(_glowEffectAdorner);

        }
        #endregion
    }
}
