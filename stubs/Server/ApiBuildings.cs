// Stand-in for the game's web API server (plain; not a rebuilt game server): the station's buildings, the item production
// queues and the inventory's sale, from the player's state, with prices and times from db.db.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public static class ApiBuildings
    {
        static readonly string[] Res = { "credits", "energy", "technology", "hard" };

        public static void Register(Server s)
        {
            var h = s.Handlers;
            h["/api/building/buy"] = r => Player(s, r, (p, st) =>
            {
                JObject row = Row(s, "buildings", (int)r["id"]);
                int hex = (int)r["hex"];
                var built = (JArray)st["buildings_id"];
                var onBuild = (JArray)st["on_build"];
                JToken old = built.FirstOrDefault(b => (int)b["hex"] == hex);
                bool upgrade = old != null && row != null && (int)old["id"] == (int)row["id"] - 1 && (int)row["lvl"] > 1;
                if (row == null)
                    return Api.Error("No such building");
                if (!upgrade && (old != null || onBuild.Any(b => (int)b["hex"] == hex)))
                    return Api.Error("The hex is taken");
                if (!upgrade && built.Concat(onBuild).Count(b => (int)Row(s, "buildings", (int)b["id"])["description_id"] == (int)row["description_id"]) >= (int)row["max_count"])
                    return Api.Error("No more buildings of this kind");
                if ((int)row["station_req"] > (int)st["comand_center_lvl"])
                    return Api.Error("Upgrade the command center first");
                if (onBuild.Count >= (int)st["engineers"])
                    return Api.Error("No free engineer");
                if (!Pay(st, row["price"], 1))
                    return Api.Error("Not enough resources");
                onBuild.Add(new JObject { ["id"] = row["id"], ["hex"] = hex, ["date"] = At((int)row["build_time"]) });
                return Api.Ok(new JObject { ["station"] = st });
            });
            h["/api/building/confirm"] = r => Player(s, r, (p, st) =>
            {
                JToken b = OnBuild(st, r);
                if (b == null || Time(b["date"]) > DateTime.UtcNow)
                    return Api.Error("The building is not finished");
                Finish(s, st, b);
                return Api.Ok(new JObject { ["station"] = st });
            });
            h["/api/building/boost"] = r => Player(s, r, (p, st) =>
            {
                JToken b = OnBuild(st, r);
                if (b == null)
                    return Api.Error("The building is not under construction");
                int price = (int)Math.Ceiling(Math.Max(0, (Time(b["date"]) - DateTime.UtcNow).TotalSeconds) / 900);
                if ((int)st["hard_credits"] < price)
                    return Api.Error("Not enough artifacts");
                st["hard_credits"] = (int)st["hard_credits"] - price;
                Finish(s, st, b);
                return Api.Ok(new JObject { ["station"] = st });
            });
            h["/api/building/delete"] = r => Player(s, r, (p, st) =>
            {
                JToken b = OnBuild(st, r);
                if (b == null)
                    return Api.Error("The building is not under construction");
                b.Remove();
                Pay(st, Row(s, "buildings", (int)b["id"])["price"], -1);
                return Api.Ok(new JObject { ["station"] = st });
            });
            h["/api/building/move"] = r => Player(s, r, (p, st) =>
            {
                int to = (int)r["new_hex"];
                JToken b = st["buildings_id"].FirstOrDefault(x => (int)x["id"] == (int)r["id"] && (int)x["hex"] == (int)r["hex"]);
                if (b == null)
                    return Api.Error("No such building");
                if (st["buildings_id"].Concat(st["on_build"]).Any(x => (int)x["hex"] == to))
                    return Api.Error("The hex is taken");
                b["hex"] = to;
                return Api.Ok(new JObject { ["station"] = st });
            });
            h["/api/building/production"] = r => Player(s, r, (p, st) =>
            {
                JToken b = st["buildings_id"].FirstOrDefault(x => (int)x["id"] == (int)r["id"] && (int)x["hex"] == (int)r["hex"]);
                if (b == null)
                    return Api.Error("No such building");
                DateTime since = b["collected"] != null ? Time(b["collected"]) : st["immortalityBegin"]?.Type == JTokenType.String ? Time(st["immortalityBegin"]) : DateTime.UtcNow;
                double hours = (DateTime.UtcNow - since).TotalHours;
                JToken prod = Row(s, "buildings", (int)b["id"])["prod"];
                foreach (string res in new[] { "credits", "energy", "technology" })
                    if (prod?[res] != null)
                        st[res] = Math.Min((int)st["max_" + res], (int)st[res] + (int)((int)prod[res] * hours));
                b["collected"] = State.Time(0);
                return Api.Ok(new JObject { ["station"] = st });
            });
            h["/api/item/check"] = r => Player(s, r, (p, st) =>
            {
                JObject prod = Production(p);
                foreach (JProperty kind in prod.Properties().Where(x => x.Value is JArray).ToList())
                    foreach (JToken item in kind.Value.Where(i => Time(i["time"]) <= DateTime.UtcNow).ToList())
                        Deliver(s, p, kind.Name, item);
                return Queue(p, st);
            });
            h["/api/item/buy"] = r => Player(s, r, (p, st) =>
            {
                string kind = Kind((string)r["type"]);
                JObject row = Row(s, kind == "corp" ? "corps" : kind, (int)r["item_id"]);
                int hex = (int)r["hex"];
                if (row == null || !st["buildings_id"].Any(b => (int)b["hex"] == hex && (int)b["id"] == (int)r["building_id"]))
                    return Api.Error("No such item or building");
                if (!Pay(st, row["price"], 1))
                    return Api.Error("Not enough resources");
                JObject prod = Production(p);
                DateTime start = prod.Properties().SelectMany(x => x.Value as JArray ?? new JArray()).Where(i => (int)i["hex"] == hex)
                    .Select(i => Time(i["time"])).Append(DateTime.UtcNow).Max();
                ((JArray)prod[kind]).Add(new JObject { ["item_id"] = row["id"], ["hex"] = hex, ["time"] = Format(start.AddSeconds((int)(row["build_time"] ?? row["time"]))) });
                JObject answer = Queue(p, st);
                foreach (JProperty f in st.Properties().Where(x => x.Value.Type != JTokenType.Object && x.Value.Type != JTokenType.Array || x.Name == "on_build"))
                    answer[f.Name] = f.Value;
                return answer;
            });
            h["/api/production/delete"] = r => Player(s, r, (p, st) =>
            {
                string kind = Kind((string)r["type"]);
                var items = (JArray)Production(p)[kind];
                bool timed = DateTime.TryParse((string)r["time"], out DateTime time);
                JToken item = items?.FirstOrDefault(i => (int)i["item_id"] == (int)r["item_id"] && (int)i["hex"] == (int)r["hex"] && (!timed || Math.Abs((Time(i["time"]) - time).TotalSeconds) < 1));
                if (item == null)
                    return Api.Error("No such item in production");
                DateTime end = Time(item["time"]);
                DateTime begin = Production(p).Properties().SelectMany(x => x.Value as JArray ?? new JArray())
                    .Where(i => (int)i["hex"] == (int)item["hex"] && Time(i["time"]) < end).Select(i => Time(i["time"])).Append(DateTime.UtcNow).Max();
                foreach (JToken later in Production(p).Properties().SelectMany(x => x.Value as JArray ?? new JArray()).Where(i => (int)i["hex"] == (int)item["hex"] && Time(i["time"]) > end))
                    later["time"] = Format(Time(later["time"]) - (end - begin));
                item.Remove();
                Pay(st, Row(s, kind == "corp" ? "corps" : kind, (int)item["item_id"])["price"], -1);
                return Queue(p, st);
            });
            h["/api/item/boost"] = r => Player(s, r, (p, st) =>
            {
                string kind = Kind((string)r["type"]);
                var items = ((JArray)Production(p)[kind]).ToList();
                int price = (int)Math.Ceiling(items.Sum(i => Math.Max(0, (Time(i["time"]) - DateTime.UtcNow).TotalSeconds)) / 900);
                if (items.Count == 0)
                    return Api.Error("Nothing to speed up");
                if ((int)st["hard_credits"] < price)
                    return Api.Error("Not enough artifacts");
                st["hard_credits"] = (int)st["hard_credits"] - price;
                foreach (JToken item in items)
                    Deliver(s, p, kind, item);
                return Queue(p, st);
            });
            h["/api/item/sell"] = r => Player(s, r, (p, st) =>
            {
                bool corp = (string)r["type"] == "corp";
                JObject row = Row(s, corp ? "corps" : "modules", (int)r["id"]);
                JToken item = p["inventory"][corp ? "corp" : "modules"].FirstOrDefault(i => (int)i["id"] == (int)r["id"] && (corp || (int)i["current_hp"] == (int)r["hp"]));
                if (row == null || item == null)
                    return Api.Error("No such item in the inventory");
                double worth = corp ? 1 : (double)r["hp"] / (int)row["hp"];
                st["credits"] = Math.Min((int)st["max_credits"], (int)st["credits"] + (int)Math.Round((int)row["price"]["credits"] * worth * 0.5));
                item["amount"] = (int)item["amount"] - 1;
                if ((int)item["amount"] == 0)
                    item.Remove();
                return Api.Ok(new JObject { ["station"] = st, ["inventory"] = p["inventory"] });
            });
        }

        static JToken Player(Server s, JObject r, Func<JObject, JObject, JToken> act)
        {
            JObject p = s.State.Player(r);
            return p == null ? Api.Error("Player not found") : act(p, (JObject)p["station"]);
        }

        static JObject Row(Server s, string table, int id)
        {
            var db = State.Parse(File.ReadAllText(Path.Combine(s.Dir, "data", "db.db")));
            return (JObject)db[table]?.FirstOrDefault(x => (int)x["id"] == id);
        }

        // Debits (sign 1) or refunds (sign -1) a price of db.db; false, and nothing changed, when it cannot be paid.
        static bool Pay(JObject st, JToken price, int sign)
        {
            string Field(string res) => res == "hard" ? "hard_credits" : res;
            if (sign > 0 && Res.Any(res => (int)(price?[res] ?? 0) > (int)st[Field(res)]))
                return false;
            foreach (string res in Res)
            {
                int v = (int)st[Field(res)] - sign * (int)(price?[res] ?? 0);
                st[Field(res)] = res == "hard" ? v : Math.Min(v, (int)st["max_" + res]);
            }
            return true;
        }

        static JToken OnBuild(JObject st, JObject r)
        {
            return st["on_build"].FirstOrDefault(b => (int)b["id"] == (int)r["id"] && (int)b["hex"] == (int)r["hex"]);
        }

        // A finished building takes its hex (an upgrade replaces the level below); the command center sets the station's level.
        static void Finish(Server s, JObject st, JToken b)
        {
            b.Remove();
            JObject row = Row(s, "buildings", (int)b["id"]);
            var built = (JArray)st["buildings_id"];
            built.FirstOrDefault(x => (int)x["hex"] == (int)b["hex"])?.Remove();
            built.Add(new JObject { ["id"] = b["id"], ["hex"] = b["hex"] });
            if ((int)row["description_id"] == 1)
                st["comand_center_lvl"] = row["lvl"];
        }

        static string Kind(string type)
        {
            return type == "corp" ? "corp" : type.TrimEnd('s') + "s";
        }

        static JObject Production(JObject p)
        {
            return (JObject)(p["item_production"] ??= new JObject { ["id"] = p["station"]["id"], ["corp"] = new JArray(), ["modules"] = new JArray(), ["biochips"] = new JArray(), ["steelplates"] = new JArray() });
        }

        static JObject Queue(JObject p, JObject st)
        {
            return Api.Ok(new JObject { ["item_production"] = Production(p), ["station"] = st, ["inventory"] = p["inventory"] });
        }

        // A finished item goes to the inventory: modules at full strength, one more of the same otherwise.
        static void Deliver(Server s, JObject p, string kind, JToken item)
        {
            item.Remove();
            int id = (int)item["item_id"];
            var inv = (JArray)(p["inventory"][kind] ??= new JArray());
            int hp = kind == "modules" ? (int)Row(s, "modules", id)["hp"] : 0;
            JToken same = inv.FirstOrDefault(i => (int)i["id"] == id && (kind != "modules" || (int)i["current_hp"] == hp));
            if (same != null)
                same["amount"] = (int)same["amount"] + 1;
            else
                inv.Add(kind == "modules" ? new JObject { ["id"] = id, ["amount"] = 1, ["current_hp"] = hp } : new JObject { ["id"] = id, ["amount"] = 1 });
        }

        static DateTime Time(JToken t)
        {
            return DateTime.ParseExact((string)t, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        static string Format(DateTime t)
        {
            return t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        static string At(int seconds)
        {
            return Format(DateTime.UtcNow.AddSeconds(seconds));
        }
    }
}
