/*
 * Holds one order line as mutable auto-properties. In the example tid holds the same value as its
 * Trade's tid, and oid, shopid and num_iid take that value too, with price 9.9 and num 2, later 3.
 */
using System;

namespace Model
{
    /// <summary>
    /// 交易子表（订单详细）
    /// </summary>
    public class TradeDetail
    {
        public long tid { get; set; }
        public long oid { get; set; }
        public long shopid { get; set; }
        public string seller_nick { get; set; }
        public DateTime created { get; set; }
        public long num_iid { get; set; }
        public long sku_id { get; set; }
        public string out_iid { get; set; }
        public string out_sku_id { get; set; }
        public string title { get; set; }
        public string pic_path { get; set; }
        public decimal price { get; set; }
        public decimal CostPrice { get; set; }
        public long num { get; set; }
        public decimal weight { get; set; }
        /// <summary>
        /// total_fee, payment, discount_fee and adjust_fee are stored as given. Nothing here
        /// computes them from price and num, so raising num to 3 leaves them unchanged rather than
        /// 29.7.
        /// </summary>
        public decimal total_fee { get; set; }
        public decimal payment { get; set; }
        public decimal discount_fee { get; set; }
        public decimal adjust_fee { get; set; }
        public string sku_properties_name { get; set; }
        public long refund_id { get; set; }
        public long item_meal_id { get; set; }
        public string item_meal_name { get; set; }
        public string status { get; set; }
        public string refund_status { get; set; }
    }
}
