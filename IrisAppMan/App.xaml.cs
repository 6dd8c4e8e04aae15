using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DryIoc;
using IrisAppMan.Properties;
using MaterialDesignThemes.Wpf;
using Microsoft.HockeyApp;
using NLog;
using Prism.DryIoc;
using Prism.Logging;

namespace IrisAppMan
{
	public class App : Application
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		public static bool BatchMode { get; set; }
		public static string[] Args { get; set; }


		private bool _contentLoaded;

		protected override async void OnStartup(StartupEventArgs e)
		{
			BatchMode = e.Args.Length > 0;
			Args = e.Args;
			
			base.OnStartup(e);

			Current.DispatcherUnhandledException += ApplicationOnDispatcherUnhandledException;

			HockeyClient.Current.Configure("YOUR_HOCKEYAPP_APP_ID");

			// install the crash handler ASAP during app startup
			await HockeyClient.Current.SendCrashesAsync(true);

			Logger.Info("HockeyClient inited, crashes sent if any");

			Logger.Info("Run the bootstrapper");
			new Bootstrapper().Run();
		}

		/// <summary>
		///     As all exceptions are handled by HockeyApp we do not catch them anymore
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ApplicationOnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			Logger.Error(e.Exception, "ApplicationOnDispatcherUnhandledException");
			if (e.Exception is TypeInitializationException)
			{
				MessageBox.Show(IrisAppMan.Properties.Resources.TypeInitializationExceptionMessage, IrisAppMan.Properties.Resources.GlobalExceptionTitle);
				return;
			}
			MessageBox.Show(IrisAppMan.Properties.Resources.GlobalExceptionMessage, IrisAppMan.Properties.Resources.GlobalExceptionTitle);
		}

		public async Task<List<string>> GetCrashFileNamesAsync()
		{
			var helper = new HockeyPlatformHelperWPF();
			var files = await helper.GetFileNamesAsync("HockeyCrashes", "crashinfo_*.log");
			Logger.Info(files.ToList().Count);
			if (files.Any())
			{
				Logger.Info(files.First());
			}

			return files.ToList();
		}

		public async Task DeleteCrashFilesAsync(IEnumerable<string> files)
		{
			var helper = new HockeyPlatformHelperWPF();
			foreach (var file in files)
			{
				await helper.DeleteFileAsync(file, "HockeyCrashes");
			}
		}

		/// <summary>
		/// InitializeComponent
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			System.Uri resourceLocater = new System.Uri("/SolbeTo;component/app.xaml", System.UriKind.Relative);

			System.Windows.Application.LoadComponent(this, resourceLocater);
		}

		/// <summary>
		/// Application Entry Point.
		/// </summary>
		[System.STAThreadAttribute()]
		[System.Diagnostics.DebuggerNonUserCode()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		public static void Main()
		{
			App app = new App();
			app.InitializeComponent();
			app.Run();
		}
	}
}
