/*
 * Converts objects to and from JSON text with DataContractJsonSerializer, holding the JSON as
 * UTF-8 bytes in memory streams.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;

namespace BelviLix.Plugins
{
    public class JSonSerializeUtils
    {
        #region [Methods]
        public static string SerializeObject<T>(T t)
        {
            // The serializer is built from the runtime type of t, so a derived instance is written
            // with its own contract, and a null t throws here.
            var serializer = new DataContractJsonSerializer(t.GetType());
            MemoryStream memStm = new MemoryStream();
            serializer.WriteObject(memStm, t);
            string jsonizedString = Encoding.UTF8.GetString(memStm.ToArray());
            memStm.Close();
            return jsonizedString;
        }

        public static T DeserializeObject<T>(string jsonString)
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            MemoryStream memStm = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            return (T)serializer.ReadObject(memStm);
        }
        #endregion
    }
}
