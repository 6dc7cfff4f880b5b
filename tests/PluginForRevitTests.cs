/*
 * Exercises the Revit plugin's entry class against the RevitStandIn substitutes for the Revit API,
 * through a subclass that records validation messages instead of showing them. One check runs
 * ValidateAhu on a unit built in memory. One runs start-up with an empty language value in the
 * current user's registry. One looks up the add-in ribbon panel twice, after a command has been
 * initialised on an opened document.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Revit.SyviRia;
using Microsoft.Win32;
using RevitStandIn;
using Xunit;
using SystemType = MagiDefines.EWA_SystemType;

namespace BelviLix.Tests
{
    public class PluginForRevitTests
    {
        // Keeps the problems that the base check would show in a message box.
        private class Plugin : PluginForRevit
        {
            public readonly List<string> Shown = new List<string>();

            protected override void ShowValidationErrors(List<string> errors, CustomerData customerData)
            {
                Shown.AddRange(errors);
            }
        }

        /// <summary>
        /// Builds one connection whose type defaults to lower-case "duct" and which stays open
        /// unless plug is set.
        /// </summary>
        private static AhuConnection Duct(SystemType systemType, string type = "duct", bool plug = false)
        {
            return new AhuConnection { ConnectionType = type, SystemType = systemType, Plug = plug };
        }

        [Fact]
        public void ValidateAhuPassesUnitsWithOverFourDuctsAndLeavesTheRestToTheBaseChecks()
        {
            Plugin plugin = new Plugin();
            PluginAhu ahu = new PluginAhu();
            // Two supply systems for one supply duct: the base check fails.
            ahu.ConnectionSystems.AddSystem("S1", SystemType.EWA_SUBSYSTEMTYPE_SUPPLY, 100, 50);
            ahu.ConnectionSystems.AddSystem("S2", SystemType.EWA_SUBSYSTEMTYPE_SUPPLY, 100, 50);
            // Four open ducts, one per air system, plus a plugged exhaust; the outdoor one is
            // spelt "Duct", so both spellings are in the set.
            ahu.Connections.AddRange(new[] { Duct(SystemType.EWA_SUBSYSTEMTYPE_SUPPLY), Duct(SystemType.EWA_SUBSYSTEMTYPE_OUTDOOR, "Duct"),
                Duct(SystemType.EWA_SUBSYSTEMTYPE_EXTRACT), Duct(SystemType.EWA_SUBSYSTEMTYPE_EXHAUST), Duct(SystemType.EWA_SUBSYSTEMTYPE_EXHAUST, plug: true) });
            AhuProject project = new AhuProject();
            project.Ahus.Add(ahu);

            // Two supply systems against one supply duct make the base check fail, and it reports
            // exactly one message.
            Assert.False(plugin.ValidateAhu(project, plugin.CustomerData));
            Assert.Single(plugin.Shown);

            // With a fifth open duct, ValidateAhu returns true and Shown still holds only the
            // earlier message, though the two supply systems are unchanged.
            ahu.Connections.Add(Duct(SystemType.EWA_SUBSYSTEMTYPE_EXTRACT));
            Assert.True(plugin.ValidateAhu(project, plugin.CustomerData));
            Assert.Single(plugin.Shown);
        }

        [Fact]
        public void StartUpTakesEnglishWhenTheLanguageKeyHasNoValue()
        {
            // The key exists, as another component may leave it, but holds no language code.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\SyviRia\BelviLix plugin\mcrev"))
            {
                // The false argument stops DeleteValue from throwing when the value is already
                // absent, so the step also works on a first run.
                key.DeleteValue("LanguageCode", false);
            }
            try
            {
                new PluginForRevit().OnStartup(StandIn.CreateUIControlledApplication(StandIn.CreateApplication()));
            }
            catch (FileNotFoundException)
            {
                // The ribbon buttons need WPF, which Mono lacks; the language is saved before them.
            }

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\SyviRia\BelviLix plugin\mcrev"))
            {
                // OnStartup has written "en" because no language code was set.
                Assert.Equal("en", key.GetValue("LanguageCode"));
            }
        }

        [Fact]
        public void GetAddInRibbonPanelFindsThePanelOfThatName()
        {
            Autodesk.Revit.ApplicationServices.Application session = StandIn.CreateApplication();
            session.NewProjectDocument("DefaultMetric.rte").SaveAs("PluginForRevitTests.rvt");
            UIApplication uiApplication = new UIApplication(session);
            uiApplication.OpenAndActivateDocument("PluginForRevitTests.rvt");
            PluginForRevit plugin = new PluginForRevit();
            plugin.InitCommand(StandIn.CreateCommandData(uiApplication));

            RibbonPanel panel = plugin.GetAddInRibbonPanel("SyviRia designer");

            // A second lookup by the same name returns the same panel object, and the add-ins tab
            // holds only that panel, so the lookup did not add a duplicate.
            Assert.Same(panel, plugin.GetAddInRibbonPanel("SyviRia designer"));
            Assert.Same(panel, uiApplication.GetRibbonPanels(Tab.AddIns).Single());
        }
    }
}
