using System.Collections.Generic;
using BelviLix.Plugins.Statistics;

namespace BelviLix.Plugins.Models.Hood
{
    /// <summary>
    /// A kitchen hood made of modules.
    /// </summary>
    public class Hood : DBCommon, IStatistics
    {
        public Hood()
        {
            HoodModules = new List<HoodModule>();
        }

        public List<HoodModule> HoodModules { get; set; }

        public string StatisticsProductClass()
        {
            return Class;
        }

        public string StatisticsCustomClass()
        {
            return CustomClass.KitchenHood;
        }
    }

    public class HoodModule
    {
        public string ProductCode { get; set; }
    }

    /// <summary>
    /// Platform work on hoods. The default inserts nothing and returns null; subclasses override
    /// it.
    /// </summary>
    public abstract class HoodService
    {
        public virtual string InsertHood(Hood hood)
        {
            return null;
        }
    }
}
