/*
 * Shows a drag preview as a rectangle filled with a bitmap snapshot of the dragged element. The
 * rectangle has the element's current render size and 0.8 opacity. The snapshot is taken once in
 * the constructor, so later changes to the element do not appear in the preview.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Sytemex.Converter.UI.Controls
{
    public class DropPreviewAdorner : SimpleMovingAdorner
    {
        public DropPreviewAdorner(UIElement adornedElement, UIElement adorningElement)
            : base(adornedElement)
        {
            _child = new Rectangle();
            _child.Width = adorningElement.RenderSize.Width;
            // Left out of hit testing so the preview under the pointer does not take the drag-over
            // and drop events.
            _child.IsHitTestVisible = false;
            _child.Height = adorningElement.RenderSize.Height;
            ImageBrush brush = CreateItemCopy(adorningElement);
            _child.Fill = brush;
            _child.Opacity = 0.8;
        }

        /// <summary>
        /// Paints the element through a VisualBrush into a DrawingVisual and renders that into a 96
        /// DPI bitmap, rounding the size to whole pixels, so a 120.4 by 30.6 element gives 120 by
        /// 31. The element must already be laid out, since its RenderSize sets the bitmap size.
        /// </summary>
        private static ImageBrush CreateItemCopy(UIElement item)
        {
            var brush = new VisualBrush(item);
            var visual = new DrawingVisual();
            var context = visual.RenderOpen();
            context.DrawRectangle(brush, null,
                                  new Rect(new Point(),
                                           new Size(item.RenderSize.Width, item.RenderSize.Height)));
            context.Close();

            var bmp = new RenderTargetBitmap((Int32)Math.Round(item.RenderSize.Width),
                                             (Int32)Math.Round(item.RenderSize.Height),
                                             96, 96, PixelFormats.Default);

            bmp.Render(visual);

            return new ImageBrush(bmp);
        }
    }
}
