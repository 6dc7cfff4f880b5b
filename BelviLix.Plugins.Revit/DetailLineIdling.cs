using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using BelviLix.Plugins.Models.Spaces;

namespace BelviLix.Plugins.Revit
{
    /// <summary>
    /// Temporary workaround to idling operation to get detail line drawn before continuing with detailline software
    /// </summary>
    public static class DetailLineIdling
    {
        #region Private members

        /// <summary>
        /// Used to skip the first idle call
        /// </summary>
        private static bool skipFirstIdle;

        /// <summary>
        /// Room selection type
        /// </summary>
        private const RoomSelectionType SelectionType = RoomSelectionType.DetailLine;

        /// <summary>
        /// Height of the room
        /// </summary>
        private static double roomHeight;

        /// <summary>
        /// Application command invoked during idling
        /// </summary>
        private static Action<RoomSelectionType, List<Element>, double> applicationCommand;

        #endregion

        #region Public methods

        /// <summary>
        /// Initializes with parameters
        /// </summary>
        /// <param name="appCmd">Application command to call during execution</param>
        /// <param name="height">Height of the room</param>
        public static void Init(Action<RoomSelectionType, List<Element>, double> appCmd, double height)
        {
            // The first idle event after Init is ignored, which gives the detail-line drawing a
            // full cycle to finish before the collected ids are read.
            skipFirstIdle = true;
            applicationCommand = appCmd;
            roomHeight = height;
        }

        /// <summary>
        /// Invokes application command with detail lines
        /// </summary>
        /// <param name="sender">Revit Ui Application</param>
        /// <param name="e">Not used</param>
        public static void OnIdling(object sender, IdlingEventArgs e)
        {
            if (sender is UIApplication uiApp)
            {
                // A fresh instance can reach the ids collected earlier because CustomUpdater keeps
                // them in a static list and uses a fixed id.
                CustomUpdater updater = new CustomUpdater(uiApp.ActiveAddInId);

                // Complete the process in second run
                if (!skipFirstIdle)
                {
                    // Get added detail line ids
                    var eleIds = updater.GetCollectedElements();

                    // Unsubscribing here makes the command run only once per Init.
                    uiApp.Idling -= OnIdling;
                    UpdaterRegistry.UnregisterUpdater(updater.GetUpdaterId());
                    // Clearing after the ids have been copied prevents the next run from seeing
                    // stale ids.
                    updater.ClearCollectedElements();

                    var elements = new List<Element>();
                    if (eleIds != null && eleIds.Count > 0)
                    {
                        foreach (ElementId eleId in eleIds)
                        {
                            Element ele = uiApp.ActiveUIDocument.Document.GetElement(eleId);
                            elements.Add(ele);
                        }
                    }

                    // Called with an empty list when nothing was drawn.
                    applicationCommand(SelectionType, elements, roomHeight);
                }

                skipFirstIdle = false;
            }
        }

        #endregion
    }
}
