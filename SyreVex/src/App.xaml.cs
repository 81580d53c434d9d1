/*
 * Gives AppCore the dispatcher and a shutdown callback; the first instance acts on its arguments,
 * then runs the message loop only while IPNManager reports one in progress.
 */
using System;
using System.Windows;

namespace SyreVex
{
    public partial class App : Application
    {
        public App()
        {
            AppCore.Dispatcher = Dispatcher;
            AppCore.Shutdown = () => Application.Current?.Shutdown();
        }

        internal static void firstInstance(string[] args)
        {
            AppCore.performAction(args);
            if (IPNManager.IsInProgress)
                // Enter message loop
                Application.Current.Run();
        }
    }
}
