/*
 * Writes order line items into the OrdersList table, changes their status, and reads them back.
 * Each method builds its own SqlConnection from the connection string it is given, opens it, and
 * runs one statement per list item on it. Affected-row counts are added into the return value, and
 * a failing item is passed with its SQL text to ErrorRecord so the loop goes on. UpdateOrserList
 * relies on GetTeadeDetail: items whose update matched no row are inserted afterwards on a new
 * connection. Text values are bound as parameters through AddText, while numbers and dates are
 * written straight into the SQL text.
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
    /// Has no fields, so each method call stands alone and one instance can be reused.
    /// </summary>
    public class SetHisChildInformation
    {
        /// <summary>
        /// 订单详细中新增记录
        /// </summary>
        /// <param name="list">订单详细中新增记录</param>
        /// <param name="con">数据库连接字符串</param>
        /// <returns></returns>
        public long GetTeadeDetail(List<TradeDetail> list, string con)
        {
            long ret = 0;
            // One connection serves every command in the loop and is closed only after the loop
            // ends.
            SqlConnection conn = new SqlConnection(con);
            conn.Open();
            foreach (TradeDetail Trade in list)
            {
                // A new builder and command for each item keeps each parameter name, such as
                // @Title, added only once per command, since AddText adds a parameter on every
                // call.
                StringBuilder strSql = new StringBuilder();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    try
                    {
                        // The values appended below must follow the same order as this column
                        // list, which holds 25 columns; adding a column means changing both
                        // places.
                        strSql.Append(@"INSERT INTO OrdersList(Tid,Oid,ShopId,Seller_nick,Created,Num_iid,Sku_id,Outer_iid,Outer_sku_id,Title,Pic_path,Price,CostPrice,Num,Weight,Total_fee,Payment,Discount_fee,Adjust_fee,Sku_properties_name,Refund_id,Item_meal_id,Item_meal_name,Status,Refund_statue) values(");
                        // Tid, Oid and ShopId go into the statement as literal numbers, not as
                        // parameters.
                        strSql.Append(Trade.tid + ",");
                        strSql.Append(Trade.oid + ",");
                        strSql.Append(Trade.shopid + ",");
                        strSql.Append(AddText(cmd, "@Seller_nick", Trade.seller_nick) + ",");
                        // Only a created value strictly after this cutoff is stored, as a quoted
                        // literal in the yyyy-MM-ddTHH:mm:ss pattern of the "s" format; anything
                        // else, including default(DateTime), becomes NULL. This cutoff is earlier
                        // than the one UpdateOrserList tests, so a value between the two is kept
                        // on insert but set to NULL by a later update.
                        if (Trade.created.CompareTo(DateTime.Parse("1991-09-09 00:00:00")) > 0)
                        {
                            strSql.Append("'" + Trade.created.ToString("s") + "',");
                        }
                        else
                        {
                            strSql.Append("null,");
                        }
                        strSql.Append(Trade.num_iid + ",");
                        strSql.Append(Trade.sku_id + ",");
                        strSql.Append(AddText(cmd, "@Outer_iid", Trade.out_iid) + ",");
                        strSql.Append(AddText(cmd, "@Outer_sku_id", Trade.out_sku_id) + ",");
                        // Apostrophes are removed and the result is written back onto the item, so
                        // the caller's object changes; a null title becomes an empty string.
                        Trade.title = (Trade.title ?? "").Replace("'","");
                        strSql.Append(AddText(cmd, "@Title", Trade.title) + ",");
                        strSql.Append(AddText(cmd, "@Pic_path", Trade.pic_path) + ",");
                        strSql.Append(Trade.price + ",");
                        strSql.Append(Trade.CostPrice + ",");
                        strSql.Append(Trade.num + ",");
                        strSql.Append(Trade.weight + ",");
                        strSql.Append(Trade.total_fee + ",");
                        strSql.Append(Trade.payment + ",");
                        strSql.Append(Trade.discount_fee + ",");
                        strSql.Append(Trade.adjust_fee + ",");
                        strSql.Append(AddText(cmd, "@Sku_properties_name", Trade.sku_properties_name) + ",");
                        strSql.Append(Trade.refund_id + ",");
                        strSql.Append(Trade.item_meal_id + ",");
                        strSql.Append(AddText(cmd, "@Item_meal_name", Trade.item_meal_name) + ",");
                        strSql.Append(AddText(cmd, "@Status", Trade.status) + ",");
                        // The last value has no trailing comma, which keeps the value list the
                        // same length as the column list.
                        strSql.Append(AddText(cmd, "@Refund_statue", Trade.refund_status));
                        strSql.Append(")");
                        cmd.CommandText = strSql.ToString();
                        // A successful insert returns 1, so ret counts inserted lines.
                        ret = ret + cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // The error text and the statement built so far are logged, and the loop
                        // moves on, so the result can be smaller than list.Count.
                        ErrorRecord err = new ErrorRecord();
                        err.InsertError(ex.Message,strSql.ToString(), DateTime.Now);
                    }
                }
            }
            conn.Close();
            return ret;
        }

        /// <summary>
        /// 订单详细中更新记录
        /// </summary>
        /// <param name="list">订单详细中更新记录</param>
        /// <param name="con">数据库连接字符串</param>
        /// <returns></returns>
        public long UpdateOrserList(List<TradeDetail> list, string con)
        {
            long ret = 0;
            SqlConnection conn = new SqlConnection(con);
            conn.Open();
            // Collects items whose UPDATE matched no row so they can be inserted after the loop.
            List<TradeDetail> NullList = new List<TradeDetail>();
            foreach (TradeDetail Trade in list)
            {
                StringBuilder strSql = new StringBuilder();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    try
                    {
                        strSql.Append(@"update OrdersList set ");
                        strSql.Append("Seller_nick=" + AddText(cmd, "@Seller_nick", Trade.seller_nick) + ",");
                        // A value before the cutoff becomes NULL; a value exactly equal to it is
                        // stored, because only less-than is tested here.
                        if (Trade.created < DateTime.Parse("1999-09-09 00:00:00"))
                        {
                            strSql.Append("Created=null,");
                        }
                        else
                        {
                            strSql.Append("Created='" + Trade.created.ToString("s") + "',");
                        }
                        strSql.Append("Num_iid=" + Trade.num_iid + ",");
                        strSql.Append("Sku_id=" + Trade.sku_id + ",");
                        strSql.Append("Outer_iid=" + AddText(cmd, "@Outer_iid", Trade.out_iid) + ",");
                        strSql.Append("Outer_sku_id=" + AddText(cmd, "@Outer_sku_id", Trade.out_sku_id) + ",");
                        // Unlike the insert path, the title is bound as given, apostrophes
                        // included.
                        strSql.Append("Title=" + AddText(cmd, "@Title", Trade.title) + ",");
                        strSql.Append("Pic_path=" + AddText(cmd, "@Pic_path", Trade.pic_path) + ",");
                        // CostPrice and Weight are not in the SET list, so an update keeps the
                        // values they got on insert.
                        strSql.Append("Price=" + Trade.price + ",");
                        strSql.Append("Num=" + Trade.num + ",");
                        strSql.Append("Total_fee=" + Trade.total_fee + ",");
                        strSql.Append("Payment=" + Trade.payment + ",");
                        strSql.Append("Discount_fee=" + Trade.discount_fee + ",");
                        strSql.Append("Adjust_fee=" + Trade.adjust_fee + ",");
                        strSql.Append("Sku_properties_name=" + AddText(cmd, "@Sku_properties_name", Trade.sku_properties_name) + ",");
                        strSql.Append("Refund_id=" + Trade.refund_id + ",");
                        strSql.Append("Item_meal_id=" + Trade.item_meal_id + ",");
                        strSql.Append("Item_meal_name=" + AddText(cmd, "@Item_meal_name", Trade.item_meal_name) + ",");
                        strSql.Append("Status=" + AddText(cmd, "@Status", Trade.status) + ",");
                        strSql.Append("Refund_statue=" + AddText(cmd, "@Refund_statue", Trade.refund_status));
                        // Rows are matched by Oid and ShopId together, both written as literal
                        // numbers.
                        strSql.Append(" where Oid=" + Trade.oid + " and ShopId=" + Trade.shopid);
                        long ret_s = 0;
                        cmd.CommandText = strSql.ToString();
                        ret_s = cmd.ExecuteNonQuery();
                        // Zero affected rows means no line exists yet for this Oid and ShopId. A
                        // statement that throws never reaches this check, so failed items are not
                        // queued for insert.
                        if (ret_s == 0)
                        {
                            NullList.Add(Trade);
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
            // Closed before the fallback, which opens its own connection from the same string.
            conn.Close();
            if (NullList.Count > 0)
            {
                // The insert count is discarded: with 3 items of which 2 match, the method returns
                // 2 even though the third is then inserted.
                GetTeadeDetail(NullList, con);
            }
            return ret;
        }
        /// <summary>
        /// 删除错误的订单
        /// </summary>
        /// <param name="list">Tid订单列表</param>
        /// <param name="con">数据库连接字符串</param>
        /// <returns></returns>
        public long DeleteChildTrade(List<TradeDetail> list, string con)
        {
            long ret = 0;
            SqlConnection conn = new SqlConnection(con);
            conn.Open();
            foreach (TradeDetail trade in list)
            {
                // Declared outside the try so the catch can log the statement text.
                string strSql = "";
                try
                {
                    // Removes every OrdersList row for this Oid and ShopId; no other field of the
                    // item is used.
                    strSql = "delete from OrdersList where Oid=" + trade.oid 
                        + " and ShopId=" + trade.shopid;
                    // The shared open connection is passed to Sqlserver.ExecuteSql, and its result
                    // is added to the running total.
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
        /// 获取打印数据
        /// </summary>
        /// <param name="con">数据库连接</param>
        /// <param name="SQL">查询条件</param>
        /// <returns>订单子表对应信息集</returns>
        public DataSet GetPrintChiledInfo(string con,string SQL)
        {
            DataSet ds = null;
            SqlConnection conn = new SqlConnection(con);
            conn.Open();
            // SQL is appended after where exactly as given, so the caller must supply a complete
            // condition.
            string strSql = "select * from OrdersList where " + SQL;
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
            // ds stays null when the query throws, so callers need a null check before reading
            // tables.
            return ds;
        }
        /// <summary>
        /// Sets Status on every OrdersList row of one order, matched by tid and shopid rather than
        /// by Oid. It returns the number of rows changed, or 0 when the update throws; a null
        /// status is stored as an empty string.
        /// </summary>
        public long UpdateDetailStatue(string con,long shopid, long tid,string statue)
        {
            long ret = 0;
            SqlConnection conn = new SqlConnection(con);
            conn.Open();
            string sql = "update OrdersList set Status=@Status where tid=" + tid + " and shopid=" + shopid;
            try
            {
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@Status", statue ?? "");
                    ret = cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                ErrorRecord err = new ErrorRecord();
                err.InsertError(ex.Message, sql, DateTime.Now);
                ret = 0;
            }
            conn.Close();
            return ret;
        }

        /// <summary>
        /// Adds a parameter called name that holds Convert.ToString(value), and returns name so the
        /// caller can splice the placeholder into the SQL text. Convert.ToString turns null into an
        /// empty string, so null text fields are stored as empty strings, not NULL.
        /// </summary>
        private static string AddText(SqlCommand cmd, string name, object value)
        {
            cmd.Parameters.AddWithValue(name, Convert.ToString(value));
            return name;
        }
    }
}
