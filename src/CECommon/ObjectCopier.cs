using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace CECommon
{
    public static class ObjectCopier
    {
        /// <summary>
        /// Deep copy through binary serialisation; null gives the default value.
        /// </summary>
        public static T Clone<T>(T source)
        {
            if (source == null)
                return default(T);
            var formatter = new BinaryFormatter();
            using (var ms = new MemoryStream())
            {
                formatter.Serialize(ms, source);
                ms.Position = 0;
                return (T)formatter.Deserialize(ms);
            }
        }
    }
}
