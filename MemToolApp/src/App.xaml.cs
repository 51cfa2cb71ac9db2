/*
 * Starts the WPF application as a single instance: Main lets only the first process run.
 * AppStartup shows a splash screen, sets user-mode defaults and applies command-line switches,
 * then either shows usage and exits or opens MainWindow with the first file argument. Later
 * launches reach SignalExternalCommandLineArgs, which brings the existing window forward and opens
 * any path they pass. For unhandled exceptions, the log directory is zipped and its name shown
 * before the application shuts down.
 */
using Fenrivel.Logger;
using Microsoft.Shell;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using MemToolApp.Resx;
using SciChart.Charting.Visuals;

namespace MemToolApp
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application, ISingleInstanceApp
	{
		MainWindow mainWindow;

		bool HelpMode { get; set; }
		string InitialFile { get; set; }

		public AppInfo Info { get; protected set; }
		public AppConfig Cfg { get; protected set; }

		public App()
		{
			// Runs in the constructor, before Init loads App.xaml and before any chart surface is
			// created.
			SciChartSurface.SetRuntimeLicenseKey("<SCICHART_RUNTIME_LICENSE_KEY>");
		}

		void AppStartup(object sender, StartupEventArgs e)
		{
			Thread.CurrentThread.Name = "Main";

			var splashScreen = new SplashScreen("splash.png");
			splashScreen.Show(true);

			Info = AppInfo.Instance;
			Cfg = AppConfig.Instance;

			Fenrivel.Logger.Logger.EnableConsole = false;
			// Hooked before any window exists, so failures during the rest of startup are reported
			// too.
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

			// Defaults are set before parsing: advanced mode on, and engineer mode taken from the
			// configured initial user mode; switches then override both flags.
			Cfg.EnableAdvancedMode = true;
			Cfg.EnableEngineerMode = (Cfg.InitialUserMode == UserMode.Engineer);

			getCommandOptions(e.Args);
			if (HelpMode)
			{
				// Just show the usage info, and then exit.
				showHelp();
				// Ends the application without MainWindow ever being created.
				Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
				Current.Shutdown();
				return;
			}

			mainWindow = new MainWindow(InitialFile);
			mainWindow.Show();
		}

		void getCommandOptions(string[] args)
		{
			InitialFile = null;
			// Arguments are handled in order, so among conflicting mode switches the last one
			// wins: -eng -bas leaves basic mode. Any unrecognised switch turns on HelpMode.
			foreach (string str in args)
			{
				if (str[0] == '-' || str[0] == '/') // argument switch ?
				{
					switch (str.Substring(1).ToLower())
					{
					case "bas":
					case "basic":
						Cfg.EnableAdvancedMode = false;
						Cfg.EnableEngineerMode = false;
						break;
					case "adv":
					case "advanced":
						Cfg.EnableAdvancedMode = true;
						Cfg.EnableEngineerMode = false;
						break;
					case "eng":
					case "engineer":
						Cfg.EnableAdvancedMode = true;
						Cfg.EnableEngineerMode = true;
						break;

					case "d":
					case "debug":
						Info.Log.Threshold = Logger.LOGDEBUG;
						break;

					default:
						// Catches /? and /h and /help
						HelpMode = true;
						break;
					}
				}
				else
				{
					// Every plain argument is logged, but only the first becomes InitialFile.
					Info.Log.LogWarn("Command line argument: " + str);
					if (InitialFile == null)
						InitialFile = str;
				}
			}
		}

		void showHelp()
		{
			MessageBox.Show(
				Info.AppName + " V" + Info.AppVersionStr +
				"\n  Command line options:" +
				"\n  -?, -h, -help          : This message" +
				"\n  -bas, -basic           : Basic user mode" +
				"\n   none, -adv, -advanced : Advanced user mode" +
				"\n  -eng, -engineer        : Engineer mode",
				"Program Usage");
		}

		void AppDispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			var x = e.Exception;

			Info.Log.LogEx(e.Exception, "Uncaught Dispatcher Exception:", true);
			ShowErrorMessage(x);

			// Marking the exception handled stops the dispatcher from treating it as fatal,
			// leaving the shutdown to this handler after the message has been shown.
			e.Handled = true;
			Application.Current.Shutdown();
		}

		void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			var ex = e.ExceptionObject as Exception;

			Info.Log.LogEx(ex, "Uncaught Thread Exception:", true);
			ShowErrorMessage(ex);

			Application.Current.Shutdown();
		}

		void ShowErrorMessage(Exception ex)
		{
			// The log directory is zipped before the message box so the archive name can be shown
			// to the user.
			string zipname = Info.Log.ZipLogDir(Info.UserLogDir);

			MessageBox.Show(
				Info.AppName + " " + Resx.Main.Unexpected_Error_Message1 + "\n" +
					ex.Message + "\n" + "in " + ex.Source + "\n\n" +
					Resx.Main.Unexpected_Error_Message2 + "\n" +
					zipname + "\n",
				Resx.Main.Unexpected_Error_Title,
				MessageBoxButton.OK,
				MessageBoxImage.Hand);
		}

		[STAThread]
		public static void Main()
		{
			// Only the process that registers this identifier first runs the app; a later launch
			// gets false here and exits after passing on its arguments.
			if (SingleInstance<App>.InitializeAsFirstInstance("Lorvarix Memory Tool Application"))
			{
				var application = new App();
				application.Init();
				application.Run();

				// Allow single instance code to perform cleanup operations
				SingleInstance<App>.Cleanup();
			}
		}

		public void Init()
		{
			this.InitializeComponent();
		}


		#region ISingleInstanceApp Members

		bool ISingleInstanceApp.SignalExternalCommandLineArgs(IList<string> args)
		{
			// Extract any file path argument
			string path = null;
			// Starts at index 1, skipping the first entry; the first non-switch argument after it
			// becomes the path.
			for (int i = 1; i < args.Count; i++)
			{
				string str = args[i];
				if (str[0] != '-' && str[0] != '/' && path == null)
					path = str;
			}

			// Bring current window to top
			if (mainWindow != null)
			{
				if (mainWindow.WindowState == WindowState.Minimized)
				{
					mainWindow.WindowState = WindowState.Normal;
				}
				mainWindow.Activate();
				// Switching Topmost on and straight off raises the window above the others without
				// leaving it pinned on top.
				mainWindow.Topmost = true;
				mainWindow.Topmost = false;
				mainWindow.Focus();

				// A forwarded path is opened only when a main window exists; true is returned in
				// every case.
				if (path != null)
				{
					mainWindow.OpenFile(path, true);
				}
			}
			return true;
		}
		#endregion
	}
}
