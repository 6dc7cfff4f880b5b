using System.Windows.Media.Media3D;

namespace BelviLix.Plugins
{
    /// <summary>
    /// Facade interface for device model's connector stub interface
    /// </summary>
    public interface IBelviLixConnectionStub
    {
        /// <summary>
        /// Order # ID of the stub
        /// </summary>
        short Id { get; }

        /// <summary>
        /// Stub diameter in millimetres
        /// </summary>
        double Diameter { get; }

        /// <summary>
        /// Stub width in millimetres
        /// </summary>
        double Width { get; }

        /// <summary>
        /// Stub height in millimetres
        /// </summary>
        double Height { get; }

        /// <summary>
        /// Shape ID of this connector stub. 
        /// Shape IDs are same that device shape IDs.
        /// <see cref="DeviceShape"/>
        /// </summary>
        int ShapeID { get; }

        /// <summary>
        /// The position of the stub in millimetres from the device's origo.
        /// </summary>
        Point3D Position { get; }

        /// <summary>
        /// The direction of the stub as unit vector from the device's origo.
        /// </summary>
        Vector3D Direction { get; }

        /// <summary>
        /// The normal of the stub.
        /// </summary>
        Vector3D Normal { get; }

    }
}
