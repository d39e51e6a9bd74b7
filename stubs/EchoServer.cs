// Stand-in for the server that Common.PostRequest talks to; the library's callers bring their
// own. It answers each POST on http://localhost:PORT/ with the body that it received.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Stubs
{
    /// <summary>
    /// Echo server on localhost, the port taken from the first argument.
    /// </summary>
    public class EchoServer
    {
        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Console.WriteLine("Listening on http://localhost:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }
        /// <summary>
        /// Starts listening; each request is answered on the thread pool until the listener is
        /// closed.
        /// </summary>
        public static HttpListener Start(int port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            listener.BeginGetContext(Answer, listener);
            return listener;
        }
        private static void Answer(IAsyncResult result)
        {
            HttpListener listener = (HttpListener)result.AsyncState;
            try
            {
                HttpListenerContext context = listener.EndGetContext(result);
                listener.BeginGetContext(Answer, listener);
                MemoryStream body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                context.Response.Close(body.ToArray(), false);
            }
            catch
            {
                // A closed listener ends the loop.
            }
        }
    }
}
