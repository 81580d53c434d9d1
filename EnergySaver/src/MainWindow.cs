/*
 * Runs the tool's main window as a power-driven controller around Provider. performAction reads
 * App.AppType and then does one of two things: it runs the normal flow, which enables the saver on
 * battery or closes the app on mains power, or it shows the About or Preferences panel. A hook on
 * the window's message procedure handles later power broadcasts by enabling or disabling the
 * saver. Closing while the saver is active only hides the window, while forceClose deactivates the
 * saver and shuts down. _closed and _forceClose carry that choice between forceClose, OnClosing
 * and OnClosed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using EnergySaver.Properties;
using ToolboxCommon;

namespace EnergySaver
{
    public partial class MainWindow : ToolMainWindow
    {
        /// <summary>
        /// Set only by forceClose, it makes OnClosing deactivate and shut down instead of hiding.
        /// </summary>
        private bool _forceClose;
        private bool _closed;
        internal ApplicationType CurrentState { get; private set; }

        private DispatcherTimer _processCheckTimer;

        public MainWindow() : base()
        {
            CurrentState = ApplicationType.Normal;
            InitializeComponent();

            // Created disabled, so it ticks once a second only between enable and disable.
            _processCheckTimer = new System.Windows.Threading.DispatcherTimer();
            _processCheckTimer.Interval = TimeSpan.FromSeconds(1);
            _processCheckTimer.IsEnabled = false;
            _processCheckTimer.Tick += processesCheck;
        }

        private void processesCheck(Object sender, EventArgs e)
        {
            Boolean isActive = Provider.IsActive;

        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // A waiting window is hidden before it is shown. The hook is added after the base
            // call, once the HwndSource exists.
            if (inWait)
            {
                hideWindow();
            }

            base.OnSourceInitialized(e);
            ((System.Windows.Interop.HwndSource)PresentationSource.FromVisual(this)).AddHook(WndProc);
        }

        private void hideWindow()
        {
            // forceClose sets _closed before calling Close, and OnClosed sets it too, so hiding is
            // skipped on a closing or closed window.
            if (!_closed)
            {
                this.Hide();
                this.Visibility = System.Windows.Visibility.Collapsed;
                this.WindowState = WindowState.Minimized;
                this.ShowInTaskbar = false;
            }
        }

        private void showWindow()
        {
            this.ShowInTaskbar = true;
            this.Show();
            this.Width = 300;
            restoreAndActivate();
        }


        protected override void OnClosing(CancelEventArgs e)
        {
            // There are three outcomes. A forced close deactivates the saver and shuts down. An
            // active saver cancels the close and hides the window, marking the state
            // RunByAutoState so the next performAction takes that path. Otherwise the application
            // shuts down.
            if (_forceClose)
            {
                Provider.deactivate(false);
                Application.Current.Shutdown();
            }
            else if (Provider.IsActive)
            {
                e.Cancel = true;
                CurrentState = ApplicationType.RunByAutoState;
                this.hideWindow();
            }
            else
            {
                Application.Current.Shutdown();
            }

            base.OnClosing(e);
        }



        protected override void OnClosed(EventArgs e)
        {
            _closed = true;
            base.OnClosed(e);
        }

        internal void forceClose()
        {
            _forceClose = true;
            // Once the window has closed there is nothing left to close, so shutdown is called
            // directly. Otherwise _closed is set first so hideWindow does nothing during the
            // close.
            if (_closed)
            {
                Application.Current.Shutdown();
            }
            else
            {
                _closed = true;
                this.Close();
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Returns IntPtr.Zero without setting handled, so other hooks still see the broadcast.
            // On battery the saver is enabled only when the detectBattery preference is on, the
            // window is waiting and getToolEnableWindow(false) returns null. On mains power a
            // window hidden from the taskbar closes the app, while a visible one only deactivates
            // an active saver.
            if (msg == PowerTunings.WM_POWERBROADCAST)
            {

                if (Provider.IsOnBattery)
                {
                    if (App.Prefs.detectBattery && inWait)
                    {
                        if (Provider.getToolEnableWindow(false) == null)
                        {
                            this.enable();
                        }
                    }
                }
                else
                {
                    if (!this.ShowInTaskbar)
                    {
                        this.disable();
                    }
                    else
                    {
                        if (Provider.IsActive)
                        {
                            Provider.deactivate(false);
                        }
                    }
                }
            }

            return IntPtr.Zero;
        }


        internal bool inWait { get; private set; }

        protected override void preparePanels(ToolPanelCollection panels)
        {
            panels.add(PanelTypes.About, new AboutPanel());
            panels.add(PanelTypes.Preferences, new PrefsPanel());

        }

        internal void performAction()
        {
            // The previous state picks the path. From Normal the tool state is reset and the
            // normal flow runs. From RunByAutoState the app closes unless PerformCheckPower is
            // set. From any other state the normal flow runs and the window is restored. A new
            // state other than these two shows the window and opens the About or Preferences panel
            // when it matches.
            ApplicationType prevState = CurrentState;
            CurrentState = App.AppType;

            if (CurrentState == ApplicationType.Normal || CurrentState == ApplicationType.RunByAutoState)
            {
                // A test run shuts down at once, before any state handling.
                if (ProviderBase<App, MainWindow>.App.IgnoreBecauseRunAsTest)
                {
                    ProviderBase<App, MainWindow>.App.Shutdown();
                    return;
                }
                switch (prevState)
                {
                    case ApplicationType.Normal:
                        App.SetToolState(ToolStates.Normal);
                        processNormalState();
                        break;
                    case ApplicationType.RunByAutoState:
                        if (!ProviderBase<App, MainWindow>.App.PerformCheckPower)
                        {
                            this.disable();
                        }
                        break;
                    default:
                        processNormalState();
                        restoreAndActivate();
                        break;
                }
            }
            else
            {
                showWindow();
                switch (CurrentState)
                {
                    case ApplicationType.AboutState:
                        CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", "About" } });
                        switchContentInternal(getPanelIndexByID((int)PanelTypes.About), false);
                        showPanelByIndex(getPanelIndexByID((int)PanelTypes.About));
                        break;
                    case ApplicationType.PrefsState:
                        CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", "Preferences" } });
                        switchContentInternal(getPanelIndexByID((int)PanelTypes.Preferences), false);
                        showPanelByIndex(getPanelIndexByID((int)PanelTypes.Preferences));
                        break;
                    default:
                        break;
                }
            }
        }

        private void processNormalState()
        {
            // On battery, inWait is set and the saver is enabled. On mains with PerformCheckPower
            // set, the app closes. On mains without it, the window waits, is shown and raises the
            // warningAboutBattery notification.
            if (Provider.IsOnBattery)
            {
                inWait = true;
                this.enable();
            }
            else
            {

                if (ProviderBase<App, MainWindow>.App.PerformCheckPower)
                {
                    this.disable();
                }
                else
                {
                    inWait = true;
                    this.Show();
                    Provider.showNotification(Strings.warningAboutBattery);
                }
            }
        }

        private void disable()
        {
            // disable stops the timer before forceClose ends the application. enable starts the
            // timer, activates the saver and makes this the application's main window before
            // showing it.
            _processCheckTimer.IsEnabled = false;
            forceClose();
        }

        private void enable()
        {
            _processCheckTimer.IsEnabled = true;
            Provider.activate();
            Application.Current.MainWindow = this;
            this.Show();
        }
    }
}
