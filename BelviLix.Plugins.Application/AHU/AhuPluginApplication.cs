namespace BelviLix.Plugins.Application.AHU
{
    /// <summary>
    /// Air handling unit application common part. The platform applications derive from it and
    /// hold the AHU commands.
    /// </summary>
    public abstract class AhuPluginApplication : BasePluginApplication
    {
        /// <summary>
        /// AHU application constructor
        /// </summary>
        /// <param name="pluginName">Plugin</param>
        public AhuPluginApplication(string pluginName) : base(pluginName)
        {
        }
    }
}
