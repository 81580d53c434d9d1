using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.Serialization.Formatters.Binary;

namespace ToolboxCommon
{
    /// <summary>
    /// A value a tool publishes for the other tools of the session in a named memory map: a length,
    /// then the value serialized.
    /// </summary>
    public class SharedMemory
    {
        const int Capacity = 4096;
        readonly MemoryMappedFile _map;

        public SharedMemory(string mapId)
        {
            _map = MemoryMappedFile.CreateOrOpen("Local\\" + mapId, Capacity);
        }

        public void SetData<T>(T data)
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, data);
            using (MemoryMappedViewAccessor view = _map.CreateViewAccessor())
            {
                view.Write(0, (int)stream.Length);
                view.WriteArray(sizeof(int), stream.ToArray(), 0, (int)stream.Length);
            }
        }

        public void Close() => _map.Dispose();
    }
}
