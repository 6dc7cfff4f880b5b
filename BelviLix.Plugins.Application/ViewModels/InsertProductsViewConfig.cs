/*
 * Holds four independent display flags for a product insertion view; nothing here reads or
 * combines them.
 */
namespace BelviLix.Plugins.Application.ViewModels
{
    public class InsertProductsViewConfig
    {
        public bool ShowProductsToDelete { get; set; }
        public bool ShowOperationColumn { get; set; }
        public bool ShowUserCodeColumn { get; set; }
        public bool ShowSymbolSelection { get; set; }
    }
}
