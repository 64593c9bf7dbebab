/*
 * Defines the window's routed commands for close, minimise, maximise, settings and the site link.
 * Each label is read from Resources once, when the class is first used, so a later change of
 * Resources.Culture does not relabel these commands.
 */
using System;
using System.Windows.Input;
using Sytemex.Converter.UI.Properties;

namespace Sytemex.Converter.UI
{
	public static class WindowCommands
	{
		public static readonly RoutedUICommand Close = new RoutedUICommand(Resources.Close, "Close", typeof(WindowCommands));
		public static readonly RoutedUICommand Minimize = new RoutedUICommand(Resources.Minimize, "Minimize", typeof(WindowCommands));
		public static readonly RoutedUICommand Maximize = new RoutedUICommand(Resources.Maximize, "Maximize", typeof(WindowCommands));
		
		public static readonly RoutedUICommand OpenSettings = new RoutedUICommand(Resources.Settings, "OpenSettings", typeof(WindowCommands));
		public static readonly RoutedUICommand LinkToSite = new RoutedUICommand(Resources.LinkToSite, "LinkToSite", typeof(WindowCommands));
	}
}
