/*
 * Abstract base for the hood plugins that carries out the "insert" command. The connection module
 * builds a Hood from the platform id, the plugin version, the application name and the supply and
 * extract system maps. The static HoodService then inserts that hood, and a non-null result is
 * recorded as an insert statistic. Subclasses supply the platform name and version, which select
 * the platform id and also tag the statistic. HoodService and HoodConnModule are not assigned in
 * this class, so both must be set before CommandInsert runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelviLix.Plugins.Exceptions;
using BelviLix.Plugins.Services;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Hood;
using BelviLix.Plugins.Statistics;
using BelviLix.Plugins.Application.ConnectionModule;

namespace BelviLix.Plugins.Application.Hood
{
    /// <summary>
    /// Hood application common part
    /// </summary>
    public abstract class HoodApplication : BasePluginApplication    {
        /// <summary>
        /// Static, so one service is shared by every instance of every HoodApplication subclass.
        /// </summary>
        protected static HoodService HoodService;
        protected HoodConnectionModule HoodConnModule;

        /// <summary>
        /// Hood application constructor
        /// </summary>
        /// <param name="pluginName">Plugin</param>
        public HoodApplication(string pluginName) : base(pluginName)
        {
        }

        /// <summary>
        /// Get the name of the application platform
        /// </summary>
        public abstract string GetPlatformName();

        /// <summary>
        /// Get the version of the application platform
        /// </summary>
        public abstract string GetPlatformVersion();

        /// <summary>
        /// Run the "insert" hood command
        /// </summary>
        public virtual void CommandInsert(Version pluginVersion, Dictionary<int, string> supplySystems, Dictionary<int, string> extractSystems)
        {
            // Start the hood product operation
            var hood = HoodConnModule.StartInsertOperation(GetPlatformIdForOperation(), pluginVersion, CustomerData.ApplicationName, supplySystems, extractSystems);
            // A null hood ends the command quietly, with nothing inserted and nothing recorded.
            if (hood != null)
            {
                var result = HoodService.InsertHood(hood);
                // The base HoodService.InsertHood always returns null, so a statistic is recorded
                // only when an overriding service returns a value.
                if (result != null)
                {
                    // First() throws when HoodModules is empty, and a new Hood starts with an
                    // empty list, so the connection module must add at least one module. Only the
                    // first module's product code is recorded.
                    AddStatistics(this, BelviLixPluginStatistics.Action.Insert, hood.HoodModules.First().ProductCode, result, GetPlatformName(), GetPlatformVersion(), hood.StatisticsProductClass(), hood.StatisticsCustomClass());
                }
            }
        }

        /// <summary>
        /// The match on the platform name is case-sensitive, so a name such as "Autocad" falls to
        /// the default and the operation gets an empty platform id.
        /// </summary>
        private string GetPlatformIdForOperation()
        {
            switch (GetPlatformName())
            {
                case "AutoCAD":
                    return BaseConnectionModule.AutoCad;
                case "Revit":
                    return BaseConnectionModule.Revit;
                case "MCRevit":
                    return BaseConnectionModule.McRevit;
                default:
                    return string.Empty;
            }
        }
    }
}
