/*
 * Reads fluid density and fluid temperature from a piping system type and converts them from Revit
 * internal units into a caller-chosen unit, defaulting to kilograms per cubic metre and degrees
 * Celsius. Neither getter throws: on failure status is set to false and 0 is returned.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Welvidor.RevitCommonUtils;
using ForgeTypeId = Welvidor.RevitAPI.Unit.ForgeEmulate.ForgeTypeId;
using UnitTypeId = Welvidor.RevitAPI.Unit.ForgeEmulate.UnitTypeId;
using UnitUtils = Welvidor.RevitAPI.Unit.ForgeEmulate.UnitUtils;

namespace BelviLix.Plugins.Revit
{
    public static class PipingSystemParameterExtensions
    {
        public static double GetFluidDensity(this PipingSystemType systemType, Document document, out bool status,
            ForgeTypeId unit = null)
        {
            // Density goes through the generic parameter reader using the built-in parameter, with
            // the type argument choosing how parameterId is cast.
            return GetParameterValue<BuiltInParameter>(document, systemType,
                BuiltInParameter.RBS_PIPE_FLUID_DENSITY_PARAM, out status,
                unit == null ? UnitTypeId.KilogramsPerCubicMeter : unit);
        }

        public static double GetFluidTemperature(this PipingSystemType systemType, out bool status,
            ForgeTypeId unit = null)
        {
            status = true;
            try
            {
                // Temperature comes straight from the type's FluidTemperature property rather than
                // through a parameter lookup.
                return UnitUtils.ConvertFromInternalUnits(systemType.FluidTemperature,
                    unit == null ? UnitTypeId.Celsius : unit);
            }
            catch
            {
                status = false;
                return 0;
            }
        }

        private static double GetParameterValue<T>(Document document, PipingSystemType systemType, object parameterId,
            out bool status, ForgeTypeId unit)
        {
            status = true;
            var parameterValue = 0.0;
            double returnedValue;
            try
            {
                var manager = new CParameterManager(document);
                // T decides which parameter overload is used; if T is neither CSharedParamId nor
                // BuiltInParameter, neither branch runs and 0 is converted, with status left true.
                if (typeof(T) == typeof(CSharedParamId))
                {
                    parameterValue = manager.parameter((CSharedParamId) parameterId, systemType).asDouble();
                }

                if (typeof(T) == typeof(BuiltInParameter))
                {
                    parameterValue = manager.parameter((BuiltInParameter) parameterId, systemType).asDouble();
                }

                returnedValue = UnitUtils.ConvertFromInternalUnits(parameterValue, unit);
            }
            catch
            {
                status = false;
                returnedValue = 0;
            }

            return returnedValue;
        }
    }
}
