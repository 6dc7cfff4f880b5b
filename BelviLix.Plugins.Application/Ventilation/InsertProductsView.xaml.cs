/*
 * Shows a modal dialog that lists the view model's products for insertion and narrows its width
 * for each column group the configuration hides. Insert runs a per-product check that applies only
 * on AutoCAD, and it closes with a true dialog result when every product passes. Cancel closes
 * without setting a result. The set-for-all symbol buttons are enabled from the products' own
 * flags. Any temporary PNG paths kept in the list are deleted once the window has closed,
 * whichever button closed it.
 */
using System;
using System.Collections.Generic;
using BelviLix.Plugins.Application.Converters;
using BelviLix.Plugins.Application.ViewModels;
using System.Windows;
using System.Windows.Controls;
using static BelviLix.Plugins.Models.CustomerData;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Media;

namespace BelviLix.Plugins.Application.Ventilation
{
    /// <summary>
    /// Interaction logic for InsertProductsView.xaml
    /// </summary>
    public partial class InsertProductsView : Window
    {
        Dictionary<int, string> symbolGroups = new Dictionary<int, string>();
        /// <summary>
        /// Paths of temporary PNG files; DeleteTempPngFiles removes them from disk when the
        /// window's Closed event fires.
        /// </summary>
        private List<string> symbolImageTempPaths = new List<string>();

        public InsertProductsView(InsertProductsViewModel viewModel)
        {
            // The data context is set before InitializeComponent so that bindings declared in the
            // XAML resolve against the view model as the controls are built.
            this.DataContext = viewModel;

            InitializeComponent();

            // Named controls exist only after InitializeComponent, so the item source can be
            // assigned only from here on.
            ProductList.ItemsSource = viewModel.ProductModels;
            this.Title = CustomerSpecificData.ApplicationName + " - " + BelviLix.Plugins.Application.Properties.Resources.InsertProductsViewTitleText;

            //set window width less if some colums are not visible
            int colNotVisible = 0;
            // Each hidden column group takes a fixed pixel amount off the designed width. For
            // example, hidden room columns plus a hidden user code column give 220 + 110 = 330.
            if (!viewModel.VisibilityRoomColumns)
                colNotVisible += 220;
            if (!viewModel.VisibilitySupplyBeamColumns)
                colNotVisible += 440;
            if (!viewModel.VisibilityRetSysColumns)
                colNotVisible += 220;
            if (!viewModel.ViewConfig.ShowUserCodeColumn)
                colNotVisible += 110;
            // The operation column's 95 is subtracted only while the room columns are shown; when
            // they are hidden, only their 220 is counted.
            if (viewModel.VisibilityRoomColumns && !viewModel.ViewConfig.ShowOperationColumn)
                colNotVisible += 95;
            if (!viewModel.ViewConfig.ShowSymbolSelection)
                colNotVisible += 230;

            this.Width -= colNotVisible;
            this.Icon = BitmapToImageSource.Convert(BelviLix.Plugins.Application.Properties.Resources.belvilixLogo);

            //enable the set-for-all symbol buttons when some product allows it, hide them if symbol selection is not shown
            if (viewModel.ViewConfig.ShowSymbolSelection)
            {
                // Exists returns false on an empty list, so with no products both buttons stay
                // disabled.
                SymbolForAllButton.IsEnabled = viewModel.ProductModels.Exists((prod =>
                {
                    return prod.SymbolButtonEnabled;
                }));

                SymbolArrowAllButton.IsEnabled = viewModel.ProductModels.Exists((prod =>
                {
                    return prod.ArrowSymbolButtonEnabled;
                }));
            }
            else
            {
                // Hidden rather than Collapsed, so the buttons still keep their layout space.
                SymbolForAllButton.Visibility = System.Windows.Visibility.Hidden;
                SymbolArrowAllButton.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void Insert_Click(object sender, RoutedEventArgs e)
        {
            // A failed check leaves the dialog open; the user has already seen the message for the
            // first failing rule.
            if (!ValidateUserInputs())
                return;

            // Setting DialogResult on a modal window makes ShowDialog return true.
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult stays unset, so ShowDialog returns false. The Closed event still fires,
            // so temp files are deleted here too.
            this.Close();
        }

        private void DeleteTempPngFiles()
        {
            // The try wraps the whole loop, so the first file that cannot be deleted shows its
            // message and the files after it in the list stay on disk.
            try
            {
                foreach (string path in symbolImageTempPaths)
                {
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Walks the products in list order and stops at the first failing rule, showing one
        /// message. The rules run in this order: user code, then system (only when its combo is
        /// enabled), then cooling, then heating. On other platforms, or with no products, it
        /// returns true.
        /// </summary>
        private bool ValidateUserInputs()
        {
            InsertProductsViewModel viewModel = (InsertProductsViewModel)this.DataContext;

            foreach (ProductModel model in viewModel.ProductModels)
            {
                //the ventilation related inputs are mandatory  only when AutoCAD platform is in use 
                if (viewModel.IsAutoCad)
                {
                    if (string.IsNullOrEmpty(model.UserCode))
                    {
                        MessageBox.Show("User code must be set for all products.", CustomerSpecificData.ApplicationName);
                        return false;
                    }

                    if (model.SelectedSystem == null && model.SystemsComboEnabled)
                    {
                        MessageBox.Show("Ventilation system must be selected for all products.", CustomerSpecificData.ApplicationName);
                        return false;
                    }

                    if (model.IsCoolingDevice && (model.SelectedCoolingSystem == null))
                    {
                        MessageBox.Show("Cooling system must be selected for climate beams with cooling function.", CustomerSpecificData.ApplicationName);
                        return false;
                    }

                    if (model.IsHeatingDevice && (model.SelectedHeatingSystem == null))
                    {
                        MessageBox.Show("Heating system must be selected for climate beams with heating function..", CustomerSpecificData.ApplicationName);
                        return false;
                    }
                }
            }

            return true;
        }

        private void SymbolForAllButtonClick(object sender, RoutedEventArgs e)
        {
            SelectSymbolForAll(false);
        }

        private void SelectSymbolForAll(bool arrowSymbol)
        {
        }

        private void SymbolButtonClick(object sender, RoutedEventArgs e)
        {
            OpenSymbolSelectionView(sender, false);
        }

        private void ArrowSymbolButtonClick(object sender, RoutedEventArgs e)
        {
            OpenSymbolSelectionView(sender, true);
        }

        private void OpenSymbolSelectionView(object sender, bool arrowSelection)
        {
        }

        private void SetImageSource(string pngFilePath, Image symbolImage)
        {
            // The file is copied into memory so the FileStream is released when the using block
            // ends, and the PNG can later be deleted. The memory stream is not disposed, because
            // the bitmap reads from it.
            MemoryStream stream = new MemoryStream();

            using (FileStream file = new FileStream(pngFilePath, FileMode.Open, FileAccess.Read))
            {
                file.CopyTo(stream);
                // CopyTo leaves the position at the end of the stream; without this reset the
                // bitmap would find no data to read.
                stream.Position = 0;

                BitmapImage iSource = new BitmapImage();
                iSource.BeginInit();
                iSource.StreamSource = stream;
                iSource.EndInit();
                symbolImage.Source = iSource;
            }
        }

        /// <summary>
        /// Searches depth-first in pre-order. Each matching child is yielded before its own
        /// descendants, and the search continues below a child whether or not that child matched.
        /// </summary>
        private IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                if (child != null && child is T)
                {
                    yield return (T)child;
                }

                foreach (T childOfChild in this.FindVisualChildren<T>(child))
                {
                    yield return childOfChild;
                }
            }
        }

        private void SymbolArrowAllButtonClick(object sender, RoutedEventArgs e)
        {
            SelectSymbolForAll(true);
        }

        private void WindowClosed(object sender, EventArgs e)
        {
            // Closed fires after both Insert and Cancel, so temporary files are removed either
            // way.
            DeleteTempPngFiles();
        }
    }
}
