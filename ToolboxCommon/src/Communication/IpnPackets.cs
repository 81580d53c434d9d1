using System;

namespace ToolboxCommon.Communication
{
    /// <summary>SyreVex asks the agent about in-product notifications.</summary>
    public class GetIpnInfoPacket : PacketBase
    {
        public enum RequestValues
        {
            AllValues,
            CanShowProperty,
        }

        public override Commands Command => Commands.GetIpnInfo;

        public RequestValues Values { get; set; }
    }

    /// <summary>The agent's answer to <see cref="GetIpnInfoPacket"/>.</summary>
    public class IpnInfoValuesPacket : PacketBase
    {
        public override Commands Command => Commands.IpnInfo;

        public bool CanShowIpn { get; set; }
    }

    /// <summary>SyreVex tells the agent how a check went and what was shown.</summary>
    public class UpdateIpnInfoPacket : PacketBase
    {
        public enum InfoDetails
        {
            SWPResult,
            NotificationsCount,
            Displayed,
        }

        public override Commands Command => Commands.UpdateIpnInfo;

        public InfoDetails Details { get; set; }
        public string Error { get; set; }
        public int Count { get; set; }
        public long Id { get; set; }
        public DateTime NeedRecheck { get; set; }
    }

    /// <summary>An action the user took on a notification, for the agent to carry out.</summary>
    public class IpnActionsPacket : PacketBase
    {
        public enum IpnActions
        {
            Cancel,
        }

        public override Commands Command => Commands.IpnActions;

        public IpnActions Actions { get; set; }
    }
}
