using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace ToolboxCommon.Communication
{
    /// <summary>Agent commands (smallest version; H2 owns this file).</summary>
    public enum Commands
    {
        None,
        GetIpnInfo,
        IpnInfo,
        UpdateIpnInfo,
        IpnActions,
    }

    /// <summary>A message to or from the agent, carried as JSON with its command.</summary>
    public class PacketBase
    {
        public virtual Commands Command => Commands.None;

        /// <summary>The packet types the agent answers with, by command.</summary>
        static readonly Dictionary<Commands, Type> _replyTypes = new Dictionary<Commands, Type>
        {
            { Commands.IpnInfo, typeof(IpnInfoValuesPacket) },
        };

        internal string toJson() => new JavaScriptSerializer().Serialize(this);

        internal static PacketBase fromReply(string reply)
        {
            if (string.IsNullOrEmpty(reply))
                return null;
            var serializer = new JavaScriptSerializer();
            var values = serializer.Deserialize<Dictionary<string, object>>(reply);
            if (!values.TryGetValue(nameof(Command), out object cmd) || !Enum.TryParse($"{cmd}", out Commands command)
                || !_replyTypes.TryGetValue(command, out Type type))
                return null;
            values.Remove(nameof(Command));
            return (PacketBase)serializer.ConvertToType(values, type);
        }
    }

    public partial class Client
    {
        /// <summary>Sends a packet to the agent and returns its answer; null when there is none.</summary>
        public PacketBase sendCommand(PacketBase packet)
        {
            try
            {
                return PacketBase.fromReply(send(packet.Command.ToString(), packet.toJson()));
            }
            catch (Exception e)
            {
                Logging.LOG($"Bad agent answer to {packet.Command}: {e.Message}");
                return null;
            }
        }
    }
}
