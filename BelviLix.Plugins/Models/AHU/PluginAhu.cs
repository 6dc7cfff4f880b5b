using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// An air-handling unit as the sizing tool describes it: its properties ("prop"), its
    /// connections ("Connection"), its components ("Components") and its drawing. The air systems
    /// the unit's ducts belong to are kept in ConnectionSystems and written as SupplyAirSide and
    /// ExtractAirSide.
    /// </summary>
    [XmlType("Ahu")]
    [DataContract(Name = "Ahu")]
    public class PluginAhu : BaseModel
    {
        /// <summary>
        /// The air sides of a unit, with the names its properties use.
        /// </summary>
        public static readonly Dictionary<string, MagiDefines.EWA_SystemType> AirSideTypes = new Dictionary<string, MagiDefines.EWA_SystemType>
        {
            { "Supply", MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_SUPPLY },
            { "Extract", MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_EXTRACT },
            { "Outdoor", MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_OUTDOOR },
            { "Exhaust", MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_EXHAUST }
        };

        public PluginAhu() : base()
        {
            InitializeProperties();
        }

        /// <summary>
        /// Not written; set again by whoever loads the unit.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public CustomerData CustomerData { get; set; }

        /// <summary>
        /// Not written; set from the customer data after every load.
        /// </summary>
        [XmlIgnore]
        [DataMember]
        public string Vendor { get; set; }

        /// <summary>
        /// ID of the sizing tool's project the unit belongs to.
        /// </summary>
        [DataMember]
        public string ParentID { get; set; }

        /// <summary>
        /// File name of the unit's drawing; empty when it has none.
        /// </summary>
        [DataMember]
        public string DxfFileName { get; set; }

        [DataMember(Name = "Connection")]
        [XmlElement("Connection")]
        public List<AhuConnection> Connections { get; set; }

        [DataMember(Name = "Components")]
        [XmlElement("Components")]
        public List<AhuComponent> Childs { get; set; }

        /// <summary>
        /// The unit's documents (data sheets, certificates, links), written as repeated "Document"
        /// elements.
        /// </summary>
        [DataMember(Name = "Document")]
        [XmlElement("Document")]
        public DocumentProperties Documents { get; set; }

        /// <summary>
        /// The air systems connected to the unit: supply and outdoor systems on the supply side,
        /// extract and exhaust systems on the extract side.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public AirSides ConnectionSystems { get; private set; }

        /// <summary>
        /// The supply side of ConnectionSystems as it is written. Setting it takes over the given
        /// side's system lists.
        /// </summary>
        [DataMember]
        public AirSide SupplyAirSide
        {
            get { return ConnectionSystems.SupplyAirSide; }
            set
            {
                ConnectionSystems.SupplyAirSide.SystemsIn = value.SystemsIn;
                ConnectionSystems.SupplyAirSide.SystemsOut = value.SystemsOut;
            }
        }

        /// <summary>
        /// The extract side of ConnectionSystems as it is written.
        /// </summary>
        [DataMember]
        public AirSide ExtractAirSide
        {
            get { return ConnectionSystems.ExtractAirSide; }
            set
            {
                ConnectionSystems.ExtractAirSide.SystemsIn = value.SystemsIn;
                ConnectionSystems.ExtractAirSide.SystemsOut = value.SystemsOut;
            }
        }

        /// <summary>
        /// Types a serializer needs for a unit.
        /// </summary>
        public static List<Type> GetKnownTypes()
        {
            return new List<Type> { typeof(PluginAhu), typeof(AhuComponent), typeof(AhuConnection) };
        }

        /// <summary>
        /// Replaces the unit's connection systems with copies of the source unit's.
        /// </summary>
        public void CopyConnectionSystems(PluginAhu source)
        {
            AirSides systems = new AirSides();
            foreach (SystemData sys in AllSystems(source.ConnectionSystems))
            {
                systems.AddSystem(sys.SystemID, sys.SystemType, sys.AirFlow_ls, sys.PressureDrop_pa);
            }
            ConnectionSystems = systems;
        }

        /// <summary>
        /// For each air side with connected systems, stores the smallest and the largest pressure
        /// drop of those systems (sign ignored) as the properties PressureDrop&lt;Side&gt;Min_Pa and
        /// PressureDrop&lt;Side&gt;Max_Pa, e.g. supply systems of 80 and 120 Pa give 80 and 120.
        /// </summary>
        public void CalculateDpMinMaxLimits()
        {
            foreach (KeyValuePair<string, MagiDefines.EWA_SystemType> side in AirSideTypes)
            {
                List<double> drops = GetConnectionSystems(side.Value).Select(s => Math.Abs(s.PressureDrop_pa)).ToList();
                if (drops.Count > 0)
                {
                    Properties.SetPropertyValue("PressureDrop" + side.Key + "Min_Pa", drops.Min());
                    Properties.SetPropertyValue("PressureDrop" + side.Key + "Max_Pa", drops.Max());
                }
            }
        }

        /// <summary>
        /// Warns for the supply and extract sides whose connected systems' flow, in whole l/s,
        /// differs from the flow the unit was sized for (AirFlow&lt;Side&gt;_ls), and for each air side
        /// whose largest system pressure drop (PressureDrop&lt;Side&gt;Max_Pa, taken again from the
        /// connected systems) is above the pressure drop the unit was sized for
        /// (PressureDrop&lt;Side&gt;_Pa).
        /// </summary>
        public IEnumerable<string> Validate(CustomerData customerData, bool useBelviLixParam)
        {
            List<string> warnings = new List<string>();
            foreach (string side in new[] { "Supply", "Extract" })
            {
                string flowId = "AirFlow" + side + "_ls";
                List<SystemData> systems = GetConnectionSystems(AirSideTypes[side]).ToList();
                if (systems.Count > 0 && Properties.HasProperty(flowId))
                {
                    double sized = Properties.GetPropertyValue<double>(flowId);
                    double flow = systems.Sum(s => s.AirFlow_ls);
                    if (Math.Round(flow) != Math.Round(sized))
                    {
                        warnings.Add(string.Format(CultureInfo.InvariantCulture, "{0} air flow of the ductwork ({1:0} l/s) differs from the air flow the unit is sized for ({2:0} l/s).", side, flow, sized));
                    }
                }
            }
            CalculateDpMinMaxLimits();
            foreach (string side in AirSideTypes.Keys)
            {
                string sizedId = "PressureDrop" + side + "_Pa";
                string maxId = "PressureDrop" + side + "Max_Pa";
                if (Properties.HasProperty(sizedId) && Properties.HasProperty(maxId))
                {
                    double sized = Properties.GetPropertyValue<double>(sizedId);
                    double max = Properties.GetPropertyValue<double>(maxId);
                    if (max > sized)
                    {
                        warnings.Add(string.Format(CultureInfo.InvariantCulture, "{0} pressure drop of the ductwork ({1} Pa) is above the pressure drop the unit is sized for ({2} Pa).", side, max, sized));
                    }
                }
            }
            return warnings;
        }

        /// <summary>
        /// The unit's connection systems of one system type, whichever air side holds them.
        /// </summary>
        public IEnumerable<SystemData> GetConnectionSystems(MagiDefines.EWA_SystemType systemType)
        {
            return AllSystems(ConnectionSystems).Where(s => s.SystemType == systemType);
        }

        public IEnumerable<AhuConnection> GetSupplyAndOutdoorConnections()
        {
            return Connections.Where(c => c.SystemType == MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_SUPPLY ||
                                          c.SystemType == MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_OUTDOOR).ToList();
        }

        public IEnumerable<AhuConnection> GetExhaustAndExtractConnections()
        {
            return Connections.Where(c => c.SystemType == MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_EXHAUST ||
                                          c.SystemType == MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_EXTRACT).ToList();
        }

        /// <summary>
        /// Same unit (Equals) with the same name, product code, drawing, property values,
        /// components and connections.
        /// </summary>
        public bool Compare(PluginAhu ahu)
        {
            if (!Equals(ahu))
            {
                return false;
            }
            return Name == ahu.Name &&
                   ProductCode == ahu.ProductCode &&
                   DxfFileName == ahu.DxfFileName &&
                   Properties.Count == ahu.Properties.Count &&
                   Properties.All(p => ahu.Properties.HasProperty(p.ID) && ahu.Properties.GetProperty(p.ID).Value == p.Value) &&
                   Childs.Select(c => c.ID).SequenceEqual(ahu.Childs.Select(c => c.ID)) &&
                   Connections.Select(c => c.ID).SequenceEqual(ahu.Connections.Select(c => c.ID));
        }

        /// <summary>
        /// Units are the same unit when their IDs are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            PluginAhu ahu = obj as PluginAhu;
            return ahu != null && ID == ahu.ID;
        }

        public override int GetHashCode()
        {
            return ID == null ? 0 : ID.GetHashCode();
        }

        private static IEnumerable<SystemData> AllSystems(AirSides systems)
        {
            return systems.SupplyAirSide.SystemsIn.Concat(systems.SupplyAirSide.SystemsOut)
                .Concat(systems.ExtractAirSide.SystemsIn).Concat(systems.ExtractAirSide.SystemsOut);
        }

        /// <summary>
        /// DataContractSerializer skips constructors, so the lists are made here.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializingMethod(StreamingContext context)
        {
            InitializeProperties();
        }

        private void InitializeProperties()
        {
            Vendor = string.Empty;
            ParentID = string.Empty;
            DxfFileName = string.Empty;
            Connections = new List<AhuConnection>();
            Childs = new List<AhuComponent>();
            Documents = new DocumentProperties();
            ConnectionSystems = new AirSides();
        }
    }
}
