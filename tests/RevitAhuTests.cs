/*
 * Checks the Revit side of an AHU unit on RevitStandIn documents. It reads flows and pressures
 * from picked ducts into a PluginAhu, installs a BelviLixAhu as a family instance with duct
 * connectors, reads the unit back from that instance, and tells whether every duct connector is
 * joined. Install writes the DXF to the application temp folder under a random name, fills UnitXml
 * with that name, adds a supply system, queues the placement point, installs and then clears the
 * temp files. AddDuct puts each duct in its own new system and sets the calculated flow and
 * pressure in Revit's internal units.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using BelviLix.Plugins;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Revit;
using BelviLix.Plugins.Revit.AHU;
using RevitStandIn;
using Xunit;

namespace BelviLix.Tests
{
    public class RevitAhuTests
    {
        // A unit 2000 mm long with a round supply duct out at the far end, a rectangular extract duct in
        // at the near end, a plugged outdoor opening and a pipe; its drawing is one 3DFACE.
        private const string UnitXml = "<Project><Ahu><ID>A{0}</ID><prop id=\"AirFlowSupply_ls\" v=\"250\" /><DxfFileName>{0}.dxf</DxfFileName>" +
            "<Connection id=\"S\" type=\"duct\" systemType=\"EWA_SUBSYSTEMTYPE_SUPPLY\" x=\"2000\" y=\"250\" z=\"750\" dx=\"1\" diameter=\"315\" />" +
            "<Connection id=\"E\" type=\"Duct\" systemType=\"EWA_SUBSYSTEMTYPE_EXTRACT\" x=\"0\" y=\"250\" z=\"250\" dx=\"-1\" width=\"500\" height=\"400\" />" +
            "<Connection id=\"O\" type=\"duct\" systemType=\"EWA_SUBSYSTEMTYPE_OUTDOOR\" plug=\"true\" dx=\"-1\" diameter=\"315\" />" +
            "<Connection id=\"W\" type=\"pipe\" systemType=\"EWA_SYSTEMTYPE_HEATINGWATER\" dz=\"1\" diameter=\"20\" /></Ahu></Project>";

        /// <summary>
        /// Tokens are separated by spaces, and Install splits them onto separate lines to form the
        /// DXF file: one 3DFACE, 2000 by 500 in plan.
        /// </summary>
        private const string Drawing = "0 SECTION 2 ENTITIES 0 3DFACE 10 0 20 0 30 0 11 2000 21 0 31 0 12 2000 22 500 32 0 13 0 23 500 33 0 0 ENDSEC 0 EOF";

        /// <summary>
        /// In feet, Revit's internal length unit; connector offsets in mm are divided by 304.8
        /// before being added.
        /// </summary>
        private static readonly XYZ Location = new XYZ(10, 20, 0);

        private static UIDocument NewProject()
        {
            return new UIDocument(StandIn.CreateApplication().NewProjectDocument("Mechanical.rte"));
        }

        /// <summary>
        /// Wraps the change in a transaction that is started and committed, as document edits
        /// require.
        /// </summary>
        private static void Change(Document doc, Action change)
        {
            using (Transaction transaction = new Transaction(doc, "test"))
            {
                transaction.Start();
                change();
                transaction.Commit();
            }
        }

        // A duct in a new system of the given type, whose flow (l/s) and static pressure (Pa) Revit gives.
        private static Duct AddDuct(Document doc, DuctSystemType type, double flow, double pressure)
        {
            Duct duct = null;
            // Each call creates a new MechanicalSystemType with a Guid name, and the duct runs 1
            // ft from the origin along X.
            Change(doc, () => duct = Duct.Create(doc, MechanicalSystemType.Create(doc, type, Guid.NewGuid().ToString()).Id,
                new FilteredElementCollector(doc).OfClass(typeof(DuctType)).FirstElementId(), new FilteredElementCollector(doc).OfClass(typeof(Level)).FirstElementId(), XYZ.Zero, XYZ.BasisX));
            // Flow in l/s divided by 28.316846592 gives cubic feet per second, and pressure in Pa
            // times 0.3048 gives Revit's internal per-foot pressure unit.
            StandIn.SetCalculatedValue(duct.MEPSystem, BuiltInParameter.RBS_DUCT_FLOW_PARAM, flow / 28.316846592);
            StandIn.SetCalculatedValue(duct.MEPSystem, BuiltInParameter.RBS_DUCT_STATIC_PRESSURE, pressure * 0.3048);
            return duct;
        }

        private static BelviLixAhu Install(UIDocument uiDoc)
        {
            CustomerData customerData = CustomerData.CreateCustomerData("SyviRia", "BelviLixTests " + Guid.NewGuid().ToString("N"), "k", "d", "m.cuix");
            // With Draw3DFaces on, the converter draws the 3DFACE, which the install check counts
            // in GmModel.
            customerData.DxfConverterSettings.Draw3DFaces = true;
            string name = Guid.NewGuid().ToString("N");
            // Written to the application temp folder as name.dxf, so it matches the DxfFileName
            // that string.Format puts into UnitXml.
            File.WriteAllText(Utils.GetApplicationTempPath(customerData.ApplicationName) + name + ".dxf", string.Join("\n", Drawing.Split(' ')) + "\n");
            PluginAhu read = AhuProject.DeserializeAhusAndComponents(string.Format(UnitXml, name), AhuProject.GetKnownTypes()).Ahus[0];
            // This is the stored supply system that the read-back check expects to be replaced by
            // the systems of connected ducts.
            read.ConnectionSystems.AddSystem("S1", MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_SUPPLY, 250, 120);
            BelviLixAhu ahu = new BelviLixAhu(read) { CustomerData = customerData };
            StandIn.PickPoint(uiDoc, Location);
            ahu.Install(uiDoc);
            // The temp files are cleared once the instance has been placed.
            customerData.ApplicationTempFilesClear();
            return ahu;
        }

        private static Connector[] Connectors(FamilyInstance instance)
        {
            // Round precedes Rectangular in ConnectorProfileType, so index 0 is the round supply
            // connector and index 1 the rectangular extract one.
            return instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Shape).ToArray();
        }

        /// <summary>
        /// With inlet and outlet kept separate, 3 of the five systems sit on the supply side;
        /// otherwise all 5 do.
        /// </summary>
        [Theory]
        [InlineData(true, 3)]
        [InlineData(false, 5)]
        public void GetAirFlowsAndPressureDrops_ReadsThePickedDuctsSystemsOnce(bool separateInletAndOutlet, int onSupplySide)
        {
            UIDocument uiDoc = NewProject();
            Duct supply = AddDuct(uiDoc.Document, DuctSystemType.SupplyAir, 120, 150);
            // Once joined to the first supply duct below, this duct shares its system, so its
            // zeros add no second system.
            Duct sameSystem = AddDuct(uiDoc.Document, DuctSystemType.SupplyAir, 0, 0);
            Change(uiDoc.Document, () => supply.ConnectorManager.Lookup(1).ConnectTo(sameSystem.ConnectorManager.Lookup(0)));
            // Six ducts are picked in five systems; each of the last four ducts has a system of
            // its own.
            StandIn.PickElements(uiDoc, supply.Id, sameSystem.Id, AddDuct(uiDoc.Document, DuctSystemType.SupplyAir, 80, -160).Id,
                AddDuct(uiDoc.Document, DuctSystemType.ReturnAir, 190, 70).Id, AddDuct(uiDoc.Document, DuctSystemType.OtherAir, 200, 40).Id,
                AddDuct(uiDoc.Document, DuctSystemType.ExhaustAir, 190, 30).Id);
            PluginAhu ahu = new PluginAhu();

            Assert.True(BelviLixMgr.GetAirFlowsAndPressureDrops(uiDoc, "ducts", ahu, separateInletAndOutlet));

            // Supply flow 200 is 120 plus 80, with the joined pair's system counted once. Return
            // air gives extract 190 l/s and 70 Pa. OtherAir gives the outdoor 40 Pa. The supply
            // drop of 160 equals the size of the -160 Pa reading, which is larger than 150.
            Assert.Equal(new double[] { 200, 190, 160, 70, 40, 30 }, new[] { "AirFlowSupply_ls", "AirFlowExtract_ls", "PressureDropSupply_Pa", "PressureDropExtract_Pa", "PressureDropOutdoor_Pa", "PressureDropExhaust_Pa" }
                .Select(id => Math.Round(ahu.Properties.GetPropertyValue<double>(id), 6)));
            AirSide supplySide = ahu.ConnectionSystems.SupplyAirSide;
            Assert.Equal(onSupplySide, supplySide.SystemsIn.Count + supplySide.SystemsOut.Count);
            // The system is found by the Revit system's UniqueId.
            Assert.True(supplySide.ContainsSystem(supply.MEPSystem.UniqueId));
        }

        [Fact]
        public void GetAirFlowsAndPressureDrops_Esc_SetsNothing()
        {
            UIDocument uiDoc = NewProject();
            // Escape answers the pick prompt, so the method returns false.
            StandIn.PressEscape(uiDoc);
            PluginAhu ahu = new PluginAhu();

            Assert.False(BelviLixMgr.GetAirFlowsAndPressureDrops(uiDoc, "ducts", ahu, true));
            // Neither the properties nor the supply systems are touched.
            Assert.Empty(ahu.Properties);
            Assert.Empty(ahu.ConnectionSystems.SupplyAirSide.SystemsIn);
        }

        [Fact]
        public void Install_PlacesTheUnitsFamilyWithDuctConnectorsParametersAndXml()
        {
            UIDocument uiDoc = NewProject();

            BelviLixAhu ahu = Install(uiDoc);

            FamilyInstance instance = ahu.Instance;
            // The family takes the unit's ID as its name, and Install made that ID unique.
            Assert.Equal(ahu.ID, instance.Symbol.Family.Name);
            Assert.Equal((int)BuiltInCategory.OST_MechanicalEquipment, instance.Category.Id.IntegerValue);
            Assert.True(Location.IsAlmostEqualTo(((LocationPoint)instance.Location).Point));
            // The drawing's colour node and the face's four corners.
            Assert.Equal(5, ahu.GmModel.nNodes);
            Connector[] connectors = Connectors(instance);
            // Only two connectors exist, because the plugged outdoor duct and the heating-water
            // pipe get no duct connector.
            Assert.Equal(2, connectors.Length);
            // The supply connector is SupplyAir flowing out, and the extract connector maps to
            // ReturnAir flowing in.
            Assert.Equal(new object[] { DuctSystemType.SupplyAir, FlowDirectionType.Out, DuctSystemType.ReturnAir, FlowDirectionType.In },
                connectors.SelectMany(c => new object[] { c.DuctSystemType, c.Direction }));
            // The connector sits at 2000, 250, 750 mm from the placement point, converted to feet.
            Assert.True(connectors[0].Origin.IsAlmostEqualTo(Location + new XYZ(2000, 250, 750) / 304.8));
            // The direction dx=1 becomes the connector's Z axis, which lies along X.
            Assert.True(connectors[0].CoordinateSystem.BasisZ.IsAlmostEqualTo(XYZ.BasisX));
            // 157.5 mm is half of the 315 mm diameter.
            Assert.Equal(157.5 / 304.8, connectors[0].Radius, 9);
            // 500 by 400 mm, expressed in feet.
            Assert.Equal(new[] { 500 / 304.8, 400 / 304.8 }, new[] { connectors[1].Width, connectors[1].Height });
            Assert.Equal("250", instance.LookupParameter("AirFlowSupply_ls").AsString());
            // The XML parameter holds a serialized document that begins with an XML declaration.
            Assert.StartsWith("<?xml", instance.LookupParameter(BaseBelviLixAhu.XmlParameterName).AsString());
        }

        [Fact]
        public void Install_EscAtThePoint_PlacesNothing()
        {
            UIDocument uiDoc = NewProject();
            StandIn.PressEscape(uiDoc);

            // Cancelling the point prompt makes Install return null and load no family.
            Assert.Null(new BelviLixAhu().Install(uiDoc));
            Assert.Equal(0, new FilteredElementCollector(uiDoc.Document).OfClass(typeof(Family)).GetElementCount());
        }

        [Fact]
        public void SelectBelviLixAhuOrComponent_ReadsTheUnitBackFromItsInstance()
        {
            UIDocument uiDoc = NewProject();
            BelviLixAhu installed = Install(uiDoc);
            CustomerData customerData = new CustomerData();
            // A duct is picked along with the unit, but only the unit comes back.
            StandIn.PickElements(uiDoc, installed.Instance.Id, AddDuct(uiDoc.Document, DuctSystemType.SupplyAir, 1, 1).Id);

            BelviLixAhu ahu = (BelviLixAhu)BelviLixMgr.SelectBelviLixAhuOrComponent(uiDoc.Document.Application, uiDoc, "units", true, customerData, false, true).Single();

            // The same instance is found, and the unit takes the CustomerData passed here, not the
            // one used at install.
            Assert.Same(installed.Instance, ahu.Instance);
            Assert.Same(customerData, ahu.CustomerData);
            Assert.Equal(installed.ID, ahu.ID);
            // Connections come back in XML order, with the plugged and pipe ones included.
            Assert.Equal(new[] { "S", "E", "O", "W" }, ahu.Connections.Select(c => c.ID));
            // The stored systems give way to those of the ducts now connected: none.
            Assert.Equal(0, ahu.ConnectionSystems.SupplyAirSide.SumAirFlowValues());
            // The installed unit counts as calculated, while a new empty one does not.
            Assert.True(ahu.IsCalculated());
            Assert.False(new BelviLixAhu().IsCalculated());
        }

        [Fact]
        public void IsConnectedToDucts_OnlyWhenEveryDuctConnectorIsConnected()
        {
            UIDocument uiDoc = NewProject();
            BelviLixAhu ahu = Install(uiDoc);
            Connector[] connectors = Connectors(ahu.Instance);
            Connector[] ducts = { AddDuct(uiDoc.Document, DuctSystemType.SupplyAir, 0, 0).ConnectorManager.Lookup(0), AddDuct(uiDoc.Document, DuctSystemType.ReturnAir, 0, 0).ConnectorManager.Lookup(0) };
            Change(uiDoc.Document, () => connectors[0].ConnectTo(ducts[0]));
            // Joining one of the two duct connectors is not enough.
            Assert.False(ahu.IsConnectedToDucts());

            Change(uiDoc.Document, () => connectors[1].ConnectTo(ducts[1]));

            Assert.True(ahu.IsConnectedToDucts());
        }
    }
}
