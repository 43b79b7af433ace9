/*
 * Holds one order header as mutable auto-properties with no checks and no derived values. The fee,
 * payment, cost and profit fields are independent, so nothing here keeps Profits in line with
 * payment and CostPrice, or total_fee in line with the detail lines; whoever fills the object sets
 * each one. The example sets total_fee and payment to 19.8, which equals price 9.9 times num 2 of
 * its TradeDetail, though nothing links them.
 */
using System;

namespace Model
{
    /// <summary>
    /// 交易主表
    /// </summary>
    public class Trade
    {
        /// <summary>
        /// In the example tid equals shopid, and the later query and delete calls name the order by
        /// that value.
        /// </summary>
        public long tid { get; set; }
        public long shopid { get; set; }
        public int orderstype { get; set; }
        public string seller_nick { get; set; }
        public string alipay_no { get; set; }
        public string buyer_alipay_no { get; set; }
        /// <summary>
        /// created, pay_time, consign_time, end_time and modified are non-nullable, so an order not
        /// yet paid or sent still carries a date, DateTime.MinValue when unset.
        /// </summary>
        public DateTime created { get; set; }
        public DateTime pay_time { get; set; }
        public DateTime consign_time { get; set; }
        public DateTime end_time { get; set; }
        public DateTime modified { get; set; }
        /// <summary>
        /// status is free text. The example starts it at WAIT_SELLER_SEND_GOODS and passes
        /// WAIT_BUYER_CONFIRM_GOODS to UpdateTradeStatue.
        /// </summary>
        public string status { get; set; }
        public decimal total_fee { get; set; }
        public decimal post_fee { get; set; }
        public decimal payment { get; set; }
        public decimal credit_card_fee { get; set; }
        public decimal received_payment { get; set; }
        public decimal CostPrice { get; set; }
        public decimal Profits { get; set; }
        public decimal post_payment { get; set; }
        public decimal Weight { get; set; }
        public string shipping_type { get; set; }
        public string has_yfx { get; set; }
        public decimal yfx_fee { get; set; }
        public string buyer_nick { get; set; }
        public string buyer_message { get; set; }
        public string buyer_memo { get; set; }
        public string seller_memo { get; set; }
        public string receiver_name { get; set; }
        public string receiver_state { get; set; }
        public string receiver_city { get; set; }
        public string receiver_district { get; set; }
        public string receiver_address { get; set; }
        public string receiver_mobile { get; set; }
        public string buyer_area { get; set; }
        public string trade_from { get; set; }
        public decimal discount_fee { get; set; }
        public string seller_rate { get; set; }
        public string buyer_rate { get; set; }
        public long point_fee { get; set; }
        public long Real_point_fee { get; set; }
        public long Seller_flag { get; set; }
        public string Receiver_phone { get; set; }
        /// <summary>
        /// Num_iid on the header is a single long, separate from the num_iid that each TradeDetail
        /// line carries.
        /// </summary>
        public long Num_iid { get; set; }
        public string Yfx_type { get; set; }
        public decimal Adjust_fee { get; set; }
        public long Buyer_obtain_point_fee { get; set; }
        public decimal Commission_fee { get; set; }
        public string Seller_can_rate { get; set; }
        public string Company_name { get; set; }
        public string Out_sid { get; set; }
    }
}
