/*
 * Records errors in the Error table over the main connection string. It can also fetch an address
 * string from a remote web service, with a fixed fallback text.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Net;

namespace DAL
{
    public class ErrorRecord
    {
       /// <summary>
        /// 添加错误记录
       /// </summary>
       /// <param name="message">错误信息</param>
       /// <param name="sql">sql语句</param>
       /// <param name="time">时间</param>
        /// <returns></returns>
        public long InsertError(string message, string sql, DateTime time)
        {
            using SqlConnection conn = new SqlConnection(SQLHelper.Sqlserver.connectionString);
            conn.Open();
            string ip = "";
            // message goes into the error column and the SQL text into ErrorMessage. The ip column
            // gets the empty string set above.
            string str = "insert into Error(error,ErrorMessage,time,ip) values(@error,@errorMessage,@time,@ip)";
            long result;
            using (SqlCommand cmd = new SqlCommand(str, conn))
            {
                cmd.Parameters.AddWithValue("@error", message ?? "");
                cmd.Parameters.AddWithValue("@errorMessage", sql ?? "");
                cmd.Parameters.AddWithValue("@time", time);
                cmd.Parameters.AddWithValue("@ip", ip);
                // Returns the affected row count, 1 for a successful insert. Nothing here is
                // caught, so if logging itself fails, the exception leaves the caller's catch
                // block.
                result = cmd.ExecuteNonQuery();
            }
            conn.Close();
            return result;

        }
       
        /// <summary>
        /// 获取IP地址
        /// </summary>
        /// <returns></returns>
       protected string GetIpAdress()
       {
           try
           {
               string url = "http://www.3322.org/dyndns/getip";
               System.Uri u = new System.Uri(url);
               System.Net.WebRequest wReq = System.Net.WebRequest.Create(u);
               using System.Net.WebResponse wResp = wReq.GetResponse();
               System.IO.Stream s = wResp.GetResponseStream();
               using System.IO.StreamReader sr = new System.IO.StreamReader(s, System.Text.Encoding.Default);
               string all = sr.ReadToEnd(); //读取网站的数据 
               // Newlines are stripped so the reply becomes a single line.
               all = all.Replace("\n", "");
               return all;
           }
           catch (Exception)
           {
               // Any network or read failure yields this fixed text instead of an exception.
               return "未知IP";
           }
       }
    }
}
