// Stand-in for the game's matchmaking server (plain; not a rebuilt game server): TCP on 127.0.0.1:4001, one text line per
// message (the stand-in MMClient's protocol). A duel, scramble or group fight waits for a second player; PvE, pirates, station
// and tutorial fights start at once against server-played enemies; a corporation lobby starts when its creator forces it, a
// lobby vs pirates also LobbyTime seconds after its second member joins (unless one leaves meanwhile).
// A player back after a drop (reconnect) is sent its running battle again.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public static class Matchmaking
    {
        class Peer { public StreamWriter w; public string token; public TcpClient tcp; }
        class Entry { public Peer peer; public string mode, queue, lobby; public int[] ships; public bool vsStation; }

        static readonly List<Entry> queue = new List<Entry>();
        static readonly List<Peer> peers = new List<Peer>();
        static readonly Dictionary<string, Timer> countdowns = new Dictionary<string, Timer>();
        /// <summary>Seconds a lobby vs pirates counts down once a second member joins (as the client counts for one vs station).</summary>
        public static int LobbyTime = 30;
        static TcpListener listener;
        static Server server;

        public static void Start(Server s)
        {
            server = s;
            listener = Server.Listen(s, 4001, "matchmaking", Serve);
        }

        public static void Stop(Server s)
        {
            listener?.Stop();
            lock (queue)
            {
                peers.ForEach(p => p.tcp.Close());
                peers.Clear();
                queue.Clear();
                foreach (Timer t in countdowns.Values) t.Dispose();
                countdowns.Clear();
            }
        }

        static void Serve(TcpClient c)
        {
            var peer = new Peer { tcp = c, w = new StreamWriter(c.GetStream()) { AutoFlush = true } };
            lock (queue) peers.Add(peer);
            try
            {
                var r = new StreamReader(c.GetStream());
                for (string line; (line = r.ReadLine()) != null;)
                    lock (queue) Handle(peer, line.Split(' '));
            }
            catch (Exception e) { if (!(e is IOException || e is ObjectDisposedException)) server.Log.WriteLine(e); }
            lock (queue) queue.RemoveAll(e => e.peer == peer);
        }

        static void Handle(Peer p, string[] a)
        {
            server.Log.WriteLine("mm " + string.Join(" ", a));
            string mode = a[0];
            if (mode == "hello") { p.token = a[1]; return; }
            if (mode == "leave") { Leave(a[1]); return; }
            if (mode == "reconnect")
            {
                Battle room;
                lock (Battle.Rooms) room = Battle.Rooms.Find(r => !r.Over && r.Players.Any(x => x.hash == p.token));
                Send(p, room == null ? "error Battle not found" : "match 127.0.0.1:" + room.Port + " " + room.Token);
                return;
            }
            if (mode == "start")
            {
                Entry creator = queue.Find(e => e.queue == a[1]);
                if (creator != null) Match(queue.FindAll(e => e.lobby == creator.lobby), creator.vsStation ? "station" : "pirate");
                return;
            }
            JObject player = server.State.Find("token", p.token);
            if (mode == "tutorial") ApiTutorial.Begin(server, player);
            var owned = ((JArray)player?["ships"] ?? new JArray()).Select(s => (int)s["id"]).ToList();
            string ids = mode == "join" ? a[2] : mode == "tutorial" ? (a[2] == "-1" ? owned.FirstOrDefault().ToString() : a[2]) : a[1];
            int[] ships = ids.Split(',').Select(int.Parse).ToArray();
            if (player == null || ships.Any(id => !owned.Contains(id)))
            {
                Send(p, "error " + (player == null ? "Player not found" : "Ship not found"));
                return;
            }
            if (mode == "join" && !queue.Any(e => e.lobby == a[1]))
            {
                Send(p, "error Lobby not found");
                return;
            }
            var entry = new Entry { peer = p, mode = mode, queue = Battle.NewToken(), ships = ships, lobby = mode == "join" ? a[1] : null };
            queue.Add(entry);
            Send(p, "queued " + entry.queue);
            switch (mode)
            {
                case "corp":
                    entry.lobby = Battle.NewToken();
                    entry.vsStation = a[2] == "True";
                    Send(p, "lobby " + entry.lobby);
                    Send(p, "joined 1");
                    break;
                case "join":
                    var lobby = queue.FindAll(e => e.lobby == entry.lobby);
                    entry.vsStation = lobby[0].vsStation;
                    lobby.ForEach(e => Send(e.peer, "joined " + lobby.Count));
                    string key = entry.lobby;
                    if (!entry.vsStation && lobby.Count == 2)
                        countdowns[key] = new Timer(_ =>
                        {
                            lock (queue) if (countdowns.Remove(key) && queue.Count(e => e.lobby == key) > 1) Match(queue.FindAll(e => e.lobby == key), "pirate");
                        }, null, LobbyTime * 1000, Timeout.Infinite);
                    break;
                case "duel": case "scramble": case "groupfight":
                    Entry other = queue.Find(e => e.mode == mode && e.peer.token != p.token);
                    if (other != null) Match(new List<Entry> { other, entry }, mode);
                    break;
                default:
                    Match(new List<Entry> { entry }, mode);
                    break;
            }
        }

        static void Match(List<Entry> entries, string mode)
        {
            var room = Battle.Create(server, mode, entries.Select(e => (e.peer.token, e.ships)).ToList());
            foreach (Entry e in entries)
            {
                queue.Remove(e);
                Send(e.peer, "match 127.0.0.1:" + room.Port + " " + room.Token);
            }
        }

        static void Leave(string token)
        {
            Entry left = queue.Find(e => e.queue == token);
            if (left == null) return;
            queue.Remove(left);
            var lobby = queue.FindAll(e => left.lobby != null && e.lobby == left.lobby);
            lobby.ForEach(e => Send(e.peer, "joined " + lobby.Count));
            if (lobby.Count < 2 && left.lobby != null && countdowns.Remove(left.lobby, out Timer countdown)) countdown.Dispose();
        }

        static void Send(Peer p, string line)
        {
            try { p.w.WriteLine(line); } catch (Exception) { }
        }
    }
}
