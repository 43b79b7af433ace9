/*
 * Reads and deletes TradeList, OrdersList and PostList rows for one shop, using a connection the
 * caller supplies and keeps. Each method picks its WHERE clause from which keys are empty strings:
 * an empty Tid covers the whole shop, and a given Tid (plus Oid for order lines) narrows the rows.
 * Tid and Oid are passed as parameters, while shopid is formatted into the text. Failures are
 * logged with the SQL text; queries then return null and deletes return 0.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using SQLHelper;
using System.Data.SqlTypes;
using Model;

namespace DAL
{
    public class QueryInformaotion
    {
        /// <summary>
        /// Oid is checked only when Tid is non-empty. Tid "" with Oid "5" still returns every
        /// OrdersList row of the shop.
        /// </summary>
        public DataSet QueryTradeDetail(string Tid, string Oid, long shopid, SqlConnection connection)
        {
            string strsql = "";
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (Tid == "")
            {
                strsql = string.Format("select * from OrdersList where ShopId={0}", shopid);
            }
            else if (Oid == "")
            {
                // For example, Tid "123" with Oid "" and shopid 7 produces "select * from
                // OrdersList where Tid=@p0 and ShopId=7".
                strsql = string.Format("select * from OrdersList where Tid={0} and ShopId={1}", AddParameter(parameters, Tid), shopid);
            }
            else
            {
                strsql = string.Format("select * from OrdersList where Tid={0} and Oid={1} and ShopId={2}", AddParameter(parameters, Tid), AddParameter(parameters, Oid), shopid);
            }
            try
            {
                return Query(strsql, parameters, connection);
            }
            catch (Exception e)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(e.Message, strsql, System.DateTime.Now);
                return null;
            }
        }
        public DataSet QueryTrade(string Tid, long shopid, SqlConnection connection)
        {
            string strsql = "";
            List<SqlParameter> parameters = new List<SqlParameter>();
            // This uses Equals, so a null Tid throws before the try block and the exception
            // reaches the caller.
            if (Tid.Equals(""))
            {
                strsql = string.Format("select * from TradeList where ShopId={0}", shopid);
            }
            else
            {
                strsql = string.Format("select * from TradeList where Tid={0} and ShopId={1}", AddParameter(parameters, Tid), shopid);
            }
            try
            {
                return Query(strsql, parameters, connection);
            }
            catch (Exception e)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(e.Message, strsql, System.DateTime.Now);
                return null;
            }
        }
        /// <summary>
        /// An empty Tid deletes every TradeList row of the shop. The return value is the number of
        /// rows removed.
        /// </summary>
        public long DeleteTrade(string Tid, long shopid, SqlConnection connection)
        {
            string strsql = "";
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (Tid == "")
            {
                strsql = string.Format("delete from TradeList where ShopId={0}", shopid);
            }
            else
            {
                strsql = string.Format("delete from TradeList where Tid={0} and ShopId={1}", AddParameter(parameters, Tid),  shopid);
            }
            try
            {
                return ExecuteSql(strsql, parameters, connection);
            }
            catch (Exception e)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(e.Message, strsql, System.DateTime.Now);
                return 0;
            }
        }
        /// <summary>
        /// Follows the same key rules as QueryTradeDetail, but removes the matching OrdersList rows
        /// and returns the count.
        /// </summary>
        public long DeleteTradedetail(string Tid, string Oid, long shopid, SqlConnection connection)
        {
            string strsql = "";
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (Tid == "")
            {
                strsql = string.Format("delete from OrdersList where ShopId={0}", shopid);
            }
            else if (Oid == "")
            {
                strsql = string.Format("delete from OrdersList where Tid={0} and ShopId={1}", AddParameter(parameters, Tid), shopid);
            }
            else
            {
                strsql = string.Format("delete from OrdersList where Tid={0} and Oid={1} and ShopId={2}", AddParameter(parameters, Tid), AddParameter(parameters, Oid), shopid);
            }
            try
            {
                return ExecuteSql(strsql, parameters, connection);
            }
            catch (Exception e)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(e.Message, strsql, System.DateTime.Now);
                return 0;
            }
        }
        /// <summary>
        /// Reads PostList rows for the whole shop, or only those with the given Tid.
        /// </summary>
        public DataSet GgetLogsic(string Tid, long shopid, SqlConnection connection)
        {
            string strsql = "";
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (Tid == "")
            {
                strsql = string.Format("select * from PostList where ShopId={0}", shopid);
            }
            else
            {
                strsql = string.Format("select * from PostList where Tid={0} and ShopId={1}", AddParameter(parameters, Tid), shopid);
            }
            try
            {
                return Query(strsql, parameters, connection);
            }
            catch (Exception e)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(e.Message, strsql, System.DateTime.Now);
                return null;
            }
        }
        private static string AddParameter(List<SqlParameter> parameters, object value)
        {
            string name = "@p" + parameters.Count;
            parameters.Add(new SqlParameter(name, value ?? DBNull.Value));
            return name;
        }
        /// <summary>
        /// SqlDataAdapter.Fill opens a closed connection and closes it again afterwards, and
        /// otherwise leaves the connection's state unchanged. The result is in the DataSet's first
        /// table.
        /// </summary>
        private static DataSet Query(string strsql, List<SqlParameter> parameters, SqlConnection connection)
        {
            using (SqlCommand command = new SqlCommand(strsql, connection))
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
                command.Parameters.AddRange(parameters.ToArray());
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                return ds;
            }
        }
        /// <summary>
        /// ExecuteNonQuery needs an open connection and returns the rows affected.
        /// </summary>
        private static long ExecuteSql(string strsql, List<SqlParameter> parameters, SqlConnection connection)
        {
            using (SqlCommand command = new SqlCommand(strsql, connection))
            {
                command.Parameters.AddRange(parameters.ToArray());
                return command.ExecuteNonQuery();
            }
        }
    }
}
