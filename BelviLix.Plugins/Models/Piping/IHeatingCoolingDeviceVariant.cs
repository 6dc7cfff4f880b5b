using BelviLix.Plugins.Models.Ventilation;

namespace BelviLix.Plugins.Models.Piping
{
    /// <summary>
    /// Besides the dimension data for each side, each side has its own pressure curve and flow
    /// exponent. Heating and cooling values are set independently.
    /// </summary>
    public interface IHeatingCoolingDeviceVariant
    {

        /// <summary>
        /// Model values related to the cooling device's dimension
        /// </summary>
        HeatingCoolingDimData CoolingDeviceDimData { get; set; }

        /// <summary>
        /// Model values related to the heating device's dimension
        /// </summary>
        HeatingCoolingDimData HeatingDeviceDimData { get; set; }

        /// <summary>
        /// Pressure curve of cooling process
        /// </summary>
        DpCurve CoolingCurve { get; set; }

        /// <summary>
        /// Pressure curve of heating process
        /// </summary>
        DpCurve HeatingCurve { get; set; }

        /// <summary>
        /// Flow exponent of the heating system of the device
        /// </summary>
        double HeatingExponent { get; set; }

        /// <summary>
        /// Flow exponent of the cooling system of the device
        /// </summary>
        double CoolingExponent { get; set; }
    }
}
