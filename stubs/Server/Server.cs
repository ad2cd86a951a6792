// Stand-in for the game's web API server (plain; not a rebuilt game server): HTTP on 127.0.0.1, one handler per path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public class Server
    {
        public readonly Dictionary<string, Func<JObject, JToken>> Handlers = new Dictionary<string, Func<JObject, JToken>>();
        public readonly string Dir;
        public State State;
        public TextWriter Log = Console.Out;
        private HttpListener _listener;
        private Thread _thread;

        public Server(string dir = null)
        {
            Dir = dir ?? AppContext.BaseDirectory;
            // each endpoint file of the stand-in is a static class with Register(Server); TCP servers have Start/Stop(Server)
            Each("Register");
        }

        private void Each(string method)
        {
            foreach (var t in typeof(Server).Assembly.GetTypes())
                t.GetMethod(method, new[] { typeof(Server) })?.Invoke(null, new object[] { this });
        }

        // a TCP listener on 127.0.0.1 serving each client on its own thread (the chat and matchmaking servers); null when the port is taken
        public static System.Net.Sockets.TcpListener Listen(Server s, int port, string name, Action<System.Net.Sockets.TcpClient> serve)
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, port);
            try { listener.Start(); }
            catch (System.Net.Sockets.SocketException e) { s.Log.WriteLine(name + ": " + e.Message); return null; }
            new Thread(() =>
            {
                try { while (true) { var c = listener.AcceptTcpClient(); new Thread(() => serve(c)) { IsBackground = true }.Start(); } }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        public void Start(int port)
        {
            State = new State(Path.Combine(Dir, "seed.json"));
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            _thread = new Thread(Loop) { IsBackground = true };
            _thread.Start();
            Each("Start");
        }

        public void Stop()
        {
            _listener.Close();
            _thread.Join();
            Each("Stop");
        }

        private void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); } catch { return; }
                string path = ctx.Request.Url.AbsolutePath;
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                Log.WriteLine(path + " " + body);
                byte[] answer = new byte[0];
                try
                {
                    if (Handlers.TryGetValue(path, out var handler))
                        answer = Encoding.UTF8.GetBytes(handler(State.Parse(body) as JObject ?? new JObject()).ToString(Formatting.None));
                    else
                        ctx.Response.StatusCode = 404;
                }
                catch (Exception e)
                {
                    Log.WriteLine(e);
                    ctx.Response.StatusCode = 500;
                }
                try
                {
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                    ctx.Response.Close();
                }
                catch (ObjectDisposedException) { return; } // stopped meanwhile
                catch (HttpListenerException) { }
            }
        }
    }
}
