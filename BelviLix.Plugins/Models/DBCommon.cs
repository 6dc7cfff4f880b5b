using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models
{
    /// <summary>
    /// What every product record and variant has: its ID, its product class and its product codes.
    /// </summary>
    public class DBCommon
    {
        public DBCommon()
        {
            ID = string.Empty;
            Class = string.Empty;
            ProductCodes = new List<ProductCode>();
        }

        public string ID { get; set; }

        /// <summary>
        /// Product class name, e.g. "dSupplyType".
        /// </summary>
        public string Class { get; set; }

        [XmlArrayItem("ProductCode")]
        public List<ProductCode> ProductCodes { get; set; }

        /// <summary>
        /// The code of the area "ALL", or an empty string when there is none.
        /// </summary>
        public string GetProductCodeAll()
        {
            ProductCode code = ProductCodes.Find(c => c.Area == "ALL");
            return code == null ? string.Empty : code.Value;
        }
    }
}
