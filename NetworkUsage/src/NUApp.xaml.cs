using System;
using System.Windows;
using System.Windows.Threading;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;

namespace NetworkUsage {
  public class EntryPoint: EntryPointBase<EntryPoint, NUApp> {
    [STAThread]
    public static void Main(string[] args) => Start(ToolsGuids.NetworkUsage, Properties.Strings.toolName, args);
  }

  /// <summary>
  /// The tool: the main window with the general panel, the floating speed window, and the
  /// Observer polled every second. Closing the main window hides it; the tool ends with quit().
  /// </summary>
  public partial class NUApp: ToolboxApplication, ISingleInstanceApp, IInitializable {
    private static readonly Client _toolChannel = new Client(new ToolIdentity("NetworkUsage"));
    private static Observer _observer;
    private static FloatingWindow _floating;
    private static DispatcherTimer _timer;

    internal static NetworkUsagePrefs Prefs { get; } = new NetworkUsagePrefs();
    public static new MainWindow MainWindow { get; private set; }
    internal static bool IsQuitting { get; private set; }

    protected override void OnStartup(StartupEventArgs e) {
      base.OnStartup(e);
      if (closeOnLicenseExpired()) {
        return;
      }

      _observer = new Observer();
      MainWindow = new MainWindow();
      MainWindow.Show();
      _observer.NetworksChanged += MainWindow.updateNetworks;
      // A new day drops the reset: the title says "today" again.
      _observer.NetworksChanged += n => {
        if (!_observer.ResetTime.HasValue) {
          MainWindow.updateGeneralTitle(false);
        }
      };

      _floating = new FloatingWindow();
      _floating.Closed += (s, a) => quit();
      _observer.MeasurementChanged += _floating.updateMeasurement;
      _floating.Show();

      _observer.poll();
      _timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
      _timer.Tick += (s, a) => _observer.poll();
      _timer.Start();

      _toolChannel.SetToolState(ToolStates.Active);
      handleArgs(e.Args);
    }

    protected override void OnExit(ExitEventArgs e) {
      _timer?.Stop();
      _observer?.save();
      base.OnExit(e);
      _toolChannel.SetToolState(ToolStates.Inactive);
    }

    public void OnFirstInstance(string[] args) {
      _toolChannel.OnExitFromTool += (s) => quit();
      CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary() { { "Type", _launchType } });
      Run();
      CEP.log(CEP.ACTION_QUIT);
    }

    public void OnSecondInstance(string[] args) {
      if (closeOnLicenseExpired()) {
        return;
      }
      handleArgs(args);
      MainWindow?.forceShow();
    }

    private bool closeOnLicenseExpired() {
      if (LicenseManager.canContinueWork()) {
        return false;
      }
      LicenseManager.finishOnLicenseError();
      quit();
      return true;
    }

    private void handleArgs(string[] args) {
      if (GetStateToolTypeFromArgs(args) == ApplicationType.About) {
        MainWindow?.showPanel(PanelTypes.About);
      }
    }

    /// <summary>
    /// The panel counts from now; its title says since when.
    /// </summary>
    internal static void resetCounters() {
      _observer?.reset();
      MainWindow?.updateGeneralTitle(true);
    }

    /// <summary>
    /// Today's traffic is written first, so the export holds it.
    /// </summary>
    internal static void exportData(string path) {
      _observer?.save();
      HistoryManager.exportData(path);
    }

    internal static void quit() {
      if (IsQuitting) {
        return;
      }
      IsQuitting = true;
      _floating?.Close();
      MainWindow?.Close();
      Current.Shutdown();
    }
  }
}
