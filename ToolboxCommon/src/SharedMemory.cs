using System;
using System.Collections;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.Serialization.Formatters.Binary;

namespace ToolboxCommon
{
    /// <summary>
    /// A value one tool publishes for the others under a map id: a named shared memory map that
    /// lives while the publishing tool holds it open. The value is kept as its length followed by
    /// its binary-serialized form; a map that does not exist reads as the type's default.
    /// </summary>
    public class SharedMemory
    {
        const int Capacity = 16 * 1024;

        readonly string _mapId;
        MemoryMappedFile _map;

        public SharedMemory(string mapId)
        {
            _mapId = mapId;
            _map = MemoryMappedFile.CreateOrOpen(mapId, Capacity);
        }

        /// <summary>Publishes <paramref name="value"/> (a serializable value: an enum, a bool, a Hashtable …).</summary>
        public void SetData(object value)
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, value);
            using (var view = _map.CreateViewStream())
            {
                var writer = new BinaryWriter(view);
                writer.Write((int)stream.Length);
                writer.Write(stream.GetBuffer(), 0, (int)stream.Length);
                writer.Flush();
            }
        }

        /// <summary>Stops publishing: the map ends once no tool holds it.</summary>
        public void Close()
        {
            _map?.Dispose();
            _map = null;
        }

        /// <summary>The value published under <paramref name="mapId"/>, or default(T) when none is.</summary>
        public static T GetData<T>(string mapId)
        {
            try
            {
                using (var map = MemoryMappedFile.OpenExisting(mapId, MemoryMappedFileRights.Read))
                using (var view = map.CreateViewStream(0, 0, MemoryMappedFileAccess.Read))
                {
                    int length = new BinaryReader(view).ReadInt32();
                    if (length <= 0)
                        return default(T);
                    return new BinaryFormatter().Deserialize(view) is T value ? value : default(T);
                }
            }
            catch (FileNotFoundException)
            {
                return default(T);
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to read shared memory {0}: {1}", mapId, e.Message);
                return default(T);
            }
        }

        /// <summary>One entry of a Hashtable published under <paramref name="mapId"/>, or default(T).</summary>
        public static T GetDataSingleFromHashTable<T>(string mapId, string key)
        {
            Hashtable table = GetData<Hashtable>(mapId);
            return table != null && table[key] is T value ? value : default(T);
        }
    }
}
