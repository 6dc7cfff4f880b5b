/*
 * Wraps XmlSerializer to write objects to files or strings and read them back, with optional extra
 * types so derived classes can be handled. TryDeserialize reports failure as false instead of
 * throwing, and SetXmlElementDataToCData wraps an element's text in a CDATA section by string
 * insertion.
 */
using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.XPath;

namespace BelviLix.Plugins
{
    public class XmlSerializeUtils
    {
        #region [Methods]
        public static void SerializeObject<T>(T obj, string file_name, Type[] extra_types)
        {
            // FileMode.Create truncates an existing file, and FileShare.None keeps other handles
            // out while writing.
            using (FileStream stm = new FileStream(file_name, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                XmlSerializer ser = extra_types != null ? new XmlSerializer(typeof(T), extra_types) : new XmlSerializer(typeof(T));
                ser.Serialize(stm, obj);
                stm.Close();
            }
        }

        public static string SerializeObject<T>(T obj, Type[] extra_types = null)
        {
            string ret = string.Empty;
            // extra_types lists types beyond T that may appear in the graph, such as subclasses of
            // a declared member type.
            XmlSerializer ser = extra_types != null ? new XmlSerializer(typeof(T), extra_types) : new XmlSerializer(typeof(T));
            using (MemoryStream stm = new MemoryStream())
            {
                ser.Serialize(stm, obj);
                stm.Position = 0;
                var sr = new StreamReader(stm);
                // The text is read back whole, including the XML declaration the serializer
                // writes.
                ret = sr.ReadToEnd();
                stm.Close();
            }
            return ret;
        }

        public static T DeserializeObjectFromFile<T>(string file_name, Type[] extra_types = null)
        {
            T ret = default(T);
            // FileShare.ReadWrite lets the file be opened while another handle still has it open
            // for writing.
            using (FileStream fs = new FileStream(file_name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                XmlSerializer ser = extra_types != null ? new XmlSerializer(typeof(T), extra_types) : new XmlSerializer(typeof(T));

                ret = (T)ser.Deserialize(fs);
                fs.Close();
            }

            return ret;
        }

        public static T DeserializeObject<T>(string xmlContent, Type[] extra_types = null)
        {
            System.IO.Stream xml = new MemoryStream(Encoding.UTF8.GetBytes(xmlContent));
            XmlSerializer ser = extra_types != null ? new XmlSerializer(typeof(T), extra_types) : new XmlSerializer(typeof(T));
            // Errors during reading propagate as exceptions, unlike TryDeserialize.
            return (T)ser.Deserialize(xml);
        }

        /// <summary>
        ///  Safe deserialization (doesn't throw an exception if deserialization cannot be performed)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xmlContent"></param>
        /// <param name="extra_types"></param>
        /// <param name="obj"></param>
        /// <returns>True for success, otherwise false</returns>
        public static bool TryDeserialize<T>(string xmlContent, Type[] extra_types, out T obj) where T : class
        {
            obj = null;
            XmlSerializer ser = extra_types != null ? new XmlSerializer(typeof(T), extra_types) : new XmlSerializer(typeof(T));
            // CanDeserialize only checks that the root element's name and namespace fit T. The
            // body is read by Deserialize itself. Malformed XML or a body that does not fit T
            // gives false.
            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xmlContent)))
                {
                    var ret = ser.CanDeserialize(reader);
                    if (ret)
                        obj = ser.Deserialize(reader) as T;

                    return ret;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Expects xmlElement_ to be an opening tag such as &lt;Data&gt;: CDATA starts right after
        /// its first occurrence, and the closing tag is found by inserting / after the first
        /// character, so &lt;Data&gt;abc&lt;/Data&gt; becomes
        /// &lt;Data&gt;&lt;![CDATA[abc]]&gt;&lt;/Data&gt;.
        /// </summary>
        public static string SetXmlElementDataToCData(string xmlData_, string xmlElement_)
        {
            if ((xmlElement_.Length < 1) || (xmlData_.Length < (2 * xmlElement_.Length)))
                if (!xmlElement_.StartsWith("<") && !xmlElement_.EndsWith(">"))
                    return string.Empty;

            // An element not present in the data returns an empty string.
            if (xmlData_.IndexOf(xmlElement_) < 0)
                return string.Empty;

            string suffix = string.Empty;
            int index_of_startTag = xmlData_.IndexOf(xmlElement_) + xmlElement_.Length;
            // A newline right after the tag is kept before the CDATA start, and a newline is added
            // after <![CDATA[ and after ]]>; Substring needs at least two characters after the
            // tag.
            if (xmlData_.Substring(index_of_startTag, 2) == System.Environment.NewLine)
            {
                index_of_startTag += 2;
                suffix = System.Environment.NewLine;
            }


            string withCDataStart = xmlData_.Insert(index_of_startTag, "<![CDATA[" + suffix);
            // The closing tag must exist after the insertion point, since Insert fails on an index
            // of -1.
            int index_of_endTag = withCDataStart.IndexOf(xmlElement_.Insert(1, "/"));
            return withCDataStart.Insert(index_of_endTag, "]]>" + suffix);
        }

        #endregion [Methods]
    }


}
