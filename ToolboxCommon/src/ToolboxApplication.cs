using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using ToolboxCommon.License;

namespace ToolboxCommon
{
    /// <summary>
    /// The base of every tool's App: how the tool was launched, the licence watch, and the exit
    /// and turn-off requests that the toolbox sends.
    /// </summary>
    public partial class ToolboxApplication : Application
    {
        public const string AboutArgument = "--about";
        public const string PreferencesArgument = "--prefs";

        /// <summary>How this run was launched, from its first arguments.</summary>
        protected ApplicationType _launchType;

        FileSystemWatcher _licenseWatcher;

        public static ToolboxApplication Instance => Current as ToolboxApplication;

        public ToolboxApplication() => Utils.appDispatcher = Dispatcher;

        public static Window MainWnd => Current?.MainWindow;

        internal void setLaunchArgs(string[] args) => _launchType = GetStateToolTypeFromArgs(args);

        /// <summary>--about opens the About panel, --prefs the preferences; anything else is a plain launch.</summary>
        public ApplicationType GetStateToolTypeFromArgs(string[] args)
        {
            if (args == null)
                return ApplicationType.Main;
            if (args.Contains(AboutArgument))
                return ApplicationType.About;
            if (args.Contains(PreferencesArgument))
                return ApplicationType.Preferences;
            return ApplicationType.Main;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            _licenseWatcher = LicenseManager.watch(() => Dispatcher.BeginInvoke(new Action(performOnLicenseExpiredAction)));
            // The toolbox's exit and turn-off requests reach onExitEvent and onTurnOffEvent from the start.
            startWaitForExitHandlers(WaitHandlersType.Exit);
            startWaitForExitHandlers(WaitHandlersType.TurnOff);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _licenseWatcher?.Dispose();
            base.OnExit(e);
        }

        /// <summary>What the tool does when its licence ends while it runs: by default it is finished.</summary>
        public virtual void performOnLicenseExpiredAction() => LicenseManager.finishOnLicenseError();

        /// <summary>The toolbox asked the tool to exit.</summary>
        protected virtual void onExitEvent() => Shutdown();

        /// <summary>The toolbox asked the tool to turn itself off.</summary>
        protected virtual void onTurnOffEvent() => Shutdown();

        /// <summary>The name of the event that the toolbox sets to send this request to the running tool.</summary>
        public static string getWaitHandleName(WaitHandlersType type) => $"Local\\Toolbox-{Utils.getCurrentToolName()}-{type}";

        /// <summary>Waits in the background for the toolbox's request and runs its handler on the UI thread.</summary>
        public void startWaitForExitHandlers(WaitHandlersType type)
        {
            var handle = new EventWaitHandle(false, EventResetMode.AutoReset, getWaitHandleName(type));
            Action handler = type == WaitHandlersType.Exit ? onExitEvent : onTurnOffEvent;
            var waiter = new Thread(() =>
            {
                while (handle.WaitOne())
                    Dispatcher.BeginInvoke(handler);
            }) { IsBackground = true, Name = getWaitHandleName(type) };
            waiter.Start();
        }
    }
}
