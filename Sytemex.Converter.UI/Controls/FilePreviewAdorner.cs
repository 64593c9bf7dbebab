using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Sytemex.Converter.UI.Controls
{
    /// <summary>
    /// Preview of a file dragged in from outside: its name on a light plate, following the cursor.
    /// </summary>
    public class FilePreviewAdorner : SimpleMovingAdorner
    {
        public FilePreviewAdorner(UIElement adornedElement, string fileName)
            : base(adornedElement)
        {
            Border plate = new Border();
            plate.Background = Brushes.WhiteSmoke;
            plate.BorderBrush = Brushes.Gray;
            plate.BorderThickness = new Thickness(1);
            plate.Padding = new Thickness(6, 3, 6, 3);
            plate.Child = new TextBlock { Text = System.IO.Path.GetFileName(fileName) };
            plate.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            plate.Arrange(new Rect(plate.DesiredSize));

            _child = new Rectangle();
            _child.Width = plate.DesiredSize.Width;
            _child.Height = plate.DesiredSize.Height;
            // Not hit-testable, so the drop reaches the list under the preview.
            _child.IsHitTestVisible = false;
            _child.Fill = new VisualBrush(plate);
            _child.Opacity = 0.8;
            IsHitTestVisible = false;
        }
    }
}
