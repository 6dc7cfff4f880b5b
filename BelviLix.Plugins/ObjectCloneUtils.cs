/*
 * Copies objects deeply through a DataContractSerializer round trip in memory, or shallowly by
 * copying properties with reflection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;

namespace BelviLix.Plugins
{
    public class ObjectCloneUtils
    {
        public static T DeepClone<T>(T obj)
        {
            using (var ms = new MemoryStream())
            {
                // Reference preservation (the fifth argument) lets shared references and cycles
                // come back as they were in the source.
                var serializer = new DataContractSerializer(obj.GetType(), null, int.MaxValue, false, true, null);
                serializer.WriteObject(ms, obj);
                ms.Position = 0;

                return (T)serializer.ReadObject(ms);
            }
        }

        public static object Clone(object obj)
        {
            // Needs a parameterless constructor; only readable, writable properties of a
            // serializable type are copied, and their values are copied by reference.
            object clone = Activator.CreateInstance(obj.GetType());
            foreach(PropertyInfo pi in obj.GetType().GetProperties())
            {
                if (pi.CanRead && pi.CanWrite && pi.PropertyType.IsSerializable)
                {
                    pi.SetValue(clone, pi.GetValue(obj, null), null);
                }
            }

            return clone;
        }
    }
}
