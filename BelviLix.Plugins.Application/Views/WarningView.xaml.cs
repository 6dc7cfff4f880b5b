using System.Windows;

namespace BelviLix.Plugins.Application.Views
{
    /// <summary>
    /// Shows the warning text given as DataContext. UpdateButton is hidden until the caller shows
    /// it; ShowDialog returns true only when it is clicked.
    /// </summary>
    public partial class WarningView : Window
    {
        public WarningView()
        {
            InitializeComponent();
        }

        private void UpdateButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
