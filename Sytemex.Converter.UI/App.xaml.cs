using System;
using System.Linq;
using System.Windows;
using Sytemex.Converter.UI.Model;
using Sytemex.Converter.UI.ViewModel;

namespace Sytemex.Converter.UI
{
	/// <summary>
	/// The program's start: the saved language (AppVM's constructor) and resources before any text is read
	/// (the main window looks up styles while it is built), then a theme given on the command line is imported,
	/// then the main window is shown.
	/// </summary>
	public partial class App
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			AppVM appVM = AppVM.Instance;
			AppVM.InitializeSystem();

			// Case-sensitive, as AppVM.ChangeSkin replaces the extension.
			string theme = e.Args.FirstOrDefault(arg => arg.EndsWith(".hfactheme", StringComparison.Ordinal));
			if (theme != null)
				AppVM.ChangeSkin(theme);

			new MainWindow().Show();
		}

		protected override void OnExit(ExitEventArgs e)
		{
			VideoRenderer.Instance.Dispose();
			AppVM.Instance.Dispose();
			base.OnExit(e);
		}
	}
}
