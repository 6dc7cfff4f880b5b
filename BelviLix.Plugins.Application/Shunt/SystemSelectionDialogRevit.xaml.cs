using System.Collections.Generic;
using System.Windows;

namespace BelviLix.Plugins.Application.Shunt
{
    /// <summary>
    /// Interaction logic for SystemSelectionDialogRevit.xaml
    /// </summary>
    public partial class SystemSelectionDialogRevit
    {
        #region Constructors

        /// <summary>
        /// Constructor for shunt system selection dialog
        /// </summary>
        /// <param name="applicationName">Name of the application for dialog title</param>
        /// <param name="heatingSystemsSupply">Heating systems for supply piping</param>
        /// <param name="heatingSystemsReturn">Heating systems for return piping</param>
        public SystemSelectionDialogRevit(string applicationName, List<BelviLixProjectSystem> heatingSystemsSupply, List<BelviLixProjectSystem> heatingSystemsReturn)
        {
            // Controls exist only after InitializeComponent, so it must run before the title and
            // combo sources are set.
            InitializeComponent();
            Title = applicationName + " - System selection";
            HeatingSystemsSupplyCombo.ItemsSource = heatingSystemsSupply;
            HeatingSystemsReturnCombo.ItemsSource = heatingSystemsReturn;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Stays null when the dialog is cancelled or the selected item is not a
        /// BelviLixProjectSystem; read it only after ShowDialog returns true.
        /// </summary>
        public string SupplySystemId { get; private set; }
        public string ReturnSystemId { get; private set; }

        #endregion

        #region UI methods

        private void BtnOKClick(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 until the user picks an entry, so OK is refused unless both
            // systems are chosen.
            if (HeatingSystemsSupplyCombo.SelectedIndex >= 0 && HeatingSystemsReturnCombo.SelectedIndex >= 0)
            {
                var supplySystem = HeatingSystemsSupplyCombo.SelectedItem as BelviLixProjectSystem;
                var returnSystem = HeatingSystemsReturnCombo.SelectedItem as BelviLixProjectSystem;

                if (supplySystem != null)
                {
                    SupplySystemId = supplySystem.ID;
                }

                if (returnSystem != null)
                {
                    ReturnSystemId = returnSystem.ID;
                }

                // Setting DialogResult already closes a modal window; Close is still called and
                // ShowDialog then returns true.
                DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show("Please the select the supply and return systems first.", "Systems for the primary circuit");
            }
        }

        private void BtnCancelClick(object sender, RoutedEventArgs e)
        {
            // No DialogResult is set here, so ShowDialog returns false and both ID properties keep
            // their previous values.
            Close();
        }

        #endregion
    }
}
