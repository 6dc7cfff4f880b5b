using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// One connection of a unit, written as a "Connection" element with attributes. Positions and
    /// sizes are in millimetres in the coordinates of the unit's drawing; the direction points out
    /// of the unit.
    /// </summary>
    [XmlType("Connection")]
    [DataContract(Name = "Connection")]
    public class AhuConnection
    {
        public AhuConnection()
        {
            ID = string.Empty;
            ConnectionType = string.Empty;
        }

        [DataMember]
        [XmlAttribute("id")]
        public string ID { get; set; }

        /// <summary>
        /// Kind of connection, such as "duct" or "pipe".
        /// </summary>
        [DataMember]
        [XmlAttribute("type")]
        public string ConnectionType { get; set; }

        /// <summary>
        /// The air side or liquid system the connection belongs to.
        /// </summary>
        [DataMember]
        [XmlAttribute("systemType")]
        public MagiDefines.EWA_SystemType SystemType { get; set; }

        /// <summary>
        /// True when the opening is closed with a plug and takes no duct.
        /// </summary>
        [DataMember]
        [XmlAttribute("plug")]
        public bool Plug { get; set; }

        [DataMember]
        [XmlAttribute("x")]
        public double X { get; set; }

        [DataMember]
        [XmlAttribute("y")]
        public double Y { get; set; }

        [DataMember]
        [XmlAttribute("z")]
        public double Z { get; set; }

        [DataMember]
        [XmlAttribute("dx")]
        public double DirectionX { get; set; }

        [DataMember]
        [XmlAttribute("dy")]
        public double DirectionY { get; set; }

        [DataMember]
        [XmlAttribute("dz")]
        public double DirectionZ { get; set; }

        /// <summary>
        /// Diameter of a round connection; 0 for a rectangular one, which has Width and Height.
        /// </summary>
        [DataMember]
        [XmlAttribute("diameter")]
        public double Diameter { get; set; }

        [DataMember]
        [XmlAttribute("width")]
        public double Width { get; set; }

        [DataMember]
        [XmlAttribute("height")]
        public double Height { get; set; }

        public bool IsPlug()
        {
            return Plug;
        }
    }
}
