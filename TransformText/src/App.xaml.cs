/*
 * Single-instance WPF entry point that opens the tool's main window and reports its state over a
 * client channel. Main hands the tool id, name and arguments to Start. OnFirstInstance checks the
 * license, closes the window when the channel signals an exit, logs the launch and calls Run,
 * which raises OnStartup. OnStartup and OnSecondInstance both pass their arguments to
 * performAction, which reuses one shared MainWnd. OnStartup reports Ready once the window is
 * shown, and OnExit reports NotRunning.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.Interop;
using ToolboxCommon.License;

namespace TransformText
{
	public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable
	{
		private Client _agentChannel = new Client(new ToolboxCommon.Communication.ToolIdentity("TransformText"));

		public static TransformTextPrefs Prefs { get; } = new TransformTextPrefs();

		/// <summary>
		/// Null whenever the current WPF application is not an App.
		/// </summary>
		internal static new App? Instance => System.Windows.Application.Current as App;

		/// <summary>
		/// Set only by the first performAction; every later call switches panels on this same
		/// window.
		/// </summary>
		internal static MainWindow? MainWnd { get; private set; }

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			// Stops before any window opens or the Ready state is sent when work may not continue.
			if (closeOnLicenseExpired())
				return;

			performAction(e.Args);

			_agentChannel.SetToolState(ToolboxCommon.ToolStates.Ready, false);
		}

		public void OnSecondInstance(string[] args)
		{
			if (!closeOnLicenseExpired())
				performAction(args);
		}

		private bool closeOnLicenseExpired()
		{
			// On failure the window is closed first, then finishOnLicenseError runs, and true
			// tells callers to stop.
			if (!LicenseManager.canContinueWork(null))
			{
				MainWindow?.Close();
				LicenseManager.finishOnLicenseError();
				return true;
			}
			return false;
		}

		public override void performOnLicenseExpiredAction()
		{
		}

		protected override void OnExit(ExitEventArgs e)
		{
			_agentChannel.SetToolState(ToolboxCommon.ToolStates.NotRunning, false);
			base.OnExit(e);
		}

		private void performAction(string[] args)
		{
			var panelType = PanelTypes.Transform;
			// Preferences is checked last, so "--about --prefs" opens the Preferences panel.
			if (args.Contains("--about"))
			{
				CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary { { "Window", "About" } });
				panelType = PanelTypes.About;
			}
			if (args.Contains("--prefs"))
			{
				CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary { { "Window", "Preferences" } });
				panelType = PanelTypes.Preferences;
			}

			if (MainWnd == null)
				MainWnd = new MainWindow(panelType);
			else
				MainWnd.showPanel(panelType);

			MainWnd.Show();
			// Showing alone may leave an existing window hidden behind others, so it is also
			// restored and activated.
			MainWnd.restoreAndActivate();
		}

		public void OnFirstInstance(string[] args)
		{
			if (closeOnLicenseExpired())
				return;

			_agentChannel.OnExitFromTool += s =>
			{
				MainWnd?.Close();
			};

			CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary { { "Type", _launchType }, 
				{ "PasteAutomatically", Prefs.PasteTextAutomatically }, { "TrialExpired", LicenseManager.License.IsTrialExpired() } } );
			Run();
			CEP.log(CEP.ACTION_QUIT);
		}

		public class EntryPoint : EntryPointBase<EntryPoint, App>
		{
			[STAThread]
			public static void Main(string[] args) => Start(ToolsGuids.TransformText, TransformText.Properties.Strings.toolName, args);
		}
	}
}
