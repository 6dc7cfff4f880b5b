/*
 * Starts a polygon room selection by preparing the detail-line idling handler with the callback
 * and room height, then handing that handler to SpaceRevitSelections.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Revit.Spaces.Updater;
using Welvidor;
using System;
using System.Collections.Generic;
using System.Windows;

namespace BelviLix.Plugins.Revit.Spaces
{
    public static class RoomSelection
    {
        public static void PolygonDraw(ExternalCommandData commandData, Action<RoomSelectionType, List<Element>, double> appCmd, double roomHeight)
        {
            // Init runs before PolygonAreaSelection subscribes OnIdling, so it precedes any idling
            // call.
            DetailLineIdling.Init(appCmd, roomHeight);
            // The list PolygonAreaSelection returns is discarded here.
            SpaceRevitSelections.PolygonAreaSelection(
                commandData,
                DetailLineIdling.OnIdling);
        }
    }
}
