/*
 * Writes trade header rows into the TradeList table, updates their receiver and status fields,
 * deletes them, and reads them back. Every method builds its own SqlConnection from the connection
 * string it is given, runs one statement per list item on it, and adds up the affected-row counts.
 * A failing statement is passed with its SQL text to ErrorRecord, and the rest of the list is
 * still processed. UpdateTradeList inserts, through GetTradingList, any trade whose update matched
 * no row. UpdateLogicImportInfo passes the items it did update on to
 * SetLogicInformation.UpdateLogicImportInfo. Text values are bound through AddText, while numbers,
 * ids and dates are written into the SQL text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SQLHelper;
using System.Data;
using System.Data.SqlClient;

using Model;

namespace DAL
{
    /// <summary>
    /// Holds no fields, so an instance can be reused across calls.
    /// </summary>
    public class SetHisMainInformation
    {
        /// <summary>
        /// 交易主表新增记录
        /// </summary>
        /// <param name="list">交易主表新增记录</param>
        /// <param name="con">数据库连接字符串</param>
        /// <returns></returns>
        public long GetTradingList(List<Trade> list, string con)
        {
            long ret = 0;
            SqlConnection conn = new SqlConnection(con);
            // One connection serves the whole list and is closed after the loop.
            conn.Open();
            foreach (Trade Trade in list)
            {
                // A new builder and command for each trade, so each parameter name is added only
                // once to each command.
                StringBuilder strSql = new StringBuilder();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    try
                    {
                        // The INSERT lists 53 columns, and the value appends below must keep
                        // exactly this order.
                        strSql.Append(@"insert into TradeList(Tid,ShopId,OrdersType,Seller_nick,Alipay_no,Buyer_alipay_no,Created,Pay_time,Consign_time,End_time,Modified,Status,Total_fee,Post_fee,Payment,Credit_card_fee,Received_payment,CostPrice,Profits,Post_Payment,Weight,Shipping_type,Has_yfx,Yfx_fee,Buyer_nick,Buyer_message,Buyer_memo,Seller_memo,Receiver_name,Receiver_state,Receiver_city,Receiver_district,Receiver_address,Receiver_mobile,Buyer_area,Trade_from,Discount_fee,Seller_rate,Buyer_rate,Point_fee,Real_point_fee,Seller_flag,Receiver_phone,Num_iid,Yfx_type,Adjust_fee,Buyer_obtain_point_fee,Commission_fee,Seller_can_rate,Company_name,Out_sid,Inventory_is_update,Rate_is_update) values(");
                        // Tid, ShopId and OrdersType are written as literal numbers.
                        strSql.Append(Trade.tid + ",");
                        strSql.Append(Trade.shopid + ",");
                        strSql.Append(Trade.orderstype + ",");
                        strSql.Append(AddText(cmd, "@Seller_nick", Trade.seller_nick) + ",");
                        // An absent or empty Alipay_no is stored as SQL NULL, while other text
                        // fields fall back to an empty string through AddText. Out_sid further
                        // down follows the same rule.
                        if (Trade.alipay_no == null || Trade.alipay_no.Equals(""))
                        {
                            strSql.Append("null,");
                        }
                        else
                        {
                            strSql.Append(AddText(cmd, "@Alipay_no", Trade.alipay_no) + ",");
                        }
                        strSql.Append(AddText(cmd, "@Buyer_alipay_no", Trade.buyer_alipay_no) + ",");
                        // All five timestamps use the same test. A value strictly after the cutoff
                        // is written as a quoted yyyy-MM-ddTHH:mm:ss literal, and anything else,
                        // including default(DateTime), becomes NULL. A value exactly at the cutoff
                        // is NULL here but stored by UpdateTradeList, which tests with less-than.
                        if (Trade.created.CompareTo(DateTime.Parse("1999-09-09 00:00:00")) > 0)
                        {
                            strSql.Append("'" + Trade.created.ToString("s") + "',");
                        }
                        else
                        {
                            strSql.Append("null,");
                        }
                        if (Trade.pay_time.CompareTo(DateTime.Parse("1999-09-09 00:00:00")) > 0)
                        {
                            strSql.Append("'" + Trade.pay_time.ToString("s") + "',");
                        }
                        else
                        {
                            strSql.Append("null,");
                        }
                        if (Trade.consign_time.CompareTo(DateTime.Parse("1999-09-09 00:00:00")) > 0)
                        {
                            strSql.Append("'" + Trade.consign_time.ToString("s") + "',");
                        }
                        else
                        {
                            strSql.Append("null,");
                        }
                        if (Trade.end_time.CompareTo(DateTime.Parse("1999-09-09 00:00:00")) > 0)
                        {
                            strSql.Append("'" + Trade.end_time.ToString("s") + "',");
                        }
                        else
                        {
                            strSql.Append("null,");
                        }
                        if (Trade.modified.CompareTo(DateTime.Parse("1999-09-09 00:00:00")) > 0)
                        {
                            strSql.Append("'" + Trade.modified.ToString("s") + "',");
                        }
                        else
                        {
                            strSql.Append("null,");
                        }
                        // Status is the 12th column, after Tid, ShopId, OrdersType, the three
                        // account fields and the five timestamps.
                        strSql.Append(AddText(cmd, "@Status", Trade.status) + ",");
                        strSql.Append(Trade.total_fee + ",");
                        strSql.Append(Trade.post_fee + ",");
                        strSql.Append(Trade.payment + ",");
                        strSql.Append(Trade.credit_card_fee + ",");
                        strSql.Append(Trade.received_payment + ",");
                        // CostPrice, Profits, Post_Payment and Weight are stored as given; nothing
                        // is calculated here.
                        strSql.Append(Trade.CostPrice + ",");
                        strSql.Append(Trade.Profits + ",");
                        strSql.Append(Trade.post_payment + ",");
                        strSql.Append(Trade.Weight + ",");
                        strSql.Append(AddText(cmd, "@Shipping_type", Trade.shipping_type) + ",");
                        // Has_yfx is stored as whatever string Convert.ToString produces for it.
                        strSql.Append(AddText(cmd, "@Has_yfx", Trade.has_yfx) + ",");
                        strSql.Append(Trade.yfx_fee + ",");
                        strSql.Append(AddText(cmd, "@Buyer_nick", Trade.buyer_nick) + ",");
                        strSql.Append(AddText(cmd, "@Buyer_message", Trade.buyer_message) + ",");
                        strSql.Append(AddText(cmd, "@Buyer_memo", Trade.buyer_memo) + ",");
                        strSql.Append(AddText(cmd, "@Seller_memo", Trade.seller_memo) + ",");
                        strSql.Append(AddText(cmd, "@Receiver_name", Trade.receiver_name) + ",");
                        strSql.Append(AddText(cmd, "@Receiver_state", Trade.receiver_state) + ",");
                        strSql.Append(AddText(cmd, "@Receiver_city", Trade.receiver_city) + ",");
                        strSql.Append(AddText(cmd, "@Receiver_district", Trade.receiver_district) + ",");
                        strSql.Append(AddText(cmd, "@Receiver_address", Trade.receiver_address) + ",");
                        strSql.Append(AddText(cmd, "@Receiver_mobile", Trade.receiver_mobile) + ",");
                        strSql.Append(AddText(cmd, "@Buyer_area", Trade.buyer_area) + ",");
                        strSql.Append(AddText(cmd, "@Trade_from", Trade.trade_from) + ",");
                        strSql.Append(Trade.discount_fee + ",");
                        strSql.Append(AddText(cmd, "@Seller_rate", Trade.seller_rate) + ",");
                        strSql.Append(AddText(cmd, "@Buyer_rate", Trade.buyer_rate) + ",");
                        strSql.Append(Trade.point_fee + ",");
                        strSql.Append(Trade.Real_point_fee + ",");
                        strSql.Append(Trade.Seller_flag + ",");
                        strSql.Append(AddText(cmd, "@Receiver_phone", Trade.Receiver_phone) + ",");
                        strSql.Append(Trade.Num_iid + ",");
                        strSql.Append(AddText(cmd, "@Yfx_type", Trade.Yfx_type) + ",");
                        strSql.Append(Trade.Adjust_fee + ",");
                        strSql.Append(Trade.Buyer_obtain_point_fee + ",");
                        strSql.Append(Trade.Commission_fee + ",");
                        strSql.Append(AddText(cmd, "@Seller_can_rate", Trade.Seller_can_rate) + ",");
                        strSql.Append(AddText(cmd, "@Company_name", Trade.Company_name) + ",");
                        if (Trade.Out_sid == null || Trade.Out_sid.Equals(""))
                        {
                            strSql.Append("NULL,");
                        }
                        else
                        {
                            strSql.Append(AddText(cmd, "@Out_sid", Trade.Out_sid) + ",");
                        }
                        // Inventory_is_update and Rate_is_update always start at 0 for a new row,
                        // and UpdateTradeList never sets them.
                        strSql.Append("0,");

                        strSql.Append("0)");

                        cmd.CommandText = strSql.ToString();
                        // A successful insert returns 1, so ret counts the trades inserted; a
                        // statement that throws adds nothing.
                        ret = ret + cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // The statement built so far is logged with the error, and the next trade
                        // is processed.
                        ErrorRecord err = new ErrorRecord();
                        err.InsertError(ex.Message, strSql.ToString(), DateTime.Now);
                    }
                }
            }

            conn.Close();
            return ret;
        }
        /// <summary>
        /// 交易主表对应物流信息更新
        /// </summary>
        /// <param name="list">交易主表对应物流信息更新</param>
        /// <param name="con">数据库连接字符串</param>
        /// <returns></returns>
        public long UpdateLogicSingleInfo(List<Logistics> list, long shopid, string tid, string con)
        {
            long ret = 0;
            SqlConnection conn = new SqlConnection(con);
            conn.Open();
            foreach (Logistics logistics in list)
            {
                StringBuilder strSql = new StringBuilder();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    try
                    {
                        // Only the seven receiver columns change; no other TradeList column is
                        // touched.
                        strSql.Append(@"update TradeList set ");
                        strSql.Append("Receiver_name=" + AddText(cmd, "@Receiver_name", logistics.receiver_name) + ",");
                        strSql.Append("Receiver_mobile=" + AddText(cmd, "@Receiver_mobile", logistics.receiver_mobile) + ",");
                        strSql.Append("Receiver_phone=" + AddText(cmd, "@Receiver_phone", logistics.receiver_phone) + ",");
                        strSql.Append("Receiver_state=" + AddText(cmd, "@Receiver_state", logistics.receiver_state) + ",");
                        strSql.Append("Receiver_city=" + AddText(cmd, "@Receiver_city", logistics.receiver_city) + ",");
                        strSql.Append("Receiver_district=" + AddText(cmd, "@Receiver_district", logistics.receiver_district) + ",");
                        strSql.Append("Receiver_address=" + AddText(cmd, "@Receiver_address", logistics.receiver_address));
                        // Every item targets the same ShopId and Tid, so with several items each
                        // update overwrites the previous one and the last item's values remain.
                        // Three items matching one row therefore return 3.
                        strSql.Append(" where ShopId=" + shopid + " and ");
                        // The tid argument is bound as a parameter, whereas UpdateLogicImportInfo
                        // writes each item's tid into the text.
                        strSql.Append("Tid=" + AddText(cmd, "@Tid", tid));
                        cmd.CommandText = strSql.ToString();
                        ret = ret + cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        ErrorRecord err = new ErrorRecord();
                        // The error is logged and the next item is still applied.
                        err.InsertError(ex.Message, strSql.ToString(),DateTime.Now);
                    }
                }
            }
            conn.Close();
            return ret;
        }
        
        /// <summary>
        /// 交易主表更新记录
        /// </summary>
        /// <param name="list">交易主表更新记录</param>
        /// <param name="con">数据库连接字符串</param>
        /// <returns></returns>
        public long UpdateTradeList(List<Trade> list, string con)
        {
            long ret = 0;
            SqlConnection conn = new SqlConnection(con);
            conn.Open();
            // Trades whose update matched no row, to be inserted once the loop is done.
            List<Trade> NullList = new List<Trade>();
            foreach (Trade trade in list)
            {
                StringBuilder strSql = new StringBuilder();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    // The statement is built outside the try, so an exception while building it,
                    // such as one from a null trade, propagates to the caller instead of being
                    // logged.
                    strSql.Append(@"update TradeList set ");
                    strSql.Append("Seller_nick=" + AddText(cmd, "@Seller_nick", trade.seller_nick) + ",");
                    // Empty or absent Alipay_no is set to NULL, matching what GetTradingList
                    // stores on insert.
                    if (trade.alipay_no == null || trade.alipay_no.Equals(""))
                    {
                        strSql.Append("Alipay_no=null,");
                    }
                    else
                    {
                        strSql.Append("Alipay_no=" + AddText(cmd, "@Alipay_no", trade.alipay_no) + ",");
                    }
                    strSql.Append("Buyer_alipay_no=" + AddText(cmd, "@Buyer_alipay_no", trade.buyer_alipay_no) + ",");
                    // Less-than is used here: a date before the cutoff becomes NULL, and one equal
                    // to it is stored.
                    if (trade.created < DateTime.Parse("1999-09-09 00:00:00"))
                    {
                        strSql.Append("Created=null,");
                    }
                    else
                    {
                        strSql.Append("Created='" + trade.created.ToString("s") + "',");
                    }
                    if (trade.pay_time < DateTime.Parse("1999-09-09 00:00:00"))
                    {
                        strSql.Append("Pay_time=null,");
                    }
                    else
                    {
                        strSql.Append("Pay_time='" + trade.pay_time.ToString("s") + "',");
                    }
                    if (trade.consign_time < DateTime.Parse("1999-09-09 00:00:00"))
                    {
                        strSql.Append("Consign_time=null,");
                    }
                    else
                    {
                        strSql.Append("Consign_time='" + trade.consign_time.ToString("s") + "',");
                    }
                    if (trade.end_time < DateTime.Parse("1999-09-09 00:00:00"))
                    {
                        strSql.Append("End_time=null,");
                    }
                    else
                    {
                        strSql.Append("End_time='" + trade.end_time.ToString("s") + "',");
                    }
                    if (trade.modified < DateTime.Parse("1999-09-09 00:00:00"))
                    {
                        strSql.Append("Modified=null,");
                    }
                    else
                    {
                        strSql.Append("Modified='" + trade.modified.ToString("s") + "',");
                    }
                    // The SET list leaves out OrdersType, CostPrice, Profits, Post_Payment,
                    // Weight, Company_name, Out_sid and the two update flags, so an update keeps
                    // their inserted values.
                    strSql.Append("Status=" + AddText(cmd, "@Status", trade.status) + ",");
                    strSql.Append("Total_fee=" + trade.total_fee + ",");
                    strSql.Append("Post_fee=" + trade.post_fee + ",");
                    strSql.Append("Payment=" + trade.payment + ",");
                    strSql.Append("Credit_card_fee=" + trade.credit_card_fee + ",");
                    strSql.Append("Received_payment=" + trade.received_payment + ",");
                    strSql.Append("Shipping_type=" + AddText(cmd, "@Shipping_type", trade.shipping_type) + ",");
                    strSql.Append("Has_yfx=" + AddText(cmd, "@Has_yfx", trade.has_yfx) + ",");
                    strSql.Append("Yfx_fee=" + trade.yfx_fee + ",");
                    strSql.Append("Buyer_nick=" + AddText(cmd, "@Buyer_nick", trade.buyer_nick) + ",");
                    strSql.Append("Buyer_message=" + AddText(cmd, "@Buyer_message", trade.buyer_message) + ",");
                    strSql.Append("Buyer_memo=" + AddText(cmd, "@Buyer_memo", trade.buyer_memo) + ",");
                    strSql.Append("Seller_memo=" + AddText(cmd, "@Seller_memo", trade.seller_memo) + ",");
                    strSql.Append("Receiver_name=" + AddText(cmd, "@Receiver_name", trade.receiver_name) + ",");
                    strSql.Append("Receiver_state=" + AddText(cmd, "@Receiver_state", trade.receiver_state) + ",");
                    strSql.Append("Receiver_city=" + AddText(cmd, "@Receiver_city", trade.receiver_city) + ",");
                    strSql.Append("Receiver_district=" + AddText(cmd, "@Receiver_district", trade.receiver_district) + ",");
                    strSql.Append("Receiver_address=" + AddText(cmd, "@Receiver_address", trade.receiver_address) + ",");
                    strSql.Append("Receiver_mobile=" + AddText(cmd, "@Receiver_mobile", trade.receiver_mobile) + ",");
                    strSql.Append("Discount_fee=" + trade.discount_fee + ",");
                    strSql.Append("Buyer_area=" + AddText(cmd, "@Buyer_area", trade.buyer_area) + ",");
                    strSql.Append("Trade_from=" + AddText(cmd, "@Trade_from", trade.trade_from) + ",");
                    strSql.Append("seller_rate=" + AddText(cmd, "@Seller_rate", trade.seller_rate) + ",");
                    strSql.Append("buyer_rate=" + AddText(cmd, "@Buyer_rate", trade.buyer_rate) + ",");
                    strSql.Append("point_fee=" + trade.point_fee + ",");
                    strSql.Append("Real_point_fee=" + trade.Real_point_fee + ",");
                    strSql.Append("Seller_flag=" + trade.Seller_flag + ",");
                    strSql.Append("Receiver_phone=" + AddText(cmd, "@Receiver_phone", trade.Receiver_phone) + ",");
                    strSql.Append("Num_iid=" + trade.Num_iid + ",");
                    strSql.Append("Yfx_type=" + AddText(cmd, "@Yfx_type", trade.Yfx_type) + ",");
                    strSql.Append("Adjust_fee=" + trade.Adjust_fee + ",");
                    strSql.Append("Buyer_obtain_point_fee=" + trade.Buyer_obtain_point_fee + ",");
                    strSql.Append("Commission_fee=" + trade.Commission_fee + ",");
                    strSql.Append("Seller_can_rate=" + AddText(cmd, "@Seller_can_rate", trade.Seller_can_rate));
                    // Rows are matched by Tid and ShopId, both written as literal numbers.
                    strSql.Append(" where Tid=" + trade.tid + " and ShopId=" + trade.shopid);
                    try
                    {
                        long ret_s = 0;
                        cmd.CommandText = strSql.ToString();
                        ret_s = cmd.ExecuteNonQuery();
                        // No matched row sends the trade to the insert fallback; a statement that
                        // throws is logged instead and the trade is not inserted.
                        if (ret_s < 1)
                        {
                            NullList.Add(trade);
                        }
                        ret = ret + ret_s;
                    }
                    catch (Exception ex)
                    {
                        ErrorRecord err = new ErrorRecord();
                        err.InsertError(ex.Message, strSql.ToString(), DateTime.Now);
                    }
                }
            }
            // Closed first, because GetTradingList opens its own connection.
            conn.Close();
            if (NullList.Count > 0)
            {
                // Inserted rows are not added to ret: with 5 trades of which 4 matched, the method
                // returns 4 and inserts the fifth.
                GetTradingList(NullList, con);
            }
            return ret;
        }
        /// <summary>
        /// 交易主表对应物流信息更新
        /// </summary>
        /// <param name="list">交易主表对应物流信息更新</param>
        /// <param name="con">数据库连接字符串</param>
        /// <returns></returns>
        public long UpdateLogicImportInfo(List<Logistics> list, long shopid, string con)
        {
            // Collects items whose update changed at least one row, for the follow-up call after
            // the loop.
            List<Logistics> UpList = new List<Logistics>();
            long ret = 0;
            SqlConnection conn = new SqlConnection(con);
            conn.Open();
            foreach (Logistics logistics in list)
            {
                StringBuilder strSql = new StringBuilder();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    try
                    {
                        strSql.Append(@"update TradeList set ");
                        // Besides the receiver fields, this also overwrites Buyer_message and
                        // Seller_memo.
                        strSql.Append("Buyer_message=" + AddText(cmd, "@Buyer_message", logistics.buyer_message) + ",");
                        strSql.Append("Seller_memo=" + AddText(cmd, "@Seller_memo", logistics.seller_memo) + ",");
                        strSql.Append("Receiver_name=" + AddText(cmd, "@Receiver_name", logistics.receiver_name) + ",");
                        // Apostrophes are removed from the mobile number and a null one becomes
                        // empty; the item itself is left unchanged.
                        strSql.Append("Receiver_mobile=" + AddText(cmd, "@Receiver_mobile", (logistics.receiver_mobile ?? "").Replace("'", "")) + ",");
                        strSql.Append("Receiver_state=" + AddText(cmd, "@Receiver_state", logistics.receiver_state) + ",");
                        strSql.Append("Receiver_city=" + AddText(cmd, "@Receiver_city", logistics.receiver_city) + ",");
                        strSql.Append("Receiver_district=" + AddText(cmd, "@Receiver_district", logistics.receiver_district) + ",");
                        strSql.Append("Receiver_address=" + AddText(cmd, "@Receiver_address", logistics.receiver_address));
                        strSql.Append(" where ShopId=" + shopid + " and ");
                        // Each item's own tid is written into the text, so one call can update
                        // several trades of the same shop.
                        strSql.Append("Tid=" + logistics.tid);
                        cmd.CommandText = strSql.ToString();
                        long ret_s = cmd.ExecuteNonQuery();
                        // Only items that matched an existing trade are passed on; unmatched items
                        // are dropped, with no insert fallback.
                        if (ret_s >= 1)
                        {
                            UpList.Add(logistics);
                        }
                        ret = ret + ret_s;
                    }
                    catch (Exception ex)
                    {
                        ErrorRecord err = new ErrorRecord();
                        err.InsertError(ex.Message, strSql.ToString(), DateTime.Now);
                    }
                }
            }
            if (UpList.Count > 0)
            {
                // This method's own connection is closed only after this call returns.
                SetLogicInformation setlogi = new SetLogicInformation();
                setlogi.UpdateLogicImportInfo(UpList, shopid, con);
            }
            conn.Close();
            return ret;
        }

        /// <summary>
        /// 对应交易主表删除
        /// </summary>
        /// <param name="list">对应交易主表删除</param>
        /// <param name="con">数据库连接字符串</param>
        /// <returns></returns>
        public long DeleteMainTrade(List<Trade> list, string con)
        {
            long ret = 0;
            SqlConnection conn = new SqlConnection(con);
            conn.Open();
            foreach (Trade trade in list)
            {
                string strSql = "";
                try
                {
                    // Deletes only the TradeList row for this Tid and ShopId; OrdersList is not
                    // touched here, and SetHisChildInformation.DeleteChildTrade removes detail
                    // rows by Oid.
                    strSql = "delete from TradeList where Tid=" + trade.tid + 
                                 " and ShopId=" + trade.shopid;
                    // The open connection is passed to Sqlserver.ExecuteSql, and its result is
                    // added to the total.
                    ret = ret + Sqlserver.ExecuteSql(strSql, conn);
                }
                catch (Exception ex)
                {
                    ErrorRecord err = new ErrorRecord();
                    err.InsertError(ex.Message, strSql, DateTime.Now);
                }
            }
            conn.Close();
            return ret;
        }
        /// <summary>
        /// Runs select * from TradeList with the caller's SQL appended after where unchanged. It
        /// returns the DataSet, or null when the query throws, in which case the error is logged.
        /// </summary>
        public DataSet GetPrintInfo(string con, string SQL)
        {
            DataSet ds = null;
            SqlConnection conn = new SqlConnection(con);
            conn.Open();
            string strSql = "select * from TradeList where " + SQL;
            try
            {
                ds = Sqlserver.Query(strSql, conn);
            }
            catch (Exception ex)
            {
                ErrorRecord err = new ErrorRecord();
                err.InsertError(ex.Message, strSql, DateTime.Now);
            }
            conn.Close();
            return ds;
        }
        /// <summary>
        /// Sets Status on the TradeList row for tid and shopid, binding a null status as an empty
        /// string, and returns the affected-row count, or 0 on failure. Only the header changes;
        /// UpdateDetailStatue in SetHisChildInformation does the same for the order's lines.
        /// </summary>
        public long UpdateTradeStatue(string con, long shopid, long tid, string statue)
        {
            long ret = 0;
            SqlConnection conn = new SqlConnection(con);
            conn.Open();
            string sql = "update TradeList set Status=@Status where tid=" + tid + " and shopid=" + shopid;
            try
            {
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@Status", statue ?? "");
                    ret = cmd.ExecuteNonQuery();
                }
            }
            catch(Exception ex)
            {
                ErrorRecord err = new ErrorRecord();
                err.InsertError(ex.Message, sql, DateTime.Now);
                ret = 0;
            }
            conn.Close();
            return ret;
        }

        /// <summary>
        /// Adds a parameter called name holding Convert.ToString(value), and returns name for use
        /// as the placeholder. A null value becomes an empty string, which is why fields that must
        /// be NULL, such as Alipay_no and Out_sid, are checked before this is called.
        /// </summary>
        private static string AddText(SqlCommand cmd, string name, object value)
        {
            cmd.Parameters.AddWithValue(name, Convert.ToString(value));
            return name;
        }
    }
}
