/*
 * Packs the files named after the first argument into example.zip in the working directory and
 * prints its size and a timestamp. It then posts a sample token as a form, and the archive's
 * bytes, to the address in the first argument, printing each answer.
 */
using System;
using System.IO;
using System.Linq;
using AutoBack;
using Tools;

namespace Example
{
    /// <summary>
    /// Calls the library against a server: the first argument is its address, the rest are files
    /// to pack.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // With no arguments this indexing throws, so the address is required; the file list
            // may be empty.
            string url = args[0];
            string[] files = args.Skip(1).ToArray();
            Common.WriteLog("packing " + files.Length + " files");

            Common.ZipFile(files, "example.zip", 6);
            long size = new FileInfo("example.zip").Length;
            Console.WriteLine("example.zip: " + ((double)size / (int)ZipDataUnit.KB).ToString("0.00") + " KB");
            Console.WriteLine("timestamp: " + Common.GetTimeStamp(DateTime.Now));

            AccessToken token = new AccessToken();
            token.account = "demo";
            token.accessToken = "access-1";
            token.refreshToken = "refresh-1";
            token.expiresDate = DateTime.Now.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss");
            // Each value is escaped so that a space, & or = inside it cannot split the form; "b c"
            // becomes "b%20c".
            string form = "account=" + Uri.EscapeDataString(token.account)
                + "&accessToken=" + Uri.EscapeDataString(token.accessToken)
                + "&refreshToken=" + Uri.EscapeDataString(token.refreshToken)
                + "&expiresDate=" + Uri.EscapeDataString(token.expiresDate);
            Console.WriteLine("form answer: " + Common.PostRequest(url, form));
            Console.WriteLine("upload answer: " + Common.PostRequest(url, File.ReadAllBytes("example.zip")));
        }
    }
}
