/*
 * Bundles the pump pipework data, platform settings and platform name passed to the constructor.
 * It adds three nullable inputs for flow, pressure drop and temperature, which the constructor
 * leaves null.
 */
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.Pump;

namespace BelviLix.Plugins.Application.ViewModels
{
    public class PumpPipeworkSelectionViewModel
    {
        public PumpPipeworkSelectionViewModel(PumpPipeworkData pumpPipeworkData, PlatformSettings settings, string platform)
        {
            PumpPipeworkData = pumpPipeworkData;
            PlatformSettings = settings;
            Platform = platform;
        }

        public PumpPipeworkData PumpPipeworkData { get; set; }
        public PlatformSettings PlatformSettings { get; set; }
        public string Platform { get; set; }
        public float? GivenFlow { get; set; }
        public float? GivenPressureDrop { get; set; }
        public float? Temperature { get; set; }
    }
}
