/*
 * Stores SKU records (Sku) in the GoodsProperty table. It offers a bulk insert, an
 * update-or-insert pass keyed by Sku_id and shop, a single insert on a caller's connection, and a
 * delete of all SKUs of one item. Statements are built as text with numbered parameters from
 * AddParameter and run through ExecuteSql. A properties_name whose last ';'-separated segment is
 * "update" has that segment removed before it is stored by the bulk insert or the update. Per-SKU
 * failures are logged with the SQL text, and processing continues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Model;

namespace DAL
{
    public class SetSkuInformation
    {
        /// <summary>
        /// Inserts each SKU as a new row on one connection opened here and returns the total rows
        /// inserted.
        /// </summary>
        public long GetSkuList(List<Sku> list, string con,int Is_Syn)
        {
            long result=0;
            SqlConnection connection = new SqlConnection(con);
            connection.Open();
            StringBuilder strSql = new StringBuilder();
            foreach (Sku sku in list)
            {
                strSql = new StringBuilder();
                List<SqlParameter> parameters = new List<SqlParameter>();
                try
                {
                    // The 14 columns listed here must match the 14 values appended below, in
                    // order.
                    strSql.Append("insert into GoodsProperty(ShopId,Num_iid,Sku_id,Outer_id,Price,CostPrice,Quantity,Weight,Properties_name,Sku_spec_id,Properties,Created,Modified,Barcode) values(");
                    strSql.Append(AddParameter(parameters, sku.shopid) + ",");
                    strSql.Append(AddParameter(parameters, sku.num_iid) + ",");
                    strSql.Append(AddParameter(parameters, sku.sku_id) + ",");
                    strSql.Append(AddParameter(parameters, sku.outer_id ?? "") + ",");
                    strSql.Append(AddParameter(parameters, sku.price) + ",");
                    strSql.Append(AddParameter(parameters, sku.costPrice) + ",");
                    strSql.Append(AddParameter(parameters, sku.quantity) + ",");
                    strSql.Append(AddParameter(parameters, sku.weight) + ",");
                    //規格名稱
                    //宝贝属性 例如颜色:红色;颜色:红色
                    string[] pro = (sku.properties_name ?? "").Split(';');
                    // For "Color:Red;Size:L;update", the split gives three segments. The first two
                    // are joined into "Color:Red;Size:L;" and the trailing ';' is removed. A value
                    // of just "update" is stored as "".
                    if (pro[pro.Length - 1].Equals("update"))
                    {
                        string Pro_name = "";
                        for (int i = 0; i < pro.Length - 1; i++)
                        {
                            Pro_name = Pro_name + pro[i] + ";";
                        }
                        if (!Pro_name.Equals(""))
                        {
                            Pro_name=Pro_name.Remove(Pro_name.Length - 1);
                        }
                        strSql.Append(AddParameter(parameters, Pro_name) + ",");
                    }
                    else
                    { strSql.Append(AddParameter(parameters, sku.properties_name) + ","); }
                    //規格ID
                    strSql.Append(AddParameter(parameters, sku.Sku_spec_id) + ",");
                    //自定义属性
                    strSql.Append(AddParameter(parameters, sku.Properties ?? "") + ",");
                    // Dates not later than 1999-01-01 00:00 are written as a literal null with no
                    // parameter.
                    if (sku.Created.CompareTo(Convert.ToDateTime("1999-01-01 00:00:00")) > 0)
                    { strSql.Append(AddParameter(parameters, sku.Created) + ","); }
                    else
                    { strSql.Append("null,"); }
                    if (sku.Modified.CompareTo(Convert.ToDateTime("1999-01-01 00:00:00")) > 0)
                    { strSql.Append(AddParameter(parameters, sku.Modified) + ","); }
                    else
                    { strSql.Append("null,"); }
                    strSql.Append(AddParameter(parameters, sku.Barcode) + ")");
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
        /// Updates each SKU by Sku_id and shopid. When no row matches, it falls back to
        /// InsertSkuModel on the same connection. ShopId, Num_iid, CostPrice and Weight are left
        /// out of the update.
        /// </summary>
        public long UpdateSkuList(List<Sku> list, long shopid, string con,int Is_Syn)
        {
            long result = 0;
            SqlConnection connection = new SqlConnection(con);
            connection.Open();
            StringBuilder strSql = new StringBuilder();
            foreach (Sku sku in list)
            {
                strSql = new StringBuilder();
                List<SqlParameter> parameters = new List<SqlParameter>();
                try
                {
                    strSql.Append("update GoodsProperty set ");
                    strSql.Append("Outer_id=" + AddParameter(parameters, sku.outer_id ?? "") + ",");
                    strSql.Append("Price=" + AddParameter(parameters, sku.price) + ",");
                    strSql.Append("Quantity=" + AddParameter(parameters, sku.quantity) + ",");
                    //规格名称
                    string[] pro = (sku.properties_name ?? "").Split(';');
                    // Properties_name is assigned only when the trailing "update" segment is
                    // present. Otherwise the stored column is left as it was.
                    if (pro[pro.Length - 1].Equals("update"))
                    {
                        string Pro_name = "";
                        for (int i = 0; i < pro.Length - 1; i++)
                        {
                            Pro_name = Pro_name + pro[i] + ";";
                        }
                        if (!Pro_name.Equals(""))
                        {
                            Pro_name = Pro_name.Remove(Pro_name.Length - 1);
                        }
                        strSql.Append("Properties_name=" + AddParameter(parameters, Pro_name) + ",");
                    }
                    //规格ID
                    strSql.Append("Sku_spec_id=" + AddParameter(parameters, sku.Sku_spec_id) + ",");
                    //自定义属性
                    strSql.Append("Properties=" + AddParameter(parameters, sku.Properties ?? "") + ",");
                    if (sku.Created.CompareTo(Convert.ToDateTime("1999-01-01 00:00:00")) > 0)
                    { strSql.Append("Created=" + AddParameter(parameters, sku.Created) + ","); }
                    else
                    { strSql.Append("Created=null,"); }
                    if (sku.Modified.CompareTo(Convert.ToDateTime("1999-01-01 00:00:00")) > 0)
                    { strSql.Append("Modified=" + AddParameter(parameters, sku.Modified) + ","); }
                    else
                    { strSql.Append("Modified=null,"); }
                    strSql.Append("Barcode=" + AddParameter(parameters, sku.Barcode) + " ");
                    strSql.Append("where Sku_id=" + AddParameter(parameters, sku.sku_id) + " and ShopId=" + shopid);
                    long rs = ExecuteSql(strSql.ToString(), parameters, connection);
                    //SQL中不存在该规格则插入
                    if (rs == 0)
                    {
                        // InsertSkuModel writes properties_name as given, without removing an
                        // "update" segment.
                        result = result + InsertSkuModel(sku, connection,Is_Syn);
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
        /// <summary>
        /// 插入规格表
        /// </summary>
        /// <param name="sku"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public long InsertSkuModel(Sku sku, SqlConnection connection,int Is_Syn)
        {
            // Inserts one SKU on a connection the caller has already opened and closes. It returns
            // the rows affected, or 0 after logging a failure.
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> parameters = new List<SqlParameter>();
            long result = 0;
            try
            {
                //宝贝属性 例如颜色:红色;颜色:红色
                strSql.Append("insert into GoodsProperty(ShopId,Num_iid,Sku_id,Outer_id,Price,CostPrice,Quantity,Weight,Properties_name,Sku_spec_id,Properties,Created,Modified,Barcode) values(");
                strSql.Append(AddParameter(parameters, sku.shopid) + ",");
                strSql.Append(AddParameter(parameters, sku.num_iid) + ",");
                strSql.Append(AddParameter(parameters, sku.sku_id) + ",");
                strSql.Append(AddParameter(parameters, sku.outer_id ?? "") + ",");
                strSql.Append(AddParameter(parameters, sku.price) + ",");
                strSql.Append(AddParameter(parameters, sku.costPrice) + ",");
                strSql.Append(AddParameter(parameters, sku.quantity) + ",");
                strSql.Append(AddParameter(parameters, sku.weight) + ",");
                strSql.Append(AddParameter(parameters, sku.properties_name ?? "") + ",");
                strSql.Append(AddParameter(parameters, sku.Sku_spec_id) + ",");
                strSql.Append(AddParameter(parameters, sku.Properties ?? "") + ",");
                if (sku.Created.CompareTo(Convert.ToDateTime("1999-01-01 00:00:00")) > 0)
                { strSql.Append(AddParameter(parameters, sku.Created) + ","); }
                else
                { strSql.Append("null,"); }
                if (sku.Modified.CompareTo(Convert.ToDateTime("1999-01-01 00:00:00")) > 0)
                { strSql.Append(AddParameter(parameters, sku.Modified) + ","); }
                else
                { strSql.Append("null,"); }
                strSql.Append(AddParameter(parameters, sku.Barcode) + ")");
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
        /// Removes every GoodsProperty row with this num_iid in any shop. num_iid is a long written
        /// into the text, and the count comes from SQLHelper.Sqlserver.ExecuteSql.
        /// </summary>
        public long DeleteSkuInfo(long num_iid,string con)
        {
            using SqlConnection connection = new SqlConnection(con);
            connection.Open();
            string sql = "delete from GoodsProperty where Num_iid=" +num_iid;
            try
            {
                long result = SQLHelper.Sqlserver.ExecuteSql(sql, connection);                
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
        private static string AddParameter(List<SqlParameter> parameters, object value)
        {
            string name = "@p" + parameters.Count;
            parameters.Add(new SqlParameter(name, value ?? DBNull.Value));
            return name;
        }
        /// <summary>
        /// Attaches the parameters to a new command on the open connection, returns
        /// ExecuteNonQuery's affected-row count, and disposes the command.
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
