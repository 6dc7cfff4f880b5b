using BelviLix.Plugins.Common;

namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>
    /// Platform work on air devices. The defaults do nothing and return what the callers read as
    /// "nothing inserted"; subclasses override the operations they support.
    /// </summary>
    public abstract class VentilationService
    {
        public virtual string InsertAirDevice(AirDevice airDevice, bool showInsertView, PlatformSettings settings = null, object viewConfig = null)
        {
            return null;
        }

        public virtual string InsertAirDevicePackage(AirDevicePackage devicePackage)
        {
            return string.Empty;
        }

        public virtual DuctData ReadDuctData(string applicationName)
        {
            return null;
        }

        public virtual string InsertSilencer(Silencer silencer)
        {
            return string.Empty;
        }

        public virtual AirDevice GetAirDevice()
        {
            return null;
        }
    }
}
