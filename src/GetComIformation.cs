/*
 * Writes product records (Commondity) into the GoodsList table: a bulk insert, a
 * reconcile-and-upsert for one shop, a single-row insert, a delete, and a ShortTitle lookup. Each
 * statement is built as SQL text in a StringBuilder. AddParameter adds a matching SqlParameter
 * (@p0, @p1, …) in the same order as the text, and ExecuteSql runs the pair and returns the rows
 * affected. Per-item failures go to ErrorRecord.InsertError with the message and SQL text, and the
 * loop then moves to the next item. The returned totals therefore count only statements that
 * succeeded.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using SQLHelper;
using System.Data.SqlTypes;
using Model;
namespace DAL
{
    public class GetComIformation
    {
        /// <summary>
        /// Inserts every item as a new row on one connection opened here and returns the sum of
        /// affected rows. Is_Syn chooses what goes into Stock: 0 copies num, and any other value
        /// uses the item's Stock.
        /// </summary>
        public long GetList(List<Commondity> list, string con,int Is_Syn)
        {
            long result = 0;
            SqlConnection connection = new SqlConnection(con);
            connection.Open();
            // Declared outside the loop so the catch block can log the text of the statement that
            // failed. It is replaced for each item.
            StringBuilder strSql = new StringBuilder();
            foreach (Commondity Model in list)
            {
                strSql = new StringBuilder();
                // A fresh list per item makes parameter names restart at @p0 for each statement.
                List<SqlParameter> parameters = new List<SqlParameter>();
                try
                {
                    // The 23 columns listed here must match the 23 values appended below, in the
                    // same order.
                    strSql.Append("insert into GoodsList(Num_iid,Outer_id,ShopId,GoodsType,Cid,Seller_cids,Props,Nick,Title,ShortTitle,Pic_url,List_time,Delist_time,Modified,Has_showcase,Price,CostPrice,Num,Stock,Weight,Approve_status,Is_virtual,Goods_status) values(");
                    strSql.Append(AddParameter(parameters, Model.num_iid) + ",");
                    // Null strings are sent as "" so the column gets empty text. Fields passed
                    // without ?? (such as seller_cids) become NULL through AddParameter.
                    strSql.Append(AddParameter(parameters, Model.outer_id ?? "") + ",");
                    strSql.Append(AddParameter(parameters, Model.ShopId) + ",");
                    strSql.Append(AddParameter(parameters, Model.GoodsType) + ",");
                    strSql.Append(AddParameter(parameters, Model.cid) + ",");
                    strSql.Append(AddParameter(parameters, Model.seller_cids) + ",");
                    strSql.Append(AddParameter(parameters, Model.props ?? "") + ",");
                    strSql.Append(AddParameter(parameters, Model.nick ?? "") + ",");
                    //单引号去除
                    Model.title = (Model.title ?? "").Replace("'", "");
                    // The quote-stripped title is also stored back on the caller's item.
                    strSql.Append(AddParameter(parameters, Model.title) + ",");
                    //简称
                    strSql.Append(AddParameter(parameters, Model.ShortTitle ?? "") + ",");
                    strSql.Append(AddParameter(parameters, Model.pic_url ?? "") + ",");
                    // Dates not later than 1999-01-01 00:00 are written as a literal null with no
                    // parameter, so numbering just continues. For example, a default DateTime
                    // (0001-01-01) gives "null," while 2015-03-02 gives "@p11,".
                    if (Model.list_time.CompareTo(Convert.ToDateTime("1999-01-01 00:00:00")) > 0)
                    { strSql.Append(AddParameter(parameters, Model.list_time) + ","); }
                    else
                    { strSql.Append("null,"); }
                    if (Model.delist_time.CompareTo(Convert.ToDateTime("1999-01-01 00:00:00")) > 0)
                    { strSql.Append(AddParameter(parameters, Model.delist_time) + ","); }
                    else
                    { strSql.Append("null,"); }
                    if (Model.modified.CompareTo(Convert.ToDateTime("1999-01-01 00:00:00")) > 0)
                    { strSql.Append(AddParameter(parameters, Model.modified) + ","); }
                    else
                    { strSql.Append("null,"); }
                    strSql.Append(AddParameter(parameters, Convert.ToString(Model.has_showcase)) + ",");
                    strSql.Append(AddParameter(parameters, Model.price) + ",");
                    strSql.Append(AddParameter(parameters, Model.Costprice) + ",");
                    strSql.Append(AddParameter(parameters, Model.num) + ",");
                    // With Is_Syn 0, num is added twice as two separate parameters, for Num and
                    // Stock.
                    if (Is_Syn == 0)
                    {
                        strSql.Append(AddParameter(parameters, Model.num) + ",");
                    }
                    else
                    {
                        strSql.Append(AddParameter(parameters, Model.Stock) + ",");
                    } 
                    strSql.Append(AddParameter(parameters, Model.Weight) + ",");
                    strSql.Append(AddParameter(parameters, Model.approve_status ?? "") + ",");
                    strSql.Append(AddParameter(parameters, Convert.ToString(Model.is_virtual)) + ",");
                    strSql.Append(AddParameter(parameters, Model.Goods_status ?? "") + ")");
                    // ExecuteNonQuery returns the rows affected, so a successful insert adds 1 to
                    // the total.
                    result = result + ExecuteSql(strSql.ToString(), parameters, connection);
                }
                catch (Exception e)
                {
                    ErrorRecord error = new ErrorRecord();
                    error.InsertError(e.Message, strSql.ToString(), System.DateTime.Now);
                }
            }
            connection.Close();
            return result;
        }
        /// <summary>
        /// Makes the shop's GoodsList rows follow the list. It first deletes rows for shopid whose
        /// Num_iid is absent from the list, then updates each item by Num_iid and shopid, inserting
        /// the item when no row matched.
        /// </summary>
        public long UpdateCommonList(List<Commondity> list, long shopid, string statue, string con,int Is_Syn)
        {
            SqlConnection connection = new SqlConnection(con);
            connection.Open();
            try
            {
                // Builds the IN list as text. For num_iid 11 and 22: "(11,22," becomes "(11,22"
                // and then "(11,22)". An empty list leaves only ")", so the delete fails, the
                // error is logged, and the update loop has nothing to run.
                string Num_iid = "(";
                foreach (Commondity ct in list)
                {
                    Num_iid = Num_iid + ct.num_iid + ",";
                }
                Num_iid = Num_iid.Remove(Num_iid.Length - 1);
                Num_iid += ")";
                string strSql1 = "delete from GoodsList where ShopId=" + shopid + " and Num_iid not in" + Num_iid;
                SQLHelper.Sqlserver.ExecuteSql(strSql1, connection);
            }
            catch (Exception e)
            {
                // A failed delete is logged with empty SQL text, and the update pass below still
                // runs.
                ErrorRecord error = new ErrorRecord();
                error.InsertError(e.Message, "", System.DateTime.Now);
            }
            {
                long result = 0;
                foreach (Commondity Model in list)
                {
                    StringBuilder strSql = new StringBuilder();
                    List<SqlParameter> parameters = new List<SqlParameter>();
                    try
                    {
                        // Outer_id, ShopId, GoodsType, CostPrice, Stock and Weight are not part of
                        // this update and keep their stored values.
                        strSql.Append("update GoodsList set ");
                        strSql.Append("Seller_cids=" + AddParameter(parameters, Model.seller_cids) + ",");
                        strSql.Append("Props=" + AddParameter(parameters, Model.props ?? "") + ",");
                        strSql.Append("Cid=" + AddParameter(parameters, Model.cid) + ",");
                        strSql.Append("Nick=" + AddParameter(parameters, Model.nick ?? "") + ",");
                        strSql.Append("Title=" + AddParameter(parameters, Model.title ?? "") + ",");
                        strSql.Append("ShortTitle=" + AddParameter(parameters, Model.ShortTitle ?? "") + ",");
                        strSql.Append("Pic_url=" + AddParameter(parameters, Model.pic_url ?? "") + ",");
                        // The null cutoff here is 1999-09-09, while GetList uses 1999-01-01. A
                        // date between the two is stored on insert but written as NULL on update.
                        if (Model.list_time.CompareTo(Convert.ToDateTime("1999-09-09 00:00:00")) > 0)
                        { strSql.Append("List_time=" + AddParameter(parameters, Model.list_time) + ","); }
                        else
                        { strSql.Append("List_time=null,"); }
                        if (Model.delist_time.CompareTo(Convert.ToDateTime("1999-09-09 00:00:00")) > 0)
                        { strSql.Append("Delist_time=" + AddParameter(parameters, Model.delist_time) + ","); }
                        else
                        { strSql.Append("Delist_time=null,"); }
                        if (Model.modified.CompareTo(Convert.ToDateTime("1999-09-09 00:00:00")) > 0)
                        { strSql.Append("Modified=" + AddParameter(parameters, Model.modified) + ","); }
                        else
                        { strSql.Append("Modified=null,"); }
                        strSql.Append("Has_showcase=" + AddParameter(parameters, Convert.ToString(Model.has_showcase)) + ",");
                        strSql.Append("Price=" + AddParameter(parameters, Model.price) + ",");
                        strSql.Append("Num=" + AddParameter(parameters, Model.num) + ",");
                       
                        strSql.Append("Approve_status=" + AddParameter(parameters, Model.approve_status ?? "") + ",");
                        if (statue.Equals(""))
                        {
                            strSql.Append("Is_virtual=" + AddParameter(parameters, Convert.ToString(Model.is_virtual)) + ",");
                            strSql.Append("Goods_status=" + AddParameter(parameters, Model.Goods_status ?? "") + " ");
                        }
                        else
                        {
                            strSql.Append("Is_virtual=" + AddParameter(parameters, Convert.ToString(Model.is_virtual)) + ",");
                            strSql.Append("Goods_status=" + AddParameter(parameters, Model.Goods_status ?? "") + " ");
                        }
                        strSql.Append("where Num_iid=" + AddParameter(parameters, Model.num_iid) + " and ShopId=" + shopid);
                        long rs = ExecuteSql(strSql.ToString(), parameters, connection);
                        // Zero rows updated means no row exists for this Num_iid and shopid, so
                        // InsertCommon adds one on the same open connection. The total counts rows
                        // that were either updated or inserted.
                        if (rs == 0)
                        {
                            //SQL没有则插入
                            result = result + InsertCommon(Model, connection,Is_Syn);
                        }
                        result = result + rs;
                    }
                    catch (Exception e)
                    {
                        ErrorRecord error = new ErrorRecord();
                        error.InsertError(e.Message, strSql.ToString(), System.DateTime.Now);
                    }
                }
                connection.Close();
                return result;
            }
        }
        /// <summary>
        /// Inserts one item on a connection the caller has already opened and still owns. It
        /// returns the rows affected, or 0 after logging a failure. Its null cutoff for dates is
        /// 1991-01-01.
        /// </summary>
        public long InsertCommon(Commondity com, SqlConnection connection,int Is_Syn)
        {
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> parameters = new List<SqlParameter>();
            long result = 0;
            try
            {
                strSql.Append("insert into GoodsList(Num_iid,Outer_id,ShopId,GoodsType,Cid,Seller_cids,Props,Nick,Title,ShortTitle,Pic_url,List_time,Delist_time,Modified,Has_showcase,Price,CostPrice,Num,Stock,Weight,Approve_status,Is_virtual,Goods_status) values(");
                strSql.Append(AddParameter(parameters, com.num_iid) + ",");
                strSql.Append(AddParameter(parameters, com.outer_id ?? "") + ",");
                strSql.Append(AddParameter(parameters, com.ShopId) + ",");
                strSql.Append(AddParameter(parameters, com.GoodsType) + ",");
                strSql.Append(AddParameter(parameters, com.cid) + ",");
                strSql.Append(AddParameter(parameters, com.seller_cids) + ",");
                strSql.Append(AddParameter(parameters, com.props ?? "") + ",");
                strSql.Append(AddParameter(parameters, com.nick ?? "") + ",");
                // Unlike GetList, the title is stored here without removing quotes.
                strSql.Append(AddParameter(parameters, com.title ?? "") + ",");
                strSql.Append(AddParameter(parameters, com.ShortTitle ?? "") + ",");
                strSql.Append(AddParameter(parameters, com.pic_url ?? "") + ",");
                if (com.list_time.CompareTo(Convert.ToDateTime("1991-01-01 00:00:00")) > 0)
                { strSql.Append(AddParameter(parameters, com.list_time) + ","); }
                else
                { strSql.Append("null,"); }
                if (com.delist_time.CompareTo(Convert.ToDateTime("1991-01-01 00:00:00")) > 0)
                { strSql.Append(AddParameter(parameters, com.delist_time) + ","); }
                else
                { strSql.Append("null,"); }
                if (com.modified.CompareTo(Convert.ToDateTime("1991-01-01 00:00:00")) > 0)
                { strSql.Append(AddParameter(parameters, com.modified) + ","); }
                else
                { strSql.Append("null,"); }                 
                strSql.Append(AddParameter(parameters, Convert.ToString(com.has_showcase)) + ",");
                strSql.Append(AddParameter(parameters, com.price) + ",");
                strSql.Append(AddParameter(parameters, com.Costprice) + ",");
                strSql.Append(AddParameter(parameters, com.num) + ",");
                if (Is_Syn == 0)
                {
                strSql.Append(AddParameter(parameters, com.num) + ",");
                }
                else
                {
                    strSql.Append(AddParameter(parameters, com.Stock) + ",");
                }
               
                strSql.Append(AddParameter(parameters, com.Weight) + ",");
                strSql.Append(AddParameter(parameters, com.approve_status ?? "") + ",");
                strSql.Append(AddParameter(parameters, Convert.ToString(com.is_virtual)) + ",");
                strSql.Append(AddParameter(parameters, com.Goods_status ?? "") + ")");
                result = ExecuteSql(strSql.ToString(), parameters, connection);
            }
            catch (Exception e)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(e.Message, strSql.ToString(), System.DateTime.Now);
                result = 0;
            }
            return result;
        }
        /// <summary>
        /// Deletes by Num_iid alone, so matching rows of any shop are removed. The using
        /// declaration disposes the connection when the method exits, including on the error path.
        /// </summary>
        public long DeleteGoods(string num_iid,string con)
        {
            using SqlConnection connection = new SqlConnection(con);
            connection.Open();
            List<SqlParameter> parameters = new List<SqlParameter>();
            string sql = "delete from GoodsList where Num_iid=" + AddParameter(parameters, num_iid);
            try
            {
                long result = ExecuteSql(sql, parameters, connection);                
                if (connection != null)
                {
                    connection.Close();
                }
                return result;
            }
            catch (Exception e)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(e.Message, sql, System.DateTime.Now);
                return 0;
            }
        }
        /// <summary>
        /// Returns ShortTitle from the first row matching the caller's WHERE text in append. It
        /// returns "" when there are no rows, when the dataset is null, or when the query fails.
        /// With several matches, the result depends on the order the server returns the rows.
        /// </summary>
        public string GetGoodTitile(string con, string append)
        {
            DataSet ds = null;
            string goods_title = "";
            SqlConnection connection = new SqlConnection(con);
            connection.Open();
            string strSql = "select * from GoodsList where " + append;
            try
            {
                ds = SQLHelper.Sqlserver.Query(strSql, connection);
                if (ds == null)
                {
                  goods_title="";
                }
                else
                {
                     if (ds.Tables[0].Rows.Count > 0)
                    {
                        goods_title = ds.Tables[0].Rows[0]["ShortTitle"].ToString();
                    }
                }
            }
            catch (Exception e)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(e.Message, strSql, System.DateTime.Now);
                goods_title = "";
            }
            connection.Close();
            return goods_title;
        }
        private static string AddParameter(List<SqlParameter> parameters, object value)
        {
            string name = "@p" + parameters.Count;
            parameters.Add(new SqlParameter(name, value ?? DBNull.Value));
            return name;
        }
        /// <summary>
        /// Copies the parameters onto a new command and disposes the command afterwards. The
        /// connection must already be open.
        /// </summary>
        private static long ExecuteSql(string sql, List<SqlParameter> parameters, SqlConnection connection)
        {
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters.ToArray());
                return command.ExecuteNonQuery();
            }
        }
    }
}
