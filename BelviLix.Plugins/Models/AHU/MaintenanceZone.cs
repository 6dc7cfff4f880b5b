/*
 * A named box with length, width and height, placed at a 3D point with direction and normal
 * vectors, for XmlSerializer. ObjectHandle has no attribute, so it is written as an element with
 * its own name.
 */
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.AHU
{
    public class MaintenanceZone
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("length")]
        public double Length { get; set; }

        [XmlElement("width")]
        public double Width  { get; set; }

        [XmlElement("height")]
        public double Height { get; set; }

        [XmlElement("position")]
        public Point3D Position { get; set; }

        [XmlElement("direction")]
        public Vector3D Direction { get; set; }

        [XmlElement("normal")]
        public Vector3D Normal { get; set; }

        public string ObjectHandle { get; set; }

        public MaintenanceZone()
        {

        }
    }
}
