namespace BelviLix.Plugins
{
    /// <summary>
    /// Facade interface for all SymbolBase-based device models for exposing 
    /// DatabaseSource enumeration value.
    /// It is decoupled from BelviLix's version specific code.
    /// </summary>
    public interface IDatabaseSource
    {
        /// <summary>
        /// Returns one of the DatabaseSource members declared alongside this facade.
        /// </summary>
        DatabaseSource GetDatabaseSource();
    }
}
