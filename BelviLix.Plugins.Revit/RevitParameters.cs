using Autodesk.Revit.DB;
using BelviLix.Plugins.Models.Ventilation;
using Welvidor.RevitCommonUtils;
using System;

namespace BelviLix.Plugins.Revit
{
    /// <summary>
    /// Stateless helpers; each call builds its own parameter reader for the element.
    /// </summary>
    public static class RevitParameters
    {
        /// <summary>
        /// Gets cooling power of the Element (if it has any or is specified flow device)
        /// </summary>
        /// <param name="element">Element to get cooling power from</param>
        /// <param name="unitType">Unit to use</param>
        /// <returns>Cooling power in selected unit</returns>
        [Obsolete("Use the GetCoolingPower extension method for the element.")]
        public static double GetElementCoolingPower(Element element, ForgeTypeId unitType)
        {
            var elementParams = new CElementParameters(element);
            double power = 0;
            // A missing parameter or failed read gives zero rather than an error, so callers
            // cannot tell "no value" from a real zero.
            if (!elementParams.tryGetValue(CSharedParamId._3002402, out power, unitType))
            {
                return 0;
            }
            return power;
        }

        /// <summary>
        /// Gets heating power of the Element (if it has any or is specified flow device)
        /// </summary>
        /// <param name="element">Element to get heating power from</param>
        /// <param name="unitType">Unit to use</param>
        /// <returns>Heating power in selected unit</returns>
        [Obsolete("Use the GetHeatingPower extension method for the element.")]
        public static double GetElementHeatingPower(Element element, ForgeTypeId unitType)
        {
            var elementParams = new CElementParameters(element);
            double power = 0;
            // Same rule as cooling power: a failed read returns zero, and the value is converted
            // to unitType by the read itself.
            if (!elementParams.tryGetValue(CSharedParamId._3053401, out power, unitType))
            {
                return 0;
            }
            return power;
        }

        /// <summary>
        /// Gets air flow of the Element (if it has any or is specified flow device). 
        /// If type parameter is not specified, air flow is not returned.
        /// </summary>
        /// <typeparam name="T">Type of the element</typeparam>
        /// <param name="element">Element to get air flow from</param>
        /// <param name="unitType">Unit to use</param>
        /// <returns>Air flow in selected unit</returns>
        [Obsolete("Use the GetAirFlow extension method for the element.")]
        public static double GetElementAirFlow<T>(Element element, ForgeTypeId unitType)
        {
            var elementParams = new CElementParameters(element);
            double flow = 0;
            // The type argument only selects which parameter is read; the element itself is not
            // checked against T.
            if (typeof(T) == typeof(AirDevice))
            {
                if (!elementParams.tryGetValue(BuiltInParameter.RBS_DUCT_FLOW_PARAM, out flow, unitType))
                {
                    return 0;
                }
                return flow;
            }

            if (typeof(T) == typeof(ClimateBeam))
            {
                // Climate beams carry their flow in a shared parameter, unlike air devices, which
                // use the built-in duct flow parameter.
                if (!elementParams.tryGetValue(CSharedParamId._200004, out flow, unitType))
                {
                    return 0;
                }
                return flow;
            }

            // T is compared by exact type, so subclasses of AirDevice or ClimateBeam and any other
            // type fall through here and get the initial zero.
            return flow;
        }
    }
}
