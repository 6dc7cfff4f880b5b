/*
 * Reads and writes parameter values on Revit elements through extension methods, and adds
 * parameters to a family manager. Each public setter or getter chooses a target, which is a
 * parameter name, a CSharedParamId or a BuiltInParameter. For measured values it also fills in a
 * default unit when the caller passes null. It then hands off to a private helper that wraps the
 * element in a new CElementParameters and calls setValue or tryGetValue. Getters report success
 * through an out status and return whatever the wrapper left in a value that starts at 0 or an
 * empty string. Nothing is cached between calls, so every call works on the element's current
 * parameters.
 */
using System;
using System.Linq;
using static Welvidor.RevitAPI.Unit.ForgeSupport.ForgeCalls;

using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Welvidor.RevitAPI.Unit.ForgeEmulate;
using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins.Revit
{
	/// <summary>
	/// The class holds no state, so the methods can be called in any order. Each call such as
	/// element.SetOffset(1200) builds its own CElementParameters wrapper over the element.
	/// </summary>
	public static class ParameterExtensions
	{
        /// <summary>
        /// A plain name string, of the kind that the name-based SetNamedParameter and
        /// GetNamedParameter overloads take instead of a CSharedParamId.
        /// </summary>
        public const string ParamMcDiameter = "MC_D";

        // Parameter Group ref: http://help.autodesk.com/view/RVT/2017/ENU/?guid=GUID-8114E4B3-B4A7-4640-B902-D3CF8E7257FE
        public const string GroupMechanicalAirflow = "PG_MECHANICAL_AIRFLOW";
        /// <summary>
        /// These group constants are strings, not enum values. A string reaches a real group only
        /// when code such as AddPluginParameter resolves it by name.
        /// </summary>
        public const string GroupElectrical = "PG_ELECTRICAL";
        public const string GroupInvalid = "INVALID";
        // Parameter Type ref: http://help.autodesk.com/view/RVT/2017/ENU/?guid=GUID-C4500E96-4DBB-4AFD-9795-4BDDEE86F046
        public const string TypeText = "Text";
        /// <summary>
        /// Type names are kept as strings in the same way. AddPluginParameter resolves a paramType
        /// string with FParameterType.GetId.
        /// </summary>
        public const string TypeHvacPressure = "HVACPressure";
        public const string TypeHvacAirflow = "HVACAirflow";

        /// <summary>
        /// Writes by parameter name. The unit has no default here and is passed straight to
        /// setValue with the value.
        /// </summary>
        public static bool SetNamedParameter(this Element element, string name, double value, ForgeTypeId unit)
        {
            return SetParameterValue(element, name, value, unit);
        }

        /// <summary>
        /// The int is widened to double before the write, so 3 is written as 3.0 through the same
        /// name-based setValue that the double overload uses.
        /// </summary>
        public static bool SetNamedParameter(this Element element, string name, int value, ForgeTypeId unit)
        {
            return SetParameterValue(element, name, value, unit);
        }

        /// <summary>
        /// Text values carry no unit, so this overload calls the two-argument setValue.
        /// </summary>
        public static bool SetNamedParameter(this Element element, string name, string value)
        {
            return SetParameterValue(element, name, value);
        }

    
        public static bool SetAirFlow(this Element element, double value, ForgeTypeId unit = null)
        {
            // A null unit means liters per second. SetAirFlow(element, 250) therefore writes 250
            // L/s, while passing another ForgeTypeId keeps that unit instead.
            unit = (unit == null) ? UnitTypeId.LitersPerSecond : unit;
            // The element must have a Category, because Category.Id is read without a check. The
            // category id is cast to BuiltInCategory to compare it with OST_MechanicalEquipment.
            // Mechanical equipment always targets McAirFlow without checking that the parameter
            // exists. Other elements use McAirFlow only if paramExists finds it, and otherwise
            // fall back to the built-in duct flow. GetAirFlow repeats these tests, so any change
            // to the branch order here must be mirrored there.
            if (((BuiltInCategory)element.Category.Id.IntegerValue).Equals(BuiltInCategory.OST_MechanicalEquipment))
            {
                return SetParameterValue<CSharedParamId>(element, CSharedParamId.McAirFlow, value, unit);
            }
            else if (new CElementParameters(element).paramExists(CSharedParamId.McAirFlow))
            {
                // This case covers an element outside mechanical equipment that still carries the
                // shared McAirFlow parameter, which takes priority over the built-in duct flow.
                return SetParameterValue<CSharedParamId>(element, CSharedParamId.McAirFlow, value, unit);
            }
            else
            {
                // This is the fallback for every other element. The result is whatever setValue
                // reports for RBS_DUCT_FLOW_PARAM on that element.
                return SetParameterValue<BuiltInParameter>(element, BuiltInParameter.RBS_DUCT_FLOW_PARAM, value, unit);
            }
        }


        /// <summary>
        /// Cooling and heating flows default to liters per second, like air flow, but always target
        /// their shared parameters, with no category test or built-in fallback.
        /// </summary>
        public static bool SetPipingCoolingFlow(this Element element, double value, ForgeTypeId unit = null)
        {
            unit = (unit == null) ? UnitTypeId.LitersPerSecond : unit;
            return SetParameterValue<CSharedParamId>(element, CSharedParamId.McPipingCoolingFlow, value, unit);

        }

        public static bool SetPipingHeatingFlow(this Element element, double value, ForgeTypeId unit = null)
        {
            unit = (unit == null) ? UnitTypeId.LitersPerSecond : unit;
            return SetParameterValue<CSharedParamId>(element, CSharedParamId.McPipingHeatingFlow, value, unit);
        }

        /// <summary>
        /// Power values default to watts. SetPipingCoolingPower(e, 1500) therefore writes 1500 W
        /// into McPipingCoolingPower.
        /// </summary>
        public static bool SetPipingCoolingPower(this Element element, double value, ForgeTypeId unit = null)
        {
            unit = (unit == null) ? UnitTypeId.Watts : unit;
            return SetParameterValue<CSharedParamId>(element, CSharedParamId.McPipingCoolingPower, value, unit);
        }

        public static bool SetPipingHeatingPower(this Element element, double value, ForgeTypeId unit = null)
        {
            unit = (unit == null) ? UnitTypeId.Watts : unit;
            return SetParameterValue<CSharedParamId>(element, CSharedParamId.McPipingHeatingPower, value, unit);
        }

        /// <summary>
        /// Offset defaults to millimeters and writes the built-in INSTANCE_ELEVATION_PARAM.
        /// SetOffset(e, 1200) writes 1200 mm, and GetOffset reads the same parameter back in the
        /// same default unit.
        /// </summary>
        public static bool SetOffset(this Element element, double value, ForgeTypeId unit = null)
        {
            unit = (unit == null) ? UnitTypeId.Millimeters : unit;
            return SetParameterValue<BuiltInParameter>(element, BuiltInParameter.INSTANCE_ELEVATION_PARAM, value, unit);
        }


        /// <summary>
        /// This string value takes the text overload of SetParameterValue&lt;T&gt;, so no unit is
        /// involved.
        /// </summary>
        public static bool SetDuctFittingLossMethod(this Element element, string value)
        {
            return SetParameterValue<BuiltInParameter>(element, BuiltInParameter.FABRICATION_LOSSMETHOD_PARAM, value);
        }

        /// <summary>
        /// The ALL_MODEL_* setters write built-in text parameters through the string overload.
        /// GetModelUrl and GetModelManufacturer read the matching values back.
        /// </summary>
        public static bool SetModelUrl(this Element element, string value)
        {
            return SetParameterValue<BuiltInParameter>(element, BuiltInParameter.ALL_MODEL_URL, value);
        }        
                
        public static bool SetModelModel(this Element element, string value)
        {
            return SetParameterValue<BuiltInParameter>(element, BuiltInParameter.ALL_MODEL_MODEL, value);
        }

        public static bool SetModelDescription(this Element element, string value)
        {
            return SetParameterValue<BuiltInParameter>(element, BuiltInParameter.ALL_MODEL_DESCRIPTION, value);
        }

        public static bool SetModelManufacturer(this Element element, string value)
        {
            return SetParameterValue<BuiltInParameter>(element, BuiltInParameter.ALL_MODEL_MANUFACTURER, value);
        }
        


        /// <summary>
        /// Primary and secondary flows default to liters per second and write separate shared
        /// parameters, McPrimaryFlow and McSecondaryFlow.
        /// </summary>
        public static bool SetPrimaryFlow(this Element element, double value, ForgeTypeId unit = null)
        {
            unit = (unit == null) ? UnitTypeId.LitersPerSecond : unit;
            return SetParameterValue<CSharedParamId>(element, CSharedParamId.McPrimaryFlow, value, unit);
        }

        public static bool SetSecondaryFlow(this Element element, double value, ForgeTypeId unit = null)
        {
            unit = (unit == null) ? UnitTypeId.LitersPerSecond : unit;
            return SetParameterValue<CSharedParamId>(element, CSharedParamId.McSecondaryFlow, value, unit);
        }

        /// <summary>
        /// Pressure-drop setters here default to pascals. SetPrimaryPressureDrop(e, 500) writes 500
        /// Pa.
        /// </summary>
        public static bool SetPrimaryPressureDrop(this Element element, double value, ForgeTypeId unit = null)
        {
            unit = (unit == null) ? UnitTypeId.Pascals : unit;
            return SetParameterValue<CSharedParamId>(element, CSharedParamId.McPrimaryPressureDrop, value, unit);
        }

        public static bool SetSecondaryPressureDrop(this Element element, double value, ForgeTypeId unit = null)
        {
            unit = (unit == null) ? UnitTypeId.Pascals : unit;
            return SetParameterValue<CSharedParamId>(element, CSharedParamId.McSecondaryPressureDrop, value, unit);
        }

        /// <summary>
        /// Kv is passed with no unit. Overload resolution therefore picks the double overload
        /// without a ForgeTypeId, and the number goes to setValue exactly as given.
        /// </summary>
        public static bool SetControlValveKv(this Element element, double value)
        {
            return SetParameterValue<CSharedParamId>(element, CSharedParamId.McControlValveKv, value);
        }

        public static bool SetControlValvePressureDrop(this Element element, double value, ForgeTypeId unit = null)
        {
            unit = (unit == null) ? UnitTypeId.Pascals : unit;
            return SetParameterValue<CSharedParamId>(element, CSharedParamId.McControlValvePressureDrop, value, unit);
        }

        /// <summary>
        /// Unlike most setters, this one returns void. The flag from SetParameterValue is
        /// discarded, so a caller cannot tell from here whether the write took place.
        /// </summary>
        public static void SetAdjustableValveKvForMinPressureDrop(this Element element, double value)
        {
            SetParameterValue<CSharedParamId>(element, CSharedParamId.McAdjustableValveKvForMinPressureDrop, value);
        }

        /// <summary>
        /// This has the same shape as the minimum variant: the value is passed without a unit and
        /// the write result is not returned.
        /// </summary>
        public static void SetAdjustableValveKvForMaxPressureDrop(this Element element, double value)
        {
            SetParameterValue<CSharedParamId>(element, CSharedParamId.McAdjustableValveKvForMaxPressureDrop, value);
        }

        /// <summary>
        /// The default here is kilopascals, while SetAdjustableValveMaxPressureDrop defaults to
        /// pascals. SetAdjustableValveMinPressureDrop(e, 10) means 10 kPa, but
        /// SetAdjustableValveMaxPressureDrop(e, 10) means 10 Pa, unless the caller passes a unit to
        /// each.
        /// </summary>
        public static bool SetAdjustableValveMinPressureDrop(this Element element, double value, ForgeTypeId unit = null)
        {
            unit = (unit == null) ? UnitTypeId.Kilopascals : unit;
            return SetParameterValue<CSharedParamId>(element, CSharedParamId.McAdjustableValveMinPressureDrop, value, unit);
        }

        public static bool SetAdjustableValveMaxPressureDrop(this Element element, double value, ForgeTypeId unit = null)
        {
            unit = (unit == null) ? UnitTypeId.Pascals : unit;
            return SetParameterValue<CSharedParamId>(element, CSharedParamId.McAdjustableValveMaxPressureDrop, value, unit);
        }

        /// <summary>
        /// Passing an int selects the int overload of SetParameterValue&lt;T&gt; by exact match, so
        /// setValue receives an int rather than a double. GetValveConfiguration reads it back as an
        /// int.
        /// </summary>
        public static bool SetValveConfiguration(this Element element, int value)
        {
            return SetParameterValue<CSharedParamId>(element, CSharedParamId.McValveConfiguration, value);
        }

        public static bool SetControlValveLocation(this Element element, int value)
        {
            return SetParameterValue<CSharedParamId>(element, CSharedParamId.McControlValveLocation, value);
        }

        /// <summary>
        /// Reads by name, with the caller's unit passed straight through. The status comes from
        /// tryGetValue and the value from GetParameterValue's local.
        /// </summary>
        public static double GetNamedParameter(this Element element, string name, out bool status, ForgeTypeId unit)
        {
            return GetParameterValue(element, name, out status, unit );
        }

        public static double GetAirFlow(this Element element, out bool status, ForgeTypeId unit = null)
        {
            // A null unit means liters per second, the same default SetAirFlow uses, so a value
            // written and read without units round-trips.
            unit = (unit == null) ? UnitTypeId.LitersPerSecond : unit;
            // Reads the parameter SetAirFlow writes: the built-in duct flow only for an element
            // that is not mechanical equipment and has no McAirFlow.
            if (!((BuiltInCategory)element.Category.Id.IntegerValue).Equals(BuiltInCategory.OST_MechanicalEquipment)
                && !new CElementParameters(element).paramExists(CSharedParamId.McAirFlow))
            {
                return GetParameterValue<BuiltInParameter>(element, BuiltInParameter.RBS_DUCT_FLOW_PARAM, out status, unit);
            }
            else
            {
                // Mechanical equipment and elements with McAirFlow read the shared McAirFlow
                // value, matching the first two branches of SetAirFlow.
                return GetMcAirFlow(element, out status, unit);
            }
        }

        /// <summary>
        /// GetAirFlow uses this for both mechanical equipment and elements with McAirFlow. Called
        /// directly, it reads McAirFlow without any category or existence test, and status reports
        /// whether that read worked.
        /// </summary>
        public static double GetMcAirFlow(this Element element, out bool status, ForgeTypeId unit = null)
        {
            return GetParameterValue<CSharedParamId>(element, CSharedParamId.McAirFlow, out status, (unit == null) ? UnitTypeId.LitersPerSecond : unit);
        }

        public static double GetOffset(this Element element, out bool status, ForgeTypeId unit = null)
        {
            // Millimeters by default, matching SetOffset.
            unit = (unit == null) ? UnitTypeId.Millimeters : unit;
            return GetParameterValue<BuiltInParameter>(element, BuiltInParameter.INSTANCE_ELEVATION_PARAM, out status, unit);
        }

        public static double GetMcCoolingPower(this Element element, out bool status, ForgeTypeId unit = null)
        {
            // Watts by default, matching SetPipingCoolingPower, which writes McPipingCoolingPower.
            unit = (unit == null) ? UnitTypeId.Watts : unit;
            return GetParameterValue<CSharedParamId>(element, CSharedParamId.McPipingCoolingPower, out status, unit);
        }

        public static double GetMcHeatingPower(this Element element, out bool status, ForgeTypeId unit = null)
        {
            unit = (unit == null) ? UnitTypeId.Watts : unit;
            return GetParameterValue<CSharedParamId>(element, CSharedParamId.McPipingHeatingPower, out status, unit);
        }

        public static double GetMcDuctingTotalPressureDrop(this Element element, out bool status, ForgeTypeId unit = null)
        {
            // Pascals by default for the shared ducting total pressure drop. This class has no
            // setter for that parameter.
            unit = (unit == null) ? UnitTypeId.Pascals : unit;
            return GetParameterValue<CSharedParamId>(element, CSharedParamId.McDuctingTotalPressureDrop, out status, unit);
        }

        public static double GetPipingTotalPressure(this Element element, out bool status, ForgeTypeId unit = null)
        {
            // This reads the built-in pipe pressure drop, while GetMcPipingTotalPressure reads a
            // shared parameter. Both default to pascals.
            return GetParameterValue<BuiltInParameter>(element, BuiltInParameter.RBS_PIPE_PRESSUREDROP_PARAM, out status, (unit == null) ? UnitTypeId.Pascals : unit);
        }

        public static double GetMcPipingTotalPressure(this Element element, out bool status, ForgeTypeId unit = null)
        {
            return GetParameterValue<CSharedParamId>(element, CSharedParamId.McPipingTotalPressure, out status, (unit == null) ? UnitTypeId.Pascals : unit);
        }

        public static double GetMcWaterTotalPressure(this Element element, out bool status, ForgeTypeId unit = null)
        {
            // Pascals by default, read from the shared McWaterTotalPressure parameter.
            return GetParameterValue<CSharedParamId>(element, CSharedParamId.McWaterTotalPressure, out status, (unit == null) ? UnitTypeId.Pascals : unit);
        }

        public static double GetWidth(this Element element, out bool status, ForgeTypeId unit = null)
        {
            // Width, height and length are read from the shared McWidth, McHeight and McLength
            // parameters, not from built-in dimensions. They default to millimeters.
            unit = (unit == null) ? UnitTypeId.Millimeters : unit;
            return GetParameterValue<CSharedParamId>(element, CSharedParamId.McWidth, out status, unit);
        }

        public static double GetHeight(this Element element, out bool status, ForgeTypeId unit = null)
        {
            unit = (unit == null) ? UnitTypeId.Millimeters : unit;
            return GetParameterValue<CSharedParamId>(element, CSharedParamId.McHeight, out status, unit);
        }

        public static double GetLength(this Element element, out bool status, ForgeTypeId unit = null)
        {
            unit = (unit == null) ? UnitTypeId.Millimeters : unit;
            return GetParameterValue<CSharedParamId>(element, CSharedParamId.McLength, out status, unit);
        }

        public static double GetPipingFlow(this Element element, out bool status, ForgeTypeId unit = null)
        {
            // This reads the built-in pipe flow, in liters per second by default.
            return GetParameterValue<BuiltInParameter>(element, BuiltInParameter.RBS_PIPE_FLOW_PARAM, out status, (unit == null) ? UnitTypeId.LitersPerSecond : unit);
        }

        public static double GetMcPipingFlow(this Element element, out bool status, ForgeTypeId unit = null)
        {
            return GetParameterValue<CSharedParamId>(element, CSharedParamId.McPipingHeatingFlow, out status, (unit == null) ? UnitTypeId.LitersPerSecond : unit);
        }

        public static double GetPrimaryFlow(this Element element, out bool status, ForgeTypeId unit = null)
        {
            // These read back the same shared parameters that SetPrimaryFlow and SetSecondaryFlow
            // write, with the same liters-per-second default.
            unit = (unit == null) ? UnitTypeId.LitersPerSecond : unit;
            return GetParameterValue<CSharedParamId>(element, CSharedParamId.McPrimaryFlow, out status, unit);
        }

        public static double GetSecondaryFlow(this Element element, out bool status, ForgeTypeId unit = null)
        {
            unit = (unit == null) ? UnitTypeId.LitersPerSecond : unit;
            return GetParameterValue<CSharedParamId>(element, CSharedParamId.McSecondaryFlow, out status, unit);
        }

        public static double GetPrimaryDrivingPressure(this Element element, out bool status, ForgeTypeId unit = null)
        {
            unit = (unit == null) ? UnitTypeId.Pascals : unit;
            // Driving pressure is a separate shared parameter from the primary pressure drop
            // written by SetPrimaryPressureDrop. It defaults to pascals.
            return GetParameterValue<CSharedParamId>(element, CSharedParamId.McPrimaryDrivingPressure, out status, unit);
        }

        public static double GetSecondaryPressureDrop(this Element element, out bool status, ForgeTypeId unit = null)
        {
            unit = (unit == null) ? UnitTypeId.Pascals : unit;
            return GetParameterValue<CSharedParamId>(element, CSharedParamId.McSecondaryPressureDrop, out status, unit);
        }

        public static double GetGivenTemperatureDifference(this Element element, out bool status, ForgeTypeId unit = null)
        {
            // A difference has no offset, so the default is kelvin: a difference in kelvin is the
            // same number as in degrees Celsius, while Celsius itself would subtract 273.15.
            unit = (unit == null) ? UnitTypeId.Kelvin : unit;
            return GetParameterValue<CSharedParamId>(element, CSharedParamId.McGivenTemperatureDifference, out status, unit);
        }
      
        public static double GetControlValvePressureDrop(this Element element, out bool status, ForgeTypeId unit = null)
        {
            // Pascals by default, matching SetControlValvePressureDrop.
            unit = (unit == null) ? UnitTypeId.Pascals : unit;
            return GetParameterValue<CSharedParamId>(element, CSharedParamId.McControlValvePressureDrop, out status, unit);
        }

        public static double GetControlValveKv(this Element element, out bool status)
        {
            // This uses the unitless double getter, mirroring SetControlValveKv, so the number
            // returned is the one stored without conversion.
            return GetParameterValue<CSharedParamId>(element, CSharedParamId.McControlValveKv, out status);
        }

        public static int GetValveConfiguration(this Element element, out bool status)
        {
            // The int getter keeps this value integral end to end, pairing with the int write in
            // SetValveConfiguration.
            return GetParameterIntValue<CSharedParamId>(element, CSharedParamId.McValveConfiguration, out status);
        }

        public static int GetControlValveLocation(this Element element, out bool status)
        {
            return GetParameterIntValue<CSharedParamId>(element, CSharedParamId.McControlValveLocation, out status);
        }

        public static double GetWaterSizingFlow(this Element element, out bool status, ForgeTypeId unit = null)
        {
            // Water sizing flow and sprinkler flow both default to liters per second and read
            // shared parameters that this class never writes.
            return GetParameterValue<CSharedParamId>(element, CSharedParamId.McWaterSizingFlow, out status, (unit == null) ? UnitTypeId.LitersPerSecond : unit);
        }

        public static double GetMcSprinklerFlow(this Element element, out bool status, ForgeTypeId unit = null)
        {
            return GetParameterValue<CSharedParamId>(element, CSharedParamId.McSprinklerFlow, out status, (unit == null) ? UnitTypeId.LitersPerSecond : unit);
        }
               
        public static string GetModelManufacturer(this Element element, out bool status)
        {
            // Text getters return the wrapper's string. That string starts as string.Empty, so
            // callers should check status rather than the text to tell a failed read apart.
            return GetParameterStringValue<BuiltInParameter>(element, BuiltInParameter.ALL_MODEL_MANUFACTURER, out status);
        }

        public static string GetModelUrl(this Element element, out bool status)
        {
            return GetParameterStringValue<BuiltInParameter>(element, BuiltInParameter.ALL_MODEL_URL, out status);
        }

        #region Private Implementation
        /// <summary>
        /// This is the name-based write path. Each call constructs a new wrapper, so no parameter
        /// lookup is shared between calls.
        /// </summary>
        private static bool SetParameterValue(Element element, string name, double value, ForgeTypeId unit)
        {
            CElementParameters parameters = new CElementParameters(element);
            return parameters.setValue(name, value, unit);
        }
        private static bool SetParameterValue(Element element, string name, int value, ForgeTypeId unit)
        {
            CElementParameters parameters = new CElementParameters(element);
            return parameters.setValue(name, Convert.ToDouble(value), unit);
        }
        private static bool SetParameterValue(Element element, string name, string value)
        {
            CElementParameters parameters = new CElementParameters(element);
            return parameters.setValue(name, value);
        }
        /// <summary>
        /// T serves only as a tag that chooses which setValue overload receives the id. The id
        /// arrives boxed as object and is cast back to T's enum type. For example,
        /// SetParameterValue&lt;BuiltInParameter&gt;(e, BuiltInParameter.INSTANCE_ELEVATION_PARAM,
        /// 1200, mm) takes the second branch. A T that is neither type writes nothing and returns
        /// false.
        /// </summary>
        private static bool SetParameterValue<T>(Element element, object parameterId, double value, ForgeTypeId unit)
        {
            // The wrapper is built before the type test, so it is constructed even on the path
            // that returns false.
            CElementParameters parameters = new CElementParameters(element);
            if (typeof(T) == typeof(CSharedParamId))
            {
                return parameters.setValue((CSharedParamId)parameterId, value, unit);
            }
            else if (typeof(T) == typeof(BuiltInParameter))
            {
                return parameters.setValue((BuiltInParameter)parameterId, value, unit);
            }
            return false;
        }

        /// <summary>
        /// This is the text form of the same dispatch, used by the ALL_MODEL_* setters and
        /// SetDuctFittingLossMethod.
        /// </summary>
        private static bool SetParameterValue<T>(Element element, object parameterId, string value)
        {
            CElementParameters parameters = new CElementParameters(element);
            if (typeof(T) == typeof(CSharedParamId))
            {
                return parameters.setValue((CSharedParamId)parameterId, value);
            }
            else if (typeof(T) == typeof(BuiltInParameter))
            {
                return parameters.setValue((BuiltInParameter)parameterId, value);
            }
            return false;
        }

        /// <summary>
        /// This is the unitless double form, used by the Kv setters. The value reaches setValue
        /// with no ForgeTypeId.
        /// </summary>
        private static bool SetParameterValue<T>(Element element, object parameterId, double value)
        {
            CElementParameters parameters = new CElementParameters(element);
            if (typeof(T) == typeof(CSharedParamId))
            {
                return parameters.setValue((CSharedParamId)parameterId, value);
            }
            else if (typeof(T) == typeof(BuiltInParameter))
            {
                return parameters.setValue((BuiltInParameter)parameterId, value);
            }
            return false;
        }

        /// <summary>
        /// This is the int form, used by SetValveConfiguration and SetControlValveLocation. Callers
        /// reach it only by passing an int, not a double.
        /// </summary>
        private static bool SetParameterValue<T>(Element element, object parameterId, int value)
        {
            CElementParameters parameters = new CElementParameters(element);
            if (typeof(T) == typeof(CSharedParamId))
            {
                return parameters.setValue((CSharedParamId)parameterId, value);
            }
            else if (typeof(T) == typeof(BuiltInParameter))
            {
                return parameters.setValue((BuiltInParameter)parameterId, value);
            }
            return false;
        }

        /// <summary>
        /// Status starts false and val starts at 0. tryGetValue receives val by ref, and its result
        /// becomes the status. The two separate ifs cannot both run, because T equals at most one
        /// type. If T matches neither type, the method returns 0 with status false.
        /// </summary>
        private static double GetParameterValue<T>(Element element, object parameterId, out bool status, ForgeTypeId unit)
        {
            CElementParameters parameters = new CElementParameters(element);
            status = false;
            double val = 0;

            if (typeof(T) == typeof(CSharedParamId))
            {
                status = parameters.tryGetValue((CSharedParamId)parameterId, ref val, unit);
            }
            if (typeof(T) == typeof(BuiltInParameter))
            {
                status = parameters.tryGetValue((BuiltInParameter)parameterId, ref val, unit);
            }
            return val;
        }

        /// <summary>
        /// This is the same dispatch without a unit, for values read as plain numbers, such as the
        /// control valve Kv.
        /// </summary>
        private static double GetParameterValue<T>(Element element, object parameterId, out bool status)
        {
            CElementParameters parameters = new CElementParameters(element);
            status = false;
            double val = 0;

            if (typeof(T) == typeof(CSharedParamId))
            {
                status = parameters.tryGetValue((CSharedParamId)parameterId, ref val);
            }
            if (typeof(T) == typeof(BuiltInParameter))
            {
                status = parameters.tryGetValue((BuiltInParameter)parameterId, ref val);
            }
            return val;
        }

        /// <summary>
        /// val starts as string.Empty and is filled by reference. If T matches neither type, the
        /// caller gets an empty string with status false.
        /// </summary>
        private static string GetParameterStringValue<T>(Element element, object parameterId, out bool status)
        {
            CElementParameters parameters = new CElementParameters(element);
            status = false;

            string val = string.Empty;
            if (typeof(T) == typeof(CSharedParamId))
            {
                status = parameters.tryGetValue((CSharedParamId)parameterId, ref val);
            }
            if (typeof(T) == typeof(BuiltInParameter))
            {
                status = parameters.tryGetValue((BuiltInParameter)parameterId, ref val);
            }
            return val;
        }

        /// <summary>
        /// This is the int counterpart. It starts from 0 and false, and only a matching T lets
        /// tryGetValue set either of them.
        /// </summary>
        private static int GetParameterIntValue<T>(Element element, object parameterId, out bool status)
        {
            CElementParameters parameters = new CElementParameters(element);
            status = false;
            int val = 0;
            if (typeof(T) == typeof(CSharedParamId))
            {
                status = parameters.tryGetValue((CSharedParamId)parameterId, ref val);
            }
            if (typeof(T) == typeof(BuiltInParameter))
            {
                status = parameters.tryGetValue((BuiltInParameter)parameterId, ref val);
            }
            return val;
        }

        /// <summary>
        /// This is the name-based read. Unlike the generic getters it has no type dispatch, so the
        /// status is simply what tryGetValue returns for that name.
        /// </summary>
        private static double GetParameterValue(Element element, string name, out bool status, ForgeTypeId unit)
        {
            CElementParameters parameters = new CElementParameters(element);
            double val = 0;
            status = parameters.tryGetValue(name, ref val, unit);
            return val;

        }
        #endregion

        /// <summary>
        /// Helper Extension method to add a parameter to the family manager.
        /// The parameter group and the parameter type are resolved from their names.
        /// The returned value is a family parameter.
        /// </summary>
        public static FamilyParameter AddPluginParameter(this FamilyManager familyManager, string paramName, string paramGroupName, string paramType, bool isInstance = true)
        {
            // Both names are looked up before the call: paramGroupName through
            // FBuiltInParameterGroup.GetId and paramType through FParameterType.GetId. The
            // resulting ids and isInstance are passed to FamilyManager_AddParameter. With the
            // default isInstance of true, an instance parameter is requested rather than a type
            // parameter.
            return FamilyManager_AddParameter(familyManager, paramName, FBuiltInParameterGroup.GetId(paramGroupName), FParameterType.GetId(paramType), isInstance);
        }
                
    }

}
