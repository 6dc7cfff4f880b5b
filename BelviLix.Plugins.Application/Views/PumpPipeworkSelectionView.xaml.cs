/*
 * Shows a window where the user reviews and edits the flow, total pressure and temperature that a
 * selected pipe supplies for pump sizing, then writes the chosen values back to the view model.
 * The constructor checks the view model, fills the explanatory text and builds a four-column grid
 * in code. In that grid, each pump type has a row that holds either editable text boxes or
 * disabled "-" placeholders, depending on the pipework's system type and circulation flag. Typed
 * values are checked as they change, and OK copies the checked row's values into the view model.
 */
using BelviLix.Plugins.Application.Converters;
using BelviLix.Plugins.Application.Properties;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Converters;
using static BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Pump;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using EWA_SystemType = MagiDefines.EWA_SystemType;

namespace BelviLix.Plugins.Application.Views
{
    /// <summary>
    /// Interaction logic for PumpPipeworkSelectionView.xaml
    /// </summary>
    public partial class PumpPipeworkSelectionView : Window
    {
        /// <summary>
        /// Column indexes used with Grid.SetColumn for every cell the code adds to InputValuesGrid:
        /// pump type, sizing flow, total pressure and temperature.
        /// </summary>
        private const int TitleCol = 0;
        private const int FlowCol = 1;
        private const int PressureCol = 2;
        private const int TemperatureCol = 3;
        // Rows
        private const int TitleRow = 0;
        /// <summary>
        /// Row indexes below the title row, one per pump type. The hot water circulation row sits
        /// between heating/cooling and domestic water, so a domestic hot water pipe with
        /// circulation fills two adjacent rows.
        /// </summary>
        private const int HeatingAndCoolingRow = 1;
        private const int HotWaterCircRow = 2;
        private const int DomesticWaterRow = 3;
        private const int SprinklerRow = 4;

        /// <summary>
        /// The view model becomes the DataContext and is read back through the ViewModel property,
        /// which the rest of the window uses.
        /// </summary>
        public PumpPipeworkSelectionView(ref PumpPipeworkSelectionViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            ViewModel = DataContext as PumpPipeworkSelectionViewModel;

            // Without platform settings or pipework data there is nothing to show, so the window
            // closes and returns before any text or grid content is built, and the cached
            // properties below stay null.
            if (ViewModel?.PlatformSettings == null
                || ViewModel.PumpPipeworkData == null)
            {
                Close();
                return;
            }

            // Cached for SetDataForInputGrid, which reads units from PlatformSettings and values
            // and the system type from PumpPipeworkData.
            PlatformSettings = ViewModel.PlatformSettings;
            PumpPipeworkData = ViewModel.PumpPipeworkData;

            // Texts
            Title = CustomerSpecificData.ApplicationName;
            // The label text is built up as one string, and each appended sentence ends with a
            // newline. The extra prompt to pick the input data appears only when the pipe has hot
            // water circulation, the one case where the user can choose between two rows.
            InfoLabel.Content = $"Selected pipe contains the following sizing flow, total pressure and system temperature data.{Environment.NewLine}";

            if (PumpPipeworkData.HotWaterCirculationSystemType)
            {
                InfoLabel.Content += $"Please select the correct input data for pump selection.{Environment.NewLine}";
            }

            InfoLabel.Content += $"The input data can be modified if necessary and the values given here will be used for pump sizing.{Environment.NewLine}";
            PipeworkDataGroupBox.Header = "Pump type and data selection";

            // Static resources
            Icon = BitmapToImageSource.Convert(Properties.Resources.belvilixLogo);

            // Set data to grid
            SetDataForInputGrid();
        }

        /// <summary>
        /// Holds every text box whose current text failed to parse, keyed by the event sender. OK
        /// is enabled only while this set is empty, and because it is a set, repeated failures from
        /// one box count once.
        /// </summary>
        private readonly HashSet<object> invalidTextBoxes = new HashSet<object>();

        public PlatformSettings PlatformSettings { get; set; }

        public PumpPipeworkSelectionViewModel ViewModel { get; set; }

        public PumpPipeworkData PumpPipeworkData { get; set; }

        /// <summary>
        /// The four radio buttons share the group name PumpSystemSelection, so WPF keeps at most
        /// one of them checked through the UI. They are created disabled, and only the buttons for
        /// rows matching the pipework are enabled.
        /// </summary>
        public RadioButton HeatingCoolingRadioButton { get; set; }

        public RadioButton DomesticWaterRadioButton { get; set; }

        public RadioButton HotWaterCirculationRadioButton { get; set; }

        public RadioButton SprinklerRadioButton { get; set; }

        #region Edittable value fields
        // Edittable value fields
        public TextBox SprinklerPressureTextBox { get; set; }
        /// <summary>
        /// Editable boxes are assigned only for the row or rows that the system type activates. The
        /// others stay null, and their grid cells hold placeholder controls that are not kept in
        /// any property.
        /// </summary>
        public TextBox SprinklerFlowTextBox { get; set; }
        public TextBox DomesticWaterPressureTextBox { get; set; }
        public TextBox DomesticWaterFlowTextBox { get; set; }
        public TextBox HotWaterCirculationPressureTextBox { get; set; }
        public TextBox HotWaterCirculationFlowTextBox { get; set; }
        public TextBox HeatingAndCoolingPressureTextBox { get; set; }
        public TextBox HeatingAndCoolingFlowTextBox { get; set; }

        // Label fields
        public Label HeatingAndCoolingTempLabel { get; set; }
        /// <summary>
        /// Temperature cells are labels, so the shown temperature cannot be edited; OkButtonClick
        /// takes the temperature from PumpPipeworkData instead.
        /// </summary>
        public Label DomesticWaterTempLabel { get; set; }
        public Label HotWaterCirculationTempLabel { get; set; }
        public Label SprinklerTempLabel { get; set; }
        #endregion

        #region Private functions
        /// <summary>
        /// Adds data to data grid.
        /// Idea of adding the data flow, pressure and temp is to use common function to add the 
        /// edittable and none edittable elements depending on the pump system type selected.
        /// </summary>
        private void SetDataForInputGrid()
        {
            // Add titles for each column
            // Pipe type
            Label newLabelName = new Label { Content = "Pump type" };
            // Order of work: header label and the four disabled radio buttons first, then column
            // titles with units, then the values converted to those units, then placeholders for
            // inactive rows, and finally the editable controls for the active row.
            Grid.SetColumn(newLabelName, TitleCol);
            Grid.SetRow(newLabelName, TitleRow);
            InputValuesGrid.Children.Add(newLabelName);

            // Heating and cooling
            HeatingCoolingRadioButton = new RadioButton
            {
                Content = "Heating or cooling pump",
                GroupName = "PumpSystemSelection",
                VerticalAlignment = VerticalAlignment.Center,
                IsEnabled = false
            };
            Grid.SetColumn(HeatingCoolingRadioButton, TitleCol);
            Grid.SetRow(HeatingCoolingRadioButton, HeatingAndCoolingRow);
            InputValuesGrid.Children.Add(HeatingCoolingRadioButton);

            // Hot water circulation
            HotWaterCirculationRadioButton = new RadioButton
            {
                Content = "Hot water circulation pump",
                GroupName = "PumpSystemSelection",
                VerticalAlignment = VerticalAlignment.Center,
                IsEnabled = false
            };
            // Only the circulation and domestic water buttons get Click handlers, because only
            // those two rows can both be built at once and the user must be able to swap which
            // pair of text boxes is enabled.
            HotWaterCirculationRadioButton.Click += HotWaterCirculationRadioButtonClick;
            Grid.SetColumn(HotWaterCirculationRadioButton, TitleCol);
            Grid.SetRow(HotWaterCirculationRadioButton, HotWaterCircRow);
            InputValuesGrid.Children.Add(HotWaterCirculationRadioButton);

            // Domestic water
            string pumpName;
            // The domestic row's caption follows the system type. Any type other than cold or hot
            // water gets the combined caption, including heating and sprinkler, where this row
            // stays inactive.
            switch (PumpPipeworkData.PumpSystemType)
            {
                case EWA_SystemType.TYPE_COLD_WATER:
                    pumpName = "Cold water booster pump";
                    break;

                case EWA_SystemType.TYPE_HOT_WATER:
                    pumpName = "Hot water booster pump";
                    break;

                default:
                    pumpName = "Hot or cold water booster pump";
                    break;
            }

            DomesticWaterRadioButton = new RadioButton
            {
                Content = pumpName,
                GroupName = "PumpSystemSelection",
                VerticalAlignment = VerticalAlignment.Center,
                IsEnabled = false
            };
            DomesticWaterRadioButton.Click += DomesticWaterRadioButtonClick;
            Grid.SetColumn(DomesticWaterRadioButton, TitleCol);
            Grid.SetRow(DomesticWaterRadioButton, DomesticWaterRow);
            InputValuesGrid.Children.Add(DomesticWaterRadioButton);

            // Sprinkler pump
            SprinklerRadioButton = new RadioButton
            {
                Content = "Sprinkler pump",
                GroupName = "PumpSystemSelection",
                VerticalAlignment = VerticalAlignment.Center,
                IsEnabled = false
            };
            Grid.SetColumn(SprinklerRadioButton, TitleCol);
            Grid.SetRow(SprinklerRadioButton, SprinklerRow);
            InputValuesGrid.Children.Add(SprinklerRadioButton);

            // Column titles
            // Flow
            string flowUnit = PlatformSettings.LiquidFlowUnit.Value;
            // Units come from PlatformSettings as strings and appear in the headers. The same
            // strings are passed to UnitConverter below, so the numbers shown are in the header
            // units.
            newLabelName = new Label { Content = $"Sizing flow ({flowUnit})" };
            Grid.SetColumn(newLabelName, FlowCol);
            Grid.SetRow(newLabelName, TitleRow);
            InputValuesGrid.Children.Add(newLabelName);

            // Pressure
            string pressureUnit = PlatformSettings.LiquidPressureUnit.Value;
            newLabelName = new Label { Content = $"Total pressure ({pressureUnit})" };
            Grid.SetColumn(newLabelName, PressureCol);
            Grid.SetRow(newLabelName, TitleRow);
            InputValuesGrid.Children.Add(newLabelName);

            // Temperature
            string tempUnit = string.IsNullOrEmpty(PlatformSettings.LiquidTemperatureUnit.Value) ? "-" : PlatformSettings.LiquidTemperatureUnit.Value;
            // An empty temperature unit shows "-" in the header, and that "-" is also the target
            // unit passed to the temperature conversion below.
            newLabelName = new Label { Content = $"Temperature ({tempUnit})" };
            Grid.SetColumn(newLabelName, TemperatureCol);
            Grid.SetRow(newLabelName, TitleRow);
            InputValuesGrid.Children.Add(newLabelName);

            // Set input values
            float sizingFlow = ViewModel.Platform == PlatformSettings.AutoCad
                                    ? UnitConverter.LitersPerSecondToTargetUnit((float)PumpPipeworkData.Flow, flowUnit)
                                    : (float)PumpPipeworkData.Flow;
            // Only on the AutoCad platform are the stored values treated as litres per second,
            // pascals and degrees Celsius and converted to the display units; on any other
            // platform they are shown as stored. Each double is narrowed to float first.
            float totalPressureDrop = ViewModel.Platform == PlatformSettings.AutoCad
                                            ? UnitConverter.PascalsToTargetUnit((float)PumpPipeworkData.PressureDrop, pressureUnit)
                                            : (float)PumpPipeworkData.PressureDrop;
            // Circulation values are converted the same way but are placed in the grid only when
            // the pipe has hot water circulation.
            float circulationFlow = ViewModel.Platform == PlatformSettings.AutoCad
                                    ? UnitConverter.LitersPerSecondToTargetUnit((float)PumpPipeworkData.CirculationFlow, flowUnit)
                                    : (float)PumpPipeworkData.CirculationFlow;
            float circulationTotalPressureDrop = ViewModel.Platform == PlatformSettings.AutoCad
                                                    ? UnitConverter.PascalsToTargetUnit((float)PumpPipeworkData.CirculationPressureDrop, pressureUnit)
                                                    : (float)PumpPipeworkData.CirculationPressureDrop;
            // On AutoCad this value is already in the chosen temperature unit, despite the Celsius
            // in its name, because it is converted for display.
            float systemTemperatureCelsius = ViewModel.Platform == PlatformSettings.AutoCad
                                                ? UnitConverter.CelsiusToTargetUnit((float)PumpPipeworkData.SupplyTemp, tempUnit)
                                                : (float)PumpPipeworkData.SupplyTemp;
            float circulationSystemTemperatureCelsius = ViewModel.Platform == PlatformSettings.AutoCad
                                                            ? UnitConverter.CelsiusToTargetUnit((float)PumpPipeworkData.CirculationSupplyTemp, tempUnit)
                                                            : (float)PumpPipeworkData.CirculationSupplyTemp;

            // Placeholders are added first for the rows the switch below will not fill, so
            // inactive rows still show "-" in their value columns.
            SetInitialValuesForGridObjects();

            // A system type outside these four cases builds no editable row and checks no radio
            // button, so OkButtonClick then writes nothing to the view model.
            switch (PumpPipeworkData.PumpSystemType)
            {
                case EWA_SystemType.TYPE_HEAT:
                    {
                        // Pipe type
                        HeatingCoolingRadioButton.IsEnabled = true;
                        // The checked state is what OkButtonClick later uses to decide which row's
                        // text boxes to read.
                        HeatingCoolingRadioButton.IsChecked = true;

                        // Flow
                        HeatingAndCoolingFlowTextBox = NewTextBox(sizingFlow);
                        // The handler is attached after NewTextBox has set the initial text, so
                        // the starting value is not validated and OK starts enabled.
                        HeatingAndCoolingFlowTextBox.TextChanged += HeatingAndCoolingFlowTextBoxChanged;
                        Grid.SetColumn(HeatingAndCoolingFlowTextBox, FlowCol);
                        Grid.SetRow(HeatingAndCoolingFlowTextBox, HeatingAndCoolingRow);
                        InputValuesGrid.Children.Add(HeatingAndCoolingFlowTextBox);

                        // Pressure
                        HeatingAndCoolingPressureTextBox = NewTextBox(totalPressureDrop);
                        HeatingAndCoolingPressureTextBox.TextChanged += HeatingAndCoolingPressureTextBoxChanged;
                        Grid.SetColumn(HeatingAndCoolingPressureTextBox, PressureCol);
                        Grid.SetRow(HeatingAndCoolingPressureTextBox, HeatingAndCoolingRow);
                        InputValuesGrid.Children.Add(HeatingAndCoolingPressureTextBox);

                        // Temperature
                        HeatingAndCoolingTempLabel = NewLabel(systemTemperatureCelsius);
                        // NewLabel rounds the temperature to whole degrees for display.
                        Grid.SetColumn(HeatingAndCoolingTempLabel, TemperatureCol);
                        Grid.SetRow(HeatingAndCoolingTempLabel, HeatingAndCoolingRow);
                        InputValuesGrid.Children.Add(HeatingAndCoolingTempLabel);

                        break;
                    }
                // Cold and hot domestic water share one row; the hot water circulation row is
                // added alongside it only when the pipework sets the circulation flag.
                case EWA_SystemType.TYPE_COLD_WATER:
                case EWA_SystemType.TYPE_HOT_WATER:
                    {
                        // Pipe type
                        DomesticWaterRadioButton.IsEnabled = true;
                        DomesticWaterRadioButton.IsChecked = true;

                        // Flow
                        DomesticWaterFlowTextBox = NewTextBox(sizingFlow);
                        DomesticWaterFlowTextBox.TextChanged += DomesticWaterFlowTextBoxChanged;
                        Grid.SetColumn(DomesticWaterFlowTextBox, FlowCol);
                        Grid.SetRow(DomesticWaterFlowTextBox, DomesticWaterRow);
                        InputValuesGrid.Children.Add(DomesticWaterFlowTextBox);

                        // Pressure
                        DomesticWaterPressureTextBox = NewTextBox(totalPressureDrop);
                        DomesticWaterPressureTextBox.TextChanged += DomesticWaterPressureTextBoxChanged;
                        Grid.SetColumn(DomesticWaterPressureTextBox, PressureCol);
                        Grid.SetRow(DomesticWaterPressureTextBox, DomesticWaterRow);
                        InputValuesGrid.Children.Add(DomesticWaterPressureTextBox);

                        // Temperature
                        DomesticWaterTempLabel = NewLabel(systemTemperatureCelsius);
                        Grid.SetColumn(DomesticWaterTempLabel, TemperatureCol);
                        Grid.SetRow(DomesticWaterTempLabel, DomesticWaterRow);
                        InputValuesGrid.Children.Add(DomesticWaterTempLabel);

                        if (PumpPipeworkData.HotWaterCirculationSystemType)
                        {
                            // Pipe type
                            HotWaterCirculationRadioButton.IsEnabled = true;
                            // With circulation, the circulation row is preselected and the
                            // domestic button is explicitly unchecked. Both buttons are enabled,
                            // so the user can switch back to the domestic row.
                            HotWaterCirculationRadioButton.IsChecked = true;
                            DomesticWaterRadioButton.IsChecked = false;

                            // Flow
                            HotWaterCirculationFlowTextBox = NewTextBox(circulationFlow);
                            HotWaterCirculationFlowTextBox.TextChanged += HotWaterCirculationFlowTextBoxChanged;
                            Grid.SetColumn(HotWaterCirculationFlowTextBox, FlowCol);
                            Grid.SetRow(HotWaterCirculationFlowTextBox, HotWaterCircRow);
                            InputValuesGrid.Children.Add(HotWaterCirculationFlowTextBox);

                            // Pressure
                            HotWaterCirculationPressureTextBox = NewTextBox(circulationTotalPressureDrop);
                            HotWaterCirculationPressureTextBox.TextChanged += HotWaterCirculationPressureTextBoxChanged;
                            Grid.SetColumn(HotWaterCirculationPressureTextBox, PressureCol);
                            Grid.SetRow(HotWaterCirculationPressureTextBox, HotWaterCircRow);
                            InputValuesGrid.Children.Add(HotWaterCirculationPressureTextBox);

                            // Temperature
                            HotWaterCirculationTempLabel = NewLabel(circulationSystemTemperatureCelsius);
                            Grid.SetColumn(HotWaterCirculationTempLabel, TemperatureCol);
                            Grid.SetRow(HotWaterCirculationTempLabel, HotWaterCircRow);
                            InputValuesGrid.Children.Add(HotWaterCirculationTempLabel);
                        }

                        // IsChecked is a nullable bool, so both null and value are tested. Without
                        // circulation this takes the domestic branch, whose circulation controls
                        // are still null; the catch there ends it after the domestic controls are
                        // enabled.
                        if (HotWaterCirculationRadioButton.IsChecked != null
                            && HotWaterCirculationRadioButton.IsChecked.Value)
                        {
                            EnableHotWaterCirculationElements();
                        }
                        else
                        {
                            EnableDomesticWaterElements();
                        }

                        break;
                    }
                case EWA_SystemType.TYPE_SPRINKLER:
                    {
                        // Pipe type
                        SprinklerRadioButton.IsEnabled = true;
                        SprinklerRadioButton.IsChecked = true;

                        // Flow
                        SprinklerFlowTextBox = NewTextBox(sizingFlow);
                        SprinklerFlowTextBox.TextChanged += SprinklerFlowTextBoxChanged;
                        Grid.SetColumn(SprinklerFlowTextBox, FlowCol);
                        Grid.SetRow(SprinklerFlowTextBox, SprinklerRow);
                        InputValuesGrid.Children.Add(SprinklerFlowTextBox);

                        // Pressure
                        SprinklerPressureTextBox = NewTextBox(totalPressureDrop);
                        SprinklerPressureTextBox.TextChanged += SprinklerPressureTextBoxChanged;
                        Grid.SetColumn(SprinklerPressureTextBox, PressureCol);
                        Grid.SetRow(SprinklerPressureTextBox, SprinklerRow);
                        InputValuesGrid.Children.Add(SprinklerPressureTextBox);

                        // Temperature
                        SprinklerTempLabel = InitialLabel();
                        // Sprinkler rows carry no temperature, so the cell gets a disabled "-"
                        // placeholder, and OkButtonClick leaves the view model's temperature
                        // untouched for this row.
                        Grid.SetColumn(SprinklerTempLabel, TemperatureCol);
                        Grid.SetRow(SprinklerTempLabel, SprinklerRow);
                        InputValuesGrid.Children.Add(SprinklerTempLabel);

                        break;
                    }
            }
        }

        /// <summary>
        /// Fills the value cells of inactive rows with disabled "-" controls. Each condition is the
        /// reverse of the case in which SetDataForInputGrid builds editable controls for that row.
        /// The exception is the circulation row, whose condition tests only the circulation flag
        /// and not the system type.
        /// </summary>
        private void SetInitialValuesForGridObjects()
        {
            if (PumpPipeworkData.PumpSystemType != EWA_SystemType.TYPE_HEAT)
            {
                // Heating / Cooling
                TextBox newTextBox = InitialTextBox();
                Grid.SetColumn(newTextBox, FlowCol);
                Grid.SetRow(newTextBox, HeatingAndCoolingRow);
                InputValuesGrid.Children.Add(newTextBox);

                newTextBox = InitialTextBox();
                Grid.SetColumn(newTextBox, PressureCol);
                Grid.SetRow(newTextBox, HeatingAndCoolingRow);
                InputValuesGrid.Children.Add(newTextBox);

                Label newLabel = InitialLabel();
                Grid.SetColumn(newLabel, TemperatureCol);
                Grid.SetRow(newLabel, HeatingAndCoolingRow);
                InputValuesGrid.Children.Add(newLabel);
            }

            // DHW
            if (!PumpPipeworkData.HotWaterCirculationSystemType)
            {
                TextBox newTextBox = InitialTextBox();
                Grid.SetColumn(newTextBox, FlowCol);
                Grid.SetRow(newTextBox, HotWaterCircRow);
                InputValuesGrid.Children.Add(newTextBox);

                newTextBox = InitialTextBox();
                Grid.SetColumn(newTextBox, PressureCol);
                Grid.SetRow(newTextBox, HotWaterCircRow);
                InputValuesGrid.Children.Add(newTextBox);

                Label newLabel = InitialLabel();
                Grid.SetColumn(newLabel, TemperatureCol);
                Grid.SetRow(newLabel, HotWaterCircRow);
                InputValuesGrid.Children.Add(newLabel);
            }

            if (PumpPipeworkData.PumpSystemType != EWA_SystemType.TYPE_COLD_WATER
                && PumpPipeworkData.PumpSystemType != EWA_SystemType.TYPE_HOT_WATER)
            {
                // Domestic water
                TextBox newTextBox = InitialTextBox();
                Grid.SetColumn(newTextBox, FlowCol);
                Grid.SetRow(newTextBox, DomesticWaterRow);
                InputValuesGrid.Children.Add(newTextBox);

                newTextBox = InitialTextBox();
                Grid.SetColumn(newTextBox, PressureCol);
                Grid.SetRow(newTextBox, DomesticWaterRow);
                InputValuesGrid.Children.Add(newTextBox);

                Label newLabel = InitialLabel();
                Grid.SetColumn(newLabel, TemperatureCol);
                Grid.SetRow(newLabel, DomesticWaterRow);
                InputValuesGrid.Children.Add(newLabel);
            }

            // Sprinkler
            if (PumpPipeworkData.PumpSystemType != EWA_SystemType.TYPE_SPRINKLER)
            {
                TextBox newTextBox = InitialTextBox();
                Grid.SetColumn(newTextBox, FlowCol);
                Grid.SetRow(newTextBox, SprinklerRow);
                InputValuesGrid.Children.Add(newTextBox);

                newTextBox = InitialTextBox();
                Grid.SetColumn(newTextBox, PressureCol);
                Grid.SetRow(newTextBox, SprinklerRow);
                InputValuesGrid.Children.Add(newTextBox);

                Label newLabel = InitialLabel();
                Grid.SetColumn(newLabel, TemperatureCol);
                Grid.SetRow(newLabel, SprinklerRow);
                InputValuesGrid.Children.Add(newLabel);
            }
        }

        /// <summary>
        /// Placeholder text box for an inactive cell. No TextChanged handler is attached, so its
        /// "-" never reaches validation or the OK state.
        /// </summary>
        private TextBox InitialTextBox()
        {
            return new TextBox
            {
                Text = "-",
                TextAlignment = TextAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                IsEnabled = false
            };
        }

        /// <summary>
        /// Placeholder label matching InitialTextBox, used for inactive temperature cells and for
        /// the sprinkler temperature.
        /// </summary>
        private Label InitialLabel()
        {
            return new Label
            {
                Content = "-",
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                IsEnabled = false
            };
        }

        /// <summary>
        /// Formats with the invariant culture so the decimal separator is a dot, matching the
        /// invariant parsing in the change handlers and OkButtonClick. Example: 12.3456f widens to
        /// about 12.3456001, rounds to 12.346 and shows "12.346".
        /// </summary>
        private TextBox NewTextBox(float value)
        {
            return new TextBox
            {
                Text = RoundValue(value).ToString(CultureInfo.InvariantCulture),
                TextAlignment = TextAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                IsEnabled = true
            };
        }

        /// <summary>
        /// Rounds to a whole number, away from zero at the midpoint: 55.5 shows as 56. The Content
        /// is a double rather than a string, so WPF formats it when it is displayed.
        /// </summary>
        private Label NewLabel(double value)
        {
            return new Label
            {
                Content = RoundValue(value, 0),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                IsEnabled = true
            };
        }

        /// <summary>
        /// MidpointRounding.AwayFromZero replaces the default banker's rounding, so 2.5 with zero
        /// decimals becomes 3, not 2, and 1.0005 with three decimals rounds up when the double
        /// holds the midpoint exactly.
        /// </summary>
        private double RoundValue(double value, int decimals = 3)
        {
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }
        #endregion

        #region Buttons
        /// <summary>
        /// Reads only the row whose radio button is checked. Flow and pressure are taken from the
        /// text as typed, so they are in the display units of the column titles. The temperature is
        /// copied from PumpPipeworkData, not from the shown and possibly converted label.
        /// </summary>
        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            // Each value stays null unless the checked row supplies it. A null value leaves the
            // matching view model property unchanged rather than clearing it.
            double? sizingFlowToSet = null, totalPressureToSet = null, systemTemperatureCelsius = null;

            // Set values to view model
            if (HeatingCoolingRadioButton.IsChecked != null
                && HeatingCoolingRadioButton.IsChecked.Value)
            {
                // NumberStyles.Any also accepts thousands separators, currency symbols and
                // parentheses. Text that still fails to parse leaves the value null.
                if (double.TryParse(HeatingAndCoolingFlowTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out double flow))
                {
                    sizingFlowToSet = flow;
                }

                if (double.TryParse(HeatingAndCoolingPressureTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out double pressure))
                {
                    totalPressureToSet = pressure;
                }

                // Heating and domestic rows report the supply temperature; the circulation row
                // reports the circulation supply temperature.
                systemTemperatureCelsius = PumpPipeworkData.SupplyTemp;
            }

            // The blocks run in order, and a later checked row would overwrite values from an
            // earlier one. The shared group name keeps only one checked through the UI.
            if (HotWaterCirculationRadioButton.IsChecked != null
                && HotWaterCirculationRadioButton.IsChecked.Value)
            {
                if (double.TryParse(HotWaterCirculationFlowTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out double flow))
                {
                    sizingFlowToSet = flow;
                }

                if (double.TryParse(HotWaterCirculationPressureTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out double pressure))
                {
                    totalPressureToSet = pressure;
                }

                systemTemperatureCelsius = PumpPipeworkData.CirculationSupplyTemp;
            }

            if (DomesticWaterRadioButton.IsChecked != null
                && DomesticWaterRadioButton.IsChecked.Value)
            {
                if (double.TryParse(DomesticWaterFlowTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out double flow))
                {
                    sizingFlowToSet = flow;
                }

                if (double.TryParse(DomesticWaterPressureTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out double pressure))
                {
                    totalPressureToSet = pressure;
                }

                systemTemperatureCelsius = PumpPipeworkData.SupplyTemp;
            }

            // The sprinkler block sets no temperature, so ViewModel.Temperature keeps whatever
            // value it already had.
            if (SprinklerRadioButton.IsChecked != null
                && SprinklerRadioButton.IsChecked.Value)
            {
                if (double.TryParse(SprinklerFlowTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out double flow))
                {
                    sizingFlowToSet = flow;
                }

                if (double.TryParse(SprinklerPressureTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out double pressure))
                {
                    totalPressureToSet = pressure;
                }
            }

            // The view model properties are float, so the parsed doubles are narrowed when they
            // are assigned.
            if (sizingFlowToSet.HasValue)
            {
                ViewModel.GivenFlow = (float)sizingFlowToSet.Value;
            }

            if (totalPressureToSet.HasValue)
            {
                ViewModel.GivenPressureDrop = (float)totalPressureToSet.Value;
            }

            if (systemTemperatureCelsius.HasValue)
            {
                ViewModel.Temperature = (float)systemTemperatureCelsius.Value;
            }

            // Setting DialogResult makes ShowDialog return true to the caller; WPF allows this
            // only on a window shown with ShowDialog.
            DialogResult = true;
            Close();
        }
        #endregion

        #region Radio buttons
        /// <summary>
        /// Click fires only from user interaction with the enabled button. The initial selection is
        /// applied directly in SetDataForInputGrid, because setting IsChecked in code does not
        /// raise Click.
        /// </summary>
        private void HotWaterCirculationRadioButtonClick(object sender, RoutedEventArgs e)
        {
            EnableHotWaterCirculationElements();
        }

        /// <summary>
        /// Enables the circulation row's three controls and disables the domestic row's, so only
        /// the row OK will read can be edited. The catch swallows the exception thrown when one of
        /// these controls was never created, and the remaining assignments are then skipped.
        /// </summary>
        private void EnableHotWaterCirculationElements()
        {
            try
            {
                HotWaterCirculationFlowTextBox.IsEnabled = true;
                HotWaterCirculationPressureTextBox.IsEnabled = true;
                HotWaterCirculationTempLabel.IsEnabled = true;
                DomesticWaterFlowTextBox.IsEnabled = false;
                DomesticWaterPressureTextBox.IsEnabled = false;
                DomesticWaterTempLabel.IsEnabled = false;
            }
            catch (Exception)
            {
            }
        }

        private void DomesticWaterRadioButtonClick(object sender, RoutedEventArgs e)
        {
            EnableDomesticWaterElements();
        }

        /// <summary>
        /// Mirror of EnableHotWaterCirculationElements. The domestic controls are set first, so
        /// they are enabled even when the circulation controls are null and the catch ends the
        /// method early.
        /// </summary>
        private void EnableDomesticWaterElements()
        {
            try
            {
                DomesticWaterFlowTextBox.IsEnabled = true;
                DomesticWaterPressureTextBox.IsEnabled = true;
                DomesticWaterTempLabel.IsEnabled = true;
                HotWaterCirculationFlowTextBox.IsEnabled = false;
                HotWaterCirculationPressureTextBox.IsEnabled = false;
                HotWaterCirculationTempLabel.IsEnabled = false;
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Values changed
        private void HeatingAndCoolingFlowTextBoxChanged(object sender, TextChangedEventArgs e)
        {
            // The text is checked with the invariant parse that OkButtonClick uses, and OK stays
            // disabled while any edited box holds an invalid number.
            SetOkButtonState(sender, float.TryParse(HeatingAndCoolingFlowTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out float flow));
        }

        /// <summary>
        /// Every handler follows this pattern: the sender passed on is the box that changed, so
        /// SetOkButtonState tracks each box separately, and the parsed number itself is discarded.
        /// </summary>
        private void HeatingAndCoolingPressureTextBoxChanged(object sender, TextChangedEventArgs e)
        {
            SetOkButtonState(sender, float.TryParse(HeatingAndCoolingPressureTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out float pressure));
        }

        private void DomesticWaterFlowTextBoxChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            SetOkButtonState(sender, float.TryParse(DomesticWaterFlowTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out float flow));
        }

        private void DomesticWaterPressureTextBoxChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            SetOkButtonState(sender, float.TryParse(DomesticWaterPressureTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out float pressure));
        }

        private void HotWaterCirculationFlowTextBoxChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            SetOkButtonState(sender, float.TryParse(HotWaterCirculationFlowTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out float flow));
        }

        private void HotWaterCirculationPressureTextBoxChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            SetOkButtonState(sender, float.TryParse(HotWaterCirculationPressureTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out float pressure));
        }

        private void SprinklerFlowTextBoxChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            SetOkButtonState(sender, float.TryParse(SprinklerFlowTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out float flow));
        }

        private void SprinklerPressureTextBoxChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            SetOkButtonState(sender, float.TryParse(SprinklerPressureTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out float pressure));
        }

        /// <summary>
        /// Recomputes the OK state from the whole set rather than from the current box alone, so
        /// fixing one box does not re-enable OK while another still fails. NumberStyles.Float is
        /// stricter than the NumberStyles.Any parse in OkButtonClick: "1,000" disables OK here,
        /// although OK would read it as 1000.
        /// </summary>
        private void SetOkButtonState(object textBox, bool isValid)
        {
            // Removing first lets a box that has become valid leave the set, and a box that is
            // still invalid is added back. Disabling a box does not raise TextChanged, so an
            // invalid entry in a row the user switched away from still keeps OK disabled.
            invalidTextBoxes.Remove(textBox);
            if (!isValid)
            {
                invalidTextBoxes.Add(textBox);
            }

            // OK is enabled exactly when no tracked box currently holds text that fails the Float
            // parse.
            OkButton.IsEnabled = invalidTextBoxes.Count == 0;
        }
        #endregion
    }
}
