namespace BelviLix.Plugins.Application.Shunt
{
    /// <summary>
    /// Shunt application common part
    /// </summary>
    public abstract class ShuntApplication : BasePluginApplication
    {
        /// <summary>
        /// Shunt application constructor
        /// </summary>
        /// <param name="pluginName">Plugin</param>
        public ShuntApplication(string pluginName) : base(pluginName)
        {
        }
    }
}
