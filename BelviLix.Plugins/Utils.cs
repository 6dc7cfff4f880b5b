/*
 * Static helpers shared by the plugins: cloning, XML round trips of AirDevice products, a
 * temp-folder lookup and a WPF visual-tree search. Product XML is read by looking for marker
 * strings in the text and written with the object's concrete subtype, so the two methods pair up
 * for AirDevice, FlowDamper, FireDamper and ClimateBeam.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BelviLix.Plugins.Models.Ventilation;
using System.Runtime.Serialization;

namespace BelviLix.Plugins
{
    public class Utils
    {
        /// <summary>
        /// NONE is 1, not 0, so it is a bit of its own; CoolingSupply and HeatingSupply share the
        /// COOLING and HEATING bits.
        /// </summary>
        [Flags]
        public enum PipeSystemType
        {
            NONE = 1,
            COOLING = 1 << 1,
            HEATING = 1 << 2,
            BOTH = 1 << 3,
            // The names the view models read the cooling and heating values by.
            CoolingSupply = COOLING,
            HeatingSupply = HEATING
        };

        /// <summary>
        /// Serializer round trip with reference preservation, the same steps as
        /// ObjectCloneUtils.DeepClone.
        /// </summary>
        public static T DeepCloneSlow<T>(T obj)
        {
            using (var ms = new MemoryStream())
            {
                var serializer = new DataContractSerializer(obj.GetType(), null, int.MaxValue, false, true, null);
                serializer.WriteObject(ms, obj);
                ms.Position = 0;

                return (T)serializer.ReadObject(ms);
            }
        }

        /// <summary>
        /// Null is rejected here before the expression-tree field cloner runs.
        /// </summary>
        public static T DeepClone<T>(T obj)
        {
            if (obj == null)
            {
                throw new Exception("Cannot copy null object");
            }
            return ExpressionTreeCloner.DeepFieldClone<T>(obj);
        }

        public static AirDevice DeserializeToProduct(string xml)
        {
            AirDevice device = null;
            if (String.IsNullOrEmpty(xml))
            {
                return null;
            }
            // Markers are tested in this order, so text that holds both an air device marker and
            // dFireDamperType becomes a plain AirDevice; text with no marker returns null.
            if (xml.Contains("dSupplyType") || xml.Contains("dExtractType") || xml.Contains("dExhaustType") || xml.Contains("dOutdoorType"))
            {
                device = XmlSerializeUtils.DeserializeObject<AirDevice>(xml);
            }
            else if(xml.Contains("dFlowDamperType"))
            {
                device = XmlSerializeUtils.DeserializeObject<FlowDamper>(xml);
            }
            else if (xml.Contains("dFireDamperType"))
            {
                device = XmlSerializeUtils.DeserializeObject<FireDamper>(xml);
            }
            else if (xml.Contains("CoolingBeamType"))
            {
                device = XmlSerializeUtils.DeserializeObject<ClimateBeam>(xml);
            }

            return device;
        }

        public static string SerializeProductToXml (AirDevice device)
        {
            // Subtypes are tested before the base so XmlSerializer is built for the concrete type
            // and writes its members and root element; a null device falls through to the last
            // call.
            if(device as ClimateBeam != null)
                return XmlSerializeUtils.SerializeObject(device as ClimateBeam);
            if (device as FlowDamper != null)
                return XmlSerializeUtils.SerializeObject(device as FlowDamper);
            if (device as FireDamper != null)
                return XmlSerializeUtils.SerializeObject(device as FireDamper);

            return XmlSerializeUtils.SerializeObject(device);
        }

        public static string GetApplicationTempPath(string applicationName)
        {
            // GetTempPath ends with a separator, so plain concatenation gives the folder; the
            // result adds a trailing backslash, or is empty if the folder cannot be created.
            string path = Path.GetTempPath() + applicationName;
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch (Exception ex)
            {
                return string.Empty;
            }

            return path + @"\";
        }

        /// <summary>
        /// Walks the tree depth first, yielding each matching descendant before its own children,
        /// at any depth; depObj itself is never returned, and null yields nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj)
            where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }


    }
}
