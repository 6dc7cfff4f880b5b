/*
 * Connects an air handling unit plugin to Revit. At startup it fills the shared customer settings,
 * reads the user's UI language from the registry, and creates or relabels a ribbon button.
 * Separate external command classes send ribbon clicks to the insert, import, update, validate and
 * view actions. Each command class builds its own plugin object, calls InitCommand with Revit's
 * command data, then calls one public Command method. Most of those methods first check for
 * updates, then collect unit data from the model and pass it through the web connection module to
 * the dimensioning software. The returned project goes to base-class steps that place or update
 * units.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.SyviRia;
using BelviLix.Plugins.SyviRia.ConnectionModule;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Revit.AHU;
using BelviLix.Plugins.Revit.UI;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Path = System.IO.Path;

namespace BelviLix.Plugins.Revit.SyviRia
{
    /// <summary>
    /// One class serves both Revit's startup hook and each external command. The command classes
    /// construct new objects of it, so state set only in OnStartup, such as application, is absent
    /// in those command objects.
    /// </summary>
    public class PluginForRevit : RevitAhuPluginApplication, IExternalApplication
    {
        #region Private variables

        private const string CustomerName = "SyviRia";
        private const string AhuDimensioningSoftwareName = "SyviRia designer";
        private const string PluginNamePostfix = " BelviLix plugin for Revit";
        private const string ThisPluginName = "SyviRia designer" + PluginNamePostfix;
        private const string PluginsRegistrySubKey = "SyviRia";
        private const string Platform = "mcrev";

        /// <summary>
        /// Passed to the connection module and to the import command; the constructor replaces this
        /// initial empty list.
        /// </summary>
        private readonly List<Type> knownTypes = new List<Type>();
        /// <summary>
        /// Set as the last constructor step, so it stays null if an earlier setup step throws,
        /// because that exception is caught there.
        /// </summary>
        private readonly SyviRiaWebConnectionModule connectorModule;
        /// <summary>
        /// Built from the folder holding this assembly plus the platform, plugin and registry names
        /// above; the commands pass it to CheckForUpdates.
        /// </summary>
        private readonly Updater.Updater updater = new Updater.Updater(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Platform, ThisPluginName, PluginsRegistrySubKey, false);

        /// <summary>
        /// Shared by every object of this class; OnStartup assigns it, and Instance creates one
        /// only when it is still null.
        /// </summary>
        private static PluginForRevit instance;
        private static readonly object instanceLock = new object();
        /// <summary>
        /// Assigned only in OnStartup, so it is null in objects built by the external command
        /// classes.
        /// </summary>
        private UIControlledApplication application;
        #endregion

        /// <summary>
        /// Fills CustomerData with names, registry locations, arrow images, schema names and DXF
        /// drawing switches, then creates the connection module with the combined known types. An
        /// exception is shown to the user and swallowed, so the object is still returned with the
        /// settings after the failing step left unset.
        /// </summary>
        public PluginForRevit() : base(ThisPluginName)
        {
            try
            {
                CustomerData = CustomerData.CreateCustomerData(CustomerName, ThisPluginName, "SyviRia designerBelviLixPlugin", "SyviRia designerBelviLixPluginData", "SyviRiaMagi.cuix");
                CustomerData.ManufacturerId = "00000000-0000-0000-0000-000000000000";
                CustomerData.ModuleName = "SyviRia";
                CustomerData.RegistryFolder = "HKEY_LOCAL_MACHINE\\SOFTWARE\\SyviRia";
                CustomerData.Logo = Properties.Resources.logo;
                // AhuProject types come first, then BelviLixAhu types are appended. The list must
                // be complete before the connection module is created with it.
                knownTypes = AhuProject.GetKnownTypes();
                knownTypes.AddRange(BelviLixAhu.GetKnownTypes());
                CustomerData.ArrowRightSupply = "arrow_right_RGB_200_18_19.png";
                CustomerData.ArrowRightOutdoor = "arrow_right_RGB_0_170_230.png";
                CustomerData.ArrowRightExhaust = "arrow_right_RGB_230_120_0.png";
                CustomerData.ArrowRightExtract = "arrow_right_RGB_245_212_0.png";
                CustomerData.PluginRegistryKey = "SOFTWARE\\SyviRia\\BelviLix plugin";
                CustomerData.ConfiguratorWebAppUrlRegValue = "ConfiguratorUrl";
                CustomerData.ConfiguratorApiUrlRegValue = "ApiUrl";
                CustomerData.SchemaNames = new List<string>
                {
                    "AhuCommonSchema.xsd",
                    "AhuSchema.xsd",
                    "AhuComponentSchema.xsd"
                };
                CustomerData.XMLDownloadUrl = string.Empty;
                CustomerData.WebApplicationUrl = CustomerData.GetConfiguratorUrl(string.Empty);
                // A new session GUID for each plugin object; CommandInsertAhu replaces it again
                // for every insert.
                CustomerData.SessionGuid = Guid.NewGuid();
                // DXF conversion draws inserts and 3D faces and skips splines, lines and circles.
                CustomerData.DxfConverterSettings.DrawInserts = true;
                CustomerData.DxfConverterSettings.Draw3DFaces = true;
                CustomerData.DxfConverterSettings.DrawSplines = false;
                CustomerData.DxfConverterSettings.DrawLines = false;
                CustomerData.DxfConverterSettings.DrawCircles = false;
                CustomerData.ServerInvokes = true;

                // PluginName comes from the base class, which received the full plugin name
                // through the base constructor call.
                connectorModule = new SyviRiaWebConnectionModule(PluginName, knownTypes);
            }
            catch (Exception ex)
            {
                ShowException(ex, ThisPluginName);
            }
        }

        /// <summary>
        /// Creates an object under the lock only when none exists; after OnStartup has run, it
        /// returns the object Revit started.
        /// </summary>
        public PluginForRevit Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new PluginForRevit();
                    }
                }
                return instance;
            }
        }
        /// <summary>
        /// Order matters here: application must be stored before ChangeUiCulture, because the
        /// ribbon panel is created through it. Any failure is shown and reported to Revit as
        /// Failed.
        /// </summary>
        public override Result OnStartup(UIControlledApplication uiApp)
        {
            try
            {
                // Makes Instance return this startup object instead of building a separate one.
                instance = this;
                base.OnStartup(uiApp);
                application = uiApp;
                // Reads the saved language, defaulting to "en", writes it back and applies it to
                // the ribbon.
                ChangeUiCulture(GetCurrentCulture());
            }
            catch (Exception ex)
            {
                ShowException(ex, PluginName);
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Runs the insert flow: update check, ductwork selection, then the dimensioning software
        /// in Insert mode. The install dialog opens only when the software reports success and
        /// returns at least one unit.
        /// </summary>
        public void CommandInsertAhu()
        {
                try
                {
                    // A true result from CheckForUpdates ends the command before the model is
                    // touched.
                    if (CheckForUpdates(updater)) return;
                    var validateSystems = false;
                    // The override below returns null when the active document or view does not
                    // allow placing a unit.
                    var project = CommandInsertAhu(ref validateSystems, CustomerData, true);
                    if (project == null) return;
                    var ahuProject = connectorModule.OpenDimensioningSoftware(project, CustomerData, ConnectionMode.Insert, out var executeSuccess, string.Empty, string.Empty, true, ".xml");
                    // executeSuccess is a nullable bool. For null, !null is null and ?? true turns
                    // it into true, so the command stops unless success is exactly true. Example:
                    // true with one unit continues; false, null, a null project or an empty Ahus
                    // list returns.
                    if ((!executeSuccess ?? true) || ahuProject?.Ahus == null || ahuProject.Ahus.Count == 0)
                        return;
                    ShowInstallDialog(validateSystems, CustomerData, ahuProject, InstallViewMode.Insert);
               }
                catch (Exception ex)
                {
                    ShowException(ex, CustomerData.GetApplicationNameVersion());
                }
        }

        /// <summary>
        /// After the update check, the base import runs with the known types gathered in the
        /// constructor.
        /// </summary>
        public void CommandImportAhu()
        {
                try
                {
                    if (CheckForUpdates(updater)) return;
                    CommandImportAhu(CustomerData, knownTypes);
                }
                catch (Exception ex)
                {
                    ShowException(ex, CustomerData.GetApplicationNameVersion());
                }
        }

        /// <summary>
        /// Unlike the other commands, this skips the update check. A non-empty list from validation
        /// means the user chose Update in the warning dialog, and only those units go through the
        /// update flow.
        /// </summary>
        public void CommandValidateAhu()
        {
            try
            {
                var belviLixAhus = CommandValidateAhu(CustomerData, true);
                if (belviLixAhus != null && belviLixAhus.Count > 0)
                    UpdateAhu(belviLixAhus);
            }
            catch (Exception ex)
            {
                ShowException(ex, CustomerData.GetApplicationNameVersion());
            }
        }

        /// <summary>
        /// Calls UpdateAhu without a list, so CommandUpdateAhu receives null here.
        /// </summary>
        public void CommandUpdateAhu()
        {
                try
                {
                    if (CheckForUpdates(updater)) return;
                    UpdateAhu();
                }
                catch (Exception ex)
                {
                    ShowException(ex, CustomerData.GetApplicationNameVersion());
                }
        }

        /// <summary>
        /// The checks run in order: family documents, the project browser, then elevation and
        /// section views. Each failing check shows a message and returns null. Otherwise the method
        /// sets a new session GUID, resets validateSystems to false and builds a one-unit project,
        /// filling that unit from the ductwork the user picks.
        /// </summary>
        public override AhuProject CommandInsertAhu(ref bool validateSystems, CustomerData customerData, bool separateInletAndOutlet)
        {
            if (uiDoc.Document.IsFamilyDocument)
            {
                MessageBox.Show("Command is not allowed in family document.", customerData.GetApplicationNameVersion());
                return null;
            }

            if (uiDoc.ActiveView.ViewType == ViewType.ProjectBrowser)
            {
                MessageBox.Show("Please select the floor plan view.", customerData.GetApplicationNameVersion());
                return null;
            }
            if (uiDoc.ActiveView.ViewType == ViewType.Elevation || uiDoc.ActiveView.ViewType == ViewType.Section)
            {
                MessageBox.Show("This type of component cannot be placed in elevation or section view.",
                    customerData.GetApplicationNameVersion());
                return null;
            }

            customerData.SessionGuid = Guid.NewGuid();
            validateSystems = false;
            var project = new AhuProject();
            var plugInAhu = new PluginAhu { CustomerData = customerData };
            project.Ahus.Add(plugInAhu);
            // The prompt lets the user finish a ductwork selection or press Esc to go on without
            // data; the project is returned either way.
            BelviLixMgr.GetAirFlowsAndPressureDrops(uiDoc, "Select all ductworks for air handling unit and hit Finish button or continue without data by pressing Esc button", project.Ahus[0], separateInletAndOutlet);

            return project;
        }

        /// <summary>
        /// Returns the selected units only when validation produced warnings and the user closed
        /// the warning dialog with a true result. Every other path shows a message or dialog and
        /// returns null.
        /// </summary>
        public override List<BaseBelviLixAhu> CommandValidateAhu(CustomerData customerData, bool separateInletAndOutlet = false)
        {
            var belviLixAhus = BelviLixMgr.SelectBelviLixAhuOrComponent(app, uiDoc, string.Format(Properties.LocalizedLanguage.strSelectAHU, customerData.Customer), true, customerData, false, separateInletAndOutlet);
            if (belviLixAhus == null || belviLixAhus.Count == 0)
            {
                MessageBox.Show(string.Format(Properties.LocalizedLanguage.strValidateNoPartFound, customerData.Customer), customerData.GetApplicationNameVersion());
                return null;
            }

            // The order matters: duct connection is checked before calculation, so only the first
            // failing condition is reported. Both checks cast every selected item to BelviLixAhu.
            if (belviLixAhus.Find(ahu => !((BelviLixAhu)ahu).IsConnectedToDucts()) != null)
            {
                MessageBox.Show(Properties.LocalizedLanguage.strValidateAHUNotConnectedToDucts, customerData.GetApplicationNameVersion());
                return null;
            }

            if (belviLixAhus.Find(ahu => !((BelviLixAhu)ahu).IsCalculated()) != null)
            {
                MessageBox.Show(Properties.LocalizedLanguage.strValidateUnitIsNotCalculated, customerData.GetApplicationNameVersion());
                return null;
            }

            var warningTexts = new List<string>();
            // Each unit is cast to PluginAhu, and its warning texts are appended in selection
            // order.
            belviLixAhus.ForEach(a => warningTexts.AddRange(((PluginAhu)a).Validate(customerData, true)));

            if (warningTexts.Count > 0)
            {
                // All warnings appear as one text separated by blank lines. The Update button is
                // made visible and the cancel button is relabelled Close.
                var dialog = new Application.Views.WarningView
                {
                    DataContext = string.Join("\n\n", warningTexts.ToArray()),
                    UpdateButton = { Visibility = Visibility.Visible },
                    CancelButton = { Content = "Close" }
                };

                var result = dialog.ShowDialog();
                // ShowDialog returns a nullable bool; only true, not false or null, hands the
                // units back for updating.
                if (result == true)
                {
                    return belviLixAhus;
                }
            }
            else
            {
                MessageBox.Show(Properties.LocalizedLanguage.strValidateAHUIsOK, customerData.GetApplicationNameVersion());
            }

            return null;
        }

        public void CommandViewData()
        {
            try
            {
                if (CheckForUpdates(updater)) return;
                CommandViewAhu(CustomerData);
            }
            catch (Exception ex)
            {
                ShowException(ex, CustomerData.GetApplicationNameVersion());
            }
        }

        /// <summary>
        /// Counts non-plug duct connections on the first unit, matching "duct" in any letter case.
        /// If both sides together have more than four, it returns true without the base check.
        /// Example: three supply/outdoor plus two exhaust/extract gives five, so true; four or
        /// fewer goes to base.ValidateAhu.
        /// </summary>
        public override bool ValidateAhu(AhuProject project, CustomerData customerData, bool useBelviLixParam = false)
        {
            var ahu = project.Ahus[0];

            if (ahu.GetSupplyAndOutdoorConnections().Count(c => c.ConnectionType.ToLower() == "duct" && !c.IsPlug()) +
                ahu.GetExhaustAndExtractConnections().Count(c => c.ConnectionType.ToLower() == "duct" && !c.IsPlug()) > 4)
            {
                return true;
            }

            return base.ValidateAhu(project, customerData, useBelviLixParam);
        }

        /// <summary>
        /// Creates the panel on the Add-Ins tab through the startup application when set, otherwise
        /// through the document's UI application. On Revit's ArgumentException it searches the
        /// existing Add-Ins panels for the same name, and the last match wins. Returns null when
        /// neither source is set or no panel matches.
        /// </summary>
        public RibbonPanel GetAddInRibbonPanel(string panelName)
        {
            RibbonPanel addInRibbonPanel = null;
            try
            {
                if (application != null)
                {
                    addInRibbonPanel = application.CreateRibbonPanel(Tab.AddIns, panelName);
                }
                else if (uiDoc != null)
                {
                    addInRibbonPanel = uiDoc.Application.CreateRibbonPanel(Tab.AddIns, panelName);
                }
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
                List<RibbonPanel> ribbonPanels = new List<RibbonPanel>();
                if (application != null)
                {
                    ribbonPanels = application.GetRibbonPanels(Tab.AddIns);
                }
                else if (uiDoc != null)
                {
                    ribbonPanels = uiDoc.Application.GetRibbonPanels(Tab.AddIns);
                }
                foreach (RibbonPanel rp in ribbonPanels)
                {
                    if (rp.Name.Equals(panelName)) { addInRibbonPanel = rp; }
                }
            }
            return addInRibbonPanel;
        }

        /// <summary>
        /// Frees a GDI object handle; SetLastError lets a failure be raised as a Win32Exception
        /// carrying the system error code.
        /// </summary>
        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);

        #region Private methods

        /// <summary>
        /// Receives null from CommandUpdateAhu or a list from validation. The project must contain
        /// at least one unit. It is then sent in Edit mode with the same success check as insert,
        /// and the post-update step gets both the project sent and the one returned.
        /// </summary>
        private void UpdateAhu(List<BaseBelviLixAhu> ahusToUpdate = null)
        {
            var project = CommandUpdateAhu(ahusToUpdate, CustomerData, true);
            if (project != null && project.Ahus.Count > 0)
            {
                ValidateAhu(project, CustomerData);
                var ahuProject = connectorModule.OpenDimensioningSoftware(
                    project, CustomerData, ConnectionMode.Edit,
                    out var executeSuccess, "", "", true, ".xml"); //Select update mode
                if ((!executeSuccess ?? true) || ahuProject?.Ahus == null || ahuProject.Ahus.Count == 0)
                    return;

                CommandUpdateAhuPost(project, ahuProject, CustomerData);
            }
        }

        /// <summary>
        /// GetHbitmap creates a GDI handle that WPF does not release, so DeleteObject frees it
        /// after the BitmapSource is made. A failed release throws Win32Exception.
        /// </summary>
        private ImageSource ToImageSource(Bitmap bitmap)
        {
            var handle = bitmap.GetHbitmap();
            var imageSource = Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            if (!DeleteObject(handle))
            {
                throw new System.ComponentModel.Win32Exception();
            }

            return imageSource;
        }

        /// <summary>
        /// Adds one button that runs the ImportAhu command class by its full name. It uses two icon
        /// resources, a tooltip naming the dimensioning software, a description naming the
        /// customer, and the logo image.
        /// </summary>
        private void CreateRibbonButtons(RibbonPanel panel)
        {
            var thisAssembly = Assembly.GetExecutingAssembly();
            AddPluginButton(thisAssembly, panel, Properties.LocalizedLanguage.strCommandImportAHU,
                "BelviLix.Plugins.Revit.SyviRia.ImportAhu", ToImageSource(new Bitmap(Properties.Resources.Import16x16)),
                ToImageSource(new Bitmap(Properties.Resources.Import32x32)), string.Format(Properties.LocalizedLanguage.strCommandImportAHUTooltip, AhuDimensioningSoftwareName),
                string.Format(Properties.LocalizedLanguage.strCommandImportAHUDescription, CustomerName), ToImageSource(new Bitmap(Properties.Resources.logo)));
        }

        /// <summary>
        /// Applies the current language's labels only when the panel's first item is a split
        /// button, and only to its items whose class name is the import command; other layouts are
        /// left unchanged.
        /// </summary>
        private void UpdateRibbonButtons(RibbonPanel panel)
        {
            if (panel.GetItems().First() is SplitButton button)
            {
                foreach (var item in button.GetItems())
                {
                    if (item?.ClassName == "BelviLix.Plugins.Revit.SyviRia.ImportAhu")
                    {
                        item.ItemText = Properties.LocalizedLanguage.strCommandImportAHU;
                        item.ToolTip = string.Format(Properties.LocalizedLanguage.strCommandImportAHUTooltip, AhuDimensioningSoftwareName);
                        item.LongDescription = string.Format(Properties.LocalizedLanguage.strCommandImportAHUDescription, CustomerName);
                    }
                }
            }
        }

        /// <summary>
        /// Reads LanguageCode from the plugin key under HKEY_CURRENT_USER, opened for writing. A
        /// missing key is created with "en" stored, and a missing value also yields "en".
        /// </summary>
        private string GetCurrentCulture()
        {
            var resultCultureCode = "en";
            var langKey = Registry.CurrentUser.OpenSubKey(GetRegistryKey(), true);

            if (langKey == null)
            {
                CreateSubKey(resultCultureCode);
                langKey = Registry.CurrentUser.OpenSubKey(GetRegistryKey(), true);
            }

            resultCultureCode = langKey?.GetValue("LanguageCode")?.ToString() ?? resultCultureCode; //get value
            langKey?.Close(); //close the key

            return resultCultureCode;
        }

        /// <summary>
        /// A null or empty code changes nothing. Otherwise the code is saved, then the panel named
        /// after the dimensioning software gets its button created if empty or relabelled if it
        /// already has items, so a second startup adds no duplicates.
        /// </summary>
        private void ChangeUiCulture(string cultureCode)
        {
            if (string.IsNullOrEmpty(cultureCode))
            {
                return;
            }

            // Saving is skipped silently when the key is missing; at startup GetCurrentCulture
            // creates it first.
            SaveCultureToRegistry(cultureCode); //save language to registry

            var ribbonPanel = GetAddInRibbonPanel(AhuDimensioningSoftwareName);
            if (ribbonPanel.GetItems().Count == 0)
            {
                CreateRibbonButtons(ribbonPanel);
            }
            else
            {
                UpdateRibbonButtons(ribbonPanel);
            }
        }

        /// <summary>
        /// Writes only into an existing key and never creates one.
        /// </summary>
        private void SaveCultureToRegistry(string cultureCode)
        {
            var langKey = Registry.CurrentUser.OpenSubKey(GetRegistryKey(), true);
            if (langKey == null)
            {
                return;
            }
            langKey.SetValue("LanguageCode", cultureCode); //set value
            langKey.Close(); //close the key
        }

        private string GetRegistryKey()
        {
            // Example: "SOFTWARE\SyviRia\BelviLix plugin" + "\" + "mcrev" gives
            // "SOFTWARE\SyviRia\BelviLix plugin\mcrev", under HKEY_CURRENT_USER.
            return CustomerData.PluginRegistryKey + "\\" + Platform;
        }

        private void CreateSubKey(string cultureCode)
        {
            // Creates each level in turn: "SOFTWARE", then "SOFTWARE\SyviRia", and so on down to
            // the full path. Each intermediate key handle is closed right away.
            var registryParts = GetRegistryKey().Split('\\');
            var subKey = string.Empty;
            foreach (var registryPart in registryParts)
            {
                subKey = subKey == string.Empty ? registryPart : subKey + '\\' + registryPart;
                var key = Registry.CurrentUser.CreateSubKey(subKey);
                key?.Close();
            }

            // After the path exists, the culture code is stored in the final key.
            var langKey = Registry.CurrentUser.OpenSubKey(GetRegistryKey(), true);
            langKey?.SetValue("LanguageCode", cultureCode); //set value
            if (langKey != null)
            {
                langKey.Close();
            }
            Registry.CurrentUser.Close(); //close the key
        }
        #endregion
    }

    /// <summary>
    /// Manual transaction mode leaves transactions to the command code. The group started here
    /// collects them, and Assimilate merges them into one undo step named after the import command.
    /// CommandImportAhu catches its own exceptions, so this catch handles failures in InitCommand
    /// and the transaction group; the message goes back to Revit with Failed.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class ImportAhu : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var plugin = new PluginForRevit();
            try
            {
                using (var tg = new TransactionGroup(commandData.Application.ActiveUIDocument.Document))
                {
                    tg.Start(Properties.LocalizedLanguage.strCommandImportAHU);

                    plugin.InitCommand(commandData);
                    plugin.CommandImportAhu();

                    tg.Assimilate();
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                plugin.ShowException(ex, plugin.CustomerData.GetApplicationNameVersion());
                return Result.Failed;
            }
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// Follows the ImportAhu pattern but opens no transaction group around the insert.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class Insert : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var plugin = new PluginForRevit();
            try
            {
                plugin.InitCommand(commandData);
                plugin.CommandInsertAhu();
            }
            catch (Exception ex)
            {
                message = ex.Message;
                plugin.ShowException(ex, plugin.CustomerData.GetApplicationNameVersion());
                return Result.Failed;
            }
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// Follows the ImportAhu pattern, grouping the update under the update command's name.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class UpdateAhu : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var plugin = new PluginForRevit();
            try
            {
                using (var tg = new TransactionGroup(commandData.Application.ActiveUIDocument.Document))
                {
                    tg.Start(Properties.LocalizedLanguage.strCommandUpdateAHUName);

                    plugin.InitCommand(commandData);
                    plugin.CommandUpdateAhu();

                    tg.Assimilate();
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                plugin.ShowException(ex, plugin.CustomerData.GetApplicationNameVersion());
                return Result.Failed;
            }
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// Follows the ImportAhu pattern; the group also covers an update started from the validation
    /// warning dialog.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class ValidateAhu : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var plugin = new PluginForRevit();
            try
            {
                using (var tg = new TransactionGroup(commandData.Application.ActiveUIDocument.Document))
                {
                    tg.Start(Properties.LocalizedLanguage.strCommandValidateAHUName);

                    plugin.InitCommand(commandData);
                    plugin.CommandValidateAhu();

                    tg.Assimilate();
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                plugin.ShowException(ex, plugin.CustomerData.GetApplicationNameVersion());
                return Result.Failed;
            }
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// Follows the Insert pattern with no transaction group, running the view command.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class ViewAhu : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var plugin = new PluginForRevit();
            try
            {
                plugin.InitCommand(commandData);
                plugin.CommandViewData();
            }
            catch (Exception ex)
            {
                message = ex.Message;
                plugin.ShowException(ex, plugin.CustomerData.GetApplicationNameVersion());
                return Result.Failed;
            }
            return Result.Succeeded;
        }
    }
}
