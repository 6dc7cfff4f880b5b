using System.Windows.Media.Media3D;

namespace BelviLix.Plugins
{
    /// <summary>
    /// Facade interface for BelviLix's internal project system in order to decouple the
    /// plugin DLL from being dependent on BelviLix version specific code.
    /// </summary>
    public interface IBelviLixProjectSystem
    {
        /// <summary>
        /// Unique identifier of the system instance
        /// </summary>
        string ID { get; }

        /// <summary>
        /// Display title of the system
        /// </summary>
        string Title { get; }

        /// <summary>
        /// System's type ID. Use these values to separate what kind of system this is.
        /// </summary>
        MagiDefines.EWA_SystemType SystemTypeID { get; }
    }
}
