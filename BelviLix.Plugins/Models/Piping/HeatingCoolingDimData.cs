namespace BelviLix.Plugins.Models.Piping
{
    /// <summary>
    /// Water-side dimension data of a heating or cooling device.
    /// </summary>
    public class HeatingCoolingDimData
    {
    }
}
