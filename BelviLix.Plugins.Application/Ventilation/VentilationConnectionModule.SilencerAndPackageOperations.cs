/*
 * Adds silencer and air-device-package insert operations to the connection module. The base
 * silencer operation returns null, so the silencer command stops there. The base package operation
 * returns an empty package, so the roof hood package command still opens its dialog.
 */
using BelviLix.Plugins.Application.Exceptions;
using BelviLix.Plugins.Application.Space;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Comfort;
using static BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;
using System;

namespace BelviLix.Plugins.Application.Ventilation
{
    public abstract partial class VentilationConnectionModule
    {
        protected VentilationConnectionModule()
        {
        }

        public virtual Silencer StartInsertSilencerOperation(string platform, Version pluginVersion, string applicationName, DuctData ductData) { return null; }
        /// <summary>
        /// platformVersion receives GetBelviLixVersion() from CommandInsertRoofHoodPackage.
        /// </summary>
        public virtual AirDevicePackage StartAirDevicePackageInsertOperation(string platform, Version pluginVersion, string applicationName, Version platformVersion) { return new AirDevicePackage(); }
    }
}
