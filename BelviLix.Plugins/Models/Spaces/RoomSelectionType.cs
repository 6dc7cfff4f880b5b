namespace BelviLix.Plugins.Models.Spaces
{
    /// <summary>
    /// NotDefined is declared first, so an unset value reads as NotDefined (0).
    /// </summary>
    public enum RoomSelectionType
    {
        NotDefined,
        DrawRectangularArea,
        DrawPolygonArea,
        MEPSpaceSelection,
        MEPSpacePreSelection,
        // The names the applications and views use for the same selections.
        NoType = NotDefined,
        Rectangle = DrawRectangularArea,
        Contour = DrawPolygonArea,
        DetailLine = DrawPolygonArea,
        Room = MEPSpaceSelection,
        SelectByRoomOrArea = MEPSpaceSelection
    }
}
