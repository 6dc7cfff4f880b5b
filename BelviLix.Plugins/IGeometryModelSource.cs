namespace BelviLix.Plugins
{
    /// <summary>
    /// Facade interface for all SymbolBase-based device models for exposing 
    /// GeometryModelSource enumeration value.
    /// It is decoupled from ModelConverter's version specific code.
    /// </summary>
    public interface IGeometryModelSource
    {
        /// <summary>
        /// Returns one of the ModelSource members declared below.
        /// </summary>
        ModelSource GetModelSource();
    }

    /// <summary>
    /// Platform-independent enumaration placeholder for geometric model data sources.
    /// Actual integer values are assigned by the platform specific provider modules.
    /// </summary>
    public enum ModelSource
    {
        /// <summary>
        /// Declaration order gives LocalFile 0, Base64Model 1 and ByteArray 2; inserting a member
        /// shifts later values.
        /// </summary>
        LocalFile,
        Base64Model,
        ByteArray
    }
}
