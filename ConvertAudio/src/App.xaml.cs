/*
 * Runs the tool as a single-instance WPF application. Startup, the first launch and any later
 * launch all run the license check first. They then show one main window, or reuse it, on a panel
 * chosen from command-line flags. A client channel reports the tool's state to an agent and sends
 * progress images to it. A single static preferences object is shared with the rest of the tool.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ConvertCommon;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;
using Strings = ConvertAudio.Properties.Strings;

namespace ConvertAudio {
	public partial class App : ToolboxApplication , ISingleInstanceApp , IInitializable {
		private Client _agentChannel = new Client( new ToolIdentity( "ConvertAudio" ) );
		/// <summary>
		/// One preferences instance serves the whole process, and other classes read it through
		/// Prefs.
		/// </summary>
		private static ConvertAudioPrefs _prefs = new ConvertAudioPrefs();

		#region Properties
		internal static App Instance => Current as App;
		internal static MainWindow MainWnd => Instance.MainWindow as MainWindow;
		public static ConvertAudioPrefs Prefs => _prefs;
		#endregion

		#region Start and Init
		protected override void OnStartup( StartupEventArgs e ) {
			base.OnStartup( e );

			// If the license check fails, the rest of startup is skipped, so no window appears and
			// the agent is never told the tool is active.
			if( closeOnLicenseExpired() )
				return;

			performAction( e.Args );
			_agentChannel.SetToolState( ToolStates.Active , false );
		}

		protected override void OnExit( ExitEventArgs e ) {
			_agentChannel.SetToolState( ToolStates.Closed , false );
			base.OnExit( e );
		}

		public void OnFirstInstance( string[] args ) {
			if( closeOnLicenseExpired() )
				return;

			_agentChannel.OnExitFromTool += delegate( Client s ) {
				if( MainWnd != null )
					MainWnd.ForceClose();
			};

			CEP.log(CEP.ACTION_LAUNCH,new CEPDictionary{ {"Type", _launchType },{ "TrialExpired" , LicenseManager.License.IsTrialExpired() } } );

			// Run blocks until the application shuts down, so the quit event is logged only after
			// exit.
			Run();

			CEP.log( CEP.ACTION_QUIT );
		}

		public void OnSecondInstance( string[] args ) {
			if( closeOnLicenseExpired() )
				return;

			// A later launch reuses this process's window and switches it to the panel its flags
			// ask for.
			performAction( args );
		}
		#endregion

		#region METHODS
		
		private void performAction(string[] args) {
			var panelId = default( PanelTypes );
			// When both flags are given, --about wins; with neither flag, the enum's default value
			// selects the panel.
			if( args.Contains( "--about" ) ) {
				CEP.log( CEP.ACTION_OPEN_WINDOW , new CEPDictionary() { { "Window" , "About" } } );
				panelId = PanelTypes.About;
			}  else if( args.Contains( "--prefs" ) ) {
				panelId = PanelTypes.Prefs;
				CEP.log( CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window" , "Preferences" } } );
			}
			
			
			if( MainWnd == null ) {
				MainWindow = new MainWindow( panelId );
				MainWindow.ShowActivated=true;
			}
			
			MainWnd.showPanel( panelId );
			MainWindow.Show();
			MainWnd.restoreAndActivate();
		}

		private void createMainWindow( PanelTypes panelId = PanelTypes.None) {
			if( MainWnd == null ) {
				MainWindow = new MainWindow( panelId );
				MainWindow.ShowActivated = true;
			} else {
				MainWnd.showPanel( panelId );
			}

			MainWindow.Show();
			MainWnd.restoreAndActivate();
		}

		// Comprobar Licencias...
		private bool closeOnLicenseExpired() {
			// Any open main window is force-closed before the license error handler runs.
			if( !LicenseManager.canContinueWork() ) {
				MainWnd?.ForceClose();
				LicenseManager.finishOnLicenseError();
				return true;
			}
			return false;
		}
		#endregion

		/// <summary>
		/// Draws the given progress over the backImage resource, encodes the result as TIFF and
		/// sends it to the agent as an image packet.
		/// </summary>
		internal void sendProgressToAgent( double progress ) {
			var backImage = FindResource( "backImage" ) as Image;
			var converted = Utils.prepareProgressImage( MainWnd , backImage.Source , progress , 96 ,
				System.Windows.Media.Brushes.White );
			var packet = new ImagePacket();
			packet.asTiff( converted );
			_agentChannel.sendCommand( packet );
		}
	}
}
