namespace BelviLix.Plugins.Models
{
    /// <summary>
    /// A product's code in one market area; the area "ALL" holds the code used everywhere.
    /// </summary>
    public class ProductCode
    {
        public string Area { get; set; }

        public string Value { get; set; }
    }
}
