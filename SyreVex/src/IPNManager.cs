/*
 * Runs the IPN cycle. checkIpnStatus starts a background pass that asks the local service for IPN
 * properties through sendIpnCommand, builds a request from license, registry and system data,
 * posts it as JSON with sendRequest, and passes each returned IPN to NotificationsManager through
 * AppCore.dispExec. Displays, clicks and statuses are reported back to the service, the web API
 * and CEP. IsInProgress depends on three pieces of shared state: State, the set of active
 * operation ids and CustomNotificationsQueue. Whenever State returns to None or the last operation
 * ends, AppCore.checkStateAndClose is dispatched.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Web.Script.Serialization;
using System.Globalization;
using System.Text;

using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;
using LicenseManager = ToolboxCommon.License.LicenseManager;
using ToolboxCommon.Notifications;
using static ToolboxCommon.Notifications.NotificationDefines;
using static SyreVex.IPNNotification;
using System.Linq;
using Microsoft.Win32;
using System.Net.Http.Headers;

namespace SyreVex
{
    internal static class IPNManager
    {
        internal static class CEPEvents
        {
            internal static readonly string IPNShown = "IPNShown";
            internal static readonly string IPNClicked = "IPNClicked";

            internal static readonly string IpnIdPrmName = "IPNID";
            internal static readonly string IpnTypePrmName = "IPNType";
            internal static readonly string IpnABPrmName = "AB";
            internal static readonly string SourcePrmName = "Source";

            internal static readonly string SourceBody = "Body";
            internal static readonly string SourceButton = "Button";

            internal static readonly string TypeSystem = "System";
            internal static readonly string TypeCustom = "Custom";
        }

        #region state

        const string IPN_REQUEST_URL = "https://toolbox.{0}/api/v1/ipn";
        const string IPN_REPORT_URL = "https://toolbox.{0}/api/v1/ipn/{1}/report";
        const string COMMUNICATION_CLIENT_ID = "SyreVex";

        internal enum States
        {
            None,
            ReceiveIpnProperties,
            PrepareIpnRequest,
            SendIpnRequest,
            ProcessIpnResponse,
        }

        /// <summary>
        /// True while a pass runs, a custom notification is pending or any request is in flight;
        /// checkIpnStatus does not start while it is true.
        /// </summary>
        internal static bool IsInProgress => State != States.None || CustomNotificationsQueue.IsInProgress || hasActiveOperations();

        static object _stateGuard = new object();

        internal static States State
        {
            get
            {
                lock (_stateGuard)
                    return _state;
            }

            set
            {
                lock (_stateGuard)
                    _state = value;

                // Only the return to None queues the close check; the other states only record
                // progress.
                if (value == States.None)
                    // Leave the window at the very end
                    AppCore.dispExec(new Action(AppCore.checkStateAndClose));
            }
        }

        static States _state = States.None;

        #endregion


        #region net processing

        internal enum ReportStatuses
        {
            None,
            Body,
            ActionButton,
            Shown,
        }

        internal static void checkIpnStatus(bool forced)
        {
            Logging.LOGEXT($"Check IPN status, in progress: {IsInProgress}");
            if (IsInProgress)
                return;

            // Set before the task starts, so a call that arrives right after this one sees
            // IsInProgress true and returns.
            State = States.ReceiveIpnProperties;

            Task.Run(() => checkIpnStatusAsync(forced));
        }

        private static void checkIpnStatusAsync(bool forced)
        {
            try
            {
                State = States.ReceiveIpnProperties;
                _ipnProps = getIpnInfo(GetIpnInfoPacket.RequestValues.AllValues);

                // When the properties are missing the pass always stops; when they only forbid
                // display, forced lets it continue.
                if (_ipnProps == null || !_ipnProps.CanShowIpn)
                {
                    Logging.LOGEXT($"Can't show IPNs: agent.CanShowIpn={_ipnProps?.CanShowIpn}");
                    // But process because FORCED
                    if (!forced || (_ipnProps == null))
                        return;
                    Logging.LOGEXT("But process because FORCED");
                }

                updateShownIds();

                State = States.PrepareIpnRequest;

                Dictionary<string, object> request = prepareIpnRequest();

                // send request
                State = States.SendIpnRequest;
                string webDomain = getWebDomain();
                var response = sendRequest(String.Format(IPN_REQUEST_URL, webDomain), request);
                // sendRequest returns null both for an HTTP error status and for an exception, and
                // both are reported to the service as an SWP result error.
                if (response == null)
                    // The request was sent, but there is an error
                    reportError("Unexpected SWP response");
                else
                {
                    // process response
                    State = States.ProcessIpnResponse;
                    processIpnResponse(response, forced);
                }
            }
            catch (Exception ex)
            {
                Logging.LOG($"Failed to update IPN status: {ex}");
            }
            finally
            {
                // Reached even after an exception, so State goes back to None and the close check
                // runs.
                State = States.None;
            }
        }

        private static void reportError(string error)
        {
            sendIpnCommand(new UpdateIpnInfoPacket { Details = UpdateIpnInfoPacket.InfoDetails.SWPResult, Error = error });
        }
        
        static void updateShownIds()
        {
            try
            {
                string ids = AppCore.getRegString("ShownIds", keyName: IpnRegPath);
                if (string.IsNullOrEmpty(ids))
                    return;

                // Example: "12;abc;34" stores 12 and 34 as shown, and "abc" is skipped.
                foreach (var id in ids.Split(new[] { ';' }))
                {
                    if (long.TryParse(id, out long shownId))
                        IPNNotification.storeState(shownId, IPNNotification.States.Shown);
                }

                // The value is deleted after the ids are stored. Any registry error abandons the
                // rest silently and can leave the value in place.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(IpnRegPath))
                    key.DeleteValue("ShownIds");
            }
            catch {}
        }

        private static Dictionary<string, object> prepareIpnRequest()
        {
            State = States.PrepareIpnRequest;
            
            var request = new Dictionary<string, object>();

            // license info from files
            LicenseManager.LazyInitialize = true;
            var licRaw = LicenseManager.License.GetRawAsJson();

            request["subscription"] = prepareLicenseDetails(licRaw);
            request["os_version"] = Utils.OSVersion.ToString(4);

            string hwid = Utils.getHardwareId();
            // Dashes are removed, then the first and last characters are dropped: "XAB-12Y"
            // becomes "XAB12Y" and then "AB12". An empty id, or one shorter than three characters,
            // is sent as null.
            hwid = string.IsNullOrEmpty(hwid) ? null : hwid.Replace("-", "");

            request["hw_id"] = hwid == null || hwid.Length < 3 ? null : hwid.Substring(1, hwid.Length - 2);
            request["product"] = (int)IPNProductType.PTB;
            request["product_locale"] = getLocale();
            request["build_number"] = getBuildNumber();
            request["os_type"] = (int)IPNOSType.Windows;
            request["ab"] = getAB();
            // JavaScriptSerializer writes this anonymous object's properties as a nested JSON
            // object.
            request["license_model"] = new
            {
                provider = -1,
                free = false,
                trial = false,
                period = (string)null,
            };
            request["previous_ipn"] = getPreviousIPNs();

            request["pd_installed_version"] = null;
            request["pax_installed"] = isPaxInstalled();

            request["is_test"] = getIsTest();

            // Added only when the machine-wide registry value is a non-empty string; a missing key
            // or value leaves it out.
            var campaign = getCampaignRef();
            if (!string.IsNullOrEmpty(campaign))
                request["campaign"] = campaign;

            return request;
        }

        private static string getCampaignRef()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CommonDefines.ToolsRegPath))
                return key?.GetValue(CommonDefines.UrlRefKeyName) as string;
        }

        private static bool getIsTest()
            => AppCore.getRegInt("PromoTest") != 0;

        private static int getAB()
        {
            int ab = AppCore.getRegInt("AB");
            if (ab <= 0)
            {
                // Random.Next is non-negative, so the value falls in 1..100. It is written back as
                // a DWord; a write failure is only logged and this value is still returned.
                ab = 1 + (new Random().Next() % 100);
                try
                {
                    using (var key = Registry.CurrentUser.CreateSubKey(AppCore.SERVICE_REG_KEY))
                        key.SetValue("AB", ab, RegistryValueKind.DWord);
                }
                catch (Exception ex)
                {
                    Logging.LOGEXT($"Failed to save AB value to registry: {ex}");
                }
            }

            return ab;
        }

        private static Dictionary<string, object> parseLicense(string licText)
        {
            Dictionary<string, object> ret = null;
            if (!string.IsNullOrEmpty(licText))
            {
                try
                {
                    ret = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(licText);
                }
                catch (Exception ex)
                {
                    Logging.LOG($"Can't parse license info json: {ex}");
                }
            }

            // Empty text or invalid JSON yields an empty dictionary, so prepareLicenseDetails then
            // sends every default.
            return ret ?? new Dictionary<string, object>();
        }

        #region operations

        static object _operationGuard = new object();
        static int _operationId = 0;

        /// <summary>
        /// Ids of sendRequest and sendIpnCommand calls still running; the set itself serves as the
        /// lock object.
        /// </summary>
        static HashSet<int> _activeOperations = new HashSet<int>();

        static bool hasActiveOperations()
        {
            lock (_activeOperations)
                return _activeOperations.Count > 0;
        }

        static void startOperation(int id)
        {
            lock (_activeOperations)
                _activeOperations.Add(id);
        }

        static void completeOperation(int id)
        {
            lock (_activeOperations)
            {
                _activeOperations.Remove(id);

                // The close check is queued each time the set becomes empty, in the same way as
                // the State setter does.
                if (_activeOperations.Count == 0)
                    // Leave the window at the very end
                    AppCore.dispExec(new Action(AppCore.checkStateAndClose));
            }
        }

        #endregion

        #region SWP

        /// <summary>
        /// Wraps sendRequestImpl with operation tracking. Any exception is logged and turned into
        /// null, so callers only ever see a dictionary or null.
        /// </summary>
        static IDictionary<string, object> sendRequest(string url, Dictionary<string, object> request)
        {
            int reqId = getOperationId();

            try
            {
                startOperation(reqId);

                return sendRequestImpl(reqId, url, request);
            }
            catch (Exception ex)
            {
                Logging.LOG($"IPN #{reqId} performing error: {ex}");
            }
            finally
            {
                completeOperation(reqId);
            }

            return null;
        }

        static int getOperationId()
        {
            // Post-increment under the lock gives each caller a distinct id, starting at 0.
            lock (_operationGuard)
                return _operationId++;
        }

        static IDictionary<string, object> sendRequestImpl(int reqId, string url, Dictionary<string, object> request)
        {
            var json = new JavaScriptSerializer().Serialize(request);

            Logging.LOGEXT($"IPN #{reqId} request: {json}");

            using (var client = new HttpClient())
            {
                var msg = new HttpRequestMessage(HttpMethod.Post, url);

                var content = new StringContent(json, Encoding.UTF8);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                msg.Content = content;
                
                // Blocks the calling thread on Result; the callers in this class run it inside
                // Task.Run.
                using (var resp = client.SendAsync(msg).Result)
                {
                    var resText = resp.Content.ReadAsStringAsync().Result;
                    if (resp.IsSuccessStatusCode)
                    {
                        Logging.LOGEXT($"IPN #{reqId} answer: code={resp.StatusCode}, result='{resText}'");
                        // The body is read first so it can be logged either way, but only a
                        // success status yields a parsed dictionary.
                        return new JavaScriptSerializer().Deserialize<IDictionary<string, object>>(resText);
                    }
                    else
                        Logging.LOG($"IPN #{reqId} response error: code={resp.StatusCode}, result='{resText}'");
                }
            }

            return null;
        }

        #region data preparation

        private static Dictionary<string, object> prepareLicenseDetails(string rawData)
        {
            Dictionary<string, object> licDetails = new Dictionary<string, object>();

            var origDetails = parseLicense(rawData);

            // Only these keys are sent. Values present in the license JSON are copied as they are,
            // and missing ones take the default shown. Example: {"uuid":"u1","extra":5} gives uuid
            // u1, edition "" and limit 0, and extra is dropped.
            foreach (var prm in new[] {
                        new KeyValuePair<string, object>("uuid", null),
                        new KeyValuePair<string, object>("activated_at", null),
                        new KeyValuePair<string, object>("edition", ""),
                        new KeyValuePair<string, object>("main_period_ends_at", null),
                        new KeyValuePair<string, object>("grace_period_ends_at", null),
                        new KeyValuePair<string, object>("is_auto_renewable", false),
                        new KeyValuePair<string, object>("is_nfr", false),
                        new KeyValuePair<string, object>("is_suspended", false),
                        new KeyValuePair<string, object>("is_expired", false),
                        new KeyValuePair<string, object>("is_grace_period", false),
                        new KeyValuePair<string, object>("is_trial", false),
                        new KeyValuePair<string, object>("limit", 0),
                        new KeyValuePair<string, object>("usage", 0),
                        new KeyValuePair<string, object>("hosts", new object[] { }),
                        new KeyValuePair<string, object>("products", null),
                        new KeyValuePair<string, object>("cep_option", false),
                })
            {
                if (origDetails.TryGetValue(prm.Key, out object val))
                    licDetails[prm.Key] = val;
                else
                    licDetails[prm.Key] = prm.Value;
            }

            return licDetails;
        }

        #endregion
        #region results processing

        static void processIpnResponse(IDictionary<string, object> resp, bool forced)
        {
            // A missing "ipns" key makes the indexer throw, which ends the pass in the catch of
            // checkIpnStatusAsync. A value that is not enumerable gives null, and the count stays
            // -1.
            object[] ipns = (resp["ipns"] as System.Collections.IEnumerable)?.Cast<object>().ToArray();   // object[] on .NET, ArrayList on Mono

            int notificationsCount = -1;
            DateTime recheck = DateTime.MaxValue;
            if (ipns != null)
            {
                notificationsCount = 0;
                // Each element must be a dictionary, or the cast throws.
                foreach (IDictionary<string, object> ipn in ipns)
                {
                    var info = IPNNotification.create(ipn, _ipnProps);
                    if (!info.canShow())
                        continue;

                    // The earliest time returned by a failed condition check is kept as the
                    // recheck time; the item is still passed on for display.
                    if (!info.checkAddConditions(out DateTime? condTime) && condTime != null && condTime.Value < recheck)
                        recheck = condTime.Value;

                    info.ForcedShow = forced;
                    // info is declared inside the loop, so each dispatched action captures its own
                    // notification.
                    AppCore.dispExec(new Action(() => NotificationsManager.showNotification(info)));
                    notificationsCount++;
                }
                Logging.LOGEXT($"IPNs count: {ipns.Length}, notifications count: {notificationsCount}, skipped: {ipns.Length - notificationsCount}");
            }
            else
                Logging.LOGEXT($"No IPNs in SWP response");

            // Count is -1 when the response had no list; otherwise it is the number passed on.
            // NeedRecheck is set only when some condition produced a time.
            var packet = new UpdateIpnInfoPacket
            {
                Details = UpdateIpnInfoPacket.InfoDetails.NotificationsCount,
                Count = notificationsCount,
            };

            if (recheck < DateTime.MaxValue)
                packet.NeedRecheck = recheck;

            sendIpnCommand(packet);
        }

        internal static long[] getPreviousIPNs()
        {
            var ipns = new List<long>();

            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(IpnRegPath))
                {
                    foreach (var name in key.GetValueNames())
                    {
                        // Value names that parse as positive longs are taken as ids of earlier
                        // IPNs; other names are ignored. CreateSubKey makes the key if it is
                        // absent.
                        if (long.TryParse(name, out long id) && (id > 0))
                            ipns.Add(id);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.LOGEXT($"Failed to enumerate stored notifications: {ex}");
            }

            return ipns.ToArray();
        }

        private static bool isPaxInstalled()
            => false;

        static object getBuildNumber()
        {
            // Only the revision part of this assembly's version is sent.
            return typeof(IPNManager).Assembly.GetName().Version.Revision;   // SyreVex is the entry assembly
        }

        /// <summary>
        /// Example: "en-US" becomes "en_US".
        /// </summary>
        private static object getLocale()
            => CultureInfo.CurrentUICulture.Name.Replace('-', '_');

        #endregion
        #region report status of notification status

        /// <summary>
        /// Informs the local service, CEP and the web report endpoint, in that order, that an IPN
        /// was displayed.
        /// </summary>
        internal static void notificationShown(IPNNotification ipn)
        {
            sendIpnCommand(new UpdateIpnInfoPacket
            {
                Details = UpdateIpnInfoPacket.InfoDetails.Displayed,
                Id = ipn.Id
            });

            sendCEP(ipn, CEPEvents.IPNShown);
            sendIpnReportStatus(ipn.Id, ReportStatuses.Shown);
        }

        // final check if we can show a notification
        internal static bool canShowIpn()
        {
            var props = getIpnInfo(GetIpnInfoPacket.RequestValues.CanShowProperty);
            Logging.LOGEXT($"Checked canShowIpn={props?.CanShowIpn}");
            return props != null && props.CanShowIpn;
        }

        private static IpnInfoValuesPacket getIpnInfo(GetIpnInfoPacket.RequestValues req)
        {
            var res = sendIpnCommand(new GetIpnInfoPacket
            {
                Values = req
            });

            // Any other reply, or none, is treated as no information.
            if (res != null && res.Command == Commands.IpnInfo)
                return res as IpnInfoValuesPacket;

            return null;
        }

        internal static PacketBase sendIpnCommand(PacketBase packet)
        {
            int reqId = getOperationId();
            try
            {
                startOperation(reqId);
                // A new Client is made per command. The operation stays registered until
                // sendCommand returns or throws, and exceptions reach the caller.
                return new Client(new ToolIdentity(COMMUNICATION_CLIENT_ID)).sendCommand(packet);
            }
            finally
            {
                completeOperation(reqId);
            }
        }

        #endregion
        #region processing of action

        static string cepSourceFromAction(bool isButtonAction)
            => isButtonAction ? CEPEvents.SourceButton : CEPEvents.SourceBody;

        static ReportStatuses statusFromAction(bool isButtonAction)
            => isButtonAction ? ReportStatuses.ActionButton : ReportStatuses.Body;

        internal static void processNotificationClick(long id, string url, bool isButtonAction)
        {
            // An empty url is sent to the service as a cancel; otherwise the url is opened through
            // OpenFileAction.
            Logging.LOGEXT($"Process IPN notify click: id={id}, url={url}, isButtonAction={isButtonAction}");

            // 1. send click to SWP
            if (string.IsNullOrEmpty(url))
                // Cancel
                sendIpnCommand(new IpnActionsPacket { Actions = IpnActionsPacket.IpnActions.Cancel });
            else
                // Custom action
                new OpenFileAction(url).execute();

            // The type is passed as null because only the id is known here.
            sendCEP(id, null, CEPEvents.IPNClicked, CEPEvents.SourcePrmName, cepSourceFromAction(isButtonAction));

            // 2. report status
            sendIpnReportStatus(id, statusFromAction(isButtonAction));
        }

        internal static void sendIpnReportStatus(long id, ReportStatuses status)
        {
            var domain = getWebDomain();
            var url = String.Format(IPN_REPORT_URL, domain, id);
            Logging.LOGEXT($"Send report to {url} with {status}");

            Dictionary<string, object> request = new Dictionary<string, object>
            {
                { "status", (int)status }
            };

            // Fire and forget: the POST runs on the thread pool, its result is ignored, and
            // sendRequest logs any failure.
            Task.Run(() => sendRequest(url, request));
        }

        internal static string getWebDomain()
        {
            // A registry WebDomain value takes precedence over the domain from the license.
            var domain = AppCore.getRegString("WebDomain");
            if (string.IsNullOrEmpty(domain))
                domain = LicenseManager.License.GetWebDomain();
            return domain;
        }

        internal static void sendCEP(IPNNotification ipn, string action, params string[] prmsAndVals)
        {
            string type = getNotificationTypeString(ipn.NotificationType);
            sendCEP(ipn.Id, type, action, prmsAndVals);
        }

        private static string getNotificationTypeString(NotificationTypes notificationType)
        {
            switch (notificationType)
            {
                case NotificationTypes.System: return CEPEvents.TypeSystem;
                case NotificationTypes.Custom: return CEPEvents.TypeCustom;
                default: return CEPEvents.TypeSystem;
            }
        }

        internal static void sendCEP(long id, string ipnType, string action, params string[] prmsAndVals)
        {
            var parameters = new CEPDictionary();
            // prmsAndVals must hold name and value pairs such as ("Source", "Button"), since each
            // step reads index i + 1. The id, type and AB entries are written afterwards and
            // replace any pair with the same name.
            for (int i = 0; i < prmsAndVals.Length; i += 2)
                parameters[prmsAndVals[i]] = prmsAndVals[i + 1];
            parameters[CEPEvents.IpnIdPrmName] = id;
            parameters[CEPEvents.IpnTypePrmName] = ipnType;
            // getAB runs on every event, so it may create and store the value if it does not exist
            // yet.
            parameters[CEPEvents.IpnABPrmName] = getAB();

            CEP.log(action, null, parameters);
        }

        #endregion
        #endregion
        #endregion

        /// <summary>
        /// Set by each status pass and passed to every IPNNotification.create call in that pass.
        /// </summary>
        static IpnInfoValuesPacket _ipnProps = null;
    }
}
