/*
 * Holds a project selection outcome with its title and information text. The outcome starts as
 * Cancel until ProjectStatus is set.
 */
using Welvidor.WPFAPI.ViewModels;

namespace BelviLix.Plugins.Application.ViewModels
{
    public class ProjectSelectionViewModel : VMBase
    {
        public ProjectSelectionViewModel()
        {
            ProjectStatus = ProjectSelection.Cancel;
        }

        public ProjectSelection ProjectStatus { get; set; }
        public string Title { get; set; }
        public string Information { get; set; }
    }
}
