/*
 * Static helpers for logging, HTTP posting, timestamps and zipping. WriteLog appends time-stamped
 * lines to hourly text files that GetLogFile places in month folders under the working directory's
 * log folder. One PostRequest sends a form-urlencoded UTF-8 body and returns null on any failure.
 * The other uploads bytes as a multipart file through RestSharp. ZipFile packs existing files into
 * a SharpZipLib archive. ZipDataUnit gives byte sizes for kilobytes, megabytes and gigabytes.
 */
using System;
using System.Text;
using System.Web;
using System.IO;
using System.Net;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;

namespace AutoBack
{
    public class Common
    {
        /// <summary>
        /// Any exception, such as a locked file or a failed folder creation, is swallowed, so
        /// logging never throws into the caller. Each call opens and closes the file for just one
        /// line.
        /// </summary>
        public static void WriteLog(string text)
        {
            try
            {
                StreamWriter sw;
                string file = GetLogFile();

                if (File.Exists(file))
                {
                    sw = File.AppendText(file);
                }
                else
                {
                    sw = File.CreateText(file);
                }
                sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text);
                sw.Close();
            }
            catch
            {

            }
        }
        /// <summary>
        /// 获取日志文件的位置
        /// </summary>
        /// <returns></returns>
        private static string GetLogFile()
        {
            // The folder is named by year and month and the file by year, month, day and hour, so
            // a new file starts every hour and a new folder every month. The paths use Windows
            // backslash separators.
            string path = Environment.CurrentDirectory + "\\log\\" + DateTime.Now.ToString("yyyy-MM");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string file = path + "\\" + DateTime.Now.ToString("yyyyMMddHH") + ".txt";

            return file;
        }
        /// <summary>
        /// 发起post请求
        /// </summary>
        /// <param name="url">请求地址</param>
        /// <param name="data">body数据</param>
        /// <returns></returns>
        public static string PostRequest(string url, string data)
        {
            // Any failure, including an error status from the server, returns null, so callers can
            // tell it from a response body.
            try
            {
                WebRequest wReq = WebRequest.Create(url);
                wReq.ContentType = "application/x-www-form-urlencoded";
                wReq.Method = "POST";
                byte[] postData =Encoding.UTF8.GetBytes(data);
                Stream postDataStream = wReq.GetRequestStream();
                postDataStream.Write(postData, 0, postData.Length);
                postDataStream.Close();

                WebResponse response = wReq.GetResponse();
                postDataStream = response.GetResponseStream();
                StreamReader streamReader = new StreamReader(postDataStream, System.Text.Encoding.GetEncoding("utf-8"));
                string body = streamReader.ReadToEnd();
                response.Close();
                return body;

            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// This overload has no try/catch, so errors thrown by the client reach the caller. The
        /// bytes go out as a multipart field named "file" whose file name is also "file".
        /// </summary>
        public static string PostRequest(string url, byte[] indata)
        {
            RestSharp.RestClient client = new RestSharp.RestClient(url);
            var updateRequest = new RestSharp.RestRequest(RestSharp.Method.POST);
            updateRequest.AddFile("file", indata, "file");

                // execute the request
                var response = client.Execute(updateRequest);
                return response.Content;
        }
        /// <summary>
        /// 获取一个时间戳
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string GetTimeStamp(DateTime dt)
        {
            // The parsed epoch has no time zone set, and subtraction ignores the kind, so the
            // result is milliseconds since the Unix epoch. The cast to long drops any fractional
            // millisecond. For example, one second after the epoch in UTC gives "1000".
            TimeSpan ts = dt.ToUniversalTime()-DateTime.Parse("1970-1-1");
            string timeStamp = ((long)ts.TotalMilliseconds).ToString();
            return timeStamp;
        }
        /// <summary>
        /// Each file is read twice. The first pass computes the CRC, which must be set on the entry
        /// before PutNextEntry. The second pass writes the bytes. Missing files are skipped without
        /// notice. Entries carry only the file name, without folders.
        /// </summary>
        public static void ZipFile(string[] filenames, string name, int Level)
        {
            ZipOutputStream zipStream = new ZipOutputStream(File.Create(name));
            Crc32 crc = new Crc32();
            FileStream fs = null;
            zipStream.SetLevel(Level);
            try
            {
                foreach (string file in filenames)
                {
                    if (!File.Exists(file))
                    {
                        continue;
                    }
                    // The last chunk shrinks to what is left. A 10,000,000-byte file is read as
                    // 4,096,000, 4,096,000 and then 1,808,000 bytes.
                    const int buffSize = 4096000;
                    fs = File.OpenRead(file);

                    byte[] buffer = new byte[buffSize];
                    ZipEntry entry = new ZipEntry(System.IO.Path.GetFileName(file));
                    entry.DateTime = DateTime.Now;
                    entry.Size = fs.Length;

                    int count = buffSize;
                    long size = fs.Length;

                    crc.Reset();
                    while (size > 0)
                    {
                        if (size < buffSize) count = (int)size;

                        fs.Read(buffer, 0, count);

                        size -= count;
                        crc.Update(new ArraySegment<byte>(buffer, 0, count));
                    }

                    entry.Crc = crc.Value;
                    zipStream.PutNextEntry(entry);

                    // Rewind and reset the counters for the writing pass.
                    count = buffSize;
                    size = fs.Length;
                    fs.Seek(0, SeekOrigin.Begin);
                    while (size > 0)
                    {
                        if (size < buffSize) count = (int)size;

                        fs.Read(buffer, 0, count);

                        size -= count;
                        zipStream.Write(buffer, 0, count);
                    }
                    fs.Close();
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // This closes the current file if the loop stopped part way. Finish writes the
                // archive's closing data, and the inner finally makes sure Close still runs if
                // Finish throws.
                if (fs != null) fs.Close();
                try
                {
                    zipStream.Finish();
                }
                finally
                {
                    zipStream.Close();
                }
            }
        }
    }
}

namespace Tools
{
    /// <summary>
    /// Each value is a count of bytes. GB is 1,073,741,824, which still fits in the enum's int
    /// type.
    /// </summary>
    public enum ZipDataUnit
    {
        KB = 1024,  // 1Kb=1024Byte
        MB = 1024 * 1024,    // 1Mb=1024Kb
        GB = 1024 * 1024 * 1024  // 1Gb=1024Mb
    }
}
