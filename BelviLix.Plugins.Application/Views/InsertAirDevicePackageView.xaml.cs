/*
 * Code-behind for a modal dialog that edits an air device package through its view model. Insert
 * asks the view model to validate and closes with a true dialog result only if validation passes;
 * otherwise it shows the returned message titled with the application name and version. Cancel
 * closes without setting a result. Numeric text boxes reject non-digit input and fall back to "0"
 * when emptied.
 */
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Models;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace BelviLix.Plugins.Application.Views
{
    /// <summary>
    /// Interaction logic for InsertAirDevicePackageView.xaml
    /// </summary>
    public partial class InsertAirDevicePackageView : Window
    {
        AirDevicePackageViewModel viewModel;
        CustomerData customerData;

        public InsertAirDevicePackageView(AirDevicePackageViewModel viewModel, CustomerData customerData)
        {
            this.DataContext = viewModel;
            this.viewModel = viewModel;
            InitializeComponent();
            this.customerData = customerData;
        }

        private void InsertClick(object sender, RoutedEventArgs e)
        {
            string message = string.Empty;

            // Validate fills message by reference with the text to show when it fails.
            if (this.viewModel.Validate(ref message))
            {
                DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show(message, this.customerData.GetApplicationNameVersion());
            }
        }

        private void NumericValuePreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any typed text containing a non-digit is blocked and the whole box is reset to "0";
            // for example, typing "-" into "25" leaves "0".
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
            if (e.Handled)
                ((TextBox)sender).Text = "0";
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void NumericValueTextChanged(object sender, TextChangedEventArgs e)
        {
            // Writing "0" raises TextChanged again, but the text is then non-empty, so the handler
            // stops there.
            if (((TextBox)sender).Text == string.Empty)
                ((TextBox)sender).Text = "0";
        }
    }
}
