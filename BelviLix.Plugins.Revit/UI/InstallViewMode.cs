namespace BelviLix.Plugins.Revit.UI
{
    /// <summary>
    /// The command the install view is shown for: units sized for an insert, or units read from
    /// an imported XML file.
    /// </summary>
    public enum InstallViewMode
    {
        Insert,
        Import
    }
}
