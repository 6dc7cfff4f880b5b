using System;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    ///   <para>GM model stored as base64 encoded node data.</para>
    /// </summary>
    public class GmModel
    {
        /// <summary>
        /// Each node takes 28 bytes of raw data. nNodes is the byte count divided by this, and a
        /// trailing remainder is dropped: 60 bytes give 2 nodes.
        /// </summary>
        private const int GmNodeSize = 28;

        /// <summary>
        ///   <para>Creates an empty GM model.</para>
        /// </summary>
        public GmModel()
        {
        }

        /// <summary>
        ///   <para>Creates a GM model with the given content.</para>
        /// </summary>
        /// <param name="content">The byte array of the model</param>
        public GmModel(byte[] content)
        {
            SetGmModel(content);
        }

        /// <summary>
        ///   <para>Base64 encoded model</para>
        /// </summary>
        [XmlText]
        public string Model { get; set; }

        /// <summary>
        ///    <para>Number of node in the model</para>
        /// </summary>
        [XmlAttribute("nNodes")]
        public int nNodes { get; set; }

        /// <summary>
        ///    <para>Set a model as byte[] array</para>
        /// </summary>
        /// <param name="content">Byte[] array</param>
        public void SetGmModel(byte[] content)
        {
            Model = Convert.ToBase64String(content);
            // A null array throws in the Base64 conversion before nNodes is touched.
            nNodes = content.Length / GmNodeSize;
        }

        /// <summary>
        ///    <para>Set a model as base64 encoded string</para>
        /// </summary>
        /// <param name="content">Base64 string</param>
        public void SetGmModel(string content)
        {
            // The content is decoded only to count its bytes, and invalid Base64 throws before
            // Model changes. A 56-byte payload gives 2 nodes.
            byte[] c = Convert.FromBase64String(content);
            Model = content;
            nNodes = c.Length / GmNodeSize;
        }
    }
}
