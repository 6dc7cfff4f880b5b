/*
 * Abstract base for the pump plugins with two commands. The insert command reads pipe data from
 * the platform's piping systems through the static PumpService and can show the pipework selection
 * dialog. It then has the connection module build a Pump from the resulting view model, links the
 * chosen variant to the pipe system, inserts the pump and records statistics. The view command
 * lets the user pick a pump, asks the subclass for its hyperlink and opens it. Both commands catch
 * every exception and show it in an error box titled with the manufacturer and application names.
 */
using BelviLix.Plugins.Models.Pump;
using BelviLix.Plugins.Services;
using BelviLix.Plugins.Statistics;
using BelviLix.Plugins.Application.Views;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Application.ConnectionModule;
using BelviLix.Plugins.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;

namespace BelviLix.Plugins.Application.Pump
{
    /// <summary>
    /// Pump application common part
    /// </summary>
    public abstract class PumpApplication : BasePluginApplication
    {
        /// <summary>
        /// This token appears as literal text in ViewCommandUserPrompt, and nothing in this class
        /// replaces it.
        /// </summary>
        public const string ManufacturerTag = "__Manufacturer__";
        public const string ViewCommandUserPrompt = "Select the " + ManufacturerTag + " pump product to be viewed in a browser";

        /// <summary>
        /// Static, so it is shared across all pump application instances. Neither this field nor
        /// PumpConnModule is assigned here, so both must be set before either command runs.
        /// </summary>
        protected static PumpService PumpService;
        protected PumpConnectionModule PumpConnModule;

        /// <summary>
        /// Pump application constructor
        /// </summary>
        /// <param name="pluginName">Plugin</param>
        public PumpApplication(string pluginName)
            : base(pluginName)
        {
        }

        /// <summary>
        /// Get a list of piping systems of the application
        /// </summary>
        /// <returns name="systems">List of piping systems</returns>
        public abstract List<BelviLixProjectSystem> GetPipingSystems();

        /// <summary>
        /// Get the hyperlink of the selected product
        /// </summary>
        /// <returns name="hyperlink">Hyperlink</returns>
        public abstract string GetProductHyperlink(string id);

        /// <summary>
        /// Get the name of the application platform
        /// </summary>
        public abstract string GetPlatformName();

        /// <summary>
        /// Get the version of the application platform
        /// </summary>
        public abstract string GetPlatformVersion();

        /// <summary>
        /// Run the "insert" pump product command
        /// </summary>
        public virtual void CommandInsertProduct(System.Version pluginVersion, PlatformSettings settings = null)
        {
            try
            {
                // A null settings object ends the command without any message.
                if (settings == null) return;
                var pipeData = PumpService.ReadPipeData(GetPipingSystems());
                var platformName = GetPlatformName();
                var viewModel = new PumpPipeworkSelectionViewModel(pipeData, settings, platformName);
                // When ReadPipeData returns null, the dialog is skipped and the view model, which
                // was built from null data, still goes to the connection module.
                if (pipeData != null)
                {
                    settings.SetSystemTypeSpecificUnits(platformName, pipeData.PumpSystemType);
                    // The view model is passed by ref, so the dialog may replace the instance that
                    // is later handed to StartInsertOperation.
                    var pipeworkForm = new PumpPipeworkSelectionView(ref viewModel);
                    bool? result = pipeworkForm.ShowDialog();
                    // Only an explicit false cancels the command; a true or null result goes on to
                    // the insert.
                    if (result == false) return;
                }
                var pump = PumpConnModule.StartInsertOperation(GetPlatformIdForOperation(), pluginVersion, this.CustomerData.ApplicationName, viewModel, settings);
                if (pump == null) return;
                // GetSelectedVariant indexes Variants[0] when no variant is marked, so a pump with
                // no variants throws here and ends in the error box. When there is no pipe data,
                // the id is set to null.
                pump.GetSelectedVariant().SystemUniqueId = pipeData?.SystemUniqueId;
                var productCode = PumpService.InsertPump(pump);
                // A null or empty product code means nothing was inserted, so no statistic is
                // recorded.
                if (!string.IsNullOrEmpty(productCode))
                {
                    this.AddStatistics(this, BelviLixPluginStatistics.Action.Insert, pump.GetProductCodeAll(), productCode, this.GetPlatformName(), this.GetPlatformVersion(), pump.StatisticsProductClass(), pump.StatisticsCustomClass());
                }
            }
            catch (Exception ex)
            {
                // This also catches exceptions thrown by the subclass overrides and the dialog,
                // and shows them prefixed with "Insert product failed."
                MessageBox.Show("Insert product failed. " + ex.Message, CustomerData.ManufacturerName + " " + CustomerData.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>  
        /// Start the operation for "view" pump product command  
        /// </summary>  
        /// <summary name="userPrompt">User prompt string</summary>      
        public virtual void CommandViewProduct(string userPrompt)
        {
            try
            {
                // A null or empty id ends the command quietly, for example when no pump was
                // picked.
                var id = PumpService.PumpSelection(userPrompt);
                if (!string.IsNullOrEmpty(id))
                {
                    string hyperlink = GetProductHyperlink(id);

                    if (!string.IsNullOrEmpty(hyperlink))
                    {
                        Process.Start(hyperlink);
                    }
                    else
                    {
                        // Thrown only to reach the catch below, so an empty hyperlink shows "View
                        // product failed. Could not read product hyperlink."
                        throw new Exception("Could not read product hyperlink.");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("View product failed. " + ex.Message, CustomerData.ManufacturerName + " " + CustomerData.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Same mapping as in HoodApplication: only the exact names "AutoCAD", "Revit" and
        /// "MCRevit" give a platform id, and any other name gives an empty string.
        /// </summary>
        private string GetPlatformIdForOperation()
        {
            switch (GetPlatformName())
            {
                case "AutoCAD":
                    return BaseConnectionModule.AutoCad;
                case "Revit":
                    return BaseConnectionModule.Revit;
                case "MCRevit":
                    return BaseConnectionModule.McRevit;
                default:
                    return string.Empty;
            }
        }
    }
}
