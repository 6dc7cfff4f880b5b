using BelviLix.Plugins.Models.Ventilation;
using System.Collections.Generic;
using System.Linq;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// The air device package shown in the package insert dialog, with the systems it can be
    /// connected to.
    /// </summary>
    public class AirDevicePackageViewModel
    {
        public AirDevicePackageViewModel(AirDevicePackage devicePackage, List<BelviLixProjectSystem> systems)
        {
            DevicePackage = devicePackage;
            Systems = systems;
        }

        public AirDevicePackage DevicePackage { get; private set; }

        public List<BelviLixProjectSystem> Systems { get; private set; }

        /// <summary>
        /// A package can be inserted when it holds an air device and, if it includes a roof
        /// inlet, the inlet. Otherwise message tells what is missing.
        /// </summary>
        public bool Validate(ref string message)
        {
            if (DevicePackage.Devices == null || !DevicePackage.Devices.Any())
            {
                message = "The package has no air device.";
                return false;
            }
            if (DevicePackage.IncludesRoofInlet && DevicePackage.Inlet == null)
            {
                message = "The package has no roof inlet.";
                return false;
            }
            return true;
        }
    }
}
