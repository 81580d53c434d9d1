using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Media.Imaging;

namespace ToolboxCommon.Communication
{
    /// <summary>What a packet asks of the agent, or answers.</summary>
    public enum Commands
    {
        None,
        /// <summary>The tool's icon in the agent, drawn by the tool (its progress).</summary>
        Image,
        GetIpnInfo,
        IpnInfo,
        UpdateIpnInfo,
        IpnActions,
    }

    /// <summary>
    /// A message to or from the agent: its command, then its public properties as JSON. An
    /// answer is read back into the packet class that carries its command.
    /// </summary>
    public class PacketBase
    {
        public virtual Commands Command => Commands.None;

        static Dictionary<Commands, Type> _types;

        internal string toJson() => new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(this);

        internal static PacketBase fromReply(string reply)
        {
            if (string.IsNullOrEmpty(reply))
                return null;
            var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            var values = serializer.Deserialize<Dictionary<string, object>>(reply);
            if (!values.TryGetValue(nameof(Command), out object cmd) || !Enum.TryParse($"{cmd}", out Commands command)
                || !packetTypes().TryGetValue(command, out Type type))
                return null;
            values.Remove(nameof(Command));
            return (PacketBase)serializer.ConvertToType(values, type);
        }

        /// <summary>The packet classes of this library, by their command.</summary>
        /// <summary>The library's types; where some cannot load (no WPF, as under Mono), the others.</summary>
        static IEnumerable<Type> loadableTypes()
        {
            Type[] types;
            try
            {
                types = typeof(PacketBase).Assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                types = e.Types;
            }
            return types.Where(t =>
            {
                try
                {
                    return t != null && typeof(PacketBase).IsAssignableFrom(t);
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }

        static Dictionary<Commands, Type> packetTypes()
        {
            if (_types == null)
            {
                var types = new Dictionary<Commands, Type>();
                foreach (Type t in loadableTypes().Where(t => typeof(PacketBase).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
                    types[((PacketBase)Activator.CreateInstance(t)).Command] = t;
                _types = types;
            }
            return _types;
        }
    }

    /// <summary>An image for the agent to show as the tool's icon, sent as base64 TIFF or PNG.</summary>
    public class ImagePacket : PacketBase
    {
        public override Commands Command => Commands.Image;

        public string Format { get; set; }

        public string Data { get; set; }

        public void asTiff(BitmapSource image) => encode(new TiffBitmapEncoder(), "tiff", image);

        public void asPng(BitmapSource image) => encode(new PngBitmapEncoder(), "png", image);

        void encode(BitmapEncoder encoder, string format, BitmapSource image)
        {
            if (image == null)
                return;
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                Data = Convert.ToBase64String(stream.ToArray());
            }
            Format = format;
        }
    }

    public partial class Client
    {
        System.Threading.Tasks.Task _iconSends = System.Threading.Tasks.Task.CompletedTask;

        /// <summary>
        /// Sends the tool's icon to the agent in the background, in the order given, so that a job's
        /// progress never waits for an agent that does not answer.
        /// </summary>
        public void sendCommand(ImagePacket packet)
        {
            lock (this)
                _iconSends = _iconSends.ContinueWith(_ => sendCommand((PacketBase)packet));
        }

        /// <summary>Sends a packet to the agent and returns its answer; null when there is none.</summary>
        public PacketBase sendCommand(PacketBase packet)
        {
            try
            {
                return PacketBase.fromReply(send(packet.Command.ToString(), packet.toJson()));
            }
            catch (Exception e)
            {
                Logging.PTLog("Bad agent answer to {0}: {1}", packet.Command, e.Message);
                return null;
            }
        }
    }
}
