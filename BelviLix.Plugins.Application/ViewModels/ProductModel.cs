/*
 * Wraps a product for editing in a view, routing each property either to Instance, when one is
 * set, or to the product's currently selected variant. Airflow is converted between the stored
 * value and the unit in Settings on every read and write. The system list getters filter Systems
 * or PipingSystems by product class or pipe system type. As a side effect they write the matching
 * selection back, so reading a list can change SelectedSystem or the cooling and heating
 * selections. Symbol ids always live on Product itself.
 */
using System.Collections.Generic;
using System.Linq;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Converters;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;

namespace BelviLix.Plugins.Application.ViewModels
{
    public class ProductModel
    {
        /// <summary>
        /// Null means airflow values pass through without any unit conversion.
        /// </summary>
        public PlatformSettings Settings { get; set; }

        /// <summary>
        /// Null means editing the product's selected variant. HeightLevelReadOnly and the symbol
        /// button flags also depend on whether this is set.
        /// </summary>
        public ProductInstance Instance { get; set; }

        /// <summary>
        /// Must be set before most properties are read, since the variant path, the symbol ids,
        /// SystemsByType and the arrow button flag all dereference it directly.
        /// </summary>
        public AirDevice Product { get; set; }

        public string ProductCode { get; set; }

        public string VariantCode { get; set; }

        public string SpaceName { get; set; }

        public string OperationType { get; set; }

        /// <summary>
        /// Reads false whenever Instance is null, and a write with no Instance is ignored.
        /// </summary>
        public bool OperationWanted
        {
            get
            {
                return Instance?.CanExecuteOperation == true;
            }
            set
            {
                if(Instance != null)
                    Instance.CanExecuteOperation = value;
            }
        }

        /// <summary>
        /// With Settings present, reads convert the stored value with LitersPerSecondToTargetUnit
        /// into Settings.AirFlowUnit, and writes convert back with UnitToLitersPerSecond before
        /// storing. Without Settings the number passes through unchanged. An Instance that is not
        /// an AirDeviceInstance falls through to the selected variant.
        /// </summary>
        public float Airflow
        {
            get
            {
                if (Instance is AirDeviceInstance airDevInst)
                {
                    // The instance's AirFlow is narrowed to float before conversion.
                    return Settings == null ? (float)airDevInst.AirFlow : UnitConverter.LitersPerSecondToTargetUnit((float)airDevInst.AirFlow, Settings.AirFlowUnit.Value);
                }
                return Settings == null ? Product.Variants[Product.GetSelectedVariantIndex()].AirFlow : UnitConverter.LitersPerSecondToTargetUnit(Product.Variants[Product.GetSelectedVariantIndex()].AirFlow, Settings.AirFlowUnit.Value);
            }
            set
            {
                float airFlow = value;
                if (Settings != null)
                {
                    airFlow = UnitConverter.UnitToLitersPerSecond(value, Settings.AirFlowUnit.Value);
                }
                if (Instance is AirDeviceInstance instance)
                {
                    instance.AirFlow = airFlow;
                }
                else
                {
                    Product.Variants[Product.GetSelectedVariantIndex()].AirFlow = airFlow;
                }
            }
        }

        /// <summary>
        /// Any non-null Instance takes the code, whatever its type; the variant's code is used only
        /// without one.
        /// </summary>
        public string UserCode
        {
            get
            {
                if (Instance != null)
                {
                    return Instance.UserCode;
                }

                return Product.Variants[Product.GetSelectedVariantIndex()].UserCode;
            }
            set
            {
                if (Instance != null)
                {
                    Instance.UserCode = value;
                }
                else
                {
                    Product.Variants[Product.GetSelectedVariantIndex()].UserCode = value;
                }
            }
        }

        /// <summary>
        /// Reads a ClimateBeamInstance when Instance holds one. Any other case, including a
        /// non-beam Instance, reads the selected variant, and a non-beam variant yields 0. Writes
        /// follow the same route and are dropped when neither Instance nor the variant is a beam.
        /// </summary>
        public double CoolingPower
        {
            get
            {
                if (Instance is ClimateBeamInstance instance)
                {
                    return instance.CoolingPower;
                }
                else
                {
                    if (Product.Variants[Product.GetSelectedVariantIndex()] is ClimateBeamVariant beamVariant)
                    {
                        return beamVariant.CoolingPower;
                    }
                }

                return 0;
            }
            set
            {
                if (Instance is ClimateBeamInstance instance)
                {
                    instance.CoolingPower = value;
                }
                else
                {
                    if (Product.Variants[Product.GetSelectedVariantIndex()] is ClimateBeamVariant beamVariant)
                    {
                        beamVariant.CoolingPower = value;
                    }
                }
            }
        }

        /// <summary>
        /// Same routing as CoolingPower. A nonzero result makes IsHeatingDevice true, which enables
        /// the heating system lists.
        /// </summary>
        public double HeatingPower
        {
            get
            {
                if (Instance is ClimateBeamInstance instance)
                {
                    return instance.HeatingPower;
                }
                else
                {
                    if (Product.Variants[Product.GetSelectedVariantIndex()] is ClimateBeamVariant beamVariant)
                    {
                        return beamVariant.HeatingPower;
                    }
                }

                return 0;
            }
            set
            {
                if (Instance is ClimateBeamInstance instance)
                {
                    instance.HeatingPower = value;
                }
                else
                {
                    if (Product.Variants[Product.GetSelectedVariantIndex()] is ClimateBeamVariant beamVariant)
                    {
                        beamVariant.HeatingPower = value;
                    }
                }
            }
        }

        /// <summary>
        /// An instance position is read and written as its Z value, in the same units as the
        /// variant Offset.
        /// </summary>
        public float HeightLevel
        {
            get
            {
                if (Instance != null)
                {
                    return (float)Instance.Position.Z;
                }

                // Without an Instance the level is the selected variant's Offset, and the setter
                // writes it there.
                return Product.Variants[Product.GetSelectedVariantIndex()].Offset;
            }
            set
            {
                if (Instance != null)
                {
                    // Point3D is a value type, so a new point keeping X and Y is assigned in order
                    // to change only Z.
                    Instance.Position = new System.Windows.Media.Media3D.Point3D(Instance.Position.X, Instance.Position.Y, value);
                }
                else
                {
                    Product.Variants[Product.GetSelectedVariantIndex()].Offset = value;
                }
            }
        }

        /// <summary>
        /// SystemsByType searches this list with no null check, so it must be assigned before that
        /// getter is read.
        /// </summary>
        public List<BelviLixProjectSystem> Systems { get; set; }

        /// <summary>
        /// Optional. When set, GetSelectedSystem prefers a system whose ID appears here.
        /// </summary>
        public List<BelviLixProjectSystem> PreSelectedSystems { get; set; }

        /// <summary>
        /// Maps Product.Class to a system type and returns the matching Systems plus a trailing
        /// placeholder built from empty strings and type -1. If SelectedSystem resolves to null, it
        /// is set from this list, which stores a system id into Instance or the variant.
        /// </summary>
        public List<BelviLixProjectSystem> SystemsByType
        {
            get
            {
                // Type -1 serves as the no-type value. A class not matched below keeps it, and the
                // filter then returns only systems whose type is -1.
                MagiDefines.EWA_SystemType sysType = (MagiDefines.EWA_SystemType)(-1);
                switch (Product.Class)
                {
                    case "dSupplyType":
                        sysType = MagiDefines.EWA_SystemType.VST_SUPPLY;
                        break;
                    case "dExtractType":
                        sysType = MagiDefines.EWA_SystemType.VST_EXHAUST;
                        break;
                    case "dExhaustType":
                        sysType = MagiDefines.EWA_SystemType.VST_WASTE;
                        break;
                    case "dOutdoorType":
                        sysType = MagiDefines.EWA_SystemType.VST_OUTDOOR;
                        break;
                    // Beams accept both supply and exhaust systems. The default pick here is
                    // simply the first entry, not one chosen through PreSelectedSystems.
                    case "CoolingBeamType":
                        {
                            var systems = Systems.FindAll(sys => sys.SystemTypeID == MagiDefines.EWA_SystemType.VST_SUPPLY ||
                        sys.SystemTypeID == MagiDefines.EWA_SystemType.VST_EXHAUST);
                            systems.Add(new BelviLixProjectSystem(string.Empty, string.Empty, (MagiDefines.EWA_SystemType)(-1), string.Empty));

                            // After the placeholder is added the count is at least 1, so this test
                            // only depends on SelectedSystem.
                            if (SelectedSystem == null && systems.Count > 0)
                            {
                                SelectedSystem = systems[0];
                            }
                            return systems;
                        }
                    // Dampers get only the placeholder and leave SelectedSystem untouched.
                    case "dFireDamperType":
                    case "dFlowDamperType":
                        return new List<BelviLixProjectSystem>() { new BelviLixProjectSystem(string.Empty, string.Empty, (MagiDefines.EWA_SystemType)(-1), string.Empty) };
                }

                var systemsByType = Systems.FindAll(sys => sys.SystemTypeID == sysType);
                systemsByType.Add(new BelviLixProjectSystem(string.Empty, string.Empty, (MagiDefines.EWA_SystemType)(-1), string.Empty));

                // With no system matching the class, the list is just the placeholder, and
                // GetSelectedSystem returns it unless a preselected ID matches it.
                if (SelectedSystem == null && systemsByType.Count > 0)
                {
                    SelectedSystem = GetSelectedSystem(systemsByType);
                }

                return systemsByType;
            }
        }

        /// <summary>
        /// Both supply lists start from VST_COOLING_SUP_DUCT systems and split them by
        /// PipeSystemType. Each read overwrites SelectedCoolingSystem with GetSelectedSystem's
        /// pick, so a device with cooling power but no matching system gets its selection set to
        /// null. A device with zero cooling power gets an empty list and its selection is left
        /// alone.
        /// </summary>
        public List<BelviLixProjectSystem> SupplyCoolingSystems
        {
            get
            {
                var systems = PipingSystems.FindAll(sys => sys.SystemTypeID == MagiDefines.EWA_SystemType.VST_COOLING_SUP_DUCT);
                var systemsByType = new List<BelviLixProjectSystem>();

                if (IsCoolingDevice)
                {
                    systemsByType = systems.FindAll(sys => sys.PipeSystemType == Utils.PipeSystemType.CoolingSupply);
                    SelectedCoolingSystem = GetSelectedSystem(systemsByType);
                }

                return systemsByType;
            }
        }

        /// <summary>
        /// Mirrors SupplyCoolingSystems for heating, keyed on IsHeatingDevice and writing
        /// SelectedHeatingSystem.
        /// </summary>
        public List<BelviLixProjectSystem> SupplyHeatingSystems
        {
            get
            {
                var systems = PipingSystems.FindAll(sys => sys.SystemTypeID == MagiDefines.EWA_SystemType.VST_COOLING_SUP_DUCT);
                var systemsByType = new List<BelviLixProjectSystem>();

                if (IsHeatingDevice)
                {
                    systemsByType = systems.FindAll(sys => sys.PipeSystemType == Utils.PipeSystemType.HeatingSupply);
                    SelectedHeatingSystem = GetSelectedSystem(systemsByType);
                }

                return systemsByType;
            }
        }

        /// <summary>
        /// When no VST_COOLING_RET_DUCT system exists at all, SelectedCoolingRetSystem is not
        /// touched. Otherwise each read overwrites it as the supply lists do.
        /// </summary>
        public List<BelviLixProjectSystem> ReturnCoolingSystems
        {
            get
            {
                var systems = PipingSystems.FindAll(sys => sys.SystemTypeID == MagiDefines.EWA_SystemType.VST_COOLING_RET_DUCT);
                var systemsByType = new List<BelviLixProjectSystem>();
                if (systems.Count > 0 && IsCoolingDevice)
                {
                    systemsByType = systems.FindAll(sys => sys.PipeSystemType == Utils.PipeSystemType.CoolingSupply);
                    SelectedCoolingRetSystem = GetSelectedSystem(systemsByType);
                }

                return systemsByType;
            }
        }

        /// <summary>
        /// Same pattern as ReturnCoolingSystems, writing SelectedHeatingRetSystem when the device
        /// has heating power.
        /// </summary>
        public List<BelviLixProjectSystem> ReturnHeatingSystems
        {
            get
            {
                var systems = PipingSystems.FindAll(sys => sys.SystemTypeID == MagiDefines.EWA_SystemType.VST_COOLING_RET_DUCT);
                var systemsByType = new List<BelviLixProjectSystem>();
                if (systems.Count > 0 && IsHeatingDevice)
                {
                    systemsByType = systems.FindAll(sys => sys.PipeSystemType == Utils.PipeSystemType.HeatingSupply);
                    SelectedHeatingRetSystem = GetSelectedSystem(systemsByType);
                }

                return systemsByType;
            }

        }

        /// <summary>
        /// Starts empty so the four pipe system lists can filter it before anything is assigned.
        /// </summary>
        public List<BelviLixProjectSystem> PipingSystems { get; set; } = new List<BelviLixProjectSystem>();

        /// <summary>
        /// Reads CoolingPower, so it follows the same Instance-or-variant route and is false when
        /// neither of them is a beam.
        /// </summary>
        public bool IsCoolingDevice
        {
            get
            {
                return CoolingPower != 0;
            }
        }

        public bool IsHeatingDevice
        {
            get
            {
                return HeatingPower != 0;
            }
        }

        /// <summary>
        /// True exactly when Instance is set, the case in which HeightLevel maps to the instance's
        /// Z.
        /// </summary>
        public bool HeightLevelReadOnly
        {
            get
            {
                return Instance != null;
            }
        }

        /// <summary>
        /// Resolves a stored system id against Systems: the Instance's id when an Instance exists,
        /// else the selected variant's id. A null id gives null, an empty variant id also does, and
        /// an id not found in Systems gives null. The setter stores only value.ID, not the object
        /// itself.
        /// </summary>
        public BelviLixProjectSystem SelectedSystem
        {
            get
            {
                if (Instance != null)
                {
                    if (Instance.SystemId == null)
                    {
                        return null;
                    }
                    return Systems.Find(system => system.ID == Instance.SystemId);
                }
                else
                {
                    string systemId = Product.Variants[Product.GetSelectedVariantIndex()].SystemId;
                    if (systemId == null || systemId == string.Empty)
                    {
                        return null;
                    }
                    else
                    {
                        return Systems.Find(system => system.ID == systemId);
                    }
                }
            }
            set
            {
                if(Instance != null)
                {
                    Instance.SystemId = value.ID;
                }
                else
                {
                    Product.Variants[Product.GetSelectedVariantIndex()].SystemId = value.ID;
                }
            }
        }

        /// <summary>
        /// The getter returns null for an Instance that is not a ClimateBeamInstance. The setter
        /// sends every non-beam case to the selected variant through SetSelectedPipeSystem, using
        /// the cooling supply slot.
        /// </summary>
        public BelviLixProjectSystem SelectedCoolingSystem
        {
            get
            {
                if (Instance != null)
                {
                    return (Instance as ClimateBeamInstance)?.CoolingSystem;
                }
                else
                {
                    return GetSelectedPipeSystem(MagiDefines.EWA_SystemType.VST_COOLING_SUP_DUCT, true);
                }
            }
            set
            {
                if(Instance is ClimateBeamInstance beamInstance)
                {
                    beamInstance.CoolingSystem = value;
                }
                else
                {
                    SetSelectedPipeSystem(value, MagiDefines.EWA_SystemType.VST_COOLING_SUP_DUCT, true);
                }
            }
        }

        /// <summary>
        /// Same routing as SelectedCoolingSystem, for the cooling return slot.
        /// </summary>
        public BelviLixProjectSystem SelectedCoolingRetSystem
        {
            get
            {
                if (Instance != null)
                {
                    return (Instance as ClimateBeamInstance)?.CoolinRetSystem;
                }
                else
                {
                    return GetSelectedPipeSystem(MagiDefines.EWA_SystemType.VST_COOLING_RET_DUCT, true);
                }
            }
            set
            {
                if (Instance is ClimateBeamInstance beamInstance)
                {
                    beamInstance.CoolinRetSystem = value;
                }
                else
                {
                    SetSelectedPipeSystem(value, MagiDefines.EWA_SystemType.VST_COOLING_RET_DUCT, true);
                }
            }
        }

        /// <summary>
        /// Same routing, for the heating supply slot; passing false for isCooling picks the heating
        /// member in the helpers.
        /// </summary>
        public BelviLixProjectSystem SelectedHeatingSystem
        {
            get
            {
                if (Instance != null)
                {
                    return (Instance as ClimateBeamInstance)?.HeatingSystem;
                }
                else
                {
                    return GetSelectedPipeSystem(MagiDefines.EWA_SystemType.VST_COOLING_SUP_DUCT, false);

                }
            }
            set
            {
                if (Instance is ClimateBeamInstance beamInstance)
                {
                    beamInstance.HeatingSystem = value;
                }
                else
                {
                    SetSelectedPipeSystem(value, MagiDefines.EWA_SystemType.VST_COOLING_SUP_DUCT, false);
                }
            }
        }

        /// <summary>
        /// Same routing, for the heating return slot.
        /// </summary>
        public BelviLixProjectSystem SelectedHeatingRetSystem
        {
            get
            {
                if (Instance != null)
                {
                    return (Instance as ClimateBeamInstance)?.HeatingRetSystem;
                }
                else
                {
                    return GetSelectedPipeSystem(MagiDefines.EWA_SystemType.VST_COOLING_RET_DUCT, false);
                }
            }
            set
            {
                if (Instance is ClimateBeamInstance beamInstance)
                {
                    beamInstance.HeatingRetSystem = value;
                }
                else
                {
                    SetSelectedPipeSystem(value, MagiDefines.EWA_SystemType.VST_COOLING_RET_DUCT, false);
                }
            }
        }

        public bool SystemsComboEnabled { get; set; }

        /// <summary>
        /// Enabled when there is no Instance, or when the instance's operation is Insert.
        /// </summary>
        public bool SymbolButtonEnabled
        {
            get
            {
                if (Instance == null)
                {
                    return true;
                }
                return Instance.Operation == ProductInstance.OperationType.Insert;
            }
        }

        /// <summary>
        /// Only the four air device classes can be enabled. For them the same Instance rule as
        /// SymbolButtonEnabled applies, and every other class gets false.
        /// </summary>
        public bool ArrowSymbolButtonEnabled
        {
            get
            {
                if (Product.Class == "dSupplyType" ||
                    Product.Class == "dExtractType" ||
                    Product.Class == "dExhaustType" ||
                    Product.Class == "dOutdoorType")
                {
                    if (Instance == null)
                    {
                        return true;
                    }
                    return Instance.Operation == ProductInstance.OperationType.Insert;
                }
                return false;
            }
        }

        /// <summary>
        /// Symbol ids are read and written on Product itself, so they are not kept per variant or
        /// per instance.
        /// </summary>
        public string SymbolId
        {
            get
            {
                return Product.SymbolId;
            }
            set
            {
                Product.SymbolId = value;
            }
        }

        public string AirflowArrowSymbolId
        {
            get
            {
                return Product.AirflowArrowSymbolId;
            }
            set
            {
                Product.AirflowArrowSymbolId = value;
            }
        }

        /// <summary>
        /// Without PreSelectedSystems it returns the first entry, or null for an empty list.
        /// Otherwise it walks the list in order and returns the first entry whose ID matches any
        /// preselected ID, so list order wins over preselection order: for [A, B, C] with
        /// preselected [C, B] it returns B. With no match it falls back to the first entry or null.
        /// </summary>
        private BelviLixProjectSystem GetSelectedSystem(List<BelviLixProjectSystem> systems)
        {
            if (PreSelectedSystems == null)
            {
                return systems.Count > 0 ? systems.First() : null;
            }

            foreach (var system in systems)
            {
                foreach (var preSelectedSystem in PreSelectedSystems)
                {
                    if (system.ID == preSelectedSystem.ID)
                    {
                        return system;
                    }
                }
            }

            return systems.FirstOrDefault();
        }

        /// <summary>
        /// Picks one of the four system slots of a ClimateBeamVariant from the duct type and
        /// isCooling. A non-beam variant or any other type gives null.
        /// </summary>
        private BelviLixProjectSystem GetSelectedPipeSystem(MagiDefines.EWA_SystemType sysType, bool isCooling)
        {
            if(Product.Variants[Product.GetSelectedVariantIndex()] is ClimateBeamVariant beamVariant)
            {
                switch (sysType)
                {
                    case MagiDefines.EWA_SystemType.VST_COOLING_SUP_DUCT:
                        return isCooling ? beamVariant.CoolingSystem : beamVariant.HeatingSystem;
                    case MagiDefines.EWA_SystemType.VST_COOLING_RET_DUCT:
                        return isCooling ? beamVariant.CoolingRetSystem : beamVariant.HeatingRetSystem;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the slot that GetSelectedPipeSystem reads for the same arguments. A non-beam
        /// variant or any other type makes this a no-op.
        /// </summary>
        private void SetSelectedPipeSystem(BelviLixProjectSystem system, MagiDefines.EWA_SystemType sysType, bool isCooling)
        {
            if (Product.Variants[Product.GetSelectedVariantIndex()] is ClimateBeamVariant beamVariant)
            {
                switch (sysType)
                {
                    case MagiDefines.EWA_SystemType.VST_COOLING_SUP_DUCT:
                        if(isCooling)
                        {
                            beamVariant.CoolingSystem = system;
                        }
                        else
                        {
                            beamVariant.HeatingSystem = system;
                        }
                        break;
                    case MagiDefines.EWA_SystemType.VST_COOLING_RET_DUCT:
                        if (isCooling)
                        {
                            beamVariant.CoolingRetSystem = system;
                        }
                        else
                        {
                            beamVariant.HeatingRetSystem = system;
                        }
                        break;
                }
            }
        }

    }
}
