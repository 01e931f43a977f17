using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Mivolix.Action;

namespace Suite.Tests
{
    // Helpers that several test files share.

    /// <summary>
    /// A small HTTP server on 127.0.0.1 standing in for a cloud API: each request goes to the
    /// handler, which answers with a status and a JSON body (for 302, the address to go to).
    /// Requests are kept for the asserts.
    /// </summary>
    internal sealed class LocalHttpServer : IDisposable
    {
        public class Request
        {
            public string Method;
            public string Path;
            public string Query;
            public byte[] Body;
            public System.Collections.Specialized.NameValueCollection Headers;
            public string Text => Encoding.UTF8.GetString(Body);
        }

        readonly HttpListener listener = new HttpListener();
        readonly Func<Request, Tuple<int, string>> handler;
        public readonly List<Request> Requests = new List<Request>();
        public readonly string BaseUri;

        public LocalHttpServer(Func<Request, Tuple<int, string>> handler)
        {
            this.handler = handler;
            BaseUri = $"http://127.0.0.1:{FreePort()}/";
            listener.Prefixes.Add(BaseUri);
            listener.Start();
            Task.Run(Serve);
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                var request = new Request { Method = context.Request.HttpMethod, Path = context.Request.Url.AbsolutePath, Query = Uri.UnescapeDataString(context.Request.Url.Query), Body = body.ToArray(), Headers = context.Request.Headers };
                Tuple<int, string> answer;
                lock (Requests)
                {
                    Requests.Add(request);
                    answer = handler(request);
                }
                var bytes = Encoding.UTF8.GetBytes(answer.Item2);
                context.Response.StatusCode = answer.Item1;
                if (answer.Item1 == 302)
                {
                    context.Response.Redirect(answer.Item2);
                }
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    /// <summary>A scanned file as the transfer hands it to an action plug-in.</summary>
    internal class ScannedFile : IFileInfo
    {
        public string FileName { get; set; }
        public object GetProperty(string name) { return null; }
    }

    internal static class Foreground
    {
        /// <summary>Runs the function on a new foreground thread (test threads are pool threads) and hands back its result or exception.</summary>
        public static T Run<T>(Func<T> function)
        {
            T result = default(T);
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { result = function(); }
                catch (Exception e) { error = e; }
            });
            thread.Start();
            thread.Join();
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            return result;
        }
    }
}
