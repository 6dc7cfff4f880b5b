using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB.Plumbing;
using BelviLix.Plugins.McRevClient;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Pump;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Revit.Filters;
using BelviLix.Plugins.Revit.Selections;
using BelviLix.Plugins.Services;
using Welvidor.BelviLix.API.V1;
using Welvidor.RevitAPI.Unit.ForgeEmulate;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MagiDefines = BelviLix.Plugins.Models.MagiDefines;

namespace BelviLix.Plugins.Revit.Pump
{
    /// <summary>
    /// Pump service for the Revit platform: reads pump sizing data from a picked pipe and inserts
    /// the chosen pump either through the BelviLix API or directly as a Revit family.
    /// </summary>
    public class PumpRevitService : PumpService
    {
    	/// <summary>
    	/// One client id per process, shared by every instance of this service, so repeated
    	/// construction reuses the same identity with the API client.
    	/// </summary>
    	private static readonly string MagiRevitApiClientId = Guid.NewGuid().ToString();

    	/// <summary>
    	/// connModule is accepted but never used here; only the plugin name is kept and the BelviLix
    	/// API client is initialised for the running application.
    	/// </summary>
    	public PumpRevitService(string pluginName, UIControlledApplication revitUiApplication, BelviLix.Plugins.Application.Pump.PumpConnectionModule connModule)
    	{
    		PluginName = pluginName;

    		IMcRevApiClient apiClient = new McRevApiClient(MagiRevitApiClientId);
    		apiClient.Initialize(revitUiApplication);
    	}

    	public string PluginName { get; set; }

    	public object MagiRevClient
    	{ get { return McRevApiClient.ApiAccess; } }

    	public bool BelviLixLoaded
    	{ get { return McRevApiClient.ApiAccessGranted; } }

    	protected Autodesk.Revit.ApplicationServices.Application RevitApp { get; set; }

        /// <summary>
        /// Asks the user to pick one pipe and returns null if nothing is picked. A picked element
        /// that is not a piping system pipe still gives an empty PumpPipeworkData rather than null.
        /// </summary>
        public override PumpPipeworkData ReadPipeData(List<BelviLixProjectSystem> projectSystems)
        {
            string userPrompt = PluginName + " - Select the pipe root where to read the data for pump sizing";
            List<PipeSystemType> pipeSystemTypes = new List<PipeSystemType>
            {
                PipeSystemType.SupplyHydronic,
                PipeSystemType.DomesticHotWater,
                PipeSystemType.DomesticColdWater,
                PipeSystemType.FireProtectWet
            };
            var selection = new PipeSelection(uiDocument);
            var element = selection.SelectSingle("Pump pipe selection", userPrompt, pipeSystemTypes);
            if (element == null) return null;

            var revitPipe = element as Pipe;
            PumpPipeworkData pipeData = new PumpPipeworkData();
            if (revitPipe?.MEPSystem is PipingSystem)
            {
                // First throws if no project system has the pipe's system UniqueId, so
                // projectSystems must contain every system that could be picked.
                var projectSystem = projectSystems.First(system => system.UniqueId == revitPipe.MEPSystem.UniqueId);
                pipeData.SystemUniqueId = projectSystem.UniqueId;
                pipeData.SupplyTemp = projectSystem.Temp1;

                ForgeTypeId flowUnit = RevitUtils.GetRevitPipingFlowUnit(uiDocument.Document);
                ForgeTypeId pressureUnit = RevitUtils.GetRevitPipingPressureUnit(uiDocument.Document);

                var pipingSystem = (PipingSystem)revitPipe.MEPSystem;
                // Pipe system types outside these four cases leave flow, pressure and the pump
                // system type at their defaults.
                switch (pipingSystem.SystemType)
                {
                    case PipeSystemType.SupplyHydronic:
                        pipeData.PumpSystemType = MagiDefines.EWA_SystemType._EWA_Int_HydronicPrimary;
                        // With BelviLix loaded its calculated values are read; otherwise the plain
                        // Revit values are used. Whether each value is valid is ignored.
                        pipeData.Flow = BelviLixLoaded ? revitPipe.GetMcPipingFlow(out bool _, flowUnit) : revitPipe.GetPipingFlow(out bool _, flowUnit);
                        pipeData.PressureDrop = BelviLixLoaded ? revitPipe.GetMcPipingTotalPressure(out bool _, pressureUnit) : revitPipe.GetPipingTotalPressure(out bool _, pressureUnit);
                        break;
                    case PipeSystemType.DomesticHotWater:
                        pipeData.PumpSystemType = MagiDefines.EWA_SystemType._EWA_Int_DomesticHotWater;
                        pipeData.Flow = BelviLixLoaded ? revitPipe.GetWaterSizingFlow(out bool _, flowUnit) : revitPipe.GetPipingFlow(out bool _, flowUnit);
                        pipeData.PressureDrop = BelviLixLoaded ? revitPipe.GetMcWaterTotalPressure(out bool _, pressureUnit) : revitPipe.GetPipingTotalPressure(out bool _, pressureUnit);

                        // Circulation temperature is only known through BelviLix; an empty id
                        // leaves CirculationSupplyTemp at its default.
                        if (BelviLixLoaded)
                        {
                            string circulationSystemId = RevitSystemsService.GetDomesticHotWaterCirculationSystemId(element);
                            if (!string.IsNullOrEmpty(circulationSystemId))
                            {
                                // Throws if the circulation system is missing from projectSystems.
                                BelviLixProjectSystem systemCirculation = projectSystems
                                    .First(system => system.UniqueId == circulationSystemId);
                                pipeData.CirculationSupplyTemp = systemCirculation.Temp1;
                            }
                        }

                        // Without BelviLix there is no circulation data, so flow and pressure drop
                        // are set to zero.
                        pipeData.CirculationFlow = BelviLixLoaded ? revitPipe.GetMcPipingFlow(out bool _, flowUnit) : 0;
                        pipeData.CirculationPressureDrop = BelviLixLoaded ? revitPipe.GetMcPipingTotalPressure(out bool _, pressureUnit) : 0;
                        break;
                    case PipeSystemType.DomesticColdWater:
                        pipeData.PumpSystemType = MagiDefines.EWA_SystemType._EWA_Int_DomesticCold;
                        pipeData.Flow = BelviLixLoaded ? revitPipe.GetWaterSizingFlow(out bool _, flowUnit) : revitPipe.GetPipingFlow(out bool _, flowUnit);
                        pipeData.PressureDrop = BelviLixLoaded ? revitPipe.GetMcWaterTotalPressure(out bool _, pressureUnit) : revitPipe.GetPipingTotalPressure(out bool _, pressureUnit);
                        break;
                    case PipeSystemType.FireProtectWet:
                        pipeData.PumpSystemType = MagiDefines.EWA_SystemType._EWA_Int_Sprinkler;
                        // Sprinkler flow and pressure only come from BelviLix; without it both stay
                        // zero.
                        pipeData.Flow = BelviLixLoaded ? revitPipe.GetMcSprinklerFlow(out bool _, flowUnit) : 0;
                        pipeData.PressureDrop = BelviLixLoaded ? revitPipe.GetMcPipingTotalPressure(out bool _, pressureUnit) : 0;
                        break;
                }
            }
            return pipeData;
        }

        /// <summary>
        /// Returns the product codes of the selected variant on success and null on failure. Errors
        /// are shown to the user instead of being thrown.
        /// </summary>
        public override string InsertPump(Models.Pump.Pump pump)
		{
		try
		{
			bool pumpInserted = true;

			// create pump product data to QPD file
			CreateTempDatabase(ref pump);

			// The BelviLix dataset route needs both the BelviLix API and the customer setting;
			// otherwise the pump is placed as a plain Revit family.
			if (BelviLixLoaded && CustomerSpecificData.AddToMCDataSet)
			{
				pumpInserted &= ProductToBelviLix(pump);
			}
			else
			{
				pumpInserted &= ProductToRevit(pump);
			}
			// The temporary QPD file is deleted here on the normal path and in the catch after
			// an exception.
			databaseManager.DeleteDB(pump.QpdTempFileName);
			return pumpInserted ? pump.GetSelectedVariantProductCodeAll() : null;
		}
		catch (Exception exception)
		{
			var platform = BelviLixLoaded ? "BelviLix" : "Revit";
			MessageBox.Show($"Cannot insert pump product to {platform} project.{Environment.NewLine}{exception.Message}", @"Pump product insert", MessageBoxButton.OK, MessageBoxImage.Error);
			databaseManager?.DeleteDB(pump.QpdTempFileName);
		}
		return null;
		}

        /// <summary>
        /// Returns the picked device's element id as text, or an empty string if the user picks
        /// nothing.
        /// </summary>
        public override string PumpSelection(string userPrompt)
        {
            var selection = new DeviceSelection(uiDocument);
            var filter = new PumpFilter(CustomerSpecificData.ManufacturerName);
            var element = selection.SelectDevice(userPrompt, filter);

            if (element == null)
                return String.Empty;

            return element.Id.ToString();
        }
        /// <summary>
        /// Must run before ReadPipeData, PumpSelection or InsertPump, because they rely on the UI
        /// document and the application set here.
        /// </summary>
        public void Initialize(Autodesk.Revit.ApplicationServices.Application revitApplication, UIDocument revitUiDocument)
		{
		    RevitApp = revitApplication;
			uiDocument = revitUiDocument;
		}

		private UIDocument uiDocument;
		private QPDManager databaseManager;

		/// <summary>
		/// Writes the pump's product data into a temporary QPD database. Pump records are added
		/// only when no existing database entry was found, where a null flag counts as not found.
		/// </summary>
		private void CreateTempDatabase(ref Models.Pump.Pump pump)
		{
			databaseManager = new QPDManager();
			databaseManager.OpenTempDb(ref pump);

			try
			{
				if (pump.DatabaseExistent == null || pump.DatabaseExistent == false)
				{
					// pump model id was not found from existing DB. New one was created, add records.
					databaseManager.CreatePumpRecords(pump);
				}
			}
			finally
			{
				databaseManager.CloseDB();
			}
		}

		/// <summary>
		/// Adds the product to the BelviLix dataset and then starts its installation. A status that
		/// passes verification but is not Ok gives false; a failure is thrown on to InsertPump,
		/// which shows it.
		/// </summary>
		private bool ProductToBelviLix(Models.Pump.Pump pump)
		{
			try
			{
				var magiClassId = QPDManager.MagiQpdSrvClassId(pump.Class);
				var belviLixApi = MagiRevClient as IApiAccess;
				if (belviLixApi == null)
					throw new Exception("Cannot access to BelviLix for Revit API.");

				string productId = pump.GetSelectedVariantId();
				// productId is passed by ref, so the API may replace it and the installation step
				// uses the returned id.
				ApiStatusCode magiResult = belviLixApi.Api.ProductManagement.AddProductToDataset(pump.QpdMemoryStream, magiClassId, pump.DeviceType, ref productId);
				VerifyBelviLixApiResult("AddProductToDataset", magiResult);

				// StatusEmpty passes verification but is still not counted as success here.
				if (magiResult == ApiStatusCode.StatusOk)
				{
					magiResult = belviLixApi.Api.ProductManagement.StartProductInstallation(magiClassId, productId);
					VerifyBelviLixApiResult("StartProductInstallation", magiResult);
					if (magiResult == ApiStatusCode.StatusOk) { return true; }
				}
			}
			catch (Exception)
			{
				throw;
			}
			return false;
		}

		/// <summary>
		/// Any exception, including the status message from AddProduct, is thrown on to
		/// InsertPump, which shows it.
		/// </summary>
		private bool ProductToRevit(Models.Pump.Pump pump)
		{
			try
			{
				PumpToRevit revitProduct = new PumpToRevit(RevitApp, uiDocument, pump);
				if (!revitProduct.AddProduct(out string statusString))
				{
					throw new Exception(statusString);
				}
				return true;
			}
			catch (Exception)
			{
				throw;
			}
			return false;
		}

		/// <summary>
		/// Throws with a message matched to the API step for every status other than Ok and Empty.
		/// Unknown function names give a message without a prefix.
		/// </summary>
		private void VerifyBelviLixApiResult(string functionName, ApiStatusCode magiResult)
		{
			string message = string.Empty;
			switch (functionName)
			{
				case "AddProductToDataset":
					message = "Product addition to BelviLix for Revit dataset failed.";
					break;
				case "StartProductInstallation":
					message = "Product install to BelviLix for Revit failed.";
					break;
				default:
					break;
			}

			switch (magiResult)
			{
				case ApiStatusCode.StatusOk:
				case ApiStatusCode.StatusEmpty:
					break;
				case ApiStatusCode.StatusClassNotSupported:
					throw new Exception($"{message}{Environment.NewLine}Product class not supported by BelviLix.");
				case ApiStatusCode.StatusFail:
					throw new Exception($"{message}{Environment.NewLine}Unknown status from BelviLix.");
				default:
					throw new Exception($"{message}{Environment.NewLine}Unknown status from BelviLix.");
			}
		}
    }
}
