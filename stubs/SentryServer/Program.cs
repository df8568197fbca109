// Stand-in for the Sentry server: listens on 127.0.0.1:PORT, prints the text of each envelope
// that the SDK posts and answers 200.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;

namespace SentryServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
            listener.Start();
            while (true)
            {
                var context = listener.GetContext();
                var body = context.Request.InputStream;
                if (context.Request.Headers["Content-Encoding"] == "gzip")
                {
                    body = new GZipStream(body, CompressionMode.Decompress);
                }
                using (var reader = new StreamReader(body))
                {
                    Console.WriteLine(reader.ReadToEnd());
                }
                context.Response.Close();
            }
        }
    }
}
