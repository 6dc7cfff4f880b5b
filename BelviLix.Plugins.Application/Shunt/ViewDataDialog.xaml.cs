/*
 * Dialog that shows shunt technical data as count, item and value rows next to the customer logo,
 * and can copy the rows as tab-separated text. The constructor stores and binds the list and hides
 * the count column when no row has a count. The copy handler uses the same test to decide between
 * two and three columns, so the copied text matches what is shown. The logo is converted for WPF
 * with ImageToImageSource.
 */
using BelviLix.Plugins.Models.Shunt;
using Welvidor.WPFAPI.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelviLix.Plugins.Application.Shunt
{
    /// <summary>
    /// Interaction logic for ViewDataDialog.xaml
    /// </summary>
    public partial class ViewDataDialog
    {
        #region Constructors

        /// <summary>
        /// Constructor for shunt view data dialog
        /// </summary>
        /// <param name="applicationName">Name of the application for dialog title</param>
        /// <param name="customerLogo">Customer logo/image</param>
        /// <param name="productInfoList">Collection of product info items</param>
        public ViewDataDialog(string applicationName, System.Drawing.Image customerLogo, List<ProductInfoItem> productInfoList)
        {
            InitializeComponent();
            Title = applicationName + " - Shunt technical data";

            // Product information list
            ProductInfoList = productInfoList;
            
            listView.ItemsSource = ProductInfoList;
            // All returns true for an empty list, so an empty list also hides the column. A null
            // count does not equal string.Empty, so a single null count keeps the column visible,
            // and a null list throws here.
            if (ProductInfoList.All(i => i.Count == string.Empty))
            {
                // Column 0 is taken to be the count column. Setting its width to 0 hides it while
                // keeping it in the view.
                if (listView.View is GridView grid)
                {
                    // Hide the count column when no item has a count
                    grid.Columns[0].Width = 0;
                }
            }

            // Convert logo to image source
            ImageToImageSource imageToImageSource = new ImageToImageSource();
            // The as cast gives null when the converter does not return an ImageSource, so the
            // logo is left blank instead of throwing.
            CustomerLogo.Source = imageToImageSource.Convert(customerLogo, null, null, null) as ImageSource;
        }

        #endregion

        #region Public properties

        public List<ProductInfoItem> ProductInfoList { get; private set; }

        #endregion

        #region UI methods

        private void CloseBtnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CopyToClipboardBtnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Copy to clipboard
                StringBuilder dataSb = new StringBuilder();
                string format;
                // This is the same test as in the constructor, which keeps the copied columns in
                // line with the visible ones.
                if (ProductInfoList.All(i => i.Count == string.Empty))
                {
                    // No counts: item and value only
                    format = "{0}\t{1}\r\n";
                    // A header row comes first. For example, one row ("Flow", "0.5") with an empty
                    // count gives "Item\tValue\r\nFlow\t0.5\r\n".
                    dataSb.AppendFormat(format, "Item", "Value");
                    foreach (var item in ProductInfoList)
                    {
                        dataSb.AppendFormat(format, item.Item, item.Value);
                    }
                }
                else
                {
                    format = "{0}\t{1}\t{2}\r\n";
                    dataSb.AppendFormat(format, "Count", "Item", "Value");
                    foreach (var item in ProductInfoList)
                    {
                        // For example, a row ("2", "Valve", "DN20") adds "2\tValve\tDN20\r\n"
                        // below the header "Count\tItem\tValue".
                        dataSb.AppendFormat(format, item.Count, item.Item, item.Value);
                    }
                }
                // Clipboard.SetText can throw when the clipboard is unavailable. The catch below
                // turns that into a message instead of letting the dialog fail.
                Clipboard.SetText(dataSb.ToString());
                MessageBox.Show("Data copied to clipboard.", "Copy to clipboard", MessageBoxButton.OK, MessageBoxImage.Information);

            }
            catch (Exception exception)
            {
                // The raw exception message is shown, with no extra context.
                MessageBox.Show(exception.Message, "Copy to clipboard", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion
    }
}
