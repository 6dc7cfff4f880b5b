/*
 * Declares the space operations that a platform subclass can override: selecting spaces into a
 * SpaceProject, showing the insert-products view for a project, and placing, updating, replacing
 * and deleting air devices in a Space, where the device methods also take the AirDevice and a
 * VentilationService.
 */
using System.Collections.Generic;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.Ventilation;

namespace BelviLix.Plugins.Models.Spaces
{
    /// <summary>
    /// Platform work on spaces. The defaults do nothing and report that nothing was done;
    /// subclasses override the operations they support.
    /// </summary>
    public abstract class SpaceService
    {
        /// <summary>
        /// The default gives null rather than an empty SpaceProject, so a caller of the base gets
        /// no project at all.
        /// </summary>
        public virtual SpaceProject SpaceSelection(string userPrompt, bool multipleSelection, RoomSelectionType selectionType, double roomHeight = 0)
        {
            return null;
        }

        public virtual bool ShowInsertProductsView(SpaceProject project, object viewConfig, List<BelviLixProjectSystem> systems = null, PlatformSettings settings = null)
        {
            return false;
        }

        /// <summary>
        /// PlaceAirDevice and ReplaceDevice both answer with a string, and both defaults give null.
        /// </summary>
        public virtual string PlaceAirDevice(Space space, AirDevice device, ProductInstance product, VentilationService ventilationService)
        {
            return null;
        }

        public virtual void UpdateDevice(AirDeviceInstance preProduct, AirDeviceInstance postProduct, AirDevice device, VentilationService ventilationService, Space space)
        {
        }

        public virtual string ReplaceDevice(Space space, ProductInstance preProduct, ProductInstance postProduct, AirDevice device, VentilationService ventilationService)
        {
            return null;
        }

        public virtual bool DeleteDevice(Space space, ProductInstance product)
        {
            return false;
        }
    }
}
