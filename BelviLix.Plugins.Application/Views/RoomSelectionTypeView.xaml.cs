using BelviLix.Plugins.Application.ViewModels;
using System.Windows;

namespace BelviLix.Plugins.Application.Views
{
    /// <summary>
    /// Lets the user choose how a room is selected and, on AutoCAD, the room height. The choices
    /// are written to the view model.
    /// </summary>
    public partial class RoomSelectionTypeView : Window
    {
        public RoomSelectionTypeView(RoomSelectionTypeViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;

            Title = Properties.Resources.RoomSelTypeLabel;
            SelectionTypeLabel.Content = Properties.Resources.RoomSelTypeLabel;
            HeightLevelLabel.Content = Properties.Resources.HeightLevelMmText;
            CancelButton.Content = Properties.Resources.CancelButtonText;
        }

        /// <summary>
        /// The dialog stays open until a selection type is chosen.
        /// </summary>
        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            if ((DataContext as RoomSelectionTypeViewModel).SelectedType == null)
            {
                return;
            }
            DialogResult = true;
            Close();
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
