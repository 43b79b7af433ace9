/*
 * Holds one shop's settings as mutable auto-properties, with appkey, app_secret and sessionkey
 * kept as plain strings. The example reads shopid, appkey, sessionkey and ExpiredTime from the
 * instance that GetSingleShopInfo returns.
 */
using System;

namespace Model
{
    /// <summary>
    /// 淘宝店铺信息
    /// </summary>
    public class ShopInfo
    {
        public long shopid { get; set; }
        public long userid { get; set; }
        public string shopname { get; set; }
        public int shopType { get; set; }
        public string appkey { get; set; }
        public string app_secret { get; set; }
        public string sessionkey { get; set; }
        public string ShopUrl { get; set; }
        public int LastLocation { get; set; }
        public int allowauth { get; set; }
        public DateTime AuthorizeTime { get; set; }
        /// <summary>
        /// ExpiredTime is non-nullable, so it cannot express a missing date; an instance built
        /// without setting it holds DateTime.MinValue.
        /// </summary>
        public DateTime ExpiredTime { get; set; }
        public DateTime ServiceStartTime { get; set; }
        public DateTime ServiceEndTime { get; set; }
        public DateTime LastServiceTime { get; set; }
        public int ServiceMeal { get; set; }
        public int ServerId { get; set; }
        public string TBAccount { get; set; }
        public string TBPassword { get; set; }
        public int Is_Syn { get; set; }
        public string TradeConnection { get; set; }
    }
}
