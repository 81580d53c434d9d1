using System;
using System.Windows;

namespace ToolboxCommon
{
    /// <summary>
    /// The static home of a tool's running App and its one main window: the window is made on
    /// first need and forgotten when it closes, so the next request makes a new one.
    /// </summary>
    public class ProviderBase<TApp, TWindow> where TApp : Application where TWindow : Window, new()
    {
        static TWindow _mainWindow;

        /// <summary>The running application.</summary>
        public static TApp App => Application.Current as TApp;

        /// <summary>The main window, or null while none is open.</summary>
        public static TWindow MainWindow => _mainWindow;

        /// <summary>True once <see cref="shutdown"/> was called.</summary>
        public static bool IsShuttingDown { get; private set; }

        /// <summary>The main window, made now when there is none.</summary>
        public static TWindow createMainWindow()
        {
            if (_mainWindow == null)
            {
                var window = new TWindow();
                window.Closed += (s, e) =>
                {
                    if (_mainWindow == s)
                        _mainWindow = null;
                };
                _mainWindow = window;
            }
            return _mainWindow;
        }

        /// <summary>Ends the application on its own thread; later launches are then ignored.</summary>
        public static void shutdown()
        {
            IsShuttingDown = true;
            var app = App;
            if (app == null)
                return;
            if (app.Dispatcher.CheckAccess())
                app.Shutdown();
            else
                app.Dispatcher.BeginInvoke(new Action(() => app.Shutdown()));
        }
    }
}
