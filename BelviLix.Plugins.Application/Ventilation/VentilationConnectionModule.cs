/*
 * Declares the platform-specific entry points for ventilation inserts on top of
 * BaseConnectionModule. Only StartInsertOperation must be implemented. The other operations return
 * a new default ClimateBeam, a new default AirDevicePackage or an empty string unless a subclass
 * overrides them.
 */
using BelviLix.Plugins.Application.ConnectionModule;
using BelviLix.Plugins.Application.Ventilation;
using BelviLix.Plugins.Models.Ventilation;
using System;

namespace BelviLix.Plugins.Application.Ventilation
{
    public abstract partial class VentilationConnectionModule : BaseConnectionModule
    {
        public abstract AirDevice StartInsertOperation(string platform, Version pluginVersion, string applicationName);

        public virtual ClimateBeam StartInsertClimateBeamOperation(string platform, Version pluginVersion, string applicationName)
        {
            return new ClimateBeam();
        }

        public virtual AirDevicePackage StartAirDevicePackageInsertOperation(string platform, Version pluginVersion, string applicationName, int belviLixVersion)
        {
            return new AirDevicePackage();
        }

        /// <summary>
        /// Returns no article number by default, whatever ids are passed in.
        /// </summary>
        public virtual string CloudGetManufacturerArticleNumber(string qpdId, int classId)
        {
            return string.Empty;
        }
    }
}
