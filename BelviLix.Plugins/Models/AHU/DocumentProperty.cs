using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// Collection of DocumentProperty
    /// </summary>
    public class DocumentProperties : List<DocumentProperty>
    {
        /// <summary>
        /// Checks if there is a certain ModelProperty
        /// </summary>
        /// <param name="id">id to be checked</param>
        /// <returns>true if property id is found</returns>
        public bool HasProperty(string id)
        {
            // The first match by ID wins. Duplicate IDs are allowed but cannot be reached through
            // these lookups.
            return Exists(p => p.ID == id);
        }

        /// <summary>
        /// Gets value of the property
        /// </summary>
        /// <param name="id">id of the property</param>
        /// <returns>value of the property or string.Empty</returns>
        public DocumentProperty GetProperty(string id)
        {
            return Find(p => p.ID == id);
        }

        /// <summary>
        /// Gets visibility of the property
        /// </summary>
        /// <param name="id">id of the property</param>
        /// <returns>true if property is visible, false otherwise or if property do not exist</returns>
        public bool GetVisibility(string id)
        {
            // A missing property counts as invisible, and the comparison ignores case. A present
            // property with a null Visibility throws on ToLower.
            bool visibility = Exists(p => p.ID == id);

            if (visibility)
                if (GetProperty(id).Visibility.ToLower() == "true")
                {
                    visibility = true;
                }
                else
                {
                    visibility = false;
                }

            return visibility;
        }

    }

    /// <summary>
    /// DocumentProperty is a property that is related to ModelProperty and is used in profiles
    /// to document some properties like certificates or safety related documents eg.
    /// </summary>
    [DataContract()]
    public class DocumentProperty : ModelProperty
    {
        /// <summary>
        /// Document type tags written to the "documenttype" attribute. The default constructor and
        /// deserialization set the type to PDF.
        /// </summary>
        public const string PDF = "pdf";
        public const string URL = "url";

        /// <summary>
        /// Default constructor
        /// </summary>
        public DocumentProperty()
        {
            InitializeProperties();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="description">Description of the property</param>
        /// <param name="documenttype">Type of the document: pdf or html</param>
        /// <param name="content">Content of the property</param>
        public DocumentProperty(string description, string documenttype, string content) : base(string.Empty, description, string.Empty, string.Empty, "true")
        {
            Type = documenttype;
            Content = content;
        }

        /// <summary>
        /// Binary content is stored as Base64 text so that it fits into the element's XML text. A
        /// null array throws.
        /// </summary>
        public DocumentProperty(string description, string documenttype, byte[] content) :  base(string.Empty, description, string.Empty, string.Empty, "true")
        {
            Type = documenttype;
            Content = Convert.ToBase64String(content);
        }

        /// <summary>
        /// Type of the document: pdf or html
        /// </summary>
        [DataMember(Name = "documenttype", IsRequired = false)]
        [XmlAttribute("documenttype")]
        public string Type { get; set; }

        /// <summary>
        /// Content of the property
        /// </summary>
        [DataMember()]
        [XmlText()]
        public string Content { get; set; }

        /// <summary>
        /// Never serialized, so it is lost in any save and reload.
        /// </summary>
        [XmlIgnore]
        public string FileName { get; set; }

        [OnDeserializing]
        private void OnDeserializingMethod(StreamingContext context)
        {
            InitializeProperties();
        }

        private void InitializeProperties()
        {
            Type = PDF;
        }
    }
}
