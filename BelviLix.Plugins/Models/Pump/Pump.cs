using System.Collections.Generic;
using BelviLix.Plugins.Statistics;

namespace BelviLix.Plugins.Models.Pump
{
    /// <summary>
    /// A pump product with its sizes (variants). The variant marked Selected is the one chosen.
    /// </summary>
    public class Pump : DBCommon, IStatistics
    {
        public Pump()
        {
            Variants = new List<PumpVariant>();
        }

        public List<PumpVariant> Variants { get; set; }

        /// <summary>
        /// The first variant marked Selected; the first variant when none is.
        /// </summary>
        public PumpVariant GetSelectedVariant()
        {
            return Variants.Find(v => v.Selected == "1") ?? Variants[0];
        }

        public string StatisticsProductClass()
        {
            return Class;
        }

        public string StatisticsCustomClass()
        {
            return string.Empty;
        }
    }

    public class PumpVariant : DBCommon
    {
        public string Selected { get; set; }

        /// <summary>
        /// Unique ID of the pipe system the pump is inserted into.
        /// </summary>
        public string SystemUniqueId { get; set; }
    }

    /// <summary>
    /// What was read from the pipe the pump goes into. Flows are in l/s, pressure drops in Pa and
    /// temperatures in °C.
    /// </summary>
    public class PumpPipeworkData
    {
        public MagiDefines.EWA_SystemType PumpSystemType { get; set; }

        public string SystemUniqueId { get; set; }

        /// <summary>
        /// True when the pipe is a hot water circulation pipe.
        /// </summary>
        public bool HotWaterCirculationSystemType { get; set; }

        public double Flow { get; set; }

        public double PressureDrop { get; set; }

        public double CirculationFlow { get; set; }

        public double CirculationPressureDrop { get; set; }

        public double SupplyTemp { get; set; }

        public double CirculationSupplyTemp { get; set; }
    }
}
