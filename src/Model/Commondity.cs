/*
 * Holds one goods item as mutable auto-properties with no checks. The example fills num_iid,
 * ShopId, title, ShortTitle, price, num, Stock and modified and leaves the rest at their defaults.
 */
using System;

namespace Model
{
    /// <summary>
    /// 商品
    /// </summary>
    public class Commondity
    {
        public long num_iid { get; set; }
        public string outer_id { get; set; }
        public long ShopId { get; set; }
        public int GoodsType { get; set; }
        public long cid { get; set; }
        public string seller_cids { get; set; }
        public string props { get; set; }
        public string nick { get; set; }
        public string title { get; set; }
        public string ShortTitle { get; set; }
        public string pic_url { get; set; }
        /// <summary>
        /// The DateTime, decimal, long and bool fields are never null: left unset, a DateTime holds
        /// DateTime.MinValue (0001-01-01), numbers hold zero and strings stay null.
        /// </summary>
        public DateTime list_time { get; set; }
        public DateTime delist_time { get; set; }
        public DateTime modified { get; set; }
        public bool has_showcase { get; set; }
        public decimal price { get; set; }
        public decimal Costprice { get; set; }
        public long num { get; set; }
        public long Stock { get; set; }
        public decimal Weight { get; set; }
        public string approve_status { get; set; }
        public bool is_virtual { get; set; }
        public string Goods_status { get; set; }
    }
}
