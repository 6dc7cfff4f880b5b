namespace BelviLix.Plugins.Application.ConnectionModule
{
    /// <summary>
    /// Base of the connection modules, the bridges from a CAD platform to an outside selection or
    /// sizing program. The constants are the platform ids that the applications pass to the
    /// module operations.
    /// </summary>
    public abstract class BaseConnectionModule
    {
        public const string AutoCad = "MCACA";
        public const string Revit = "Revit";
        public const string McRevit = "MCRevit";
    }
}
