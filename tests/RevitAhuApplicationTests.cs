/*
 * Drives the AHU application of the Revit plugin end to end on RevitStandIn documents. A unit read
 * from XML, with a one-face DXF drawing beside it, is installed at a picked point, read back for
 * the property view, validated against the ducts now connected to it, and replaced by an updated
 * unit. App subclasses RevitAhuPluginApplication to collect validation messages and expose its UI
 * document. Start must run before Import, so that InitCommand has set that document before picks
 * are queued on it. Two further checks run ValidateAhu and the unit's own Validate on units built
 * in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Revit.AHU;
using RevitStandIn;
using Xunit;
using SystemType = MagiDefines.EWA_SystemType;

namespace BelviLix.Tests
{
    public class RevitAhuApplicationTests
    {
        // A unit with a round supply duct connection at its far end and a plugged exhaust one.
        private const string UnitXml = "<Project><ID>P1</ID><Ahu><ID>A1</ID><Name>Unit</Name><ParentID>P1</ParentID>" +
            "<prop id=\"AirFlowSupply_ls\" v=\"200\" visibility=\"true\" /><prop id=\"Fan\" v=\"1\" visibility=\"false\" /><DxfFileName>unit.dxf</DxfFileName>" +
            "<Document d=\"Data sheet\" documenttype=\"pdf\">JVBERi0=</Document>" +
            "<Connection id=\"1\" type=\"duct\" systemType=\"EWA_SUBSYSTEMTYPE_SUPPLY\" x=\"2000\" y=\"300\" z=\"300\" dx=\"1\" diameter=\"315\" />" +
            "<Connection id=\"2\" type=\"duct\" systemType=\"EWA_SUBSYSTEMTYPE_EXHAUST\" plug=\"true\" dx=\"-1\" diameter=\"315\" /></Ahu></Project>";

        /// <summary>
        /// One 3DFACE whose four corners span a flat 2000 by 600 rectangle, with DXF group codes
        /// and values on alternating lines.
        /// </summary>
        private const string FaceDxf = "0\nSECTION\n2\nENTITIES\n0\n3DFACE\n8\n0\n10\n0\n20\n0\n30\n0\n11\n2000\n21\n0\n31\n0\n" +
            "12\n2000\n22\n600\n32\n0\n13\n0\n23\n600\n33\n0\n0\nENDSEC\n0\nEOF\n";

        /// <summary>
        /// Records validation messages in Errors instead of showing them, and gives each instance a
        /// customer name made unique by a fresh Guid.
        /// </summary>
        private class App : RevitAhuPluginApplication
        {
            public readonly List<string> Errors = new List<string>();

            public App() : base("AHU test")
            {
                CustomerData = CustomerData.CreateCustomerData("SyviRia", "BelviLixTests " + Guid.NewGuid().ToString("N"), "k", "d", "m.cuix");
                // ReadAhuProject receives this CustomerData, so the unit XML is read with these
                // three schema names set.
                CustomerData.SchemaNames = new List<string> { "AhuCommonSchema.xsd", "AhuSchema.xsd", "AhuComponentSchema.xsd" };
            }

            /// <summary>
            /// Exposes the protected uiDoc, which InitCommand sets, so the helpers can queue picks
            /// and selections on it.
            /// </summary>
            public UIDocument UiDoc => uiDoc;

            protected override void ShowValidationErrors(List<string> errors, CustomerData customerData)
            {
                Errors.AddRange(errors);
            }
        }

        // The application in a command on a new project document.
        private static App Start()
        {
            var revit = StandIn.CreateApplication();
            // A fresh temp path per call keeps each saved document apart.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rvt");
            // The project is saved and then opened through the UI application, so it becomes the
            // active document that InitCommand and the picks work on.
            revit.NewProjectDocument("Mechanical.rte").SaveAs(path);
            var uiApp = new UIApplication(revit);
            uiApp.OpenAndActivateDocument(path);
            var app = new App();
            app.InitCommand(StandIn.CreateCommandData(uiApp));
            return app;
        }

        // Imports the unit file, with its drawing beside it, and installs the unit at (10, 5, 0).
        private static FamilyInstance Import(App app)
        {
            // DxfFileName in the XML is the bare "unit.dxf", so the drawing goes into the same new
            // folder as the XML.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "unit.xml"), UnitXml);
            File.WriteAllText(Path.Combine(folder, "unit.dxf"), FaceDxf);
            AhuProject project = app.ReadAhuProject(Path.Combine(folder, "unit.xml"), app.CustomerData, BelviLixAhu.GetKnownTypes());
            // Queues (10, 5, 0) as the answer to the point prompt that InstallAhus raises; Single
            // then requires exactly one placed instance.
            StandIn.PickPoint(app.UiDoc, new XYZ(10, 5, 0));
            return app.InstallAhus(project, app.CustomerData).Single();
        }

        [Fact]
        public void ImportedUnitIsPlacedWithItsData()
        {
            App app = Start();
            FamilyInstance instance = Import(app);

            Assert.True(new XYZ(10, 5, 0).IsAlmostEqualTo(((LocationPoint)instance.Location).Point));
            // The property value is stored as text, so 200 comes back as "200".
            Assert.Equal("200", instance.LookupParameter("AirFlowSupply_ls").AsString());
            // The unit's XML is kept on the instance, so its ID A1 can be found in that parameter.
            Assert.Contains("<ID>A1</ID>", instance.LookupParameter(BaseBelviLixAhu.XmlParameterName).AsString());
            // Only the supply duct gets a connector; the plugged exhaust gets none.
            Assert.Single(instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>());
            app.CustomerData.ApplicationTempFilesClear();
        }

        [Fact]
        public void ViewListsThePlacedUnitsVisiblePropertiesAndDocuments()
        {
            App app = Start();
            FamilyInstance placed = Import(app);
            StandIn.PickElements(app.UiDoc, placed.Id);
            // Reads the picked instance back as a unit object for the view.
            BaseBelviLixAhu ahu = BelviLix.Plugins.Revit.BelviLixMgr.SelectBelviLixAhuOrComponent(null, app.UiDoc, "", false, app.CustomerData, false, false).Single();

            // The hidden Fan property is left out; documents are listed by description and
            // properties by ID, giving the visible flow property and then the data sheet.
            Assert.Equal(new[] { "AirFlowSupply_ls", "Data sheet" }, app.GetAhuViewItems(ahu).Select(item => item is DocumentProperty ? item.Description : item.ID));
            app.CustomerData.ApplicationTempFilesClear();
        }

        [Fact]
        public void UpdateReadsTheDuctsAgainAndReplacesThePlacedUnitInPlace()
        {
            App app = Start();
            FamilyInstance placed = Import(app);
            Document doc = placed.Document;
            Connector connector = placed.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Single();
            using (Transaction transaction = new Transaction(doc, "Duct"))
            {
                transaction.Start();
                // Using the "Supply Air" system type puts the new duct's system on the supply
                // side.
                Element systemType = new FilteredElementCollector(doc).OfClass(typeof(MechanicalSystemType)).First(t => t.Name == "Supply Air");
                Element ductType = new FilteredElementCollector(doc).OfClass(typeof(DuctType)).First();
                Element level = new FilteredElementCollector(doc).OfClass(typeof(Level)).First();
                // The duct starts at the unit's connector origin and runs 5 ft along X, so the end
                // found at that origin is the one joined to the unit.
                Duct duct = Duct.Create(doc, systemType.Id, ductType.Id, level.Id, connector.Origin, connector.Origin + XYZ.BasisX * 5);
                duct.ConnectorManager.Connectors.Cast<Connector>().First(c => c.Origin.IsAlmostEqualTo(connector.Origin)).ConnectTo(connector);
                // Revit holds airflow in cubic feet per second, so 240 l/s is divided by
                // 28.316846592 litres per cubic foot, about 8.475.
                StandIn.SetCalculatedValue(duct.MEPSystem, BuiltInParameter.RBS_DUCT_FLOW_PARAM, 240 / 28.316846592);
                transaction.Commit();
            }

            // Selected for validation, the unit is checked against the ducts as they are now.
            StandIn.PickElements(app.UiDoc, placed.Id);
            // Read with the duct now attached, the unit's single warning names the 240 l/s flow
            // against the 200 l/s it was sized for.
            BaseBelviLixAhu selected = BelviLix.Plugins.Revit.BelviLixMgr.SelectBelviLixAhuOrComponent(null, app.UiDoc, "", true, app.CustomerData, false, true).Single();
            Assert.Contains("(240 l/s)", selected.Validate(app.CustomerData, true).Single());

            StandIn.PickElements(app.UiDoc, placed.Id);
            // CommandUpdateAhu reads the ducts again; six decimal places absorb the round trip
            // through cubic feet.
            AhuProject project = app.CommandUpdateAhu(null, app.CustomerData, true);
            Assert.Equal(240, project.Ahus.Single().Properties.GetPropertyValue<double>("AirFlowSupply_ls"), 6);

            // Keeps ID A1, the drawing and the connections but changes the name, as a resized unit
            // would come back.
            PluginAhu sized = new PluginAhu { ID = "A1", Name = "Bigger unit", DxfFileName = project.Ahus[0].DxfFileName, Connections = project.Ahus[0].Connections };
            // No further point is picked, yet the replacement must land where the old instance
            // stood.
            app.CommandUpdateAhuPost(project, new AhuProject { Ahus = { sized } }, app.CustomerData);

            Assert.Null(doc.GetElement(placed.Id));
            FamilyInstance replaced = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Single();
            Assert.True(new XYZ(10, 5, 0).IsAlmostEqualTo(((LocationPoint)replaced.Location).Point));
            Assert.Contains("Bigger unit", replaced.LookupParameter(BaseBelviLixAhu.XmlParameterName).AsString());
            app.CustomerData.ApplicationTempFilesClear();
        }

        [Fact]
        public void ValidateAhuRefusesMoreSystemsOnASideThanOpenDuctConnections()
        {
            App app = new App();
            PluginAhu ahu = new PluginAhu { Name = "Unit" };
            // Spelt "Duct", this connection still counts as a supply duct; the exhaust one is
            // plugged and does not count.
            ahu.Connections.Add(new AhuConnection { ConnectionType = "Duct", SystemType = SystemType.EWA_SUBSYSTEMTYPE_SUPPLY });
            ahu.Connections.Add(new AhuConnection { ConnectionType = "duct", SystemType = SystemType.EWA_SUBSYSTEMTYPE_EXHAUST, Plug = true });
            ahu.ConnectionSystems.AddSystem("S1", SystemType.EWA_SUBSYSTEMTYPE_SUPPLY, 200, 100);
            AhuProject project = new AhuProject { Ahus = { ahu } };
            // One supply system for one open supply duct passes.
            Assert.True(app.ValidateAhu(project, app.CustomerData));

            ahu.ConnectionSystems.AddSystem("S2", SystemType.EWA_SUBSYSTEMTYPE_SUPPLY, 50, 80);
            ahu.ConnectionSystems.AddSystem("E1", SystemType.EWA_SUBSYSTEMTYPE_EXHAUST, 250, 60);
            // Messages come per side, supply first, and the plugged exhaust leaves 0 exhaust
            // connections for E1.
            Assert.False(app.ValidateAhu(project, app.CustomerData));
            Assert.Equal(new[] { "Unit Unit has 1 supply duct connection(s) for 2 supply system(s).", "Unit Unit has 0 exhaust duct connection(s) for 1 exhaust system(s)." }, app.Errors);
        }

        [Fact]
        public void UnitValidateWarnsWhenTheDuctsNowDifferFromWhatItIsSizedFor()
        {
            PluginAhu ahu = new PluginAhu();
            ahu.ConnectionSystems.AddSystem("S1", SystemType.EWA_SUBSYSTEMTYPE_SUPPLY, 200, 150);
            // 200.4 against the system's 200 l/s raises no warning, so a small difference is
            // allowed.
            ahu.Properties.SetPropertyValue("AirFlowSupply_ls", 200.4);
            ahu.Properties.SetPropertyValue("PressureDropSupply_Pa", 150.0);
            // Limits are derived from the pressure drop set above, before Validate runs.
            ahu.CalculateDpMinMaxLimits();
            // Validate is called here with a null CustomerData.
            Assert.Empty(ahu.Validate(null, true));

            // Raising the stored system to 240 l/s and 180 Pa leaves the unit's sizing out of
            // date.
            ahu.ConnectionSystems.SupplyAirSide.SystemsIn[0].AirFlow_ls = 240;
            ahu.ConnectionSystems.SupplyAirSide.SystemsIn[0].PressureDrop_pa = 180;
            List<string> warnings = ahu.Validate(null, true).ToList();
            Assert.Equal(2, warnings.Count);
            // The flow warning comes before the pressure warning.
            Assert.Contains("(240 l/s)", warnings[0]);
            Assert.Contains("(180 Pa)", warnings[1]);
        }
    }
}
