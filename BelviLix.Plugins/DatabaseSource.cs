namespace BelviLix.Plugins
{
    /// <summary>
    /// Platform-independent enumaration placeholder for database information sources.
    /// Actual integer values are assigned by the platform specific provider modules.
    /// </summary>
    public enum DatabaseSource
    {
        /// <summary>
        /// Declaration order gives LocalFile 0 and Stream 1; reordering changes these values.
        /// </summary>
        LocalFile,
        Stream
    }
}
