// Stand-in for the game's chat server (plain; not a rebuilt game server): TCP on 127.0.0.1:3001, one tab-separated line per
// message (the stand-in ChatClient's protocol). A player joins and leaves channels; what it says in a channel it is in is
// relayed to the others there, under its name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace StandIn
{
    public static class Chat
    {
        public class Peer { public StreamWriter writer; public TcpClient tcp; public string name; public readonly List<string> channels = new List<string>(); }

        public static readonly List<Peer> Peers = new List<Peer>();
        static TcpListener listener;
        static Server server;

        public static void Start(Server s)
        {
            server = s;
            listener = Server.Listen(s, 3001, "chat", Serve);
        }

        public static void Stop(Server s)
        {
            listener?.Stop();
            lock (Peers)
            {
                Peers.ForEach(p => p.tcp.Close());
                Peers.Clear();
            }
        }

        static void Serve(TcpClient c)
        {
            var peer = new Peer { tcp = c, writer = new StreamWriter(c.GetStream()) { AutoFlush = true } };
            try
            {
                var r = new StreamReader(c.GetStream());
                for (string line; (line = r.ReadLine()) != null;)
                    lock (Peers) Handle(peer, line.Split('\t'));
            }
            catch (Exception e) { if (!(e is IOException || e is ObjectDisposedException)) server.Log.WriteLine(e); }
            lock (Peers) Peers.Remove(peer);
        }

        static void Handle(Peer p, string[] a)
        {
            server.Log.WriteLine("chat " + string.Join(" ", a));
            if (a[0] == "hello")
            {
                p.name = (string)server.State.Find("token", a[1])?["user"]["name"];
                if (p.name == null) p.tcp.Close();
                else Peers.Add(p);
            }
            else if (a[0] == "join" && !p.channels.Contains(a[1])) p.channels.Add(a[1]);
            else if (a[0] == "leave") p.channels.Remove(a[1]);
            else if (a[0] == "say" && p.channels.Contains(a[1]))
                foreach (Peer o in Peers.Where(o => o != p && o.channels.Contains(a[1])))
                    try { o.writer.WriteLine(string.Join("\t", "msg", a[1], p.name, a[2], a[3])); } catch (Exception) { }
        }
    }
}
