/*
 * Builds in-product notifications from a server dictionary, decides whether each one may be shown,
 * shows it as a toast and records its state in the registry. create picks the class from the
 * "type" field. show reports to IPNManager, stores Shown, and hands a filled Notification to
 * Win10Notification, whose body and button both carry an IpnClickAction. When clicked, that action
 * stores Body or ActionButton for the id and passes the id and URL back to IPNManager.
 * getStoredState and storeState read and write the same "state;date" registry value, keyed by the
 * id.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.Notifications;
using static ToolboxCommon.Notifications.NotificationDefines;

namespace SyreVex
{
    /// <summary>
    /// One in-product notification from the server's "ipns" list. It is shown as a system toast unless its
    /// "type" is "custom" (an HTML page, <see cref="IPNCustomNotification"/>). What the user did with it is
    /// kept under <see cref="NotificationDefines.IpnRegPath"/>: one value per id, "state;date".
    /// </summary>
    internal class IPNNotification
    {
        /// <summary>
        /// The order matters: canShow compares with &lt;, so None is the only state below Shown,
        /// and states are stored as their integer values.
        /// </summary>
        internal enum States
        {
            None,
            Shown,
            Body,
            ActionButton,
        }

        /// <summary>
        /// Parsed form of one registry value; a missing or malformed value leaves State None and
        /// LastStateChanged at DateTime.MinValue.
        /// </summary>
        internal class StoredState
        {
            internal States State;
            internal DateTime LastStateChanged;
        }

        internal long Id { get; }
        internal string Title { get; }
        internal string Text { get; }
        internal string ImageUrl { get; }
        internal string ButtonTitle { get; }
        internal string ActionUrl { get; }

        /// <summary>Days after which a notification shown but not acted on is shown again; 0 never.</summary>
        internal int RemindPeriod { get; }

        /// <summary>Not to be shown before this time.</summary>
        internal DateTime? ShowFrom { get; }

        internal bool ForcedShow { get; set; }

        protected IpnInfoValuesPacket IpnProps { get; }

        internal virtual NotificationTypes NotificationType => NotificationTypes.System;

        internal IPNNotification(IDictionary<string, object> ipn, IpnInfoValuesPacket ipnProps)
        {
            IpnProps = ipnProps;
            Id = ipn.get<long>("id");
            Title = ipn.get<string>("title");
            Text = ipn.get<string>("text");
            ImageUrl = ipn.get<string>("image");
            ButtonTitle = ipn.get<string>("button_title");
            ActionUrl = ipn.get<string>("action_url");
            RemindPeriod = ipn.get<int>("remind_period");
            // A missing or malformed show_from leaves ShowFrom null, which checkAddConditions
            // treats as no delay.
            if (AppCore.parseDate(ipn.get<string>("show_from"), out DateTime from))
                ShowFrom = from;
        }

        /// <summary>
        /// "type" is compared case-insensitively; any other or missing value gives a plain
        /// system-toast notification.
        /// </summary>
        internal static IPNNotification create(IDictionary<string, object> ipn, IpnInfoValuesPacket ipnProps)
            => string.Equals(ipn.get<string>("type"), "custom", StringComparison.OrdinalIgnoreCase)
                ? new IPNCustomNotification(ipn, ipnProps)
                : new IPNNotification(ipn, ipnProps);

        /// <summary>Shown only once.</summary>
        internal virtual bool canShow() => getStoredState().State < States.Shown;

        /// <summary>False while the notification waits for its time; <paramref name="condTime"/> is when to check again.</summary>
        internal bool checkAddConditions(out DateTime? condTime)
        {
            // condTime is set only when false is returned, so the caller knows exactly when
            // ShowFrom passes.
            condTime = null;
            // Compared against local time, matching the AssumeLocal parsing of show_from; a
            // ShowFrom at or before now passes.
            if (ShowFrom != null && ShowFrom.Value > DateTime.Now)
            {
                condTime = ShowFrom;
                return false;
            }
            return true;
        }

        public virtual void show()
        {
            // The body click and the button carry the same id and URL, and only the isButton flag
            // tells them apart. The tag "ipn" plus the id is the same for every showing of one
            // notification.
            var toast = new Notification
            {
                Title = Title,
                InformativeText = Text,
                ContentImagePath = ImageUrl,
                ActionButtonTitle = ButtonTitle,
                ToastAction = new IpnClickAction(Id, ActionUrl, false),
                ButtonAction = new IpnClickAction(Id, ActionUrl, true),
                Tag = "ipn" + Id,
            };
            IPNManager.notificationShown(this);
            // Stored before the toast is handed on, so canShow already returns false for this id.
            updateStoredState(States.Shown);
            new Win10Notification(toast).show();
        }

        #region stored state

        internal StoredState getStoredState()
        {
            var ret = new StoredState();
            // The value name is the id as decimal text, and its data is the state integer and a
            // DATE_FMT date joined by ';'.
            var value = AppCore.getRegString(Id.ToString(), keyName: IpnRegPath)?.Split(';');
            // All four checks must pass; otherwise the default None state is returned and canShow
            // treats the notification as never shown.
            if (value != null && value.Length == 2 && int.TryParse(value[0], out int state) && AppCore.parseDate(value[1], out DateTime changed))
            {
                // The integer is cast without a range check, so any stored number becomes a States
                // value.
                ret.State = (States)state;
                ret.LastStateChanged = changed;
            }
            return ret;
        }

        internal void updateStoredState(States state) => storeState(Id, state);

        /// <summary>
        /// Static so that IpnClickAction can record a click from just the id. Each call overwrites
        /// the id's value and stamps it with the current local time.
        /// </summary>
        internal static void storeState(long id, States state)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(IpnRegPath))
                    key.SetValue(id.ToString(), $"{(int)state};{AppCore.dateToString(DateTime.Now)}");
            }
            catch (Exception ex)
            {
                // On failure the new state is only logged, and the previous stored value stays.
                Logging.LOG($"Failed to store IPN {id} state: {ex}");
            }
        }

        #endregion
    }

    /// <summary>A click on an in-product toast or its button: stored, then reported (IPNManager.processNotificationClick).</summary>
    internal class IpnClickAction : BaseButtonAction
    {
        /// <summary>
        /// Private setters: the values come either from the constructor or from load.
        /// </summary>
        internal long Id { get; private set; }
        internal string Url { get; private set; }
        internal bool IsButton { get; private set; }

        /// <summary>
        /// Leaves every property at its default for load to fill.
        /// </summary>
        IpnClickAction()
        {
        }

        internal IpnClickAction(long id, string url, bool isButton)
        {
            Id = id;
            Url = url;
            IsButton = isButton;
        }

        public override void execute()
        {
            // The click is stored before it is reported, so the recorded state is written whatever
            // processNotificationClick then does.
            IPNNotification.storeState(Id, IsButton ? IPNNotification.States.ActionButton : IPNNotification.States.Body);
            IPNManager.processNotificationClick(Id, Url, IsButton);
        }

        /// <summary>
        /// save and load use the same three keys, so renaming a key on one side requires the same
        /// change on the other.
        /// </summary>
        protected override void save(Dictionary<string, object> values)
        {
            values["id"] = Id;
            values["url"] = Url;
            values["button"] = IsButton;
        }

        protected override void load(Dictionary<string, object> values)
        {
            Id = values.get<long>("id");
            Url = values.get<string>("url");
            IsButton = values.get<bool>("button");
        }
    }
}
