/*
 * Runs the web connection module's OpenDimensioningSoftware against the BelviLixWebUi.exe tool in
 * the test folder and checks what comes back into the project. Open builds a unit with a supply
 * flow, a 120 Pa supply pressure drop and one supply system, and gives each run its own
 * application name, session and temp folder. AssertSized checks that a successful run fills in the
 * drawing file under the session, the flow, the system and the pressure-drop limit, and ties the
 * unit to the customer data and project. Insert gives new IDs while Edit keeps them, and a run
 * without flows returns null.
 */
using System;
using System.IO;
using System.Linq;
using BelviLix.Plugins;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.SyviRia.ConnectionModule;
using Xunit;
using SystemType = MagiDefines.EWA_SystemType;

namespace BelviLix.Tests
{
    public class ConnectionModuleTests
    {
        // Runs the module with the sizing tool's stand-in (BelviLixWebUi.exe in the test folder) for
        // a unit with the given supply flow (or no unit), in its own temp folder and session.
        private static AhuProject Open(string airFlowSupply, ConnectionMode mode, out bool? retVal, out CustomerData customerData, bool withUnit = true)
        {
            // A Guid in the application name gives each run its own temp folder, so parallel tests
            // do not share files.
            customerData = CustomerData.CreateCustomerData("SyviRia", "BelviLixTests " + Guid.NewGuid().ToString("N"), "k", "d", "m.cuix");
            customerData.SessionGuid = Guid.NewGuid();
            customerData.WebApplicationUrl = "https://sizing.invalid/app";
            // The module clears Path.GetDirectoryName of "<temp>\<guid>\<file>": without
            // MONO_IOMAP=all that is the temp folder itself.
            Assert.EndsWith("g", Path.GetDirectoryName(Utils.GetApplicationTempPath(customerData.ApplicationName) + "\\g\\f.xml"));

            PluginAhu ahu = new PluginAhu { ID = "A1", ParentID = "P1" };
            ahu.Properties.SetPropertyValue("AirFlowSupply_ls", airFlowSupply);
            ahu.Properties.SetPropertyValue("PressureDropSupply_Pa", "120");
            // The supply system's 250 and 150 reappear below as the flow and the maximum supply
            // pressure drop.
            ahu.ConnectionSystems.AddSystem("S1", SystemType.EWA_SUBSYSTEMTYPE_SUPPLY, 250, 150);
            AhuProject projectIn = new AhuProject();
            // Without the unit the project goes in empty.
            if (withUnit)
            {
                projectIn.Ahus.Add(ahu);
            }
            return new SyviRiaWebConnectionModule("SyviRia", AhuProject.GetKnownTypes()).OpenDimensioningSoftware(projectIn, customerData, mode, out retVal, "", "", true, ".xml");
        }

        private static PluginAhu AssertSized(AhuProject project, bool? retVal, CustomerData customerData)
        {
            Assert.True(retVal);
            PluginAhu ahu = project.Ahus.Single();
            // The drawing path is relative to the application temp path: the session Guid, a
            // backslash, then the unit ID plus ".dxf".
            Assert.Equal(customerData.SessionGuid + "\\" + ahu.ID + ".dxf", ahu.DxfFileName);
            Assert.True(File.Exists(Utils.GetApplicationTempPath(customerData.ApplicationName) + ahu.DxfFileName));
            Assert.Equal(250, ahu.Properties.GetPropertyValue<double>("AirFlowSupply_ls"));
            Assert.Equal("S1", ahu.ConnectionSystems.SupplyAirSide.SystemsIn.Concat(ahu.ConnectionSystems.SupplyAirSide.SystemsOut).Single().SystemID);
            Assert.Equal(150, ahu.Properties.GetPropertyValue<double>("PressureDropSupplyMax_Pa"));
            Assert.Same(customerData, ahu.CustomerData);
            Assert.Equal("SyviRia", ahu.Vendor);
            // The unit's parent is the returned project, whatever its ID.
            Assert.Equal(project.ID, ahu.ParentID);
            // Clears the run's temp files once the drawing has been checked.
            customerData.ApplicationTempFilesClear();
            return ahu;
        }

        [Fact]
        public void InsertGivesANewSizedUnit()
        {
            AhuProject project = Open("250", ConnectionMode.Insert, out bool? retVal, out CustomerData customerData);

            PluginAhu ahu = AssertSized(project, retVal, customerData);
            // Insert gives the unit and project new IDs rather than those passed in.
            Assert.NotEqual("A1", ahu.ID);
            Assert.NotEqual("P1", project.ID);
        }

        [Fact]
        public void EditSizesTheGivenUnitOfTheGivenProject()
        {
            AhuProject project = Open("250", ConnectionMode.Edit, out bool? retVal, out CustomerData customerData);

            Assert.Equal("A1", AssertSized(project, retVal, customerData).ID);
            // Edit keeps the project ID passed in.
            Assert.Equal("P1", project.ID);
        }

        [Fact]
        public void FailedToolGivesNull()
        {
            // Without flows the tool writes nothing and exits with 2.
            Assert.Null(Open("0", ConnectionMode.Insert, out bool? retVal, out CustomerData customerData));
            // A failed run reports false as well as returning null.
            Assert.False(retVal);
            customerData.ApplicationTempFilesClear();

            // An update of a project without units opens no unit: the tool gets no flows either.
            Assert.Null(Open("250", ConnectionMode.UpdateProject, out retVal, out customerData, false));
            Assert.False(retVal);
            customerData.ApplicationTempFilesClear();
        }
    }
}
