using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace ToolboxCommon.Communication
{
    /// <summary>A message for the toolbox agent: a command and its text.</summary>
    public class PacketBase
    {
        public string Command { get; protected set; }
        public string Payload { get; protected set; }
    }

    /// <summary>The tool's icon for the agent (e.g. with the progress drawn on it), as a base64 TIFF.</summary>
    public class ImagePacket : PacketBase
    {
        public ImagePacket() => Command = "Image";

        public void asTiff(BitmapSource image)
        {
            var encoder = new TiffBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                Payload = Convert.ToBase64String(stream.ToArray());
            }
        }
    }

    public partial class Client
    {
        /// <summary>Sends the packet to the agent; with no agent listening it is dropped and logged.</summary>
        public PacketBase sendCommand(PacketBase packet)
        {
            send(packet.Command, packet.Payload);
            return null;
        }
    }
}
