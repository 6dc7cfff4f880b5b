using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// A part of a unit that has a drawing of its own. A unit writes each one as a "Components"
    /// element.
    /// </summary>
    [XmlType("Component")]
    [DataContract(Name = "Component")]
    public class AhuComponent : BaseModel
    {
        public AhuComponent() : base()
        {
            DxfFileName = string.Empty;
        }

        /// <summary>
        /// Set again after every load, like the unit's own.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public CustomerData CustomerData { get; set; }

        /// <summary>
        /// File name of the component's drawing; empty when it has none.
        /// </summary>
        [DataMember]
        public string DxfFileName { get; set; }

        [OnDeserializing]
        private void OnDeserializingMethod(StreamingContext context)
        {
            DxfFileName = string.Empty;
        }
    }
}
