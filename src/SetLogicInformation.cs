/*
 * Writes logistics records into the PostList table of a database named by a caller-supplied
 * connection string, keyed by Tid and ShopId. GetShipping replaces rows item by item, each in its
 * own transaction. UpdateLogicImportInfo looks each item up first and passes only those without a
 * row on to GetShipping. UpdateLogicSingleInfo rewrites receiver fields, and DeleteInportLogic
 * removes rows. Per-item failures are logged to the Error table through ErrorRecord and the loop
 * continues. Each method returns a summed count of affected rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Security.Cryptography;
using System.Data.SqlClient;

namespace DAL
{
    public class SetLogicInformation
    {
        /// <summary>
        /// 物流同步，更新订单所需物流信息
        /// </summary>
        public long GetShipping(List<Model.Logistics> list, string connecstring)
        {
            // result adds each item's insert count. With three items where the second fails, it
            // ends at 2.
            long result = 0;
            SqlConnection conn = new SqlConnection(connecstring);
            conn.Open();
            foreach (Model.Logistics obj in list)
            {
                StringBuilder strSql = new StringBuilder();
                // Each item gets its own transaction on the shared connection. A failure rolls
                // back only that item's delete and insert, and earlier items stay committed.
                SqlTransaction transaction = conn.BeginTransaction();
                try
                {
                    //更改databel数据----删除
                    using (SqlCommand delete = new SqlCommand("delete from PostList where Tid=@Tid and ShopId=@ShopId", conn, transaction))
                    {
                        delete.Parameters.AddWithValue("@Tid", obj.tid);
                        delete.Parameters.AddWithValue("@ShopId", obj.shopid);
                        delete.ExecuteNonQuery();
                    }
                    //更改databel数据----插入
                    strSql.Append("insert into PostList(Tid,Order_code,ShopId,PostType,Seller_nick,Buyer_nick,Receiver_name,Receiver_mobile,Receiver_phone,Receiver_state,Receiver_city,Receiver_district,Receiver_address,Type,Freight_payer,Company_name,Out_sid,PostTime,Modified,Weight,Price,PostMemo) values(");
                    strSql.Append("@Tid,@Order_code,@ShopId,@PostType,@Seller_nick,@Buyer_nick,@Receiver_name,@Receiver_mobile,@Receiver_phone,@Receiver_state,@Receiver_city,@Receiver_district,@Receiver_address,@Type,@Freight_payer,@Company_name,@Out_sid,@PostTime,@Modified,@Weight,@Price,@PostMemo)");
                    using (SqlCommand cmd = new SqlCommand(strSql.ToString(), conn, transaction))
                    {
                        cmd.Parameters.AddWithValue("@Tid", obj.tid);
                        // Text turns null into the empty string, so string columns get "" rather
                        // than NULL. Only Out_sid, PostTime and Modified can be stored as NULL.
                        cmd.Parameters.AddWithValue("@Order_code", Text(obj.order_code));
                        cmd.Parameters.AddWithValue("@ShopId", obj.shopid);
                        cmd.Parameters.AddWithValue("@PostType", obj.PostType);
                        cmd.Parameters.AddWithValue("@Seller_nick", Text(obj.seller_nick));
                        cmd.Parameters.AddWithValue("@Buyer_nick", Text(obj.buyer_nick));
                        cmd.Parameters.AddWithValue("@Receiver_name", Text(obj.receiver_name));
                        cmd.Parameters.AddWithValue("@Receiver_mobile", Text(obj.receiver_mobile));
                        cmd.Parameters.AddWithValue("@Receiver_phone", Text(obj.receiver_phone));
                        cmd.Parameters.AddWithValue("@Receiver_state", Text(obj.receiver_state));
                        cmd.Parameters.AddWithValue("@Receiver_city", Text(obj.receiver_city));
                        cmd.Parameters.AddWithValue("@Receiver_district", Text(obj.receiver_district));
                        cmd.Parameters.AddWithValue("@Receiver_address", Text(obj.receiver_address));
                        cmd.Parameters.AddWithValue("@Type", Text(obj.type));
                        cmd.Parameters.AddWithValue("@Freight_payer", Text(obj.freight_payer));
                        cmd.Parameters.AddWithValue("@Company_name", Text(obj.company_name));
                        // A null or empty Out_sid is stored as NULL, unlike the other text fields.
                        if (obj.out_sid == null || obj.out_sid.Equals(""))
                        {
                            cmd.Parameters.AddWithValue("@Out_sid", DBNull.Value);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("@Out_sid", Text(obj.out_sid));
                        }
                        // Only times strictly after the cutoff parsed here are kept. An unset
                        // DateTime, which is DateTime.MinValue, or the cutoff itself becomes NULL.
                        if (obj.posttime.CompareTo(DateTime.Parse("1991-09-09 00:00:00")) > 0)
                        {
                            cmd.Parameters.AddWithValue("@PostTime", obj.posttime);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("@PostTime", DBNull.Value);
                        }
                        // Follows the same cutoff rule as PostTime.
                        if (obj.modified.CompareTo(DateTime.Parse("1991-09-09 00:00:00")) > 0)
                        {
                            cmd.Parameters.AddWithValue("@Modified", obj.modified);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("@Modified", DBNull.Value);
                        }
                        cmd.Parameters.AddWithValue("@Weight", obj.weight);
                        cmd.Parameters.AddWithValue("@Price", obj.price);
                        cmd.Parameters.AddWithValue("@PostMemo", Text(obj.postmemo));
                        result = result + cmd.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
                catch (Exception error)
                {
                    // Rollback also undoes this item's delete, so an existing row survives a
                    // failed replacement.
                    transaction.Rollback();
                    ErrorRecord inputInformation = new ErrorRecord();
                    inputInformation.InsertError(error.Message, strSql.ToString(), System.DateTime.Now);
                }
            }
            conn.Close();
            return result;
        }

        /// <summary>
        /// 进仓门更改物流信息
        /// </summary>
        public long UpdateLogicSingleInfo(List<Model.Logistics> list, long shopid, string tid, string con)
        {
            // Every item updates rows matching the same shopid and tid arguments, not the item's
            // own tid, so with several items the last one's receiver fields remain. result sums
            // affected rows: two items each hitting one row give 2.
            long result = 0;
            SqlConnection conn = new SqlConnection(con);
            conn.Open();
            StringBuilder strSql;
            foreach (Model.Logistics obj in list)
            {
                strSql = new StringBuilder();
                // There is no transaction here. A failing item is logged and skipped, and earlier
                // updates stay.
                try
                {
                    strSql.Append("update PostList set ");
                    strSql.Append("Receiver_name=@Receiver_name,");
                    strSql.Append("Receiver_mobile=@Receiver_mobile,");
                    strSql.Append("Receiver_phone=@Receiver_phone,");
                    strSql.Append("Receiver_state=@Receiver_state,");
                    strSql.Append("Receiver_city=@Receiver_city,");
                    strSql.Append("Receiver_district=@Receiver_district,");
                    strSql.Append("Receiver_address=@Receiver_address ");
                    strSql.Append("where ShopId=" + shopid + " and ");
                    strSql.Append("Tid=@Tid");
                    using (SqlCommand cmd = new SqlCommand(strSql.ToString(), conn))
                    {
                        cmd.Parameters.AddWithValue("@Receiver_name", Text(obj.receiver_name));
                        cmd.Parameters.AddWithValue("@Receiver_mobile", Text(obj.receiver_mobile));
                        cmd.Parameters.AddWithValue("@Receiver_phone", Text(obj.receiver_phone));
                        cmd.Parameters.AddWithValue("@Receiver_state", Text(obj.receiver_state));
                        cmd.Parameters.AddWithValue("@Receiver_city", Text(obj.receiver_city));
                        cmd.Parameters.AddWithValue("@Receiver_district", Text(obj.receiver_district));
                        cmd.Parameters.AddWithValue("@Receiver_address", Text(obj.receiver_address));
                        cmd.Parameters.AddWithValue("@Tid", Text(tid));
                        result = result + cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception error)
                {
                    ErrorRecord inputInformation = new ErrorRecord();
                    inputInformation.InsertError(error.Message, strSql.ToString(), System.DateTime.Now);
                }
            }
            conn.Close();
            return result;
        }

        /// <summary>
        /// 导入之后更正物流单信息
        /// </summary>
        public long UpdateLogicImportInfo(List<Model.Logistics> list, long shopid, string con)
        {
            long result = 0;
            SqlConnection conn = new SqlConnection(con);
            conn.Open();
            // noorderIDlogic collects the items that have no PostList row yet for this shop. Only
            // these are inserted.
            List<Model.Logistics> noorderIDlogic = new List<Model.Logistics>();
            StringBuilder strSql;
            DataSet ds;
            foreach (Model.Logistics obj in list)
            {
                strSql = new StringBuilder();
                try
                {
                    strSql.Append("select top 1 * from PostList ");
                    strSql.Append("where ShopId=" + shopid + " and ");
                    strSql.Append("Tid=" + obj.tid);
                    // The item's tid is placed in the SQL text unquoted. found becomes 1 when a
                    // row comes back, and a null DataSet counts as not found.
                    ds = SQLHelper.Sqlserver.Query(strSql.ToString(), conn);
                    long found = 0;
                    if (ds != null)
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            found = 1;
                        }
                        else
                        {
                            found = 0;
                        }
                    }
                    else
                    {
                        found = 0;
                    }
                    if (found == 0)
                    {
                        noorderIDlogic.Add(obj);
                    }
                }
                catch (Exception error)
                {
                    // An item whose lookup throws is logged and left out of noorderIDlogic, so it
                    // is not inserted.
                    ErrorRecord inputInformation = new ErrorRecord();
                    inputInformation.InsertError(error.Message, strSql.ToString(), System.DateTime.Now);
                }
            }
            if (noorderIDlogic.Count > 0)
            {
                // GetShipping opens its own connection from con and returns the inserted count. If
                // every item already has a row, the result stays 0.
                result = GetShipping(noorderIDlogic, con);
            }
            conn.Close();
            return result;
        }

        /// <summary>
        /// 删除已存在的物流信息-----根据 subTid and shopid
        /// </summary>
        public long DeleteInportLogic(long shopid, long tid, string con)
        {
            long result = 0;
            SqlConnection conn = new SqlConnection(con);
            conn.Open();
            // Removes all rows with this Tid and ShopId. Returns the count from ExecuteSql, or 0
            // when the delete fails and is logged.
            string sql = "delete from PostList where Tid=" + tid + " and ShopId=" + shopid;
            try
            {
                result = SQLHelper.Sqlserver.ExecuteSql(sql, conn);
            }
            catch (Exception error)
            {
                ErrorRecord inputInformation = new ErrorRecord();
                inputInformation.InsertError(error.Message, sql, System.DateTime.Now);
                conn.Close();
            }
            conn.Close();
            return result;
        }

        /// <summary>
        /// Converts any value to its string form for a parameter, so a long 12 becomes "12", and
        /// null becomes the empty string.
        /// </summary>
        private static object Text(object value)
        {
            return value == null ? "" : value.ToString();
        }
    }
}
