/*
 * Describes a notification whose body is a web page shown in its own window, and sends it through
 * CustomNotificationsQueue. The constructor reads the page address and window size from the IPN
 * dictionary, and canShow decides from the stored state and RemindPeriod whether it may appear
 * now. show enqueues the item. The queue later calls displayContent, which checks again, records
 * the display and opens a WebViewWindow whose Closed event hands control back to the queue.
 */
using System;
using System.Windows;

using ToolboxCommon;
using ToolboxCommon.Communication;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows.Controls;
using ToolboxCommon.Notifications;

namespace SyreVex
{
    internal class IPNCustomNotification: IPNNotification
    {
        const int DEFAULT_WIDTH = 800;
        const int DEFAULT_HEIGHT = 400;

        internal string Url { get; private set; }

        internal int Width { get; private set; }

        internal int Height { get; private set; }

        internal override NotificationTypes NotificationType => NotificationTypes.Custom;
    
        internal IPNCustomNotification(IDictionary<string, object> ipn, IpnInfoValuesPacket ipnProps)
            : base(ipn, ipnProps)
        {
            Url = ipn.get<string>("url");
            // Missing size keys fall back to 800 by 400.
            Width = ipn.get<int>("notification_size_width", DEFAULT_WIDTH);
            Height = ipn.get<int>("notification_size_height", DEFAULT_HEIGHT);
        }

        internal bool IsRepeatable => RemindPeriod > 0;

        internal override bool canShow()
        {
            var state = getStoredState();

            // These checks rely on the order of States: anything below Shown has never been
            // displayed, and ActionButton or above is treated as engaged.
            if (state.State < States.Shown)
                // Never shown
                return true;

            if (RemindPeriod <= 0)
                return false;

            if (state.State >= States.ActionButton)
                // IPN is engaged
                return false;

            // Example: with RemindPeriod 3 and the last state change at noon on day 0, the item
            // becomes eligible again at noon on day 3.
            if (state.LastStateChanged.AddDays(RemindPeriod) > DateTime.Now)
                // Not yet
                return false;

            return true;
        }

        #region processing

        public override void show()
        {
            CustomNotificationsQueue.processItem(this);
            CustomNotificationsQueue.processQueue();
        }



        #endregion
        #region display

        internal void displayContent()
        {
            // Checked again because the stored state may have changed while the item waited in the
            // queue.
            if (!canShow())
            {
                // Skipped: let the queue go on to the next item (or close)
                CustomNotificationsQueue.removeItem(this);
                return;
            }

            destroyView();

            // Reported and stored as Shown before the window opens, so a later canShow sees the
            // new state.
            IPNManager.notificationShown(this);
            updateStoredState(States.Shown);

            _view = new WebViewWindow();

            _view.showNotification(this);
            // Closing the window clears this item from the queue slot and starts the next one.
            _view.Closed += (o, e) => CustomNotificationsQueue.removeItem(this);
        }

        internal void destroyView()
        {
            _view?.forceClose();
        }

        INotificationView _view;
        #endregion
    }
}
