/*
 * Drives the plugin application classes through small subclasses that fix the application name,
 * the customer data and the platform, and that replace hood selection and placement with fixed
 * answers. Statistics, hood insertion and the update check are checked through what the
 * applications record or return. The update check relies on a private static flag, an updater
 * script in a temp folder and a machine registry key, and the test resets the flag and key around
 * itself. The remaining tests cover the web post data, project file naming and the download
 * assistant copying drawing files from a file URI into a target folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using BelviLix.Plugins.Application;
using BelviLix.Plugins.Application.AHU;
using BelviLix.Plugins.Application.ConnectionModule;
using BelviLix.Plugins.Application.Download;
using BelviLix.Plugins.Application.Hood;
using BelviLix.Plugins.Application.Shunt;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Models.Hood;
using BelviLix.Plugins.UserInterface.Web;
using Microsoft.Win32;
using Xunit;
using Action = BelviLixPluginStatistics.Action;

namespace BelviLix.Tests
{
    public class ApplicationTests
    {
        /// <summary>
        /// Carries customer data so the statistics it records have a plugin name.
        /// </summary>
        private class AhuApp : AhuPluginApplication
        {
            public AhuApp() : base("ahu") { CustomerData = CustomerData.CreateCustomerData("SyviRia", "SyviRia test", "key", "data", "menu.cuix"); }
        }

        private class ShuntApp : ShuntApplication
        {
            public ShuntApp() : base("shunt") { }
        }

        /// <summary>
        /// Remembers the platform it was asked for and always offers a hood with one module whose
        /// product code is H-100.
        /// </summary>
        private class HoodConnection : HoodConnectionModule
        {
            public string Platform;
            public override BelviLix.Plugins.Models.Hood.Hood StartInsertOperation(string platform, Version pluginVersion, string applicationName, Dictionary<int, string> supplySystems, Dictionary<int, string> extractSystems)
            {
                Platform = platform;
                return new BelviLix.Plugins.Models.Hood.Hood { HoodModules = { new HoodModule { ProductCode = "H-100" } } };
            }
        }

        /// <summary>
        /// Placing any hood gives the variant code V1.
        /// </summary>
        private class HoodPlacer : HoodService
        {
            public override string InsertHood(BelviLix.Plugins.Models.Hood.Hood hood) { return "V1"; }
        }

        /// <summary>
        /// Wires the fixed connection and placer into the application and reports a fixed platform
        /// name and version.
        /// </summary>
        private class HoodApp : HoodApplication
        {
            public HoodConnection Connection = new HoodConnection();
            public HoodApp() : base("hood")
            {
                CustomerData = CustomerData.CreateCustomerData("SyviRia", "SyviRia test", "key", "data", "menu.cuix");
                HoodConnModule = Connection;
                HoodService = new HoodPlacer();
            }
            public override string GetPlatformName() { return "Revit"; }
            public override string GetPlatformVersion() { return "2024"; }
        }

        private class WebModule : WebConnectorModule
        {
            public WebModule() : base("tool", new List<Type>()) { }
        }

        /// <summary>
        /// A Guid in "N" format keeps each folder unique under the temp path.
        /// </summary>
        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "BelviLixApp" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void AddStatisticsStoresInsertsApartWithTheDisciplineOfTheCaller()
        {
            var app = new AhuApp();
            // The first argument is the caller whose type picks the discipline: an AHU app, a
            // shunt app, and this test class, which is neither.
            app.AddStatistics(app, Action.Insert, "P1", "V1", "Revit", "2024", "Ahu", "");
            app.AddStatistics(new ShuntApp(), Action.Delete, "P2", "V2", "Revit", "2024", "Shunt", "");
            app.AddStatistics(this, Action.Execute, "P3", "V3", "Revit", "2024", "", "");

            // Only Insert lands in Inserts, with the Ventilation discipline and the customer
            // data's display name; Delete and Execute both land in Updates, Piping for the shunt
            // caller and an empty discipline for the unknown one.
            var insert = app.DBPluginStats.Inserts.Single();
            Assert.Equal(new[] { "P1", "Ventilation", "SyviRia test" }, new[] { insert.ProductCode, insert.Discipline, insert.PluginName });
            Assert.Equal(new[] { "Piping", "" }, app.DBPluginStats.Updates.Select(s => s.Discipline));
        }

        [Fact]
        public void HoodInsertRecordsTheFirstModuleAsAnInsert()
        {
            var app = new HoodApp();
            app.CommandInsert(new Version(1, 0), new Dictionary<int, string>(), new Dictionary<int, string>());

            // The platform name from GetPlatformName reaches StartInsertOperation as the module's
            // own platform constant.
            Assert.Equal(BaseConnectionModule.Revit, app.Connection.Platform);
            var insert = app.DBPluginStats.Inserts.Single();
            // The insert takes its product code from the first hood module and its variant code
            // from InsertHood.
            Assert.Equal(new[] { "H-100", "V1", "Ventilation" }, new[] { insert.ProductCode, insert.VariantCode, insert.Discipline });
        }

        [Fact]
        public void CheckForUpdatesCancelsWhileUpdatesAreFoundAndStopsCheckingOnceNoneAre()
        {
            // updatesChecked is private and static, so it is shared by every instance and test and
            // is reset both before and after this test.
            FieldInfo checkedFlag = typeof(BasePluginApplication).GetField("updatesChecked", BindingFlags.NonPublic | BindingFlags.Static);
            checkedFlag.SetValue(null, false);
            string folder = NewFolder();
            string updaterFile = Path.Combine(folder, "PluginUpdater.exe");
            // A script that exits with 1, which the first two checks take as updates found; chmod
            // makes it runnable.
            File.WriteAllText(updaterFile, "#!/bin/sh\nexit 1\n");
            Process.Start("chmod", "+x " + updaterFile).WaitForExit();
            // The updater reads this value through the key and value names passed to it below.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Welvidor Oy\BelviLixTests").SetValue("Guid", "G1");
            try
            {
                var app = new AhuApp();
                Func<string, Plugins.Updater.Updater> updater = dir => new Plugins.Updater.Updater(dir, "mcrev", "ahu", "BelviLixTests", "Guid");

                // While updates are found, CheckForUpdates returns true each time.
                Assert.True(app.CheckForUpdates(updater(folder)));
                Assert.True(app.CheckForUpdates(updater(folder)));
                // A folder with no updater finds none and sets the flag, so even the original
                // folder afterwards returns false.
                Assert.False(app.CheckForUpdates(updater(NewFolder())));
                Assert.False(app.CheckForUpdates(updater(folder)));
            }
            finally
            {
                checkedFlag.SetValue(null, false);
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Welvidor Oy\BelviLixTests");
            }
        }

        [Fact]
        public void PostDataCarriesTheSetValuesEscapedAndTheSpecialValueUnderItsName()
        {
            // The session ID contains a space, the supply pressure drop is empty and the special
            // value contains an ampersand.
            var web = new WebApplicationViewModel("app", true) { SessionID = "s 1", AirFlowSupply_ls = "120", PressureDropSupply_Pa = "", SpecialName = "color", SpecialValue = "a&b", PostAction = "new" };

            // Values are URL-escaped, empty ones are left out, the special value goes under
            // SpecialName, and the constructor's true adds CallerIsRevitPlugin; with false and
            // nothing set the data is empty.
            Assert.Equal("SessionID=s%201&AirFlowSupply_ls=120&color=a%26b&PostAction=new&CallerIsRevitPlugin=true", Encoding.UTF8.GetString(web.GetPostData()));
            Assert.Empty(new WebApplicationViewModel("app", false).GetPostData());
        }

        [Fact]
        public void ProjectFileIsSavedUnderItsFileNameUnlessItHasNone()
        {
            string id = "P1";
            // An empty file name leaves the ID unchanged; a non-empty one replaces it.
            new WebModule().ConfirmProjectFileSaving("", null, ref id);
            Assert.Equal("P1", id);
            new WebModule().ConfirmProjectFileSaving("P2.xml", null, ref id);
            Assert.Equal("P2.xml", id);
        }

        private static AhuProject ProjectNaming(params string[] childFiles)
        {
            var ahu = new PluginAhu { DxfFileName = @"g\unit.dxf" };
            ahu.Childs.AddRange(childFiles.Select(file => new AhuComponent { DxfFileName = file }));
            var project = new AhuProject();
            project.Ahus.Add(ahu);
            return project;
        }

        [Fact]
        public void DownloadBringsTheNamedFilesIntoTheirPlacesUnderTheDownloadPath()
        {
            string source = NewFolder();
            string target = NewFolder();
            File.WriteAllText(Path.Combine(source, "unit.dxf"), "unit");
            File.WriteAllText(Path.Combine(source, "fan.dxf"), "fan");

            // The source holds both files at its top level, yet they arrive under g in the target;
            // the component with an empty file name causes no download.
            new DownLoadingAssistant { DownloadUri = new Uri(source + "/").AbsoluteUri, DownloadPath = target, Project = ProjectNaming(@"g\fan.dxf", "") }.RunDownload();

            Assert.Equal("unit", File.ReadAllText(Path.Combine(target, "g", "unit.dxf")));
            Assert.Equal("fan", File.ReadAllText(Path.Combine(target, "g", "fan.dxf")));
            // A named file the source lacks surfaces as a WebException.
            Assert.ThrowsAny<WebException>(() => new DownLoadingAssistant { DownloadUri = new Uri(source + "/").AbsoluteUri, DownloadPath = target, Project = ProjectNaming(@"g\none.dxf") }.RunDownload());
        }

        [Fact]
        public void DownloadFetchesNothingWithoutAnAddress()
        {
            string target = NewFolder();
            // An empty address means nothing is fetched and the target stays empty.
            new DownLoadingAssistant { DownloadUri = string.Empty, DownloadPath = target, Project = ProjectNaming() }.RunDownload();
            Assert.Empty(Directory.GetFileSystemEntries(target));
        }
    }
}
