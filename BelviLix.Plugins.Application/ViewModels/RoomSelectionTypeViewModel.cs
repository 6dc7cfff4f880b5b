/*
 * Builds the list of room selection choices for a platform and keeps the chosen one and a room
 * height level. The constructor adds exactly two choices, chosen by platform name, and copies the
 * default height. SelectedType stays null until it is set.
 */
using BelviLix.Plugins.Models.Spaces;
using System.Collections.Generic;
using BelviLix.Plugins.Application.Properties;

namespace BelviLix.Plugins.Application.ViewModels
{
    public class RoomSelectionTypeViewModel
    {
        public RoomSelectionTypeViewModel(string platform, double defaultHeight)
        {
            RoomSelectionTypes = new List<SelectionType>();

            // This is a case-insensitive substring test, so any name containing "revit" takes this
            // branch. These names get the space and Revit contour options; all others get the
            // rectangle and contour options.
            if (platform.ToLower().Contains("revit"))
            {
                IsAutoCAD = false;
                RoomSelectionTypes.Add(new SelectionType() { Name = Resources.RoomSelTypeSpaceText, SelType = RoomSelectionType.Room });
                RoomSelectionTypes.Add(new SelectionType() { Name = Resources.RoomSelTypeLineRevitText, SelType = RoomSelectionType.Contour });

            }
            else
            {
                IsAutoCAD = true;
                RoomSelectionTypes.Add(new SelectionType() { Name = Resources.RoomSelTypeRectText, SelType = RoomSelectionType.Rectangle });
                RoomSelectionTypes.Add(new SelectionType() { Name = Resources.RoomSelTypeLineText, SelType = RoomSelectionType.Contour });

            }
            RoomHeightLevel = defaultHeight;

        }
        public List<SelectionType> RoomSelectionTypes { get; set; }
        public SelectionType SelectedType { get; set; }
        public double RoomHeightLevel { get; set; }
        public bool IsAutoCAD { get; set; }
    }

    /// <summary>
    /// Pairs a display text from Resources with the room selection kind it stands for.
    /// </summary>
    public class SelectionType
    {
        public string Name { get; set; }
        public RoomSelectionType SelType { get; set; }
    }
}
