using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Revit.AHU;
using Welvidor.RevitAPI.Unit.ForgeEmulate;
using OperationCanceledException = Autodesk.Revit.Exceptions.OperationCanceledException;

namespace BelviLix.Plugins.Revit
{
    /// <summary>
    /// What the user picks in Revit for an air-handling unit: the ducts its air systems are read
    /// from, and the units already placed.
    /// </summary>
    public static class BelviLixMgr
    {
        /// <summary>
        /// The Revit duct system type of each air side of a unit: supply air goes out to the rooms,
        /// return air comes back as extract, exhaust air goes out of the building and other air is
        /// the outdoor air taken in.
        /// </summary>
        internal static readonly Dictionary<MagiDefines.EWA_SystemType, DuctSystemType> DuctSystemTypes = new Dictionary<MagiDefines.EWA_SystemType, DuctSystemType>
        {
            { MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_SUPPLY, DuctSystemType.SupplyAir },
            { MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_EXTRACT, DuctSystemType.ReturnAir },
            { MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_OUTDOOR, DuctSystemType.OtherAir },
            { MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_EXHAUST, DuctSystemType.ExhaustAir }
        };

        /// <summary>
        /// The user picks ducts, whose systems go into the unit as SetAirFlowsAndPressureDrops
        /// puts them. Esc sets nothing and gives false.
        /// </summary>
        public static bool GetAirFlowsAndPressureDrops(UIDocument uiDoc, string prompt, PluginAhu ahu, bool separateInletAndOutlet)
        {
            IList<Reference> picked;
            try
            {
                picked = uiDoc.Selection.PickObjects(ObjectType.Element, new PickFilter<Duct>(), prompt);
            }
            catch (OperationCanceledException)
            {
                return false;
            }

            SetAirFlowsAndPressureDrops(picked.Select(reference => (Duct)uiDoc.Document.GetElement(reference)), ahu, separateInletAndOutlet);
            return true;
        }

        /// <summary>
        /// Each duct system the ducts belong to goes once into the unit's connection systems, with
        /// its flow (l/s) and its pressure drop (the system's static pressure, Pa). With
        /// separateInletAndOutlet the supply and outdoor systems go to the supply side and the
        /// extract and exhaust systems to the extract side (AirSides); otherwise all go to the one
        /// air side of the unit. The unit's properties AirFlowSupply_ls and AirFlowExtract_ls get the
        /// sums of the supply and extract flows, and PressureDrop*_Pa the largest pressure drop of
        /// each of the four kinds of system, e.g. supply systems of 120 and 80 l/s at 150 and 90 Pa
        /// give 200 l/s and 150 Pa.
        /// </summary>
        public static void SetAirFlowsAndPressureDrops(IEnumerable<Duct> ducts, PluginAhu ahu, bool separateInletAndOutlet)
        {
            AirSides sides = AddConnectionSystems(ducts, ahu, separateInletAndOutlet);
            ahu.Properties.SetPropertyValue("AirFlowSupply_ls", sides.SupplyAirSide.SumAirFlowValues());
            ahu.Properties.SetPropertyValue("AirFlowExtract_ls", sides.ExtractAirSide.SumAirFlowValues());
            ahu.Properties.SetPropertyValue("PressureDropSupply_Pa", sides.SupplyAirSide.GetSupplyPressureDrop());
            ahu.Properties.SetPropertyValue("PressureDropExtract_Pa", sides.ExtractAirSide.GetExtractPressureDrop());
            ahu.Properties.SetPropertyValue("PressureDropOutdoor_Pa", sides.SupplyAirSide.GetOutDoorPressureDrop());
            ahu.Properties.SetPropertyValue("PressureDropExhaust_Pa", sides.ExtractAirSide.GetExhaustPressureDrop());
        }

        /// <summary>
        /// Adds the ducts' systems to the unit's connection systems as SetAirFlowsAndPressureDrops
        /// describes, without touching its properties, and gives them sorted by kind of system.
        /// </summary>
        private static AirSides AddConnectionSystems(IEnumerable<Duct> ducts, PluginAhu ahu, bool separateInletAndOutlet)
        {
            // Sorted per kind of system whichever air side they are stored in, for the properties.
            AirSides sides = separateInletAndOutlet ? ahu.ConnectionSystems : new AirSides();
            foreach (Duct duct in ducts)
            {
                MechanicalSystem system = duct.MEPSystem as MechanicalSystem;
                if (system == null || !DuctSystemTypes.ContainsValue(system.SystemType) || sides.ContainsSystem(system.UniqueId))
                {
                    continue;
                }

                MagiDefines.EWA_SystemType systemType = DuctSystemTypes.First(t => t.Value == system.SystemType).Key;
                double airFlow = UnitUtils.ConvertFromInternalUnits(system.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_PARAM).AsDouble(), UnitTypeId.LitersPerSecond);
                double pressureDrop = UnitUtils.ConvertFromInternalUnits(system.get_Parameter(BuiltInParameter.RBS_DUCT_STATIC_PRESSURE).AsDouble(), UnitTypeId.Pascals);
                sides.AddSystem(system.UniqueId, systemType, airFlow, pressureDrop);
                if (!separateInletAndOutlet)
                {
                    ahu.ConnectionSystems.SupplyAirSide.AddSystem(system.UniqueId, systemType, airFlow, pressureDrop);
                }
            }

            return sides;
        }

        /// <summary>
        /// The user selects placed units, several with multiSelect, else one. Each comes back as a
        /// BelviLixAhu read from the XML stored on its instance, with the instance and the customer
        /// data set. A unit is placed as one family instance with its components in it, so a pick is
        /// always a whole unit. Its connection systems are read again from the ducts now connected
        /// to the instance, so that they can be checked against what the unit was sized for. Esc
        /// gives an empty list.
        /// </summary>
        public static List<BaseBelviLixAhu> SelectBelviLixAhuOrComponent(Autodesk.Revit.ApplicationServices.Application app, UIDocument uiDoc, string prompt, bool multiSelect, CustomerData customerData, bool selectComponents, bool separateInletAndOutlet)
        {
            List<BaseBelviLixAhu> ahus = new List<BaseBelviLixAhu>();
            ISelectionFilter filter = new PickFilter<FamilyInstance>(BaseBelviLixAhu.XmlParameterName);
            IList<Reference> picked;
            try
            {
                picked = multiSelect ? uiDoc.Selection.PickObjects(ObjectType.Element, filter, prompt) : new List<Reference> { uiDoc.Selection.PickObject(ObjectType.Element, filter, prompt) };
            }
            catch (OperationCanceledException)
            {
                return ahus;
            }

            foreach (Reference reference in picked)
            {
                FamilyInstance instance = (FamilyInstance)uiDoc.Document.GetElement(reference);
                BelviLixAhu ahu = XmlSerializeUtils.DeserializeObject<BelviLixAhu>(instance.LookupParameter(BaseBelviLixAhu.XmlParameterName).AsString(), BelviLixAhu.GetKnownTypes().ToArray());
                ahu.Instance = instance;
                ahu.CustomerData = customerData;
                ahu.Childs.ForEach(child => child.CustomerData = customerData);
                ahu.Vendor = customerData.Customer;
                ahu.ConnectionSystems.SupplyAirSide.ClearSystems();
                ahu.ConnectionSystems.ExtractAirSide.ClearSystems();
                AddConnectionSystems(GetConnectedDucts(instance), ahu, separateInletAndOutlet);
                ahus.Add(ahu);
            }
            return ahus;
        }

        /// <summary>
        /// The ducts connected to the instance's connectors.
        /// </summary>
        internal static List<Duct> GetConnectedDucts(FamilyInstance instance)
        {
            return instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>()
                .SelectMany(connector => connector.AllRefs.Cast<Connector>())
                .Select(connected => connected.Owner).OfType<Duct>().Distinct().ToList();
        }

        /// <summary>
        /// Lets only elements of type T be picked, and with a parameter name only those that have
        /// that parameter.
        /// </summary>
        private class PickFilter<T> : ISelectionFilter where T : Element
        {
            private readonly string parameterName;

            public PickFilter(string parameterName = null)
            {
                this.parameterName = parameterName;
            }

            public bool AllowElement(Element elem)
            {
                return elem is T && (parameterName == null || elem.LookupParameter(parameterName) != null);
            }

            public bool AllowReference(Reference reference, XYZ position)
            {
                return false;
            }
        }
    }
}
