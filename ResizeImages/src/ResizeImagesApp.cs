/*
 * Declares the enums and enum-to-string converter types the tool binds to, the preferences panel,
 * and the single-instance application. The first instance logs launch, runs the message loop and
 * logs quit. Startup and each later launch check the license first, then performAction reads the
 * arguments and creates or reuses the one window kept in static wnd. wnd is cleared when that
 * window closes, and Prefs is created on first access and shared.
 */
using System;
using System.Windows;
using System.Linq;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;

#region ENUMS
namespace ResizeImages
{
	public enum ResizingMode
	{
		ImageSize,
		FileSize
	}

	public enum LoadType
	{
		LoadWithOriginal,
		Recalculation,
		LoadWithNewFormat
	}

	public enum ResizeImageFormat
	{
		[System.ComponentModel.Description("original")]
		Original,
		PNG,
		TIFF,
		JPEG
	}

	public enum ResizeMeasure
	{
		[System.ComponentModel.Description("megabytes")]
		MB,
		[System.ComponentModel.Description("kilobytes")]
		KB
	}
}
#endregion

#region CONVERTERS
namespace ResizeImages
{
	using ToolboxCommon;

	public sealed class ResizeImageFormatConverter : EnumToStringConverter<ResizeImageFormat>
	{

	}
	public sealed class ResizeImageFormatEnumExtension : EnumToStringExtension<ResizeImageFormat>
	{

	}

	public sealed class ResizeImageMeasureConverter : EnumToStringConverter<ResizeMeasure>
	{

	}
	public sealed class ResizeImageMeasureEnumExtension : EnumToStringExtension<ResizeMeasure>
	{

	}
}
#endregion

namespace ResizeImages
{
	/// <summary>
	/// Interaction logic for PrefPanel.xaml
	/// </summary>
	public partial class PrefPanel : ToolPrefsPanel
	{
		public PrefPanel()
		{
			InitializeComponent();
			saveComboPanel.prepareComboBox();
		}
	}
}

namespace ResizeImages
{
	using System.Windows;
	using ToolboxCommon;
	using ToolboxCommon.License;
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable
	{
		private Client _agentChannel = new Client(new ToolIdentity("ResizeImages"));
		private static FolderPreferences _folderPrefs = new FolderPreferences(PreferencesOutputFolders.PictureFolders | PreferencesOutputFolders.SetDestFolder, Utils.getCurrentToolName());

		public static MainWindow wnd = null;

		public class EntryPoint : EntryPointBase<EntryPoint, App>
		{
			[STAThread]
			public static void Main(string[] args)
			{
				Start(ToolsGuids.ResizeImages, ResizeImages.Properties.Strings.toolName, args);
			}
		}

		public void OnFirstInstance(string[] args)
		{
			// Subscribed before Run, so exit requests from the agent channel are handled for the
			// whole run; the window is obtained through createMainWindow and then closed.
			_agentChannel.OnExitFromTool += (_) =>
			{
				createMainWindow();

				if (wnd != null)
				{
					wnd.ForceClose();
				}
			};

			CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary
			{
				{ "Type", _launchType }
			});

			// Run blocks until the application exits, so the quit event is logged only afterwards.
			Run();

			CEP.log(CEP.ACTION_QUIT, null, null);
		}

		public void OnSecondInstance(string[] args)
		{
			if (closeOnLicenseExpired() == true)
			{
				return;
			}

			performAction(args);
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			if (closeOnLicenseExpired() == true)
			{
				return;
			}

			performAction(e.Args);
			_agentChannel.SetToolState(ToolStates.Active);
		}

		protected override void OnExit(ExitEventArgs e)
		{
			onExitEvent();
			_agentChannel.SetToolState(ToolStates.Pending);
		}

		public static FolderPreferences FolderPrefs
		{
			get
			{
				return _folderPrefs;
			}
		}

		private static ResizeImagePreferences _prefs = null;
		public static ResizeImagePreferences Prefs
		{
			get
			{
				if (_prefs == null)
				{
					_prefs = new ResizeImagePreferences();
				}
				return _prefs;
			}
		}

		/// <summary>
		/// Returns true after closing and forgetting the window and calling finishOnLicenseError;
		/// callers then skip performAction.
		/// </summary>
		private bool closeOnLicenseExpired()
		{
			if (LicenseManager.canContinueWork() == false)
			{
				wnd?.ForceClose();
				wnd = null;
				LicenseManager.finishOnLicenseError();
				return true;
			}
			return false;
		}

		private void performAction(string[] args)
		{
			// Contains compares whole arguments, so only an exact "--about" matches, and it wins
			// over "--prefs" when both are passed.
			if (args.Contains("--about"))
			{
				CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary
				{
					{ "Window", "About" }
				});

				createMainWindow(PanelTypes.About);
				wnd.showPanel(PanelTypes.About);
			}
			else if (args.Contains("--prefs"))
			{
				CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary
				{
					{ "Window", "Preferences" }
				});

				createMainWindow(PanelTypes.Preferences);
				wnd.showPanel(PanelTypes.Preferences);
			}
			else
			{
				createMainWindow();
			}

			// Every branch leaves wnd set through createMainWindow, so it is safe to dereference
			// here.
			wnd.restoreAndActivate();
		}

		private void createMainWindow(PanelTypes panelId = PanelTypes.Undefined)
		{
			// A new window receives the panel through its constructor; an existing one is switched
			// with showPanel.
			if (wnd == null)
			{
				wnd = new MainWindow(panelId);
				wnd.Closed += wnd_Closed;

				MainWindow = wnd;
				wnd.Show();
				wnd.Activate();
			}
			else
			{
				wnd.showPanel(panelId);
			}
		}

		private void wnd_Closed(object sender, EventArgs e)
		{
			// Clearing wnd makes the next launch build a fresh window instead of reusing a closed
			// one.
			wnd = null;
		}
	}
}
