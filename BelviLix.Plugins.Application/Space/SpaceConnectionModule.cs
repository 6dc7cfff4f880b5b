/*
 * Declares the room-level operations a connection module offers on top of the ventilation ones:
 * designing and editing rooms, and viewing room air distribution, room sound, products and product
 * sound. Each base method does nothing or returns a new empty SpaceProject, so a derived module
 * overrides the ones it supports. VentilationApplication reaches them through its SpaceConnModule
 * cast.
 */
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.Models.Spaces;
using System.Collections.Generic;
using System;
using BelviLix.Plugins.Application.Ventilation;

namespace BelviLix.Plugins.Application.Space
{
    public abstract class SpaceConnectionModule : VentilationConnectionModule
    {
        public virtual SpaceProject StartDesignRoomsOperation(string platform, Version pluginVersion, string applicationName, SpaceProject spaceProject) { return new SpaceProject(); }
        /// <summary>
        /// selectedSystems and settings default to null, and EditRoom passes null systems when no
        /// selection function is given.
        /// </summary>
        public virtual SpaceProject StartEditRoomOperation(string platform, Version pluginVersion, string applicationName, SpaceProject spaceProject, List<BelviLixProjectSystem> selectedSystems = null, PlatformSettings settings = null) { return new SpaceProject(); }
        public virtual void ViewRoomAirDistribution(string platform, Version pluginVersion, string applicationName, SpaceProject spaceProject, PlatformSettings settings) { }
        public virtual void ViewRoom(string platform, Version pluginVersion, string applicationName, SpaceProject spaceProject, PlatformSettings settings, RoomSettings roomSettings) { }
        public virtual void ViewRoomSound(string platform, Version pluginVersion, string applicationName, SpaceProject spaceProject, PlatformSettings settings, RoomSettings roomSettings) { }
        public virtual void ViewProduct(string platform, Version pluginVersion, string appName, AirDevice device, PlatformSettings settings) { }
        public virtual void ViewProductSound(string platform, Version pluginVersion, string appName, AirDevice device, PlatformSettings settings) { }
    }
}
