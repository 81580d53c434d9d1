using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace ArchiveCommon
{
    /// <summary>One finished job, kept in the history between runs.</summary>
    [Serializable]
    public class CompletedItem
    {
        public string name;
        public string statusString;
        public string fullResultPath;
    }
}

namespace ToolboxCommon
{
    /// <summary>
    /// A list kept as bytes (BinaryFormatter). As its callers use it, Serialize reads the bytes
    /// into a list and DeSerialize writes a list to bytes.
    /// </summary>
    public static class BinarySerializer<T>
    {
        public static List<T> Serialize(byte[] data)
        {
            if (data == null || data.Length == 0)
                return new List<T>();
            try
            {
                using (var stream = new MemoryStream(data))
                    return (List<T>)new BinaryFormatter().Deserialize(stream);
            }
            catch (Exception e)
            {
                Logging.PTLog("Stored list of {0} is not readable: {1}", typeof(T).Name, e.Message);
                return new List<T>();
            }
        }

        public static byte[] DeSerialize(List<T> list)
        {
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, list ?? new List<T>());
                return stream.ToArray();
            }
        }
    }
}
