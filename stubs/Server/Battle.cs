// Stand-in for the game's battle server (plain; not a rebuilt game server): a room per match, on its own port of 127.0.0.1.
// It speaks the client's protocol (Client.cs, TcpConnection.cs, Message.cs): to the client frames of int32 length + messages
// [short type, string token, int32 length, body], from it bare messages; bodies in DataStorage's BinaryWriter format.
// Ships are built from the players' ships in the state and db.db; the field's other bodies (seed.json "field": mines, collapsars,
// asteroids, drones, rockets, capsules, wrecks) stay on their hexes. On Connected it sends the game parameters with the bodies,
// the ships and the start of the turn; when every player has ended the turn (or its time is out: ForceEndTurn) it plays it
// plainly (moves land on their hex or collide with its holder, shots take hp off the aimed module, a body with none left is
// destroyed, server-played bodies fire at the nearest enemy ship in range, a station's slow guns a turn later) and sends
// each player the ships it sees (radar), one AllIterationsResult per result (Disappearing where its sight changed) and the
// Final one; when a side has no bodies left, GameOver with each player's ships' and crews' changes, which the state takes.
// A player who comes back with the same token (reconnect) gets the battle as it stands.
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
    public partial class Battle
    {
        public const int SizeX = 16, SizeZ = 12, Iterations = 5;
        /// <summary>Seconds of real time a turn lasts.</summary>
        public static int TurnTime = 120;
        const short Ships = 11000, StartGameInfo = 11110, AllIterationsResult = 11111, GameOver = 11112, StartTurn = 11113, ForceEndTurn = 11114;
        const short Connected = 11110, ActionRecieved = 11111, LeaveTheBattle = 11112, EndActionsPhase = 11113, GameEnded = 11115;
        static readonly string[] ModuleTypes = { "simpleShotWeapon", "throughShotWeapon", "atomizationShotWeapon", "massDestructionWeapon",
            "mortarWeapon", "moveImpactWeapon", "shieldImpactWeapon", "nuclearWeapon", "engine", "container", "bridge", "radar",
            "scanner", "shield", "combat_computer", "interferer", "reactor", "dronStation", "roketLauncher", "building" };
        static readonly string[] CrewTypes = { "captain", "pilot", "gunner", "mechanic", "tactician", "signalman" };
        static readonly string[] Effects = { "blackmark", "discharge", "injury", "mf_enemy_captain" };
        static readonly string[] BodyTypes = { "mine", "collaps", "asteroid", "drone", "rocket", "capsule", "physicalBody", "ship", "station", "phantom", "destroyedShip" };

        public static readonly List<Battle> Rooms = new List<Battle>();

        public class Module { public int desc, index, type, hp, cur, energy, accuracy, damage, overheat, range, flight, radar, scanner, actionTime; public bool Working => cur > 0; }
        public class Crew { public int id, type, module; public JObject json; public List<int[]> chips = new List<int[]>(); }
        public class Body
        {
            public int type = 7, id, x, z, px, pz, desc, mure, mass, evacuate = -1, side;
            public bool destroyed;
            public string name;
            public JObject json;
            public Player owner;
            public float[] energy = { 33, 33, 33 };
            public List<Module> modules = new List<Module>();
            public List<Crew> crews = new List<Crew>();
            public int Sum(Func<Module, int> f) => modules.Where(m => m.Working).Sum(f);
            public int Max(Func<Module, int> f) => modules.Where(m => m.Working).Select(f).DefaultIfEmpty().Max();
        }
        public class Player { public string hash, clientToken; public int side; public bool bot; public Stream stream; public HashSet<int> ended = new HashSet<int>(); public List<Body> ships = new List<Body>(); }
        class Plan { public int ship, type, x, z, weapon, module, wait; }

        public readonly string Token = NewToken(), Mode;
        public readonly int Port;
        public readonly List<Body> Bodies = new List<Body>();
        public readonly List<Player> Players = new List<Player>();
        /// <summary>What the room received, one line per message: "Connected", "Recieved", "move ship 1 to (3, 5)"...</summary>
        public readonly List<string> Received = new List<string>();
        readonly List<Plan> plans = new List<Plan>(), delayed = new List<Plan>();
        /// <summary>True once GameOver is sent.</summary>
        public bool Over;
        int turn;
        Timer timer;
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly Server server;
        readonly JToken db;
        int nextId = 1;

        public static string NewToken() => Guid.NewGuid().ToString("N");

        public static void Stop(Server s)
        {
            lock (Rooms)
            {
                Rooms.ForEach(r => { r.listener.Stop(); r.timer?.Dispose(); r.Players.ForEach(p => p.stream?.Close()); });
                Rooms.Clear();
            }
        }

        /// <summary>A room for the matched players (token hash, ship ids); PvE, pirates, station and tutorial add server-played enemies.</summary>
        public static Battle Create(Server s, string mode, List<(string hash, int[] ships)> players)
        {
            var b = new Battle(s, mode);
            bool together = mode != "duel" && mode != "scramble" && mode != "groupfight";
            foreach (var (hash, ships) in players)
            {
                var p = new Player { hash = hash, side = together ? 0 : b.Players.Count };
                b.Players.Add(p);
                JObject state = s.State.Find("token", hash);
                foreach (int id in ships)
                    b.AddShip(p, (JObject)state["ships"].First(x => (int)x["id"] == id), (JArray)state["station"]["crew_id"]);
            }
            if (together)
            {
                var pirates = new Player { hash = "pirate", side = 1, bot = true };
                b.Players.Add(pirates);
                if (mode == "station")
                    b.AddStation(pirates, (JObject)(s.State.Players.FirstOrDefault(x => !players.Any(p => p.hash == (string)x["token"])) ?? s.State.Players[0])["station"]);
                else
                    foreach (Body ship in b.Bodies.ToList())
                        b.AddShip(pirates, new JObject { ["name"] = "Pirate", ["ship_corp_id"] = b.Db("corps", ship.desc, "description_id")["id"],
                            ["modules_id"] = new JArray(ship.modules.Select(m => new JObject { ["id"] = b.Db("modules", m.desc, "description_id")["id"], ["hex"] = m.index })) }, null);
            }
            var field = new Player { hash = "field", side = -1 };
            foreach (JToken f in s.State.Field)
            {
                var body = new Body { type = Array.IndexOf(BodyTypes, (string)f["type"]), id = b.nextId++, owner = field, side = -1,
                    x = (int)f["hex"][0], z = (int)f["hex"][1], mure = (int?)f["mure"] ?? 0 };
                body.modules.AddRange(f["modules_id"]?.Select(b.NewModule) ?? Enumerable.Empty<Module>());
                b.Bodies.Add(body);
            }
            lock (Rooms) Rooms.Add(b);
            return b;
        }

        Battle(Server s, string mode)
        {
            server = s;
            Mode = mode;
            db = State.Parse(File.ReadAllText(Path.Combine(s.Dir, "data", "db.db")));
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                try { while (true) { var c = listener.AcceptTcpClient(); new Thread(() => Serve(c)) { IsBackground = true }.Start(); } }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        JToken Db(string table, int value, string key = "id") => db[table].First(x => (int)x[key] == value);

        void Place(Body b)
        {
            int row = 4 + 2 * Bodies.Count(x => x.side == b.side), col = b.side == 0 ? 5 : 9;
            b.z = b.pz = row;
            b.x = b.px = col - row / 2;
            b.id = nextId++;
            Bodies.Add(b);
            b.owner.ships.Add(b);
        }

        void AddShip(Player p, JObject ship, JArray crew)
        {
            JToken corp = Db("corps", (int)ship["ship_corp_id"]);
            var b = new Body { name = (string)ship["name"], owner = p, side = p.side, desc = (int)corp["description_id"], mure = (int)corp["mure"], mass = (int)corp["mass"], json = ship };
            b.modules.AddRange(ship["modules_id"].Select(NewModule));
            int seat = b.modules.Find(m => m.type == Array.IndexOf(ModuleTypes, "bridge"))?.index ?? 0;
            foreach (JToken c in crew?.Where(c => ship["crew_id"].Any(id => (int)id == (int)c["id"])) ?? Enumerable.Empty<JToken>())
                b.crews.Add(new Crew { id = (int)c["id"], type = Array.IndexOf(CrewTypes, (string)c["class"]), module = seat, json = (JObject)c,
                    chips = c["biochips_id"].Select(id => Db("biochips", (int)id)).Select(d => new[] { (int)d["description_id"], (bool)d["is_passive"] ? 0 : 1,
                        Array.IndexOf(Effects, (string)d["modificator"]["effect"]) }).ToList() });
            Place(b);
        }

        // A module of db.db at its hex ({id, hex, current_hp}).
        Module NewModule(JToken m)
        {
            JToken d = Db("modules", (int)m["id"]);
            string type = (string)d["type"];
            int hp = (int)d["hp"];
            return new Module { desc = (int)d["description_id"], index = (int)m["hex"], type = Array.IndexOf(ModuleTypes, type), hp = hp,
                cur = (int?)m["current_hp"] ?? hp, energy = (int?)d["produced_energy"] ?? -((int?)d["consume_energy"] ?? 0),
                accuracy = (int?)d["accuracy"] ?? 0, damage = (int?)d["damage"] ?? 0, overheat = (int?)d["overheat"] ?? 0, range = (int?)d["fire_range"] ?? 0,
                flight = (int?)d["flight_range"] ?? 0, radar = type == "radar" ? (int)d["detecting_range"] : 0, scanner = type == "scanner" ? (int)d["detecting_range"] : 0,
                actionTime = (int?)d["action_time"] ?? 0 };
        }

        void AddStation(Player p, JObject station)
        {
            var b = new Body { type = 8, name = "Station", owner = p, side = p.side };
            foreach (JToken h in station["buildings_id"])
            {
                JToken d = Db("buildings", (int)h["id"]);
                b.modules.Add(new Module { desc = (int)d["description_id"], index = (int)h["hex"], type = 19, hp = (int)d["hp"], cur = (int)d["hp"],
                    damage = (int?)d["damage"] ?? 0, range = (int?)d["fire_range"] ?? 0, actionTime = (int?)d["action_time"] ?? 0 });
            }
            Place(b);
        }

        void Serve(TcpClient c)
        {
            Player player = null;
            Stream stream = c.GetStream();
            try
            {
                var r = new BinaryReader(stream);
                while (true)
                {
                    short type = r.ReadInt16();
                    string token = r.ReadString();
                    byte[] body = r.ReadBytes(r.ReadInt32());
                    lock (this)
                    {
                        if (type == Connected && player == null)
                        {
                            player = Players.Find(p => p.hash == token) ?? Players.Find(p => !p.bot && p.stream == null);
                            player.stream = stream;
                            // a client without a token of its own (PvE) knows its ships by the empty token
                            player.clientToken = token == player.hash ? token : "";
                            Got("Connected");
                            Send(player, StartGameInfo, w =>
                            {
                                w.Write(SizeX); w.Write(SizeZ); w.Write(TurnTime);
                                var team = Bodies.Where(x => x.side == player.side && x.owner != player && x.type == 7).ToList();
                                w.Write(team.Count);
                                team.ForEach(x => w.Write(x.id));
                                w.Write("stand-in 1");
                                w.Write(0);
                                WriteBodies(w, player, Seen(player, new List<Body>()));
                            });
                            SendShips(player);
                            Send(player, StartTurn, w => w.Write(-1));
                            if (turn == 0) NextTurn();
                        }
                        else if (type == ActionRecieved) Action(player, new BinaryReader(new MemoryStream(body)));
                        else if (type == EndActionsPhase) EndTurn(player, Bodies.Where(x => x.owner == player).Select(x => x.id));
                        else if (type == LeaveTheBattle) Add(player, new Plan { ship = BitConverter.ToInt32(body, 0), type = 5 }, "leave ship ");
                        else Got(type == 11114 ? "Recieved" : type == GameEnded ? "GameEnded" : "message " + type);
                    }
                }
            }
            catch (Exception e) { if (!(e is IOException || e is ObjectDisposedException)) server.Log.WriteLine(e); }
            // dropped: the player may come back with its token
            lock (this) if (player?.stream == stream) player.stream = null;
        }

        void Action(Player p, BinaryReader r)
        {
            var a = new Plan { type = r.ReadByte(), ship = r.ReadInt32() };
            switch (a.type)
            {
                case 0: a.x = r.ReadInt32(); a.z = r.ReadInt32(); Add(p, a, "move ship "); break;
                case 1: a.x = r.ReadInt32(); a.z = r.ReadInt32(); a.weapon = r.ReadByte(); a.module = r.ReadInt32(); Add(p, a, "shot ship "); break;
                case 2: a.x = r.ReadInt32(); a.z = r.ReadInt32(); a.weapon = r.ReadInt32(); a.module = r.ReadInt32(); Add(p, a, "biochip ship "); break;
                case 3: Add(p, a, "escape ship "); break;
                case 4:
                    Body ship = Bodies.Find(b => b.id == a.ship && b.owner == p);
                    float[] e = { r.ReadSingle(), r.ReadSingle(), r.ReadSingle() };
                    if (ship != null) ship.energy = e;
                    Got("end turn ship " + a.ship + " energy " + string.Join("/", e.Select(f => f.ToString(System.Globalization.CultureInfo.InvariantCulture))));
                    EndTurn(p, new[] { a.ship });
                    break;
            }
        }

        void Add(Player p, Plan a, string what)
        {
            if (Bodies.Any(b => b.id == a.ship && b.owner == p)) plans.Add(a);
            Got(what + a.ship + (a.type >= 3 ? "" : " to (" + a.x + ", " + a.z + ")") + (a.type == 1 ? " weapon " + a.weapon + " module " + a.module
                : a.type == 2 ? " crew " + a.weapon + " biochip " + a.module : ""));
        }

        void Got(string line)
        {
            Received.Add(line);
            server.Log.WriteLine("battle " + Port + ": " + line);
        }

        void EndTurn(Player p, IEnumerable<int> ships)
        {
            p.ended.UnionWith(ships);
            if (!Over && Players.All(x => x.bot || Bodies.All(b => b.owner != x || x.ended.Contains(b.id))))
                Play();
        }

        void NextTurn()
        {
            int t = ++turn;
            timer?.Dispose();
            timer = new Timer(_ => { lock (this) if (turn == t && !Over) TimeOut(); }, null, TurnTime * 1000, Timeout.Infinite);
        }

        // The turn's time is out: the connected players are told to end it, a dropped player's ships end it as they stand.
        void TimeOut()
        {
            Got("turn time is out");
            var humans = Players.Where(p => !p.bot).ToList();
            foreach (Player p in humans.Where(p => p.stream != null && Bodies.Any(b => b.owner == p && !p.ended.Contains(b.id))))
                Send(p, ForceEndTurn, w => { });
            foreach (Player p in humans.Where(p => p.stream == null))
                EndTurn(p, Bodies.Where(b => b.owner == p).Select(b => b.id));
        }

        // What a player sees: its side, and what is in the radar range of its side's bodies that are not gone.
        HashSet<Body> Seen(Player p, List<Body> gone) => Bodies.Where(b => b.side == p.side || Bodies.Any(o => o.side == p.side && !gone.Contains(o)
            && Distance(o.x, o.z, b.x, b.z) <= o.Max(m => m.radar))).ToHashSet();

        static int Distance(int x1, int z1, int x2, int z2) => Math.Max(Math.Max(Math.Abs(x1 - x2), Math.Abs(z1 - z2)), Math.Abs(x1 + z1 - x2 - z2));

        // The turn, plainly: escapes count down, moves land on their hex (or collide with its holder), then every shot hits the body
        // on its hex; each player is sent what it saw before or sees after the turn.
        void Play()
        {
            var results = new List<Action<BinaryWriter>>();
            var gone = new List<Body>();
            int iteration = 1;
            Body Ship(int id) => Bodies.Find(b => b.id == id && !gone.Contains(b));
            var humans = Players.Where(p => !p.bot).ToList();
            var before = humans.ToDictionary(p => p, p => Seen(p, gone));
            foreach (Plan a in plans.Where(a => a.type >= 3)) Ship(a.ship).evacuate = a.type == 3 ? 3 : 1;
            foreach (Body b in Bodies.Where(b => b.evacuate >= 0))
                if (--b.evacuate <= 0)
                {
                    gone.Add(b);
                    results.Add(w => { w.Write(6); w.Write(b.id); w.Write(1); });
                }
            foreach (Plan a in plans.Where(a => a.type == 0))
            {
                Body b = Ship(a.ship), holder = Bodies.Find(o => o != b && !gone.Contains(o) && o.x == a.x && o.z == a.z);
                if (b == null || a.x + a.z / 2 < 0 || a.x + a.z / 2 >= SizeX || a.z < 0 || a.z >= SizeZ
                    || Distance(b.x, b.z, a.x, a.z) > b.Sum(m => m.flight) * b.energy[0] / 100f) continue;
                if (holder == null) { b.x = a.x; b.z = a.z; }
                else results.Add(w => { w.Write(3); w.Write(b.id); w.Write(1); w.Write(holder.id); });
            }
            // the delayed shots whose turn has come fire; server-played bodies aim at the nearest enemy ship, a station's slow gun a turn later
            var shots = plans.Where(a => a.type == 1).Concat(delayed.Where(d => --d.wait == 0)).ToList();
            delayed.RemoveAll(shots.Contains);
            foreach (Body bot in Bodies.Where(b => b.owner.bot))
                foreach (Module gun in bot.modules.Where(m => m.Working && m.damage > 0 && !delayed.Any(d => d.ship == bot.id && d.weapon == m.index)))
                {
                    Body target = Bodies.Where(b => b.side != bot.side && b.type == 7 && Distance(b.x, b.z, bot.x, bot.z) <= gun.range)
                        .OrderBy(b => Distance(b.x, b.z, bot.x, bot.z)).FirstOrDefault();
                    if (target == null) continue;
                    var shot = new Plan { ship = bot.id, x = target.x, z = target.z, weapon = gun.index, module = target.modules.First(m => m.Working).index };
                    if (bot.type == 8 && gun.actionTime > 1)
                    {
                        shot.wait = gun.actionTime - 1;
                        delayed.Add(shot);
                        results.Add(w => { w.Write(7); w.Write(bot.id); w.Write(1); w.Write(shot.x); w.Write(shot.z); w.Write(shot.weapon); w.Write(true); });
                    }
                    else shots.Add(shot);
                }
            foreach (Plan a in shots)
            {
                Body from = Ship(a.ship), to = Bodies.Find(b => b.x == a.x && b.z == a.z && !gone.Contains(b));
                Module gun = from?.modules.Find(m => m.index == a.weapon && m.Working);
                if (gun == null || to == null && a.module >= 0) continue;
                int it = 1 + iteration++ % (Iterations - 1);
                Module hit = to?.modules.Find(m => m.index == a.module && m.Working) ?? to?.modules.Find(m => m.Working);
                int damage = Math.Max(0, (int)(gun.damage * from.energy[2] / 100));
                if (a.wait == 0 && from.type == 8 && gun.actionTime > 1)
                    results.Add(w => { w.Write(7); w.Write(from.id); w.Write(it); w.Write(a.x); w.Write(a.z); w.Write(a.weapon); w.Write(false); });
                if (a.module < 0)
                    results.Add(w => { w.Write(1); w.Write(from.id); w.Write(it); w.Write(a.x); w.Write(a.z); w.Write(a.weapon); w.Write(-1); });
                else
                    results.Add(w => { w.Write(0); w.Write(from.id); w.Write(it); w.Write(to.id); w.Write(a.weapon); w.Write(a.module); w.Write(damage); });
                if (hit == null) continue;
                hit.cur = Math.Max(0, hit.cur - damage);
                bool destroyed = to.destroyed = !to.modules.Any(m => m.Working);
                if (destroyed) gone.Add(to);
                if (!hit.Working)
                    results.Add(w => { w.Write(2); w.Write(to.id); w.Write(it); w.Write(from.id); w.Write(to.type); w.Write(!destroyed); });
            }
            foreach (Plan a in plans.Where(a => a.type == 2))
                Ship(a.ship)?.crews.Find(c => c.id == a.weapon)?.chips.Where(c => c[0] == a.module).ToList().ForEach(c => c[1] = 0);
            plans.Clear();
            Reinforce();
            Over = Players.Any(p => Bodies.All(b => b.side != p.side || gone.Contains(b)));
            foreach (Player p in humans)
            {
                p.ended.Clear();
                HashSet<Body> after = Seen(p, gone);
                var shown = Bodies.Where(b => before[p].Contains(b) || after.Contains(b)).ToList();
                Send(p, Ships, w => { w.Write(Iterations); w.Write(shown.Count); WriteBodies(w, p, shown); });
                results.ForEach(r => Send(p, AllIterationsResult, r));
                foreach (Body b in shown.Where(b => !gone.Contains(b) && before[p].Contains(b) != after.Contains(b)))
                    Send(p, AllIterationsResult, w => { w.Write(4); w.Write(b.id); w.Write(after.Contains(b) ? 1 : Iterations - 1); });
                Send(p, AllIterationsResult, w => w.Write(5));
                if (!Over) Send(p, StartTurn, w => w.Write(-1));
            }
            Bodies.RemoveAll(gone.Contains);
            Bodies.ForEach(b => { b.px = b.x; b.pz = b.z; });
            if (!Over) NextTurn();
            else humans.ForEach(p => Send(p, GameOver, w => End(w, p)));
        }

        // The battle's end for a player, as WinLose reads it: won, rewards shown, each ship's changes with its crew's, then the
        // player's (after, before) pairs: stars, rank, rating, level, experience. The player's state takes the changes: battles
        // and levels, modules' hp; a winner's ship that stayed brings credits, technology and energy; a destroyed ship is lost
        // and its crew die; a crew member whose module was destroyed is injured (a curable perk).
        void End(BinaryWriter w, Player p)
        {
            JObject state = server.State.Find("token", p.hash), user = (JObject)state["user"], station = (JObject)state["station"];
            bool win = Bodies.Any(b => b.side == p.side);
            w.Write(win); w.Write(true); w.Write(p.ships.Count);
            foreach (Body b in p.ships)
            {
                JObject ship = b.json;
                int battles = (int)ship["battles"], lvl = (int)ship["lvl"];
                ship["battles"] = battles + 1;
                ship["lvl"] = Level("ship_levels", battles + 1, lvl);
                for (int i = 0; i < b.modules.Count; i++) ship["modules_id"][i]["current_hp"] = b.modules[i].cur;
                w.Write(b.id); w.Write(battles); w.Write(battles + 1); w.Write(lvl); w.Write((int)ship["lvl"]);
                void Gain(string key, int amount)
                {
                    int had = (int)station[key];
                    station[key] = Math.Min(had + (win && !b.destroyed ? amount : 0), (int)station["max_" + key]);
                    w.Write(had); w.Write((int)station[key]);
                }
                Gain("credits", 100); Gain("technology", 20); w.Write(0); w.Write(0); Gain("energy", 20);
                w.Write(b.destroyed);
                w.Write(b.crews.Count);
                foreach (Crew c in b.crews)
                {
                    JObject crew = c.json;
                    int crewBattles = (int?)crew["battles"] ?? 0, crewLevel = (int)crew["lvl"];
                    bool injured = !b.destroyed && !b.modules.Any(m => m.index == c.module && m.Working);
                    var perks = crew["perks_id"].Select(id => (int)Db("perks", (int)id)["description_id"]).ToList();
                    JToken perk = db["perks"].FirstOrDefault(x => (bool)x["curable"] && crew["perks_id"].All(id => (int)id != (int)x["id"]));
                    if (injured && perk != null) ((JArray)crew["perks_id"]).Add(perk["id"]);
                    crew["battles"] = crewBattles + 1;
                    crew["lvl"] = Level("crew_levels", crewBattles + 1, crewLevel);
                    w.Write((string)crew["name"]); w.Write(c.type); w.Write(crewLevel); w.Write((int)crew["lvl"]); w.Write(crewBattles); w.Write(crewBattles + 1);
                    w.Write(b.destroyed ? 2 : injured ? 1 : 0);
                    w.Write(perks.Count); perks.ForEach(w.Write);
                    var now = crew["perks_id"].Select(id => (int)Db("perks", (int)id)["description_id"]).ToList();
                    w.Write(now.Count); now.ForEach(w.Write);
                }
                if (b.destroyed)
                {
                    ship.Remove();
                    b.crews.ForEach(c => c.json.Remove());
                    ((JArray)state["dead_crew"]).Add(new JObject { ["crew"] = new JArray(b.crews.Select(c => c.json)), ["price"] = 10 * b.crews.Count });
                }
            }
            string[] stat = Mode == "station" ? new[] { "stations", "winStations" } : Mode == "duel" || Mode == "scramble" || Mode == "groupfight" ? new[] { "PvP", "winPvP" } : new[] { "PvE", "winPvE" };
            state["statistics"][stat[0]] = (int)state["statistics"][stat[0]] + 1;
            if (win) state["statistics"][stat[1]] = (int)state["statistics"][stat[1]] + 1;
            int exp = (int)user["exp"], rating = (int)user["raiting"], level = (int)user["level_id"], rank = (int)user["rank"];
            user["exp"] = exp + (win ? 50 : 10);
            user["raiting"] = Math.Max(0, rating + (win ? 25 : -10));
            user["level_id"] = Rank("user_levels", (int)user["exp"]);
            user["rank"] = Rank("ranks", (int)user["raiting"]);
            foreach (int v in new[] { win ? Math.Max(1, 3 - p.ships.Count(s => s.destroyed)) : 0, 0, (int)user["rank"], rank, (int)user["raiting"], rating,
                (int)user["level_id"], level, (int)user["exp"], exp }) w.Write(v);
        }

        // The level reached after that many battles (never below the one had); the rank or level whose requirement is not yet met.
        int Level(string table, int battles, int had) => Math.Max(had, db[table].Where(x => (int)x["fights"] <= battles).Max(x => (int)x["lvl"]));
        int Rank(string table, int points) => (int)(db[table].FirstOrDefault(x => (int)x["req"] > points) ?? db[table].Last())["id"];

        void SendShips(Player p)
        {
            var shown = Seen(p, new List<Body>());
            Send(p, Ships, w => { w.Write(Iterations); w.Write(shown.Count); WriteBodies(w, p, shown); });
        }

        void WriteBodies(BinaryWriter w, Player to, IEnumerable<Body> bodies)
        {
            foreach (Body b in bodies)
            {
                w.Write(b.type); w.Write(b.id);
                if (b.type == 8) { w.Write(b.x); w.Write(b.z); WriteModules(w, b); continue; }
                // the field's bodies, as their Init reads them: an asteroid's size, the hex (and the hex it moves to), a drone's laser turret
                if (b.type != 7)
                {
                    if (b.type == 2) w.Write(b.mure);
                    w.Write(b.x); w.Write(b.z);
                    if (b.type >= 2 && b.type <= 5) { w.Write(b.x); w.Write(b.z); }
                    if (b.type == 3) WriteModule(w, b.modules[0]);
                    continue;
                }
                w.Write(b.owner == to ? to.clientToken : b.owner.hash);
                w.Write(b.px); w.Write(b.pz); w.Write(b.x); w.Write(b.z);
                WriteGeneral(w, b.modules.Sum(m => m.hp), b.Sum(m => m.cur), b.Max(m => m.accuracy), b.Sum(m => Math.Max(0, m.energy)), b.Max(m => m.scanner), b.Max(m => m.radar), b.Sum(m => m.flight));
                w.Write(b.mass); w.Write(b.desc); w.Write(b.mure); w.Write(b.name); w.Write(0); w.Write(0); w.Write(0);
                WriteModules(w, b);
                foreach (float e in b.energy) w.Write(e);
                var scanned = Bodies.Where(o => o.side != b.side && Distance(o.x, o.z, b.x, b.z) <= b.Max(m => m.scanner)).ToList();
                w.Write(Bodies.Count); Bodies.ForEach(o => w.Write(o.id));
                w.Write(scanned.Count); scanned.ForEach(o => w.Write(o.id));
                w.Write(1);
                w.Write(b.crews.Count);
                foreach (Crew c in b.crews)
                {
                    w.Write(c.id); w.Write(c.type); w.Write(c.chips.Count);
                    foreach (int[] chip in c.chips) { w.Write(chip[0]); w.Write(chip[1] == 1); w.Write(chip[2]); }
                    w.Write(false); w.Write(c.module);
                }
                w.Write(Math.Max(0, b.evacuate));
            }
        }

        static void WriteModules(BinaryWriter w, Body b)
        {
            w.Write(b.modules.Count);
            b.modules.ForEach(m => WriteModule(w, m));
        }

        static void WriteModule(BinaryWriter w, Module m)
        {
            w.Write(m.desc);
            WriteGeneral(w, m.hp, m.cur, m.accuracy, m.energy, m.scanner, m.radar, m.flight);
            w.Write(m.index); w.Write(!m.Working); w.Write(m.type); w.Write(m.damage); w.Write(m.overheat); w.Write(m.range); w.Write(m.Working ? 0 : 2);
        }

        // GeneralParametersStruct: hp, currentHP, accuracy, energy, currentEnergy, shield, noise, scanner, radar, flight range, extraction, action time
        static void WriteGeneral(BinaryWriter w, int hp, int cur, int accuracy, int energy, int scanner, int radar, int flight)
        {
            foreach (int v in new[] { hp, cur, accuracy, energy, energy, 0, 0, scanner, radar, flight, 0, 0 }) w.Write(v);
        }

        void Send(Player p, short type, Action<BinaryWriter> body)
        {
            var b = new MemoryStream();
            body(new BinaryWriter(b));
            var m = new MemoryStream();
            var w = new BinaryWriter(m);
            w.Write(type); w.Write(Token); w.Write((int)b.Length); w.Write(b.ToArray());
            var frame = new MemoryStream();
            new BinaryWriter(frame).Write((int)m.Length);
            m.WriteTo(frame);
            try { p.stream.Write(frame.ToArray()); } catch (Exception) { }
        }
    }
}
