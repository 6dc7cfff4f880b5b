/*
 * Picks the WPF data template for each item in a property list. A document property whose type
 * matches the PDF constant gets the document template, and any other document property gets the
 * hyperlink template. Every other item gets the property template.
 */
using BelviLix.Plugins.Models.AHU;
using System;
using System.Windows.Controls;
using System.Windows;

namespace BelviLix.Plugins.Application
{
    public class TypeSelector : DataTemplateSelector
    {
        public DataTemplate DocumentTemplate { get; set; }
        public DataTemplate HyperlinkTemplate { get; set; }
        public DataTemplate PropertyTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is DocumentProperty)
            {
                // Type is lower-cased before the comparison, so "PDF" and "pdf" pick the same
                // template when the constant is lower case.
                if ((item as DocumentProperty).Type.ToLower() == DocumentProperty.PDF)    // PDF document
                {
                    return this.DocumentTemplate;
                }
                else
                {
                    return this.HyperlinkTemplate;  // Other document
                }
            }

            // Other property type
            return this.PropertyTemplate;
        }
    }
}
