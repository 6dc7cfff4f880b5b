/*
 * Interface through which an object supplies product and custom class strings for statistics.
 */
namespace BelviLix.Plugins.Statistics
{
    public interface IStatistics
    {
        string StatisticsProductClass();

        string StatisticsCustomClass();
    }
}
