// Stand-in for the game's web API server (plain; not a rebuilt game server): the hangar (assembly, templates), the academy,
// the crews on ships and the med centre, from the player's state.
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public static class ApiShips
    {
        const int RookiePrice = 5000;        // the price the academy's confirm window names
        const int AssemblySeconds = 60;      // a minute a module
        const int HealSeconds = 60;          // a minute a curable disease
        const int BiochipRemovalSeconds = 3600;

        class Refusal : Exception { public Refusal(string text) : base(text) { } }

        public static void Register(Server s)
        {
            On(s, "/api/assembly", (p, r) => Assemble(s, p, r, null));
            On(s, "/api/reassembly", (p, r) => Assemble(s, p, r, Ship(p, r["ship_id"])));
            On(s, "/api/ship/assembly/speedup", (p, r) =>
            {
                var ship = Ship(p, r["ship_id"]);
                Need((string)ship["status"] == "assembly", "The ship is not being assembled");
                int price = (int)Math.Ceiling((When(ship["time"]) - DateTime.UtcNow).TotalSeconds / 900);
                Pay(p, "hard_credits", price, "Not enough artifacts");
                Ready(ship);
                return Answer(p, new JObject { ["ships"] = p["ships"] });
            });
            On(s, "/api/template/get", (p, r) => Api.Ok(new JObject { ["templates"] = List(p, "templates") }));
            On(s, "/api/template/add", (p, r) =>
            {
                var corp = Hull(s, r["corp"]);
                var modules = new JArray();
                foreach (var m in r["modules"])
                    modules.Add(new JObject { ["id"] = Int(m["id"]), ["hex"] = Place(corp, modules, m["hex"]) });
                var templates = List(p, "templates");
                templates.Add(new JObject
                {
                    ["id"] = NewId(templates), ["name"] = r["name"],
                    ["template"] = new JObject { ["corp"] = corp["id"], ["modules"] = modules, ["steelplate"] = Int(r["steelplate"]) }
                });
                return Api.Ok(new JObject { ["templates"] = templates });
            });
            On(s, "/api/template/delete", (p, r) =>
            {
                var t = List(p, "templates").FirstOrDefault(x => (int)x["id"] == Int(r["id"]));
                Need(t != null, "Template not found");
                t.Remove();
                return Api.Ok(new JObject { ["templates"] = p["templates"] });
            });
            On(s, "/api/ship/dismiss", (p, r) =>
            {
                var ship = Ship(p, r["ship_id"]);
                Need(Home(ship), "The ship is not at the station");
                foreach (var id in ship["crew_id"])
                    Crew(p, id)["status"] = "ready";
                ship["crew_id"] = new JArray();
                return Answer(p, new JObject { ["crew"] = p["station"]["crew_id"], ["ships"] = p["ships"] });
            });
            On(s, "/api/academy/get/list", (p, r) => Api.Ok(new JObject { ["academy"] = p["academy"] }));
            On(s, "/api/crew/buy", (p, r) =>
            {
                var rookie = ((JArray)p["academy"]["rookies"]).FirstOrDefault(x => (int)x["id"] == Int(r["id"]));
                Need(rookie != null, "Rookie not found");
                Need((string)rookie["class"] != "captain" || Crews(p).Count(c => (string)c["class"] == "captain") < (int)p["station"]["max_captain"],
                    "No room for another captain");
                Pay(p, "credits", RookiePrice, "Not enough credits");
                rookie.Remove();
                AddCrew(p, (JObject)rookie);
                return Answer(p, new JObject { ["academy"] = p["academy"] });
            });
            On(s, "/api/ship/combine", (p, r) =>
            {
                var ship = Ship(p, r["ship_id"]);
                int shipId = (int)ship["id"];
                Need(Home(ship), "The ship is not at the station");
                Need(r["crew"].Count() <= (int)Row(s, "corps", ship["ship_corp_id"])["max_crew"], "Too many crew members for this hull");
                var crew = r["crew"].Select(id => Crew(p, id)).ToList();
                Need(crew.All(c => (string)c["status"] == "ready" || Int(c["status"]) == shipId), "The crew member is busy");
                foreach (var id in ship["crew_id"])
                    Crew(p, id)["status"] = "ready";
                crew.ForEach(c => c["status"] = shipId);
                ship["crew_id"] = new JArray(crew.Select(c => c["id"]));
                return Answer(p, new JObject { ["ships"] = p["ships"] });
            });
            On(s, "/api/crew/dismiss", (p, r) =>
            {
                var crew = Crew(p, r["id"]);
                Need((string)crew["status"] == "ready", "The crew member is busy");
                crew.Remove();
                return Answer(p);
            });
            // the flight time is the one /api/ship/arrival/get gives for the same start and finish
            On(s, "/api/ship/move", (p, r) =>
            {
                var ship = Ship(p, r["ship_id"]);
                Need((string)ship["status"] == "ready" && (string)ship["current_sector"] == (string)r["start"], "The ship is not ready");
                Need(ship["crew_id"].Any(), "The ship has no crew");
                ship["status"] = "move";
                ship["target_sector"] = r["finish"];
                ship["time"] = s.Handlers["/api/ship/arrival/get"](r)["arrival_time"];
                return Answer(p, new JObject { ["ships"] = p["ships"] });
            });
            On(s, "/api/medical/get/crew", (p, r) => Answer(p));
            On(s, "/api/medical/toheal", (p, r) => Api.Ok(new JObject { ["rookie"] = HealTime(s, Crew(p, r["id"])) }));
            On(s, "/api/medical/heal", (p, r) =>
            {
                var crew = Crew(p, r["id"]);
                int seconds = HealTime(s, crew);
                Need((string)crew["status"] == "ready", "The crew member is busy");
                Need(Crews(p).All(c => (string)c["status"] != "healing"), "Another crew member is being healed");
                Wait(crew, "healing", seconds);
                return Answer(p);
            });
            On(s, "/api/medical/confirm", (p, r) =>
            {
                var crew = Crew(p, r["id"]);
                Need((string)crew["status"] == "healing" || (string)crew["status"] == "del_biochip", "Nothing to confirm");
                Need(When(crew["time"]) <= DateTime.UtcNow, "Not finished yet");
                if ((string)crew["status"] == "healing")
                    crew["perks_id"] = new JArray(crew["perks_id"].Where(id => !(bool)Row(s, "perks", id)["curable"]));
                Wait(crew, "ready", 0);
                return Answer(p);
            });
            On(s, "/api/medical/set/biochip", (p, r) =>
            {
                var crew = Crew(p, r["rookie"]);
                var chip = Row(s, "biochips", r["biochip"]);
                Need((string)crew["status"] == "ready", "The crew member is busy");
                Need(crew["biochips_id"].Count() < 3, "All the biochip slots are taken");
                Need(new[] { "common", (string)crew["class"] }.Contains((string)chip["crew_type"]), "This biochip does not suit the crew member");
                Need(crew["biochips_id"].All(id => (int)Row(s, "biochips", id)["description_id"] != (int)chip["description_id"]), "This biochip is installed already");
                Take(p, "biochips", chip["id"], "No such biochip in the inventory");
                ((JArray)crew["biochips_id"]).Add(chip["id"]);
                return Answer(p);
            });
            // the biochip is destroyed at once; the crew member recovers for an hour
            On(s, "/api/medical/delete/biochip", (p, r) =>
            {
                var crew = Crew(p, r["rookie"]);
                var chip = crew["biochips_id"].FirstOrDefault(id => (int)id == Int(r["biochip"]));
                Need((string)crew["status"] == "ready", "The crew member is busy");
                Need(chip != null, "No such biochip on the crew member");
                chip.Remove();
                Wait(crew, "del_biochip", BiochipRemovalSeconds);
                return Answer(p);
            });
            On(s, "/api/medical/get/dead", (p, r) => Api.Ok(new JObject { ["dead_crew"] = List(p, "dead_crew") }));
            // a dead crew is cloned whole, for its price in artifacts
            On(s, "/api/medical/clone", (p, r) =>
            {
                var dead = List(p, "dead_crew");
                int i = Int(r["id"]);
                Need(i >= 0 && i < dead.Count, "Dead crew not found");
                Pay(p, "hard_credits", (int)dead[i]["price"], "Not enough artifacts");
                foreach (JObject c in dead[i]["crew"])
                    AddCrew(p, c);
                dead.RemoveAt(i);
                return Answer(p, new JObject { ["dead_crew"] = dead });
            });
        }

        // A handler of the player's requests; a refusal answers its error text and leaves the state as it was.
        static void On(Server s, string path, Func<JObject, JObject, JToken> handler)
        {
            s.Handlers[path] = r =>
            {
                var p = s.State.Player(r);
                if (p == null)
                    return Api.Error("Player not found");
                var before = p.DeepClone();
                try
                {
                    Assembled(p);
                    return handler(p, r);
                }
                catch (Refusal e)
                {
                    p.ReplaceAll(before.Children());
                    return Api.Error(e.Message);
                }
            };
        }

        // The ships read by the fleet's endpoint (/api/ship/get) show the assemblies finished by then.
        public static void Start(Server s)
        {
            var get = s.Handlers["/api/ship/get"];
            s.Handlers["/api/ship/get"] = r =>
            {
                if (s.State.Player(r) is JObject p)
                    Assembled(p);
                return get(r);
            };
        }

        static void Assembled(JObject p)
        {
            foreach (JObject ship in List(p, "ships"))
                if ((string)ship["status"] == "assembly" && When(ship["time"]) <= DateTime.UtcNow)
                    Ready(ship);
        }

        // Assembles a new ship from a hull of the inventory, or reassembles one in the hangar (its modules and plate go back
        // to the inventory first); the modules and the plate are taken from the inventory.
        static JToken Assemble(Server s, JObject p, JObject r, JObject ship)
        {
            var corp = Hull(s, r["corp"]);
            if (ship == null)
                Take(p, "corp", corp["id"], "No such hull in the inventory");
            else
            {
                Need(Home(ship) && (string)ship["status"] == "ready" && (int)ship["ship_corp_id"] == (int)corp["id"], "The ship is not in the hangar");
                foreach (var m in ship["modules_id"])
                    Give(p, "modules", m);
                if ((int)ship["steelplate"] != 0)
                    Give(p, "steelplates", new JObject { ["id"] = ship["steelplate"] });
            }
            var modules = new JArray();
            foreach (var m in r["modules"])
            {
                int hex = Place(corp, modules, m["hex"]);
                modules.Add(new JObject { ["id"] = Int(m["id"]), ["hex"] = hex, ["current_hp"] = Take(p, "modules", m["id"], "Not enough modules")["current_hp"] });
            }
            Need(modules.Count > 0, "The ship is empty");
            int plate = Int(r["steelplate"]);
            if (plate != 0)
                Take(p, "steelplates", plate, "Not enough steel plates");
            if (ship == null)
            {
                var ships = List(p, "ships");
                ship = new JObject { ["id"] = NewId(ships), ["lvl"] = 1, ["battles"] = 0, ["crew_id"] = new JArray(), ["current_sector"] = null, ["target_sector"] = null };
                ships.Add(ship);
            }
            ship["name"] = r["name"];
            ship["ship_corp_id"] = corp["id"];
            ship["modules_id"] = modules;
            ship["steelplate"] = plate;
            ship["status"] = "assembly";
            ship["time"] = State.Time(modules.Count * AssemblySeconds / 3600.0);
            return Answer(p, new JObject { ["ships"] = p["ships"] });
        }

        // The hex of a module: one of the hull's (the rings its mure gives, and its additional hexes), not taken yet.
        static int Place(JToken corp, JArray placed, JToken hexToken)
        {
            int hex = Int(hexToken);
            Need((hex >= 0 && hex < ((int)corp["mure"] == 2 ? 19 : 7) || corp["additional_hexes"].Any(x => (int)x == hex))
                && placed.All(m => (int)m["hex"] != hex), "The module does not fit the hull");
            return hex;
        }

        static int HealTime(Server s, JToken crew)
        {
            int curable = crew["perks_id"].Count(id => (bool)Row(s, "perks", id)["curable"]);
            Need(curable > 0, "Nothing to heal");
            return curable * HealSeconds;
        }

        static void AddCrew(JObject p, JObject c)
        {
            int id = Crews(p).Select(x => (int)x["id"]).DefaultIfEmpty(0).Max() + 1;
            ((JArray)p["station"]["crew_id"]).Add(new JObject
            {
                ["id"] = id, ["name"] = c["name"], ["class"] = c["class"], ["lvl"] = c["lvl"], ["gender"] = c["gender"],
                ["status"] = "ready", ["perks_id"] = new JArray(), ["biochips_id"] = new JArray(), ["time"] = null, ["heal_time"] = null
            });
        }

        static void Wait(JToken crew, string status, int seconds)
        {
            crew["status"] = status;
            crew["time"] = seconds == 0 ? null : State.Time(seconds / 3600.0);
            crew["heal_time"] = seconds == 0 ? (JToken)null : seconds;
        }

        static void Ready(JObject ship)
        {
            ship["status"] = "ready";
            ship["time"] = null;
        }

        static void Pay(JObject p, string resource, int price, string error)
        {
            Need((int)p["station"][resource] >= price, error);
            p["station"][resource] = (int)p["station"][resource] - price;
        }

        // One item of an inventory list (its row: id, amount, current_hp) taken; the row goes when none is left.
        static JToken Take(JObject p, string list, JToken id, string error)
        {
            var row = List((JObject)p["inventory"], list).FirstOrDefault(x => (int)x["id"] == Int(id) && (int)x["amount"] > 0);
            Need(row != null, error);
            row["amount"] = (int)row["amount"] - 1;
            if ((int)row["amount"] == 0)
                row.Remove();
            return row;
        }

        static void Give(JObject p, string list, JToken item)
        {
            var rows = List((JObject)p["inventory"], list);
            var row = rows.FirstOrDefault(x => (int)x["id"] == (int)item["id"]);
            if (row != null)
                row["amount"] = (int)row["amount"] + 1;
            else
                rows.Add(new JObject { ["id"] = item["id"], ["amount"] = 1, ["current_hp"] = item["current_hp"] });
        }

        static JObject Answer(JObject p, JObject more = null)
        {
            var answer = Api.Ok(new JObject { ["station"] = p["station"], ["inventory"] = p["inventory"] });
            if (more != null)
                answer.Merge(more);
            return answer;
        }

        static JObject Hull(Server s, JToken id)
        {
            var corp = Row(s, "corps", id);
            Need(corp != null, "Unknown hull");
            return corp;
        }

        static JObject Row(Server s, string table, JToken id) =>
            Api.Data(s, "db.db")[table].Children<JObject>().FirstOrDefault(x => (int)x["id"] == Int(id));

        static JObject Ship(JObject p, JToken id) =>
            List(p, "ships").Children<JObject>().FirstOrDefault(x => (int)x["id"] == Int(id)) ?? throw new Refusal("Ship not found");

        static JObject Crew(JObject p, JToken id) =>
            Crews(p).FirstOrDefault(x => (int)x["id"] == Int(id)) ?? throw new Refusal("Crew member not found");

        static JEnumerable<JObject> Crews(JObject p) => p["station"]["crew_id"].Children<JObject>();

        static bool Home(JToken ship) => ship["current_sector"].Type == JTokenType.Null;

        static JArray List(JObject o, string key) => (JArray)(o[key] ?? (o[key] = new JArray()));

        static int NewId(JArray items) => items.Select(x => (int)x["id"]).DefaultIfEmpty(0).Max() + 1;

        static DateTime When(JToken time) =>
            DateTime.SpecifyKind(DateTime.ParseExact((string)time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), DateTimeKind.Utc);

        static int Int(JToken t) => int.TryParse((string)t, out int v) ? v : 0;

        static void Need(bool ok, string error)
        {
            if (!ok)
                throw new Refusal(error);
        }
    }
}
