/*
 * Tests Common's logging, posting, timestamp and packing against the real file system, a local
 * echo server and the local time zone. The constructor makes a fresh temporary folder the working
 * directory, so relative paths written by Common land there. Dispose restores the old directory
 * before deleting the folder. FreePort and EchoServer.Start give each posting test its own
 * listener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Stubs;
using Xunit;
using Archive = ICSharpCode.SharpZipLib.Zip.ZipFile;

namespace AutoBack.Tests
{
    /// <summary>
    /// One class, so the tests that switch the current directory or the time zone run one at a
    /// time; each runs in a new temporary folder.
    /// </summary>
    public class CommonTests : IDisposable
    {
        private readonly string _home = Environment.CurrentDirectory;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public CommonTests()
        {
            Directory.CreateDirectory(_dir);
            Environment.CurrentDirectory = _dir;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _home;
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void WriteLogAppendsToTheHourFileAndSwallowsALockedFile()
        {
            DateTime now = DateTime.Now;
            Common.WriteLog("first");
            // The log path is relative to the working directory, as
            // log/<year-month>/<year-month-day-hour>.txt, built from the time read just before the
            // call.
            string file = Path.Combine(_dir, "log", now.ToString("yyyy-MM"), now.ToString("yyyyMMddHH") + ".txt");
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d first\r?\n$", File.ReadAllText(file));
            // Holding the file with FileShare.None makes the next write fail inside WriteLog; the
            // test passes only if that failure is not thrown out of it.
            using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Common.WriteLog("second");
            }
        }

        [Fact]
        public void PostRequestReturnsTheBodyOrNullOnFailure()
        {
            string url = "http://localhost:" + FreePort() + "/";
            using (EchoServer.Start(new Uri(url).Port))
            {
                Assert.Equal("account=a&accessToken=b%20c", Common.PostRequest(url, "account=a&accessToken=b%20c"));
            }
            // Leaving the using block closes the listener, so the address now refuses connections
            // and PostRequest must return null rather than throw.
            Assert.Null(Common.PostRequest(url, "account=a"));
        }

        [Fact]
        public void PostRequestUploadsTheBytesAsTheFileField()
        {
            string url = "http://localhost:" + FreePort() + "/";
            using (EchoServer.Start(new Uri(url).Port))
            {
                string body = Common.PostRequest(url, Encoding.ASCII.GetBytes("archive bytes"));
                Assert.Contains("name=\"file\"; filename=\"file\"", body);
                Assert.Contains("archive bytes", body);
            }
        }

        [Fact]
        public void GetTimeStampCountsMillisecondsSinceTheEpochInASummerTimeZone()
        {
            DateTime instant = new DateTime(2024, 7, 5, 14, 0, 0, DateTimeKind.Utc);
            // 1720188000000 is the UTC instant in milliseconds since 1970. The extra 9000 ticks
            // are 0.9 ms, so this expects sub-millisecond time to be dropped, not rounded.
            Assert.Equal("1720188000000", Common.GetTimeStamp(instant.AddTicks(9000).ToLocalTime()));
            string zone = Environment.GetEnvironmentVariable("TZ");
            // TZ sets the local zone on Unix-like systems, and ClearCachedData makes
            // TimeZoneInfo.Local read it again. The finally block restores both so that later
            // tests see the old zone.
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            TimeZoneInfo.ClearCachedData();
            try
            {
                Assert.Equal("1720188000000", Common.GetTimeStamp(instant.ToLocalTime()));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void ZipFilePacksTheFilesThatExistAndAnEmptyListGivesAnEmptyArchive()
        {
            byte[] big = new byte[5000000];
            new Random(1).NextBytes(big);
            File.WriteAllBytes("big.bin", big);
            File.WriteAllText("small.txt", "small");
            // The list mixes a full path, a relative name and a file that does not exist. Entries
            // are expected under their bare names, with the missing file left out, giving two
            // entries.
            Common.ZipFile(new[] { Path.GetFullPath("big.bin"), "small.txt", "missing.txt" }, "files.zip", 6);
            using (Archive zip = new Archive("files.zip"))
            {
                Assert.True(zip.TestArchive(true));
                Assert.Equal(2, zip.Count);
                Assert.Equal(big, Read(zip, "big.bin"));
                Assert.Equal("small", Encoding.ASCII.GetString(Read(zip, "small.txt")));
            }
            Common.ZipFile(new string[0], "empty.zip", 6);
            using (Archive zip = new Archive("empty.zip"))
            {
                Assert.True(zip.TestArchive(true));
                Assert.Equal(0, zip.Count);
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port, which is released again so that
            // the echo server can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static byte[] Read(Archive zip, string name)
        {
            MemoryStream data = new MemoryStream();
            zip.GetInputStream(zip.GetEntry(name)).CopyTo(data);
            return data.ToArray();
        }
    }
}
