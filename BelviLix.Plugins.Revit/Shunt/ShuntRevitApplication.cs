/*
 * Adapts the shared shunt application to Revit. OnStartup installs a ShuntRevitService as the
 * static ShuntService and runs Initialize, and the ribbon helpers build a panel and add command
 * buttons with bitmaps turned into image sources. InitCommand captures the Revit application and
 * active UI document and passes them to the service. The command, system and platform overrides
 * read those fields, so InitCommand has to run before them. The Command overrides run the base
 * behaviour only when the active view passes the Revit view check, and OnShutdown clears temporary
 * customer files.
 */
using BelviLix.Plugins.Application.Shunt;
using BelviLix.Plugins.Revit.Shunt;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Reflection;
using BelviLix.Plugins.Models;
using Autodesk.Revit.DB;

namespace BelviLix.Plugins.Revit.Shunt
{
    public class ShuntRevitApplication : ShuntApplication
    {
        private Autodesk.Revit.ApplicationServices.Application revitApp;
        private UIDocument revitUiDoc;
        /// <summary>
        /// Assigned only in CreateRibbonPanel, so both AddPluginButton methods need that call first
        /// or they dereference null.
        /// </summary>
        private RibbonApplication ribbonApplication;
        /// <summary>
        /// Null until InitCommand finds a ShuntRevitService in the static ShuntService.
        /// </summary>
        private ShuntRevitService revitService;

        public ShuntRevitApplication(string pluginName)
            : base(pluginName) { }

        public bool BelviLixLoaded()
        {
            return revitService.BelviLixLoaded;
        }

        /// <summary>
        /// Every call replaces the stored ribbon helper, so later buttons go through the newest
        /// one.
        /// </summary>
        public RibbonPanel CreateRibbonPanel(UIControlledApplication application)
        {
            ribbonApplication = new RibbonApplication();
            return ribbonApplication.GetPluginRibbonPanel(application);
        }

        public void AddPluginButtonToPanel(Assembly assembly, RibbonPanel panel,
                                           string commandName, string className,
                                           System.Drawing.Bitmap largeImage = null,
                                           System.Drawing.Bitmap image = null,
                                           string toolTip = null, string longDescription = null,
                                           System.Drawing.Bitmap toolTipImage = null)
        {
            // Each of the three bitmaps is converted separately, so the large, small and tooltip
            // images can be given or omitted independently.
            ribbonApplication.AddPluginButton(
                assembly,
                panel,
                commandName,
                className,
                ribbonApplication.ToImageSource(largeImage),
                ribbonApplication.ToImageSource(image),
                toolTip,
                longDescription,
                ribbonApplication.ToImageSource(toolTipImage));
        }

        /// <summary>
        /// Same as AddPluginButtonToPanel, but the button is added to a split button instead of a
        /// panel.
        /// </summary>
        public void AddPluginButtonToSplitButton(Assembly assembly, SplitButton splitButton,
                                                 string commandName, string className,
                                                 System.Drawing.Bitmap largeImage = null,
                                                 System.Drawing.Bitmap image = null,
                                                 string toolTip = null, string longDescription = null,
                                                 System.Drawing.Bitmap toolTipImage = null)
        {
            ribbonApplication.AddPluginButton(
                assembly,
                splitButton,
                commandName,
                className,
                ribbonApplication.ToImageSource(largeImage),
                ribbonApplication.ToImageSource(image),
                toolTip,
                longDescription,
                ribbonApplication.ToImageSource(toolTipImage));
        }

        /// <summary>
        /// Returns 0 in every case, whether or not a Revit service was found.
        /// </summary>
        public int InitCommand(ExternalCommandData commandData)
        {
            revitApp = commandData.Application.Application;
            // Stored for the view checks and system queries below, which all use the document that
            // was active when the command started.
            revitUiDoc = commandData.Application.ActiveUIDocument;

            // ShuntService is set in OnStartup. If it holds some other service type, the cast
            // gives null, Initialize is skipped, and revitService stays null. BelviLixLoaded and
            // GetPlatformName would then throw.
            revitService = ShuntApplication.ShuntService as ShuntRevitService;
            if (revitService != null)
            {
                revitService.Initialize(revitApp, revitUiDoc);
            }

            return 0;
        }

        public virtual Result OnStartup(UIControlledApplication application)
        {
            try
            {
                // Assigned before Initialize runs, so the service stays installed even when
                // Initialize throws and startup reports Failed.
                ShuntApplication.ShuntService = new ShuntRevitService(application);

                Initialize();
            }
            catch (Exception ex)
            {
                ShowException(ex, PluginName);
                // Any exception from construction or Initialize is shown under the plugin name and
                // turned into a failed startup result rather than propagated.
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        public virtual Result OnShutdown(UIControlledApplication application)
        {
            base.CustomerData.ApplicationTempFilesClear();
            return Result.Succeeded;
        }

        public override void CommandInsert(Version pluginVersion)
        {
            // The same guard protects all four Command overrides: if the view check fails, the
            // base command is skipped and nothing else happens.
            if (RevitUtils.CheckValidRevitView(BelviLix.Plugins.Models.CustomerData.CustomerSpecificData.ApplicationName, revitUiDoc))
            {
                base.CommandInsert(pluginVersion);
            }
        }

        public override void CommandCopy(String prompt)
        {
            if (RevitUtils.CheckValidRevitView(BelviLix.Plugins.Models.CustomerData.CustomerSpecificData.ApplicationName, revitUiDoc))
            {
                base.CommandCopy(prompt);
            }
        }

        public override void CommandRecalculate(Version pluginVersion, String prompt)
        {
            if (RevitUtils.CheckValidRevitView(BelviLix.Plugins.Models.CustomerData.CustomerSpecificData.ApplicationName, revitUiDoc))
            {
                base.CommandRecalculate(pluginVersion, prompt);
            }
        }

        public override void CommandView(String prompt)
        {
            if (RevitUtils.CheckValidRevitView(BelviLix.Plugins.Models.CustomerData.CustomerSpecificData.ApplicationName, revitUiDoc))
            {
                base.CommandView(prompt);
            }
        }

        public override void GetHeatingAndCoolingSystems(ref List<BelviLixProjectSystem> supplySystems, ref List<BelviLixProjectSystem> returnSystems)
        {
            // Both ref lists are replaced, not appended to, so whatever the caller passed in is
            // discarded.
            List<BelviLixProjectSystem> projectSystems = RevitSystemsService.GetHeatingCoolingSystems(revitUiDoc.Document, false);
            // Systems whose type ID is neither supply nor return heating are dropped from both
            // lists.
            supplySystems = projectSystems.FindAll(system => system.SystemTypeID == MagiDefines.EWA_SystemType.EWA_System_SupplyHeating);
            returnSystems = projectSystems.FindAll(system => system.SystemTypeID == MagiDefines.EWA_SystemType.EWA_System_ReturnHeating);
        }

        public override List<string> PrimarySystemSelection(List<BelviLixProjectSystem> systems1, List<BelviLixProjectSystem> systems2)
        {
            List<string> selectedSystemIds = new List<string>();
            SystemSelectionDialogRevit selectionDialog = new SystemSelectionDialogRevit(base.CustomerData.ApplicationName, systems1, systems2);
            // ShowDialog returns a nullable bool, so a cancelled or closed dialog (false or null)
            // leaves the list empty.
            if (selectionDialog.ShowDialog() == true)
            {
                // Order matters: index 0 is the supply system ID and index 1 the return system ID.
                selectedSystemIds.Add(selectionDialog.SupplySystemId);
                selectedSystemIds.Add(selectionDialog.ReturnSystemId);
            }
            return selectedSystemIds;
        }

        public override string GetPlatformName()
        {
            // "MCRevit" is reported when the service says BelviLix is loaded, otherwise plain
            // "Revit".
            return revitService.BelviLixLoaded ? "MCRevit" : "Revit";
        }

        public override string GetPlatformVersion()
        {
            // revitApp is set only in InitCommand, so this needs a prior command call.
            return revitApp.VersionNumber;
        }
    }
}
