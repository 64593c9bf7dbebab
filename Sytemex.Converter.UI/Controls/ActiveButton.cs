/*
 * Adds a bindable boolean IsActive flag, defaulting to false, to a standard WPF button so styles,
 * triggers or bindings can react to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Sytemex.Converter.UI.Controls
{
    public class ActiveButton : Button
    {
        /// <summary>
        /// Registering IsActive as a dependency property lets XAML bind, style and animate it.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(ActiveButton), new PropertyMetadata(false));

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }
    }
}
