/*
 * Shared base of the plugin models: identity, descriptive text, weight, product code and a
 * ModelProperties list, usable by both XmlSerializer and DataContractSerializer.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.AHU
{
    [DataContract]
    public class BaseModel
    {
        [DataMember]
        [XmlElement("URL")]
        public string Url { get; set; } = string.Empty;
        [DataMember]
        public string Description { get; set; } = string.Empty;
        [DataMember]
        public string Manufacturer { get; set; } = string.Empty;

        public BaseModel()
        {
            InitializeProperties();
        }

        /// <summary>
        /// this() has already initialized the object. ID is assigned last because
        /// InitializeProperties resets it to empty.
        /// </summary>
        public BaseModel(string id) : this()
        {
            InitializeProperties();
            ID = id;
        }

        [DataMember]
        public string ID { get; set; }
      
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public double Weight { get; set; }

        [DataMember]
        public string ModelParameters { get; set; }

        [DataMember(Name = "prop")]
        [XmlElement("prop")]

        public ModelProperties Properties { get; set; }

        [DataMember(Name = "ProductCode")]
        [XmlElement("ProductCode")]
        public string ProductCode { get; set; }

        /// <summary>
        /// DataContractSerializer skips constructors and property initializers, so this resets ID,
        /// ProductCode and Properties. Url, Description and Manufacturer stay null unless the data
        /// has them.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializingMethod(StreamingContext context)
        {
            InitializeProperties();
        }

        private void InitializeProperties()
        {
            ID = string.Empty;
            ProductCode = string.Empty;
            Properties = new ModelProperties();
        }
    }
}
