/*
 * Funnels every way a custom notification's WebView2 page can end into one call of click, which
 * reports to IPNManager. _done makes the first report the only one, whether it comes from the
 * page, from forceClose or from OnClosing; _closing stops click from calling Close on a window
 * that is already closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.Script.Serialization;
using System.Windows;

using Microsoft.Web.WebView2.Core;

using ToolboxCommon;

namespace SyreVex
{
    /// <summary>The window a custom notification is shown in (kept as this type so that its holder loads without WPF).</summary>
    internal interface INotificationView
    {
        void showNotification(IPNCustomNotification ipn);
        void forceClose();
        event EventHandler Closed;
    }

    /// <summary>
    /// Shows a custom in-product notification: its page, at its size. A link the user follows, or a message
    /// the page posts ({"url": …, "button": true|false}), is the notification's click; closing the window
    /// without one cancels it.
    /// </summary>
    public partial class WebViewWindow : Window, INotificationView
    {
        IPNCustomNotification _ipn;
        /// <summary>
        /// Turns true once a navigation completes, so the page's own first load is not taken for a
        /// click.
        /// </summary>
        bool _loaded;
        bool _done;
        bool _closing;

        public WebViewWindow()
        {
            InitializeComponent();
        }

        void INotificationView.showNotification(IPNCustomNotification ipn)
        {
            _ipn = ipn;
            webView.Width = ipn.Width;
            webView.Height = ipn.Height;
            webView.NavigationStarting += onNavigationStarting;
            webView.NavigationCompleted += (s, e) => _loaded = true;
            webView.WebMessageReceived += onWebMessageReceived;
            // NewWindowRequested belongs to CoreWebView2, which exists only after initialization
            // succeeds, so its handler can only be attached here.
            webView.CoreWebView2InitializationCompleted += (s, e) =>
            {
                if (e.IsSuccess)
                    webView.CoreWebView2.NewWindowRequested += onNewWindowRequested;
                else
                    Logging.LOG($"WebView2 failed to start: {e.InitializationException}");
            };
            webView.Source = new Uri(ipn.Url);
            Show();
            Activate();
        }

        public void forceClose()
        {
            _done = true;
            Close();
        }

        void onNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Navigations before the first load has finished, and ones the page starts by script,
            // go ahead; only a link the user follows after loading becomes the click.
            if (!_loaded || !e.IsUserInitiated)
                return;
            e.Cancel = true;
            click(e.Uri, false);
        }

        void onNewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            e.Handled = true;
            click(e.Uri, false);
        }

        void onWebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                var msg = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(e.WebMessageAsJson);
                // Missing or unconvertible fields fall back to get's defaults: a message without
                // "url" reports a null url, and one without "button" counts as a body click.
                click(msg.get<string>("url"), msg.get<bool>("button"));
            }
            catch (Exception ex)
            {
                Logging.LOG($"Unreadable notification message {e.WebMessageAsJson}: {ex.Message}");
            }
        }

        void click(string url, bool isButton)
        {
            if (_done)
                return;
            _done = true;
            // Only a click with a url stores a state; a null or empty url, as from closing the
            // window, stores nothing but still goes to IPNManager.
            if (!string.IsNullOrEmpty(url))
                IPNNotification.storeState(_ipn.Id, isButton ? IPNNotification.States.ActionButton : IPNNotification.States.Body);
            IPNManager.processNotificationClick(_ipn.Id, url, isButton);
            if (!_closing)   // a window cannot be closed again while it closes
                Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            _closing = true;
            // _ipn is null when the window closes before showNotification ran, and then no click
            // is reported.
            if (!_done && _ipn != null)
                click(null, false);
        }
    }
}
