/*
 * Holds the user's language and unit choices, which XmlSerializer reads and writes under a
 * settings root element. Each choice is an element that keeps its value and name in attributes.
 * Only Language and the air and liquid flow, pressure and temperature units are persisted. The
 * piping, water and sprinkler units are ignored by the serializer and must be filled in by other
 * code. SetSystemTypeSpecificUnits then copies one of those sets into the persisted liquid units,
 * and the ShouldSerialize methods leave out any element whose value is null.
 */
using System.Xml.Serialization;
using BelviLix.Plugins.Common;

namespace BelviLix.Plugins.Common
{
    /// <summary>
    /// Platform specific settings model.
    /// </summary>
    [XmlRoot("settings")]
    public class PlatformSettings
    {
        /// <summary>
        /// Platform names for the platform argument of SetSystemTypeSpecificUnits; only AutoCad is
        /// checked there.
        /// </summary>
        public const string AutoCad = "AutoCAD";
        public const string Revit = "Revit";
        public const string McRevit = "MCRevit";

        /// <summary>
        /// These element names fix the XML layout, e.g. &lt;language value="..."/&gt;, so renaming
        /// one stops existing settings files from loading that value.
        /// </summary>
        [XmlElement("language")]
        public Language Language { get; set; }

        [XmlElement("airflow_unit")]
        public FlowUnit AirFlowUnit { get; set; }

        [XmlElement("liquidflow_unit")]
        public FlowUnit LiquidFlowUnit { get; set; }

        [XmlElement("liquidpressure_unit")]
        public PressureUnit LiquidPressureUnit { get; set; }

        [XmlElement("liquidtemperature_unit")]
        public TemperatureUnit LiquidTemperatureUnit { get; set; }

        /// <summary>
        /// Flow unit for the piping device
        /// </summary>
        [XmlIgnore]
        public FlowUnit PipingLiquidFlowUnit { get; set; }

        /// <summary>
        /// Pressure unit for the piping device
        /// </summary>
        [XmlIgnore]
        public PressureUnit PipingLiquidPressureUnit { get; set; }

        /// <summary>
        /// Temperature unit for the piping device
        /// </summary>
        [XmlIgnore]
        public TemperatureUnit PipingLiquidTemperatureUnit { get; set; }

        /// <summary>
        /// Flow unit for the water system
        /// </summary>
        [XmlIgnore]
        public FlowUnit WaterLiquidFlowUnit { get; set; }

        /// <summary>
        /// Pressure unit for the water system
        /// </summary>
        [XmlIgnore]
        public PressureUnit WaterLiquidPressureUnit { get; set; }

        /// <summary>
        /// Temperature unit for the water system
        /// </summary>
        [XmlIgnore]
        public TemperatureUnit WaterLiquidTemperatureUnit { get; set; }

        /// <summary>
        /// Flow unit for the sprinkler system
        /// </summary>
        [XmlIgnore]
        public FlowUnit SprinklerLiquidFlowUnit { get; set; }

        /// <summary>
        /// Pressure unit for the sprinkler system
        /// </summary>
        [XmlIgnore]
        public PressureUnit SprinklerLiquidPressureUnit { get; set; }

        /// <summary>
        /// Temperature unit for the sprinkler system
        /// </summary>
        [XmlIgnore]
        public TemperatureUnit SprinklerLiquidTemperatureUnit { get; set; }

        /// <summary>
        /// XmlSerializer calls ShouldSerialize plus the property name before writing that property;
        /// returning false when the property is null leaves its element out of the file.
        /// </summary>
        public bool ShouldSerializeLanguage()
        {
            return Language != null;
        }

        public bool ShouldSerializeAirFlowUnit()
        {
            return AirFlowUnit != null;
        }

        public bool ShouldSerializeLiquidFlowUnit()
        {
            return LiquidFlowUnit != null;
        }

        public bool ShouldSerializeLiquidPressureUnit()
        {
            return LiquidPressureUnit != null;
        }

        public bool ShouldSerializeLiquidTemperatureUnit()
        {
            return LiquidTemperatureUnit != null;
        }

        /// <summary>
        /// Call this only after the Piping, Water and Sprinkler units are set, because they are not
        /// read from XML. The chosen set is assigned by reference to the Liquid properties that get
        /// saved. Example: platform AutoCAD with HEATINGWATER copies the three Water units, so a
        /// null WaterLiquidFlowUnit makes LiquidFlowUnit null and liquidflow_unit is not written.
        /// </summary>
        public void SetSystemTypeSpecificUnits(string platform, MagiDefines.EWA_SystemType systemType)
        {
            // The match is exact and case-sensitive, so MCRevit, Revit, null or any other string
            // takes the else branch.
            if (platform == AutoCad)
            {
                // System types not listed below leave the three liquid units as they were.
                switch (systemType)
                {
                    case MagiDefines.EWA_SystemType.EWA_SYSTEMTYPE_HEAT:
                        LiquidFlowUnit = PipingLiquidFlowUnit;
                        LiquidPressureUnit = PipingLiquidPressureUnit;
                        LiquidTemperatureUnit = PipingLiquidTemperatureUnit;
                        break;
                    case MagiDefines.EWA_SystemType.EWA_SYSTEMTYPE_HEATINGWATER:
                    // Heating water and cooling water share the Water units.
                    case MagiDefines.EWA_SystemType.EWA_SYSTEMTYPE_COOLINGWATER:
                        LiquidFlowUnit = WaterLiquidFlowUnit;
                        LiquidPressureUnit = WaterLiquidPressureUnit;
                        LiquidTemperatureUnit = WaterLiquidTemperatureUnit;
                        break;
                    case MagiDefines.EWA_SystemType.EWA_SYSTEMTYPE_SPRINKLER:
                        LiquidFlowUnit = SprinklerLiquidFlowUnit;
                        LiquidPressureUnit = SprinklerLiquidPressureUnit;
                        LiquidTemperatureUnit = SprinklerLiquidTemperatureUnit;
                        break;
                }
            }
            else
            {
                // For Revit, piping liquid units are used on all types of liquid systems
                LiquidFlowUnit = PipingLiquidFlowUnit;
                LiquidPressureUnit = PipingLiquidPressureUnit;
                LiquidTemperatureUnit = PipingLiquidTemperatureUnit;
            }
        }
    }

    /// <summary>
    /// Written as a single value attribute on the language element.
    /// </summary>
    public class Language
    {
        [XmlAttribute("value")]
        public string Value { get; set; }
    }

    public class FlowUnit: BaseValueNameUnit
    {
    }

    public class PressureUnit : BaseValueNameUnit
    {
    }



    public class TemperatureUnit : BaseValueNameUnit
    {
    }

    /// <summary>
    /// Shared layout for unit elements: value and name attributes, e.g. &lt;airflow_unit
    /// value="..." name="..."/&gt;. The subclasses add no members and only separate the unit kinds
    /// by type.
    /// </summary>
    public class BaseValueNameUnit
    {
        [XmlAttribute("value")]
        public string Value { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }
    }

    
}
