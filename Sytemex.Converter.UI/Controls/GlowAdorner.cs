/*
 * Builds the adorner's child as a fixed-width rectangle with a transparent fill, a thin grey
 * border and a soft light outer glow, with its height taken from the constructor argument.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Effects;

namespace Sytemex.Converter.UI.Controls
{
  public class GlowAdorner : SimpleMovingAdorner 
  {
    /// <summary>
    /// The width stays fixed whatever the adorned element's size, so only the height adapts.
    /// </summary>
    private static readonly double _listBoxWidth = 500;

    public GlowAdorner(UIElement adornedElement, double height): base(adornedElement)
    {
      _child = new Rectangle();
      _child.Width = _listBoxWidth;
      _child.Height = height;
      _child.Fill = new SolidColorBrush(Brushes.Transparent.Color);
      _child.Stroke = new SolidColorBrush(Color.FromRgb(100, 100, 100));
      _child.StrokeThickness = 1;

      OuterGlowBitmapEffect effect = new OuterGlowBitmapEffect();
      effect.GlowSize = 10;
      effect.GlowColor = Color.FromRgb(230, 230, 230);
      _child.BitmapEffect = effect;
    } 
  }
}
