/*
 * Appends a timestamped entry to a text log file in startupPath. It reads the whole file,
 * recreates it, and writes the old contents back followed by the new lines. Any I/O error returns
 * false instead of throwing.
 */
using System.IO;
using System.Text;
using System;

namespace DAL
{
    public static class WriteDayLog
    {

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="shopName">店铺名称</param>
        /// <param name="text">文本</param>
        public static bool WriteLog(string shopName, string text,string startupPath)
        {
            try
            {
                // OpenOrCreate makes the first call create an empty file, so the read succeeds.
                StreamReader objReader = new StreamReader(new FileStream(startupPath + "\\DRATEVEXLog.txt", FileMode.OpenOrCreate), Encoding.Default);
                //将读出的内容存储在一个String里
                String textcon = objReader.ReadToEnd();
                objReader.Close();

                FileStream fs = new FileStream(startupPath + "\\DRATEVEXLog.txt", FileMode.Create);
                StreamWriter sw = new StreamWriter(fs, Encoding.Default);
                sw.WriteLine(textcon);
                // Each entry is a line holding the shop name, a tab and the local time, then the
                // text. The extra \r\n leaves a blank line after each.
                sw.WriteLine(shopName + "\t" + System.DateTime.Now.ToString() + "\r\n");

                sw.WriteLine(text + "\r\n");
                sw.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
