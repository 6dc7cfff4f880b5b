using BelviLix.Plugins.Models.AHU;
using System.Collections.Generic;
using System.Windows;

namespace BelviLix.Plugins.Application.Views
{
    /// <summary>
    /// Lists the units about to be installed. ShowDialog returns true only when Install is clicked.
    /// </summary>
    public partial class InstallView : Window
    {
        public InstallView(string title, IEnumerable<PluginAhu> ahus)
        {
            InitializeComponent();
            Title = title;
            listView.ItemsSource = ahus;
        }

        private void InstallButtonClick(object sender, RoutedEventArgs e)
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
