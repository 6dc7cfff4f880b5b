/*
 * Code-behind for a dialog offering two choices, creating or opening a project. Each button writes
 * its choice into the view model's ProjectStatus and closes with a true dialog result, so the
 * caller reads the choice from the view model after the dialog returns.
 */
using BelviLix.Plugins.Application.ViewModels;
using System.Windows;

namespace BelviLix.Plugins.Application.Views
{
    /// <summary>
    /// Interaction logic for ProjectSelectionView.xaml
    /// </summary>
    public partial class ProjectSelectionView : Window
    {
        public ProjectSelectionView(ProjectSelectionViewModel viewmodel)
        {
            InitializeComponent();
            this.DataContext = viewmodel;
        }

        private void CreateProject_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as ProjectSelectionViewModel).ProjectStatus = ProjectSelection.Create;
            DialogResult = true;
            Close();
        }        

        /// <summary>
        /// Same steps as creating, differing only in the stored choice.
        /// </summary>
        private void OpenProject_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as ProjectSelectionViewModel).ProjectStatus = ProjectSelection.Open;
            DialogResult = true;
            Close();
        }            
    }
}
