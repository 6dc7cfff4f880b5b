using BelviLix.Plugins.Models.AHU;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media;
using Welvidor.WPFAPI.Converters;

namespace BelviLix.Plugins.Application.Views
{
    /// <summary>
    /// Shows a unit's properties and documents; TypeSelector picks the template of each item.
    /// </summary>
    public partial class AhuDataView : Window
    {
        public AhuDataView(string title, System.Drawing.Image customerLogo, IEnumerable<ModelProperty> items)
        {
            InitializeComponent();
            Title = title;
            listBox.ItemsSource = items;
            CustomerLogo.Source = new ImageToImageSource().Convert(customerLogo, null, null, null) as ImageSource;
        }

        /// <summary>
        /// A PDF document's content is Base64 text: it is written to a temporary file, which is
        /// opened with the program the system has for it.
        /// </summary>
        private void DocumentClick(object sender, RoutedEventArgs e)
        {
            DocumentProperty document = (DocumentProperty)((FrameworkContentElement)sender).DataContext;
            string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            File.WriteAllBytes(fileName, Convert.FromBase64String(document.Content));
            Process.Start(fileName);
        }

        /// <summary>
        /// Any other document's content is its address.
        /// </summary>
        private void HyperlinkClick(object sender, RoutedEventArgs e)
        {
            Process.Start(((DocumentProperty)((FrameworkContentElement)sender).DataContext).Content);
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
