/*
 * Holds one shipment record as mutable auto-properties with no checks. The example sets tid and
 * shopid to the same clock-derived id, fills the receiver, company, post time and memo fields, and
 * then reuses the same object after changing receiver_name.
 */
using System;

namespace Model
{
    /// <summary>
    /// 物流信息
    /// </summary>
    public class Logistics
    {
        public long tid { get; set; }
        public string order_code { get; set; }
        public long shopid { get; set; }
        public int PostType { get; set; }
        public string seller_nick { get; set; }
        public string buyer_nick { get; set; }
        public string receiver_name { get; set; }
        public string receiver_mobile { get; set; }
        public string receiver_phone { get; set; }
        public string receiver_state { get; set; }
        public string receiver_city { get; set; }
        public string receiver_district { get; set; }
        public string receiver_address { get; set; }
        public string type { get; set; }
        public string freight_payer { get; set; }
        public string company_name { get; set; }
        public string out_sid { get; set; }
        /// <summary>
        /// posttime and modified are non-nullable, so an unset one holds DateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime posttime { get; set; }
        public DateTime modified { get; set; }
        public decimal weight { get; set; }
        public decimal price { get; set; }
        public string postmemo { get; set; }
        public string buyer_message { get; set; }
        public string seller_memo { get; set; }
    }
}
