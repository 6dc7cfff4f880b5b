using System;
using System.Collections.Generic;

namespace BelviLix.Plugins.Converters
{
    /// <summary>
    /// Converts flows, pressures and temperatures between the SI units the models hold (l/s, Pa,
    /// °C) and the unit names of the platform settings. Unit names are matched without regard to
    /// case, and "³" counts as "3". An unknown or empty unit name leaves the value unchanged.
    /// </summary>
    public static class UnitConverter
    {
        /// <summary>
        /// How many of each flow unit make one l/s.
        /// </summary>
        private static readonly Dictionary<string, double> FlowFactors = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            { "l/s", 1.0 },
            { "m3/s", 0.001 },
            { "m3/h", 3.6 },
            { "l/min", 60.0 },
            { "l/h", 3600.0 },
            { "cfm", 2.11888 },
            { "gpm", 15.850323 }
        };

        /// <summary>
        /// How many of each pressure unit make one Pa.
        /// </summary>
        private static readonly Dictionary<string, double> PressureFactors = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            { "Pa", 1.0 },
            { "kPa", 0.001 },
            { "bar", 0.00001 },
            { "mbar", 0.01 },
            { "mmH2O", 0.1019716 },
            { "mH2O", 0.0001019716 },
            { "inWG", 0.0040146 },
            { "ftH2O", 0.00033455 },
            { "psi", 0.000145038 }
        };

        public static float LitersPerSecondToTargetUnit(float value, string unit)
        {
            return (float)(value * Factor(FlowFactors, unit));
        }

        public static float UnitToLitersPerSecond(float value, string unit)
        {
            return (float)(value / Factor(FlowFactors, unit));
        }

        public static float PascalsToTargetUnit(float value, string unit)
        {
            return (float)(value * Factor(PressureFactors, unit));
        }

        /// <summary>
        /// To °F or K; any other unit gives °C.
        /// </summary>
        public static float CelsiusToTargetUnit(float value, string unit)
        {
            switch (Normalize(unit).TrimStart('°').ToUpperInvariant())
            {
                case "F":
                    return value * 9f / 5f + 32f;
                case "K":
                    return value + 273.15f;
                default:
                    return value;
            }
        }

        private static double Factor(Dictionary<string, double> factors, string unit)
        {
            return factors.TryGetValue(Normalize(unit), out double factor) ? factor : 1.0;
        }

        private static string Normalize(string unit)
        {
            return (unit ?? string.Empty).Trim().Replace("³", "3");
        }
    }
}
