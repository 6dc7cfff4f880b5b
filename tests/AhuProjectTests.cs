/*
 * Checks how a sizing-tool project XML becomes an AhuProject and how stored units come back from
 * XML. Convert writes the XML to a temp file and hands it to ConvertXmlToProject with the
 * customer's schema list, so schema checks and deserialization run together. Schema failures
 * surface as exceptions, while a schema-valid body that does not deserialize yields null. Later
 * tests take the read unit and then change its connection systems, properties or children to check
 * pressure-drop limits and warnings, the serialize and compare round trip, and deep cloning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelviLix.Plugins;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using Microsoft.Win32;
using Xunit;
using SystemType = MagiDefines.EWA_SystemType;

namespace BelviLix.Tests
{
    public class AhuProjectTests
    {
        // A sizing-tool project: one unit with a property, a duct on each air side (the exhaust one
        // plugged) and one component.
        private const string ProjectXml =
            "<Project><ID>P1</ID><Ahu><ID>A1</ID><Name>Unit</Name><Weight>850</Weight>" +
            "<prop id=\"PressureDropSupply_Pa\" v=\"100\" /><DxfFileName>unit.dxf</DxfFileName>" +
            "<Connection id=\"1\" type=\"Duct\" systemType=\"EWA_SUBSYSTEMTYPE_SUPPLY\" width=\"500\" height=\"400\" />" +
            "<Connection id=\"2\" type=\"duct\" systemType=\"EWA_SUBSYSTEMTYPE_EXHAUST\" plug=\"true\" diameter=\"315\" />" +
            "<Components><ID>C1</ID><DxfFileName>fan.dxf</DxfFileName></Components></Ahu></Project>";

        /// <summary>
        /// Each call builds its own customer data, and the three schema names are what
        /// ConvertXmlToProject and ValidateXml check the XML against.
        /// </summary>
        private static CustomerData Customer()
        {
            CustomerData customerData = CustomerData.CreateCustomerData("SyviRia", "SyviRia test", "key", "data", "menu.cuix");
            customerData.SchemaNames = new List<string> { "AhuCommonSchema.xsd", "AhuSchema.xsd", "AhuComponentSchema.xsd" };
            return customerData;
        }

        /// <summary>
        /// ConvertXmlToProject reads from a path, so the XML goes through a temp file; the finally
        /// deletes it even when conversion throws, and projectIn passes an earlier project through
        /// to the conversion.
        /// </summary>
        private static AhuProject Convert(string xml, AhuProject projectIn = null)
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, xml);
                return AhuProject.ConvertXmlToProject(file, projectIn, AhuProject.GetKnownTypes(), Customer());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ValidProjectGivesUnitsWithCustomerDataAndVendor()
        {
            PluginAhu ahu = Convert(ProjectXml).Ahus.Single();

            Assert.Equal("A1", ahu.ID);
            Assert.Equal("SyviRia", ahu.Vendor);
            // One instance shared by the unit and its component shows the conversion hands the
            // unit's customer data down to its children.
            Assert.Same(ahu.CustomerData, ahu.Childs.Single().CustomerData);
            Assert.Equal("fan.dxf", ahu.Childs[0].DxfFileName);
            // The property written as the attribute v="100" reads back as the double 100.
            Assert.Equal(100, ahu.Properties.GetPropertyValue<double>("PressureDropSupply_Pa"));
            Assert.Equal("1", ahu.GetSupplyAndOutdoorConnections().Single().ID);
            // Connection 2 is written with the lowercase type "duct" and still comes back as the
            // only exhaust-side connection, with its plug attribute honoured.
            Assert.True(ahu.GetExhaustAndExtractConnections().Single().IsPlug());
        }

        [Fact]
        public void ProjectTheSchemasRejectThrows()
        {
            // Assert.Throws needs exactly Exception, not a subclass, and "heavy" in Weight is what
            // the schemas reject.
            Exception ex = Assert.Throws<Exception>(() => Convert(ProjectXml.Replace("<Weight>850", "<Weight>heavy")));
            Assert.Contains("XML Validation error", ex.Message);
        }

        [Fact]
        public void MissingFileThrows()
        {
            // A fresh Guid file name gives a path that does not exist; any exception type is
            // accepted here.
            Assert.ThrowsAny<Exception>(() => AhuProject.ConvertXmlToProject(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"), null, AhuProject.GetKnownTypes(), Customer()));
        }

        [Fact]
        public void ValidProjectThatDoesNotDeserializeGivesNull()
        {
            // An unknown systemType value gets past schema validation but not deserialization, and
            // the conversion then returns null instead of throwing.
            Assert.Null(Convert(ProjectXml.Replace("EWA_SUBSYSTEMTYPE_SUPPLY", "SIDEWAYS")));
        }

        [Fact]
        public void TryDeserializeGivesFalseForMalformedXmlOrABodyThatDoesNotFit()
        {
            AhuProject project;
            // The first 40 characters cut the XML off mid-document, so it is malformed; the second
            // call is well formed but its Weight does not fit, and project stays null.
            Assert.False(XmlSerializeUtils.TryDeserialize(ProjectXml.Substring(0, 40), AhuProject.GetKnownTypes().ToArray(), out project));
            Assert.False(XmlSerializeUtils.TryDeserialize(ProjectXml.Replace("<Weight>850", "<Weight>heavy"), AhuProject.GetKnownTypes().ToArray(), out project));
            Assert.Null(project);
        }

        [Fact]
        public void UnitsTakeTheConnectionSystemsOfTheEarlierProjectsFirstUnit()
        {
            AhuProject projectIn = new AhuProject();
            projectIn.Ahus.Add(new PluginAhu());
            // The last argument is the pressure drop that comes back at 80 and 40 below.
            projectIn.Ahus[0].ConnectionSystems.AddSystem("S1", SystemType.EWA_SUBSYSTEMTYPE_SUPPLY, 120, 80);
            projectIn.Ahus[0].ConnectionSystems.AddSystem("S2", SystemType.EWA_SUBSYSTEMTYPE_EXHAUST, 110, 40);

            PluginAhu ahu = Convert(ProjectXml, projectIn).Ahus[0];

            Assert.Equal(80, ahu.ConnectionSystems.SupplyAirSide.GetSupplySystemPressureDrop());
            Assert.Equal(40, ahu.ConnectionSystems.ExtractAirSide.GetExhaustSystemPressureDrop());
            // The systems are copies, so changing the new unit leaves the earlier project's
            // systems untouched.
            Assert.NotSame(projectIn.Ahus[0].ConnectionSystems.SupplyAirSide.SystemsIn[0], ahu.ConnectionSystems.SupplyAirSide.SystemsIn[0]);
        }

        [Fact]
        public void StoredUnitPassesTheSchemasAndReadsBackWhole()
        {
            AhuProject project = Convert(ProjectXml);
            // An outdoor system absent from the source XML checks that added systems survive the
            // round trip too.
            project.Ahus[0].ConnectionSystems.AddSystem("S3", SystemType.EWA_SUBSYSTEMTYPE_OUTDOOR, 150, 25);
            string xml = string.Empty;
            AhuProject.SerializeAhusAndComponents(ref xml, project);

            // The stored XML must pass the same schemas the project was read with.
            AhuProject.ValidateXml(xml, Customer().SchemaNames);
            AhuProject read = AhuProject.DeserializeAhusAndComponents(xml, AhuProject.GetKnownTypes());

            Assert.True(read.Compare(project));
            Assert.Equal("S3", read.Ahus[0].ConnectionSystems.SupplyAirSide.GetFirstSystemID(SystemType.EWA_SUBSYSTEMTYPE_OUTDOOR));
            Assert.Equal(315, read.Ahus[0].Connections[1].Diameter);
            // Changing one property after a successful Compare makes Compare false, so Compare
            // looks at property values.
            read.Ahus[0].Properties.SetPropertyValue("PressureDropSupply_Pa", 90);
            Assert.False(read.Compare(project));
        }

        [Fact]
        public void ValidateWarnsWhenTheDuctworkNeedsMoreThanTheUnitIsSizedFor()
        {
            PluginAhu ahu = Convert(ProjectXml).Ahus[0];
            ahu.ConnectionSystems.AddSystem("S1", SystemType.EWA_SUBSYSTEMTYPE_SUPPLY, 100, 60);
            // With drops of 60 and -100 the supply minimum comes out as 60, not -100; the unit is
            // sized for 100 Pa, so no warning follows.
            ahu.ConnectionSystems.AddSystem("S2", SystemType.EWA_SUBSYSTEMTYPE_SUPPLY, 50, -100);
            ahu.CalculateDpMinMaxLimits();
            Assert.Equal(60, ahu.Properties.GetPropertyValue<double>("PressureDropSupplyMin_Pa"));
            Assert.Empty(ahu.Validate(ahu.CustomerData, true));

            // A third system needing 130 Pa exceeds the unit's 100 Pa and gives exactly one
            // warning that names 130 Pa.
            ahu.ConnectionSystems.AddSystem("S3", SystemType.EWA_SUBSYSTEMTYPE_SUPPLY, 50, 130);
            ahu.CalculateDpMinMaxLimits();
            Assert.Contains("130 Pa", ahu.Validate(ahu.CustomerData, true).Single());
        }

        [Fact]
        public void ConfiguratorUrlIsReadFromTheRegistryFolder()
        {
            CustomerData customerData = Customer();
            customerData.RegistryFolder = @"HKEY_CURRENT_USER\SOFTWARE\BelviLixTests";
            customerData.ConfiguratorWebAppUrlRegValue = "ConfiguratorUrl";
            // With no registry value yet, GetConfiguratorUrl returns the default it was given.
            Assert.Equal("none", customerData.GetConfiguratorUrl("none"));
            Registry.SetValue(customerData.RegistryFolder, "ConfiguratorUrl", "https://sizing.example/tool");
            try
            {
                Assert.Equal("https://sizing.example/tool", customerData.GetConfiguratorUrl(string.Empty));
            }
            finally
            {
                // Deleting the whole key tree lets later runs start again without the value.
                Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\BelviLixTests");
            }
        }

        [Fact]
        public void DeepCloneCopiesTheWholeGraph()
        {
            PluginAhu ahu = Convert(ProjectXml).Ahus[0];
            // Changing the copy's child and property must leave the original's "fan.dxf" and "100"
            // in place.
            PluginAhu copy = Utils.DeepClone(ahu);

            copy.Childs[0].DxfFileName = "other.dxf";
            copy.Properties[0].Value = "1";

            Assert.Equal("fan.dxf", ahu.Childs[0].DxfFileName);
            Assert.Equal("100", ahu.Properties[0].Value);
            // Inside the copy, the unit and child still share one customer data object, but it is
            // not the original's.
            Assert.Same(copy.CustomerData, copy.Childs[0].CustomerData);
            Assert.NotSame(ahu.CustomerData, copy.CustomerData);
        }
    }
}
