using System.Collections.Generic;
using System.Windows.Media.Media3D;
using BelviLix.Plugins.Models.Ventilation;

namespace BelviLix.Plugins.Models.Spaces
{
    /// <summary>
    /// Spaces to design or edit, and the air devices their product instances refer to.
    /// </summary>
    public class SpaceProject
    {
        public SpaceProject()
        {
            AirDevices = new List<AirDevice>();
        }

        public List<Space> SpaceList { get; set; }

        public List<AirDevice> AirDevices { get; set; }
    }

    /// <summary>
    /// A room with its design values, its outline and the devices placed in it. Flows and loads are
    /// in the platform's units, heights and points in millimetres.
    /// </summary>
    public class Space
    {
        public Space()
        {
            ProductInstances = new List<ProductInstance>();
            Curves = new List<SpaceCurve>();
        }

        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The platform's level object the space is on.
        /// </summary>
        public object Level { get; set; }

        public double SupplyAirFlow { get; set; }

        public double ExtractAirflow { get; set; }

        public double CoolingDemand { get; set; }

        public double HeatingDemand { get; set; }

        public double Height { get; set; }

        public List<SpaceCurve> Curves { get; set; }

        public List<ProductInstance> ProductInstances { get; set; }
    }

    /// <summary>
    /// One segment of a space's outline.
    /// </summary>
    public class SpaceCurve
    {
        public Point3D StartPoint { get; set; }

        public Point3D EndPoint { get; set; }

        public string Type { get; set; }
    }

    /// <summary>
    /// A device placed, or to be placed, in a space. FamilyId is the ID of its air device.
    /// </summary>
    public class ProductInstance
    {
        public enum OperationType
        {
            Insert,
            Update,
            Delete,
            NoType
        }

        public string Id { get; set; }

        public string FamilyId { get; set; }

        public OperationType Operation { get; set; }

        public bool CanExecuteOperation { get; set; }

        public string SystemId { get; set; }

        public string UserCode { get; set; }

        public Point3D Position { get; set; }

        /// <summary>
        /// True when both are instances of the same air device, so one can be updated into the
        /// other; otherwise the device has to be replaced.
        /// </summary>
        public bool Compare(ProductInstance product)
        {
            return FamilyId == product.FamilyId;
        }
    }

    public class AirDeviceInstance : ProductInstance
    {
        /// <summary>
        /// Air flow in l/s.
        /// </summary>
        public double AirFlow { get; set; }
    }

    /// <summary>
    /// A placed climate beam with its powers and its four pipe systems.
    /// </summary>
    public class ClimateBeamInstance : AirDeviceInstance
    {
        public double CoolingPower { get; set; }

        public double HeatingPower { get; set; }

        public BelviLixProjectSystem CoolingSystem { get; set; }

        public BelviLixProjectSystem CoolinRetSystem { get; set; }

        public BelviLixProjectSystem HeatingSystem { get; set; }

        public BelviLixProjectSystem HeatingRetSystem { get; set; }
    }

    /// <summary>
    /// Settings of one room kept with its devices.
    /// </summary>
    public class RoomSettings
    {
    }
}
