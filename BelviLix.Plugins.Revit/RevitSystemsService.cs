/*
 * Builds lists of BelviLixProjectSystem records from a Revit document's duct and piping systems,
 * grouped by use: ventilation, hydronic heating and cooling, domestic water and sprinklers. The
 * piping getters share one pattern: GetRevitPipingSystemTypes gathers the piping system types for
 * the requested classifications, ElementIter enumerates the systems of each type, and each record
 * takes its fluid temperature and density from the type through PipingSystemParameterExtensions.
 * GetPipingSystem looks a system up by rebuilding the heating and cooling list.
 * GetDomesticHotWaterCirculationSystemId follows a hot-water pipe through a circulation point to
 * the system on the other side.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using MagiDefines;
using Welvidor.RevitAPI.Element;
using ForgeTypeId = Welvidor.RevitAPI.Unit.ForgeEmulate.ForgeTypeId;

namespace BelviLix.Plugins.Revit
{
    public static class RevitSystemsService
    {
        /// <summary>
        /// The result lists all supply systems first, then return, then exhaust, each group in the
        /// order ElementIter yields them; these records are keyed by UniqueId and carry no fluid
        /// data.
        /// </summary>
        public static List<BelviLixProjectSystem> GetVentilationSystems(Document document)
        {
            List<BelviLixProjectSystem> systemList = new List<BelviLixProjectSystem>();
            List<MechanicalSystem> supplyAirElements = ElementIter.MechanicalSystems(document, DuctSystemType.SupplyAir);
            // The extract list holds the ReturnAir systems.
            List<MechanicalSystem> extractAirElements =
                ElementIter.MechanicalSystems(document, DuctSystemType.ReturnAir);
            List<MechanicalSystem> exhaustAirElements = ElementIter.MechanicalSystems(document, DuctSystemType.ExhaustAir);


            foreach (MechanicalSystem s in supplyAirElements)
            {
                // All three groups are converted with FlowDirectionType.In; only the duct system
                // type differs between the three loops.
                var ewaSystemType = SystemTypeConverter.ConvertDuctSystemTypeToEWASystemType(DuctSystemType.SupplyAir,
                    FlowDirectionType.In);
                systemList.Add(new BelviLixProjectSystem(s.UniqueId, s.Name, ewaSystemType, string.Empty));
            }

            foreach (MechanicalSystem s in extractAirElements)
            {
                var ewaSystemType = SystemTypeConverter.ConvertDuctSystemTypeToEWASystemType(DuctSystemType.ReturnAir,
                    FlowDirectionType.In);
                systemList.Add(new BelviLixProjectSystem(s.UniqueId, s.Name, ewaSystemType, string.Empty));
            }

            foreach (MechanicalSystem s in exhaustAirElements)
            {
                var ewaSystemType = SystemTypeConverter.ConvertDuctSystemTypeToEWASystemType(DuctSystemType.ExhaustAir,
                    FlowDirectionType.In);
                systemList.Add(new BelviLixProjectSystem(s.UniqueId, s.Name, ewaSystemType, string.Empty));
            }

            return systemList;
        }

        /// <summary>
        /// Hydronic supply and return systems in one list. When useRevitUnitTypes is false both
        /// units stay null and the readers fall back to degrees Celsius and kilograms per cubic
        /// metre; when true the document's own piping units are used, so the numbers follow the
        /// project settings.
        /// </summary>
        public static List<BelviLixProjectSystem> GetHeatingCoolingSystems(Document document,
            bool useRevitUnitTypes = false)
        {
            var systemList = new List<BelviLixProjectSystem>();
            // Types are gathered for supply first, then return, so all supply systems come before
            // return systems in the result.
            var revitPipingSystemTypes = GetRevitPipingSystemTypes(document, new List<MEPSystemClassification>()
            {
                MEPSystemClassification.SupplyHydronic,
                MEPSystemClassification.ReturnHydronic
            });
            var temperatureUnit = default(ForgeTypeId);
            var densityUnit = default(ForgeTypeId);

            if (useRevitUnitTypes)
            {
                temperatureUnit = document.GetRevitPipingTemperatureUnit();
                densityUnit = document.GetRevitPipingDensityUnit();
            }

            foreach (var revitPipingSystemType in revitPipingSystemTypes)
            {
                // Temperature and density are read from the type, not the individual system, so
                // every system of one type gets the same values.
                var pipingSystems = ElementIter.PipingSystems(document, revitPipingSystemType.Id);
                foreach (var pipingSystem in pipingSystems)
                {
                    // result receives each reader's status flag, the second call overwriting the
                    // first; a failed read shows up as 0 in the record.
                    var result = false;
                    // The first identifier is the ElementId as a string and the second the
                    // UniqueId; any classification other than SupplyHydronic maps to HV_Ret.
                    systemList.Add(new BelviLixProjectSystem(pipingSystem.Id.ToString(), pipingSystem.UniqueId,
                        pipingSystem.Name,
                        revitPipingSystemType.SystemClassification == MEPSystemClassification.SupplyHydronic
                            ? EWA_SystemType.HV_Lamm
                            : EWA_SystemType.HV_Ret,
                        string.Empty, Utils.PipeSystemType.Hydronic,
                        revitPipingSystemType.GetFluidTemperature(out result, temperatureUnit), 0,
                        revitPipingSystemType.GetFluidDensity(document, out result, densityUnit))
                    );
                }
            }

            return systemList;
        }

        /// <summary>
        /// Same pattern as GetHeatingCoolingSystems, limited to SupplyHydronic types, so every
        /// record is HV_Lamm.
        /// </summary>
        public static List<BelviLixProjectSystem> GetHeatingCoolingSupplySystems(Document document,
            bool useRevitUnitTypes = false)
        {
            var systemList = new List<BelviLixProjectSystem>();
            var revitPipingSystemTypes = GetRevitPipingSystemTypes(document, new List<MEPSystemClassification>()
            {
                MEPSystemClassification.SupplyHydronic
            });
            var temperatureUnit = default(ForgeTypeId);
            var densityUnit = default(ForgeTypeId);

            if (useRevitUnitTypes)
            {
                temperatureUnit = document.GetRevitPipingTemperatureUnit();
                densityUnit = document.GetRevitPipingDensityUnit();
            }

            foreach (var revitPipingSystemType in revitPipingSystemTypes)
            {
                var pipingSystems = ElementIter.PipingSystems(document, revitPipingSystemType.Id);
                foreach (var pipingSystem in pipingSystems)
                {
                    var result = false;
                    systemList.Add(new BelviLixProjectSystem(pipingSystem.Id.ToString(), pipingSystem.UniqueId,
                        pipingSystem.Name, EWA_SystemType.HV_Lamm, string.Empty,
                        Utils.PipeSystemType.Hydronic,
                        revitPipingSystemType.GetFluidTemperature(out result, temperatureUnit), 0,
                        revitPipingSystemType.GetFluidDensity(document, out result, densityUnit))
                    );
                }
            }

            return systemList;
        }

        /// <summary>
        /// Same pattern limited to ReturnHydronic types, with every record tagged HV_Ret.
        /// </summary>
        public static List<BelviLixProjectSystem> GetHeatingCoolingReturnSystems(Document document,
            bool useRevitUnitTypes = false)
        {
            var systemList = new List<BelviLixProjectSystem>();
            var revitPipingSystemTypes = GetRevitPipingSystemTypes(document, new List<MEPSystemClassification>()
            {
                MEPSystemClassification.ReturnHydronic
            });
            var temperatureUnit = default(ForgeTypeId);
            var densityUnit = default(ForgeTypeId);

            if (useRevitUnitTypes)
            {
                temperatureUnit = document.GetRevitPipingTemperatureUnit();
                densityUnit = document.GetRevitPipingDensityUnit();
            }

            foreach (var revitPipingSystemType in revitPipingSystemTypes)
            {
                var pipingSystems = ElementIter.PipingSystems(document, revitPipingSystemType.Id);
                foreach (var pipingSystem in pipingSystems)
                {
                    var result = false;
                    systemList.Add(new BelviLixProjectSystem(pipingSystem.Id.ToString(), pipingSystem.UniqueId,
                        pipingSystem.Name, EWA_SystemType.HV_Ret, string.Empty,
                        Utils.PipeSystemType.Hydronic,
                        revitPipingSystemType.GetFluidTemperature(out result, temperatureUnit), 0,
                        revitPipingSystemType.GetFluidDensity(document, out result, densityUnit))
                    );
                }
            }

            return systemList;
        }

        /// <summary>
        /// Rebuilds the full hydronic list on each call and returns the first record whose UniqueId
        /// matches, or null when none does; domestic water, sprinkler and duct systems are not
        /// searched, so their ids also give null.
        /// </summary>
        public static BelviLixProjectSystem GetPipingSystem(Document document, string uniqueId,
            bool useRevitUnitTypes = false)
        {
            return GetHeatingCoolingSystems(document, useRevitUnitTypes).Find(sys => sys.UniqueId == uniqueId);
        }

        /// <summary>
        /// Cold and hot domestic water systems, typed as standard rather than hydronic pipe
        /// systems; DomesticHotWater maps to LVI_Hot and the other listed classification to
        /// LVI_Cold.
        /// </summary>
        public static List<BelviLixProjectSystem> GetDomesticWaterSystems(Document document,
            bool useRevitUnitTypes = false)
        {
            var systemList = new List<BelviLixProjectSystem>();
            var revitPipingSystemTypes = GetRevitPipingSystemTypes(document, new List<MEPSystemClassification>()
            {
                MEPSystemClassification.DomesticColdWater,
                MEPSystemClassification.DomesticHotWater
            });
            var temperatureUnit = default(ForgeTypeId);
            var densityUnit = default(ForgeTypeId);

            if (useRevitUnitTypes)
            {
                temperatureUnit = document.GetRevitPipingTemperatureUnit();
                densityUnit = document.GetRevitPipingDensityUnit();
            }

            foreach (var revitPipingSystemType in revitPipingSystemTypes)
            {
                var pipingSystems = ElementIter.PipingSystems(document, revitPipingSystemType.Id);
                foreach (var pipingSystem in pipingSystems)
                {
                    var result = false;
                    systemList.Add(new BelviLixProjectSystem(pipingSystem.Id.ToString(), pipingSystem.UniqueId,
                        pipingSystem.Name,
                        revitPipingSystemType.SystemClassification == MEPSystemClassification.DomesticHotWater
                            ? EWA_SystemType.LVI_Hot
                            : EWA_SystemType.LVI_Cold,
                        string.Empty, Utils.PipeSystemType.Standard,
                        revitPipingSystemType.GetFluidTemperature(out result, temperatureUnit), 0,
                        revitPipingSystemType.GetFluidDensity(document, out result, densityUnit))
                    );
                }
            }

            return systemList;
        }

        /// <summary>
        /// Only FireProtectWet types are included, each record tagged LVI_Sprinkler with the
        /// standard pipe type.
        /// </summary>
        public static List<BelviLixProjectSystem> GetSprinklerSystems(Document document, bool useRevitUnitTypes = false)
        {
            var systemList = new List<BelviLixProjectSystem>();
            var revitPipingSystemTypes = GetRevitPipingSystemTypes(document, new List<MEPSystemClassification>()
            {
                MEPSystemClassification.FireProtectWet
            });
            var temperatureUnit = default(ForgeTypeId);
            var densityUnit = default(ForgeTypeId);

            if (useRevitUnitTypes)
            {
                temperatureUnit = document.GetRevitPipingTemperatureUnit();
                densityUnit = document.GetRevitPipingDensityUnit();
            }

            foreach (var revitPipingSystemType in revitPipingSystemTypes)
            {
                var pipingSystems = ElementIter.PipingSystems(document, revitPipingSystemType.Id);
                foreach (var pipingSystem in pipingSystems)
                {
                    var result = false;
                    systemList.Add(new BelviLixProjectSystem(pipingSystem.Id.ToString(), pipingSystem.UniqueId,
                        pipingSystem.Name, EWA_SystemType.LVI_Sprinkler, string.Empty,
                        Utils.PipeSystemType.Standard,
                        revitPipingSystemType.GetFluidTemperature(out result, temperatureUnit), 0,
                        revitPipingSystemType.GetFluidDensity(document, out result, densityUnit))
                    );
                }
            }

            return systemList;
        }

        /// <summary>
        /// Returns the UniqueId of the system joined to a domestic hot water pipe's system through
        /// a circulation point. It returns an empty string when the element is not a pipe, its
        /// system is not domestic hot water, no qualifying circulation point exists, or any step
        /// throws.
        /// </summary>
        public static string GetDomesticHotWaterCirculationSystemId( Element pipeElement )
        {
			try
			{
                if( pipeElement is Pipe pipe )
                {
                    // Getting the systems
                    if( pipe.MEPSystem is PipingSystem system )
                    {
						// Checking for DHW.
                        if( system.SystemType == PipeSystemType.DomesticHotWater )
                        {
                            // Elements are scanned in list order, and the first qualifying
                            // connector found decides the result.
                            var systemElements = system.ElementList();

                            foreach( var systemElement in systemElements )
                            {
                                if( systemElement is FamilyInstance systemInstance )
                                {                               
									// Only MC Circulation Point pass this gate.
									// Future problem if the name of the family is changed,
									// could instead use instanceBase.MEPModel.ConnectorManager.Connectors.Size  == 2.

                                    var systemModelType = systemInstance.MEPModel.GetType();
                                    var systemName = systemElement.Name;

                                    // The model type must be exactly MechanicalEquipment, so a
                                    // derived type does not match, and the element name must
                                    // contain the marker text, compared case-sensitively.
                                    if( systemModelType == typeof( MechanicalEquipment ) && systemName.Contains( "BelviLix_Circulation_Point" ) )
                                    {
										// Getting connectors for checking which of the connectors does NOT contain uniq ID for the loop.
										var systemConnectorManager = systemInstance.MEPModel.ConnectorManager;
										
                                        // With exactly two connectors, one belongs to the pipe's
                                        // own system and the other, if its system differs, is the
                                        // one whose id is returned.
                                        if( systemConnectorManager.Connectors.Size == 2 )
                                        {
                                            foreach( Connector systemConnector in systemConnectorManager.Connectors )
                                            {                                                
                                                // A connector with no system makes this line throw,
                                                // and the catch below turns that into an empty
                                                // result for the whole call, even if a later
                                                // circulation point could have matched.
                                                if( systemConnector.MEPSystem.UniqueId != pipe.MEPSystem.UniqueId )
                                                {
                                                    return systemConnector.MEPSystem.UniqueId;
                                                }                                                
                                            }
                                        }
                                    }
                                }
                            }
                        }
					}
                }
            } 
            
            catch
            {
            }

           return string.Empty;
        }

		/// <summary>
		/// Concatenates the types for each classification in list order; a classification listed
		/// twice adds its types twice, and an empty list gives an empty result.
		/// </summary>
		static List<PipingSystemType> GetRevitPipingSystemTypes(Document document,
	        List<MEPSystemClassification> mepSystemClassifications)
        {
	        var pipingSystemTypes = new List<PipingSystemType>();
	        foreach (var systemClassification in mepSystemClassifications)
	        {
		        pipingSystemTypes.AddRange(ElementIter.PipingSystemTypes(document, systemClassification));
	        }

	        return pipingSystemTypes;
        }
    }
}
