using System;
using System.IO;
using System.Web.Script.Serialization;
using System.Windows.Media.Imaging;

namespace ToolboxCommon.Communication
{
    /// <summary>A message to the agent: its command, then its public properties as JSON.</summary>
    public class PacketBase
    {
        public virtual string CommandName => GetType().Name;
    }

    /// <summary>An image for the agent (the tool's icon in the agent).</summary>
    public class ImagePacket : PacketBase
    {
        public string Format { get; set; }
        public string Data { get; set; }

        public void asPng(BitmapSource image)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                Format = "png";
                Data = Convert.ToBase64String(stream.ToArray());
            }
        }
    }

    public partial class Client
    {
        /// <summary>Sends the packet to the agent; no packet comes back here.</summary>
        public PacketBase sendCommand(PacketBase packet)
        {
            send(packet.CommandName, new JavaScriptSerializer().Serialize(packet));
            return null;
        }
    }
}
