using System;
using System.Linq;
using System.Windows;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;

namespace Launch
{
	public class EntryPoint : EntryPointBase<EntryPoint, LaunchApplication>
	{
		[STAThread]
		public static void Main(string[] args) => Start(ToolsGuids.Launch, Properties.Strings.toolName, args);
	}

	/// <summary>
	/// The tool's saved set and its command line, apart from the WPF application so that the set
	/// and the launch can be used without a window.
	/// </summary>
	public static class App
	{
		/// <summary>Followed by the paths to drop from the set: the toast's "remove from set" button.</summary>
		public const string NotificationArg = "--notification";

		public static LaunchPreferences Prefs { get; } = new LaunchPreferences();

		/// <summary>
		/// With <see cref="NotificationArg"/>, removes the invalid items and the listed paths from
		/// the set; false when the arguments do not ask for it.
		/// </summary>
		public static bool handleNotificationArgs(string[] args)
		{
			int idx = Array.IndexOf(args, NotificationArg);
			if (idx < 0)
				return false;
			SendNotificationHelper.RemoveInvalidFiles(args, idx + 1);
			return true;
		}
	}

	/// <summary>
	/// The WPF application: a window with the set, unless it was started only to take a toast's
	/// "remove from set", which it does without a window and then ends.
	/// </summary>
	public class LaunchApplication : ToolboxApplication, ISingleInstanceApp
	{
		static readonly Client _toolChannel = new Client(new ToolIdentity("Launch"));

		internal static MainWindow MainWnd { get; private set; }

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			if (!LicenseManager.canContinueWork())
			{
				LicenseManager.finishOnLicenseError();
				return;
			}
			// Started only to take a toast's "remove from set": with no window, RemoveInvalidFiles ends the tool.
			if (App.handleNotificationArgs(e.Args))
				return;

			showWindow(e.Args);
		}

		protected override void OnExit(ExitEventArgs e)
		{
			base.OnExit(e);
			_toolChannel.SetToolState(ToolStates.NoWindowOpen);
		}

		public void OnFirstInstance(string[] args)
		{
			_toolChannel.OnExitFromTool += (s) => MainWnd?.Close();
			CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary() { { "Type", _launchType } });
			Run();
			CEP.log(CEP.ACTION_QUIT);
		}

		public void OnSecondInstance(string[] args)
		{
			if (!LicenseManager.canContinueWork())
			{
				MainWnd?.Close();
				LicenseManager.finishOnLicenseError();
				return;
			}
			if (App.handleNotificationArgs(args))
			{
				// An open window shows the set as it is now: a new one replaces it.
				var old = MainWnd;
				if (old != null)
				{
					MainWnd = null;
					showWindow(new string[0]);
					old.Close();
				}
				return;
			}
			showWindow(args);
		}

		void showWindow(string[] args)
		{
			if (MainWnd == null)
			{
				MainWnd = new MainWindow();
				MainWnd.Closed += (s, a) => { if (MainWnd == s) MainWnd = null; };
				MainWindow = MainWnd;
				_toolChannel.SetToolState(ToolStates.HasWindowOpen);
			}

			switch (GetStateToolTypeFromArgs(args))
			{
				case ApplicationType.About:
					CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", "About" } });
					MainWnd.showPanel(PanelTypes.About);
					break;
				case ApplicationType.Preferences:
					CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", "Preferences" } });
					MainWnd.showPanel(PanelTypes.Preferences);
					break;
				default:
					MainWnd.showPanel(PanelTypes.Main);
					break;
			}
			MainWnd.restoreAndActivate();
		}
	}
}
