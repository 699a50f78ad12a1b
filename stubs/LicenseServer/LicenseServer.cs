/*
 * Stand-in for the licence server, which can't be had here. It listens on 127.0.0.1 and answers
 * every POST, whatever its route, as the server answers a key it doesn't know: 404 with a JSON
 * body {"error": ..., "message": ...} and no token. It issues nothing and signs nothing, so no
 * activation can pass through it. Other methods get 405.
 * Usage: mono LicenseServer.exe [port]   (default 8787)
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace LicenseServerStub
{
    public sealed class RefusingLicenseServer : IDisposable
    {
        public const int DefaultPort = 8787;
        private const string Refusal = "{\"error\":\"unknown_key\",\"message\":\"This licence server knows no such key or device.\"}";
        private readonly HttpListener listener = new HttpListener();

        public RefusingLicenseServer(int port)
        {
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
        }

        public string BaseUrl { get; }

        public void Start()
        {
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync().ConfigureAwait(false); }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException) { return; }
                Answer(context);
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            try
            {
                using (var reader = new StreamReader(context.Request.InputStream)) reader.ReadToEnd();
                bool post = context.Request.HttpMethod == "POST";
                byte[] body = Encoding.UTF8.GetBytes(post ? Refusal : "{\"error\":\"method_not_allowed\",\"message\":\"Use POST.\"}");
                context.Response.StatusCode = post ? 404 : 405;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                Console.WriteLine("{0} -> {1}", context.Request.HttpMethod, context.Response.StatusCode);
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is IOException) { }
            finally { context.Response.Close(); }
        }

        public void Dispose()
        {
            if (listener.IsListening) listener.Stop();
            listener.Close();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort;
            using (var server = new RefusingLicenseServer(port))
            {
                server.Start();
                Console.WriteLine("Licence server stand-in on " + server.BaseUrl + " (refuses every activation); Ctrl+C to stop.");
                Task.Delay(-1).Wait();
            }
        }
    }
}
