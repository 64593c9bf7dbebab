using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Sytemex.Converter.UI.Controls
{
    /// <summary>
    /// Outer scroll viewer of the file list. The list inside takes the wheel for itself, so wheel
    /// handlers of the form forward it here through MouseWheel().
    /// </summary>
    public class ScrollViewerWithSetOffset : ScrollViewer
    {
        /// <summary>
        /// Height of one list row, scrolled per wheel notch.
        /// </summary>
        private const double RowHeight = 70;
        private static MouseWheelEventArgs _currentWheel;

        static ScrollViewerWithSetOffset()
        {
            // A window's class handler runs before any handler inside it, so the wheel event being
            // routed is known when a form handler calls MouseWheel().
            EventManager.RegisterClassHandler(typeof(Window), PreviewMouseWheelEvent,
                new MouseWheelEventHandler((sender, e) => _currentWheel = e), true);
        }

        /// <summary>
        /// Scrolls by the wheel event being routed and marks it handled, so it scrolls only once.
        /// </summary>
        public new void MouseWheel()
        {
            if (_currentWheel == null || _currentWheel.Handled)
                return;

            ScrollToVerticalOffset(VerticalOffset - _currentWheel.Delta / (double)Mouse.MouseWheelDeltaForOneLine * RowHeight);
            _currentWheel.Handled = true;
        }
    }
}
