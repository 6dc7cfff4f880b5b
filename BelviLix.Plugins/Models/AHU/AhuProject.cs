/*
 * Loads, validates, compares and writes a project of PluginAhu units as XML. ConvertXmlToProject
 * reads a file and checks a regrouped copy of it with ValidateXml. It then deserializes the
 * unchanged text and gives every unit and its children the customer data. RelocateElements does
 * the regrouping. Compare matches two projects by ID and by their units.
 */
using BelviLix.Plugins.Schemas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Windows.Media.Media3D;
using System.Xml.Linq;
using System.Xml;
using System.Xml.Schema;
using System.IO;

namespace BelviLix.Plugins.Models.AHU
{
    [XmlType("Project")]
    [DataContract(Name = "Project")]
    public class AhuProject : BaseModel
    {
        /// <summary>
        /// Has no XmlElement or DataMember, so it is lost when the project goes through the
        /// serializers.
        /// </summary>
        [XmlIgnore]
        public string SelectedAhuID { get; set; }

        /// <summary>
        /// Each unit is written as a repeated Ahu element directly under Project, with no wrapping
        /// list element.
        /// </summary>
        [XmlElement("Ahu")]
        [DataMember(Name = "Ahus")]
        public List<PluginAhu> Ahus { get; set; }

        public AhuProject() : base()
        {
            InitializeProperties();
        }

        public AhuProject(string id) : base(id)
        {
            InitializeProperties();
        }

        /// <summary>
        /// Holds PluginAhu's known types plus the project type, for the serializer.
        /// </summary>
        public static List<Type> GetKnownTypes()
        {
            List<Type> knownTypes = new List<Type>();
            knownTypes.AddRange(PluginAhu.GetKnownTypes());
            knownTypes.Add(typeof(AhuProject));
            return knownTypes;
        }

        /// <summary>
        /// A null output returns false and leaves it unchanged. Any other value, even an empty one,
        /// is replaced with the XML.
        /// </summary>
        public static bool SerializeAhusAndComponents(ref string output, AhuProject project)
        {
            if (output == null)
            {
                return false;
            }
            output = XmlSerializeUtils.SerializeObject(project, GetKnownTypes().ToArray());
            return true;
        }

        public static AhuProject DeserializeAhusAndComponents(string input, List<Type> knownTypes)
        {
            if (input == null)
            {
                return null;
            }
            return XmlSerializeUtils.DeserializeObject<AhuProject>(input, knownTypes.ToArray());
        }

        /// <summary>
        /// A missing file gives empty text. customerData must not be null. Errors from ValidateXml
        /// are thrown outside the try, so they reach the caller. A failure while deserializing or
        /// setting up the units returns null.
        /// </summary>
        public static AhuProject ConvertXmlToProject(string xmlFileName, AhuProject projectIn, List<Type> knownTypes, CustomerData customerData)
        {
            AhuProject project = null;
            string xmlDocument = string.Empty;
            if (File.Exists(xmlFileName))
            {
                xmlDocument = File.ReadAllText(xmlFileName, System.Text.Encoding.GetEncoding(1252));
            }
            // Validation works on its own regrouped copy. The text deserialized below is the file
            // content as it was read.
            ValidateXml(xmlDocument, customerData.SchemaNames);
            try
            {
                project = DeserializeAhusAndComponents(xmlDocument, knownTypes);
                if (project != null)
                {
                    foreach (PluginAhu ahu in project.Ahus)
                    {
                        // Only the first unit of projectIn is used as the source, and it is copied
                        // into every loaded unit.
                        if (projectIn != null && projectIn.Ahus != null && projectIn.Ahus.Count > 0)
                        {
                            ahu.CopyConnectionSystems(projectIn.Ahus[0]);
                        }
                        ahu.CustomerData = customerData;
                        ahu.Childs.ForEach(child => child.CustomerData = customerData);
                        ahu.Vendor = ahu.CustomerData.Customer;
                    }
                }
            }
            catch (Exception)
            {
                project = null;
            }
            return project;
        }

        public static void ValidateXml(string xmlData, List<string> schemas)
        {
            // With no schema names, the XML is not even parsed.
            if (schemas == null || schemas.Count <= 0)
            {
                return;
            }
            // Example: sibling prop elements are moved into a new Properties element. Components
            // elements are renamed Component and wrapped in a new Components element.
            xmlData = RelocateElements(xmlData, "Properties", "prop");
            xmlData = RelocateElements(xmlData, "Connections", "Connection");
            xmlData = RelocateElements(xmlData, "Components", "Components", "Component");
            string validationErrors = string.Empty;
            ProductXmlSchemaValidator validator = new ProductXmlSchemaValidator();
            if (!validator.ValidateWithEmbeddedSchemas(xmlData, schemas, ref validationErrors))
            {
                throw new Exception("Plugin did not get the product data in the correct format from the dimensioning software.\nXML Validation error: " + validationErrors);
            }
        }

        /// <summary>
        /// Elements are found by local name but filtered by full name. The group element is
        /// appended after the parent's other children, so the element order changes.
        /// </summary>
        private static string RelocateElements(string xmlData, string groupName, string elementName, string newElementName = "")
        {
            XDocument xdoc = XDocument.Parse(xmlData);
            var grps = xdoc.Descendants()
                .Where(o => o.Name.LocalName == elementName)
                .GroupBy(p => p.Parent)
                .Select(grp => grp.ToList())
                .ToList();
            foreach (var grp in grps)
            {
                List<XElement> nodes = grp.Where(p => p.Name == elementName).ToList();
                if (!string.IsNullOrEmpty(newElementName))
                {
                    foreach (XElement xElement in nodes)
                    {
                        xElement.Name = newElementName;
                    }
                }
                if (groupName != grp.First().Name)
                {
                    XElement groupElement = new XElement(groupName);
                    // Added elements that already have a parent are copied, which is why the
                    // originals are removed next.
                    groupElement.Add(nodes.ToList());
                    var parent = nodes.First().Parent;
                    parent?.Elements(nodes.First().Name).Remove();
                    parent?.Add(groupElement);
                }
            }
            return xdoc.ToString();
        }

        /// <summary>
        /// Except ignores order and duplicates, so lists of different lengths can pass. The loop
        /// then needs every local unit to have a match in project under ahu.Compare.
        /// </summary>
        public bool Compare(AhuProject project)
        {
            if (ID != project.ID)
            {
                return false;
            }
            if (Ahus.Except(project.Ahus).Any() || project.Ahus.Except(Ahus).Any())
            {
                return false;
            }
            bool equal = true;
            foreach (PluginAhu ahu in Ahus)
            {
                if (project.Ahus.Find(ahu.Compare) == null)
                {
                    equal = false;
                    break;
                }
            }
            return equal;
        }

        /// <summary>
        /// DataContractSerializer skips constructors, so this creates Properties and Ahus before
        /// the members are read.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializingMethod(StreamingContext context)
        {
            InitializeProperties();
        }

        private void InitializeProperties()
        {
            Properties = new ModelProperties();
            Ahus = new List<PluginAhu>();
        }
    }
}
