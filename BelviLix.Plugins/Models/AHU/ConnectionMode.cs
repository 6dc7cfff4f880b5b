namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// How the sizing tool is opened. The Revit commands ask for Insert and Edit, and the web
    /// connection reads the same requests as NewProject and UpdateProject, so each pair shares one
    /// value.
    /// </summary>
    public enum ConnectionMode
    {
        Insert,
        Edit,
        NewProject = Insert,
        UpdateProject = Edit
    }
}
