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
        MEPSpacePreSelection
    }
}
