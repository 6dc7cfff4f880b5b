namespace BelviLix.Plugins
{
    /// <summary>
    /// Returns one of the TempDatabaseDataSource members declared below.
    /// </summary>
    public interface ITempDatabaseDataSource
    {
        TempDatabaseDataSource GetTempDatabaseDataSource();
    }
    
    /// <summary>
    /// Platform-independent enumaration placeholder for temp database data sources.
    /// Actual integer values are assigned by the platform specific provider modules.
    /// 
    /// ObjectAndAnotherDatabase: TempDatabase entity retrieved from Object Property of another
    /// database.
    /// ObjectOnly: TempDatabase entity retrieved directly from an Object.
    /// </summary>
    public enum TempDatabaseDataSource
    {
        /// <summary>
        /// ObjectOnly is declared first, so it is the enum's default (0) value.
        /// </summary>
        ObjectOnly, // Object
        ObjectAndAnotherDatabase // AnotherDatabase
    }
}
