using System;
using System.Collections.Generic;
using BelviLix.Plugins.Application.ConnectionModule;

namespace BelviLix.Plugins.Application.Hood
{
    /// <summary>
    /// Base class for connection module for Hood application
    /// </summary>
    public abstract class HoodConnectionModule : BaseConnectionModule
    {
        /// <summary>
        /// Starts the hood product operation.
        /// </summary>
        /// <param name="platform">Id of the platform (AutoCad, Revit or McRevit)</param>
        /// <param name="supplySystems">Supply systems by element id</param>
        /// <param name="extractSystems">Extract systems by element id</param>
        /// <returns>The selected hood, or null when nothing was selected</returns>
        public abstract BelviLix.Plugins.Models.Hood.Hood StartInsertOperation(string platform, Version pluginVersion, string applicationName, Dictionary<int, string> supplySystems, Dictionary<int, string> extractSystems);
    }
}
