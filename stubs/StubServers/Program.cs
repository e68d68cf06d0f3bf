// Stand-in: a small HTTP server on 127.0.0.1 for the outside servers that are not to be had here.
// Each path prefix is one server's stand-in: /licence/ (LicenceServer.cs), /mediswitch/ (MediSwitchServer.cs).
using System;
using System.IO;
using System.Net;
using System.Text;

namespace StubServers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8090/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("stub servers listening on " + prefix);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    string path = context.Request.Url.AbsolutePath;
                    if (path.StartsWith("/licence/"))
                        LicenceServer.Handle(context);
                    else if (path.StartsWith("/mediswitch/"))
                        MediSwitchServer.Handle(context);
                    else
                        Reply(context, 404, "no such server");
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    Reply(context, 500, ex.Message);
                }
            }
        }

        public static void Reply(HttpListenerContext context, int status, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
