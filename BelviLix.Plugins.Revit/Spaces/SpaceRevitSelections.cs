/*
 * Gathers Revit elements for space workflows, either by picking MEP spaces or by posting the
 * detail-line drawing command with an updater on new line elements and an idling handler attached.
 * Both methods reset the shared static Elements list and return it.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Revit.Spaces.Updater;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static BelviLix.Plugins.Models.CustomerData;
using Selections = BelviLix.Plugins.Revit.Selections;

namespace BelviLix.Plugins.Revit.Spaces
{
    public static class SpaceRevitSelections
    {
        /// <summary>
        /// Looked up once; both the availability check and the posted command use this id.
        /// </summary>
        private static RevitCommandId revitDetailLineCommand = RevitCommandId.LookupPostableCommandId(PostableCommand.DetailLine);

        /// <summary>
        /// Each selection method replaces this with a new list, so callers holding an earlier list
        /// keep it unchanged.
        /// </summary>
        public static List<Element> Elements { get; set; }

        /// <summary>
        /// Prompt user to select MEP spaces.
        /// </summary>
        /// <param name="uiDoc">UIDocument</param>
        /// <param name="prompt">Prompt text for selection.</param>
        /// <param name="singleOnly">Allow selection ofo one element only...</param>
        /// <returns>Selected elements list</returns>
        public static List<Element> MepSpacesSelection(UIDocument uiDoc, string prompt, bool singleOnly)
        {
            var spaceSelection = new Selections.SpaceSelection(uiDoc);
            Elements = new List<Element>();

            try
            {
                if (singleOnly)
                {
                    Elements.Add(spaceSelection.SelectSingle(CustomerSpecificData.ApplicationName, prompt));
                }
                else
                {
                    // Replaces the list rather than adding to it.
                    Elements = spaceSelection.SelectMultiple(CustomerSpecificData.ApplicationName, prompt);
                }
            }
            catch
            {
                // Any exception, such as a cancelled pick, gives an empty list, because neither
                // Add nor the assignment ran.
                return Elements;
            }

            return Elements;
        }

        /// <summary>
        /// Enable polygon area selection from user.
        /// </summary>
        /// <param name="extCmdData"></param>
        /// <param name="onIdling"></param>
        /// <returns></returns>
        public static List<Element> PolygonAreaSelection(ExternalCommandData extCmdData, EventHandler<IdlingEventArgs> onIdling)
        {
            Elements = new List<Element>();

            // If the command cannot be posted, nothing is registered or subscribed and an empty
            // list is returned.
            if (extCmdData.Application.CanPostCommand(revitDetailLineCommand))
            {
                var updater = new CustomUpdater(extCmdData.Application.ActiveAddInId);
                UpdaterRegistry.RegisterUpdater(updater);
                var categoryFilter = new ElementCategoryFilter(BuiltInCategory.OST_Lines);
                // Fires the updater on additions in the Lines category, which includes the detail
                // lines the posted command draws.
                UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), categoryFilter, Element.GetChangeTypeElementAddition());

                // Subscribed before posting, so the handler is attached before the drawing command
                // runs.
                extCmdData.Application.Idling += onIdling;
                extCmdData.Application.PostCommand(revitDetailLineCommand);
            }

            // Posting only queues the command, so this list is still empty when returned.
            return Elements;
        }
    }
}
