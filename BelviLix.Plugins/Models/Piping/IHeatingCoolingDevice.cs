namespace BelviLix.Plugins.Models.Piping
{
    /// <summary>
    /// Holds separate dimension data for the cooling and heating sides of one device.
    /// </summary>
    public interface IHeatingCoolingDevice 
    {
        /// <summary>
        /// The dimension data of the cooling device
        /// </summary>
        HeatingCoolingDimData CoolingDeviceDimData { get; set; }

        /// <summary>
        /// The dimension data of the heating device
        /// </summary>
        HeatingCoolingDimData HeatingDeviceDimData { get; set; }

    }
}
