namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// Choice made in the project selection dialog
    /// </summary>
    public enum ProjectSelection
    {
        Cancel,
        Create,
        Open
    }
}
