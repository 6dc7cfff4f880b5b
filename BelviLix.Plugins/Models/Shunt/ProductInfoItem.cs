namespace BelviLix.Plugins.Models.Shunt
{
    /// <summary>
    /// One row of a shunt's technical data.
    /// </summary>
    public class ProductInfoItem
    {
        public string Count { get; set; }

        public string Item { get; set; }

        public string Value { get; set; }
    }
}
