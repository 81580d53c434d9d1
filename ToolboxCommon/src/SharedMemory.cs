using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.Serialization.Formatters.Binary;

namespace ToolboxCommon
{
    /// <summary>A named block of memory through which the toolbox's programs read one another's state.</summary>
    public class SharedMemory
    {
        const int Size = 4096;
        readonly MemoryMappedFile _map;

        public SharedMemory(string mapId)
        {
            _map = MemoryMappedFile.CreateOrOpen(mapId, Size);
        }

        /// <summary>Writes the value (length, then its serialized bytes).</summary>
        public void SetData(object value)
        {
            try
            {
                var buffer = new MemoryStream();
                new BinaryFormatter().Serialize(buffer, value);
                using (var view = _map.CreateViewStream(0, Size))
                using (var writer = new BinaryWriter(view))
                {
                    writer.Write((int)buffer.Length);
                    writer.Write(buffer.ToArray());
                }
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to write the shared state: {0}", e.Message);
            }
        }
    }
}
