using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Sytemex.Converter.UI.Controls
{
    /// <summary>
    /// Adorner that draws one rectangle (_child, set by the subclass) shifted by LeftOffset and
    /// TopOffset from the adorned element's top left corner.
    /// </summary>
    public class SimpleMovingAdorner : Adorner
    {
        protected Rectangle _child;
        private double _leftOffset;
        private double _topOffset;

        public SimpleMovingAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        /// <summary>
        /// Whether the adorner is on the adorner layer; kept by the code that adds and removes it.
        /// </summary>
        public bool IsSet { get; set; }

        public double LeftOffset
        {
            get { return _leftOffset; }
            set
            {
                _leftOffset = value;
                UpdatePosition();
            }
        }

        public double TopOffset
        {
            get { return _topOffset; }
            set
            {
                _topOffset = value;
                UpdatePosition();
            }
        }

        protected override int VisualChildrenCount
        {
            get { return _child != null && VisualTreeHelper.GetParent(_child) == this ? 1 : 0; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _child;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Subclasses only assign the field, so the rectangle joins the visual tree here.
            if (VisualTreeHelper.GetParent(_child) == null)
                AddVisualChild(_child);
            _child.Measure(constraint);
            return _child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _child.Arrange(new Rect(finalSize));
            return finalSize;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(_leftOffset, _topOffset));
            return result;
        }

        private void UpdatePosition()
        {
            // The layer holds adorners as visual children only.
            AdornerLayer layer = VisualTreeHelper.GetParent(this) as AdornerLayer;
            if (layer != null)
                layer.Update(AdornedElement);
        }
    }
}
