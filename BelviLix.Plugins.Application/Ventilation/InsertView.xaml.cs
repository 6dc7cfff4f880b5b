/*
 * Drives a small modal dialog for air flow, offset and user code, and shows or hides fields
 * depending on whether the view model reports AutoCAD or Revit. Each text change revalidates its
 * own field into a flag. ButtonOkHandler then combines the flags that matter for the current
 * platform to enable OK. OK, or Enter in any text box while OK is enabled, rounds the numbers,
 * writes them back in invariant form and closes with a true result.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Application.Properties;
using BelviLix.Plugins.Application.Converters;


namespace BelviLix.Plugins.Application.Ventilation
{
    public partial class InsertView : Window
    {
        public InsertView(InsertViewModel viewModel)
        {
            DataContext = viewModel;
            InsertViewModel = viewModel;
            InitializeComponent();
            // Must run after InitializeComponent because it reads and moves named controls.
            InitializeVisibilityAndSize();
            Title = viewModel.DialogTitle;
        }

        private InsertViewModel InsertViewModel { get; }
        private bool AirFlowOk { get; set; }
        private bool OffsetOk { get; set; }
        private bool UserCodeOk { get; set; }

        private void InitializeVisibilityAndSize()
        {
            // One row's height is always removed: the window shrinks by the vertical gap between
            // the user code and offset rows. For example, tops at 90 and 60 take 30 off.
            Height = Height - (UserCodeTextBox.Margin.Top - OffsetTextBox.Margin.Top);

            if (InsertViewModel.AutoCadPlatform)
            {
                OffsetLabel.Visibility = Visibility.Hidden;
                OffsetTextBox.Visibility = Visibility.Hidden;
                OffsetUnitLabel.Visibility = Visibility.Hidden;
                // On AutoCAD the user code row moves up into the hidden offset row's place, which
                // fills the space removed from the height.
                UserCodeLabel.Margin = OffsetLabel.Margin;
                UserCodeTextBox.Margin = OffsetTextBox.Margin;
            }

            if (InsertViewModel.RevitPlatform)
            {
                // On Revit the user code row is simply hidden, and the offset row stays where it
                // is.
                UserCodeLabel.Visibility = Visibility.Hidden;
                UserCodeTextBox.Visibility = Visibility.Hidden;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            ExitDialogWithOk();
        }

        private void AirFlowTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            AirFlowOk = false;

            // TryParse reads the current culture. Zero, negatives and unparsable text all leave
            // the flag false.
            if (decimal.TryParse(AirFlowTextBox.Text, out var airflow))
            {
                if (airflow > 0)
                {
                    AirFlowOk = true;
                }
            }

            ButtonOkHandler();
        }

        private void OffsetTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            OffsetOk = false;

            // Unlike air flow, zero is accepted here; only negative or unparsable text leaves the
            // flag false.
            if (decimal.TryParse(OffsetTextBox.Text, out var offset))
            {
                if (offset >= 0)
                {
                    OffsetOk = true;
                }
            }

            ButtonOkHandler();
        }

        private void UserCodeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            /* Values allowed are 1 to 10 characters of small and capital latin letters, numbers and underscores */
            var regexItem = new Regex("^[a-zA-Z0-9_]+$");
            // The regex already requires at least one character, so the length checks cap the
            // input at 10. For example, AB_12 passes and AB-12 fails.
            if (UserCodeTextBox.Text.Length > 0 && UserCodeTextBox.Text.Length <= 10 && regexItem.IsMatch(UserCodeTextBox.Text))
            {
                UserCodeOk = true;
            }
            else
            {
                UserCodeOk = false;
            }

            ButtonOkHandler();
        }

        private void AirFlowTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBoxKeyDownHandler(e);
        }

        private void OffsetTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBoxKeyDownHandler(e);
        }

        private void UserCodeTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBoxKeyDownHandler(e);
        }

        /// <summary>
        /// If both platform flags were set, the Revit check would decide, since it runs last. If
        /// neither is set, the button keeps its current state.
        /// </summary>
        private void ButtonOkHandler()
        {
            if (InsertViewModel.AutoCadPlatform)
            {
                if (AirFlowOk && UserCodeOk)
                {
                    OkButton.IsEnabled = true;
                }
                else
                {
                    OkButton.IsEnabled = false;
                }
            }

            if (InsertViewModel.RevitPlatform)
            {
                if (AirFlowOk && OffsetOk)
                {
                    OkButton.IsEnabled = true;
                }
                else
                {
                    OkButton.IsEnabled = false;
                }
            }
        }

        private void TextBoxKeyDownHandler(KeyEventArgs e)
        {
            // Checking IsEnabled keeps Enter bound to the same rules the OK button follows.
            if (e.Key == Key.Return && OkButton.IsEnabled)
            {
                ExitDialogWithOk();
            }
        }

        private void ExitDialogWithOk()
        {
            /* Values are rounded and written back with the invariant culture so that
               later calculations always get a dot (.) as decimal separator */
            decimal airflow = decimal.Parse(AirFlowTextBox.Text);
            // Parse reads the current culture, and the value is written back with a dot. For
            // example, 12.34567 becomes 12.3457.
            AirFlowTextBox.Text = Math.Round(airflow, 4).ToString(CultureInfo.InvariantCulture);

            decimal offset = decimal.Parse(OffsetTextBox.Text);
            // Math.Round uses banker's rounding by default, so an offset of 2.25 becomes 2.2 and
            // 2.35 becomes 2.4.
            OffsetTextBox.Text = Math.Round(offset, 1).ToString(CultureInfo.InvariantCulture);

            DialogResult = true;
            Close();
        }
    }
}
