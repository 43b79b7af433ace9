/*
 * Holds one product specification as mutable auto-properties. The example keys it by shopid,
 * num_iid and sku_id, using sku_id shopid and shopid + 1 under the same num_iid.
 */
using System;

namespace Model
{
    /// <summary>
    /// 商品规格
    /// </summary>
    public class Sku
    {
        public long shopid { get; set; }
        public long num_iid { get; set; }
        public long sku_id { get; set; }
        public string outer_id { get; set; }
        public decimal price { get; set; }
        public decimal costPrice { get; set; }
        public long quantity { get; set; }
        public decimal weight { get; set; }
        public string properties_name { get; set; }
        public long Sku_spec_id { get; set; }
        public string Properties { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public string Barcode { get; set; }
    }
}
