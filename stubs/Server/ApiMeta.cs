// Stand-in for the game's web API server (plain; not a rebuilt game server): daily bonus, profile, achievements and rating,
// mail, premium items for artifacts, artifacts bought for money, the corporation's storage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public static class ApiMeta
    {
        /// <summary>The store's answer whether a transaction was paid: none is, unless the host asks the billing stand-in.</summary>
        public static Func<string, bool> Paid = t => false;

        // the daily bonus of each day of the week; the premium items (each engineer is sold once)
        static readonly JArray Week = JArray.Parse("[{type:'credits',amount:300},{type:'energy',amount:200},{type:'technology',amount:100},{type:'hard',amount:5},{type:'credits',amount:600},{type:'energy',amount:400},{type:'hard',amount:10}]");
        static readonly JArray Premium = JArray.Parse("[{id:30,title:'Captain',price:30,type:'captain'},{id:32,title:'Engineer',price:20,type:'engineer'},{id:33,title:'Second engineer',price:40,type:'engineer'}]");

        public static void Register(Server s)
        {
            var corps = (JArray)State.Parse(File.ReadAllText(Path.Combine(s.Dir, "seed.json")))["corporations"];
            var credited = new HashSet<string>();
            void On(string path, Func<JObject, JObject, JToken> f) =>
                s.Handlers[path] = r => s.State.Player(r) is JObject p ? f(p, r) : Api.Error("Player not found");
            JObject Corp(JObject p) => corps.Children<JObject>().FirstOrDefault(c => (string)c["id"] == (string)p["user"]["corp_id"]);
            JObject Storage(JObject p, JObject c) => new JObject
            {
                ["take_count"] = p["take_count"], ["max_take_count"] = c["max_take_count"],
                ["modules"] = c["modules"], ["corp"] = c["corp"], ["steelplates"] = c["steelplates"]
            };

            On("/api/bonus/collect", (p, r) =>
            {
                var u = p["user"];
                if ((bool)u["collect_bonus"])
                    return Api.Error("The bonus has already been collected today");
                var bonus = Week[(int)u["days_count"] % Week.Count].DeepClone();
                string field = (string)bonus["type"] == "hard" ? "hard_credits" : (string)bonus["type"];
                p["station"][field] = (int)p["station"][field] + (int)bonus["amount"];
                u["collect_bonus"] = true;
                p["bonus_day"] = State.Time(0).Substring(0, 10);
                u["days_count"] = (int)u["days_count"] + 1;
                ((JArray)u["bonuses"]).Add(bonus);
                return Api.Ok(new JObject { ["bonus"] = bonus, ["user"] = u, ["station"] = p["station"], ["new_achievment"] = Achieve(p, 2) });
            });
            On("/api/statistics/get", (p, r) => Api.Ok(new JObject { ["statistics"] = p["statistics"], ["user"] = p["user"] }));
            On("/api/get/achievements", (p, r) => Api.Ok(new JObject { ["achievements"] = p["achievements"] }));
            On("/api/get/user", (p, r) => Api.Ok(new JObject { ["user"] = p["user"] }));
            On("/api/rating/get", (p, r) =>
            {
                var places = s.State.Players.OrderByDescending(o => (int)o["user"]["raiting"])
                    .Select((o, i) => new JObject { ["position"] = i + 1, ["name"] = o["user"]["name"], ["rating"] = o["user"]["raiting"] }).ToList();
                return Api.Ok(new JObject { ["top"] = new JArray(places.Take(5)), ["user_place"] = places.First(t => (string)t["name"] == (string)p["user"]["name"]) });
            });

            On("/api/mail/inbox", (p, r) => Api.Ok(new JObject { ["messages"] = p["mail"] }));
            On("/api/mail/markasread", (p, r) =>
            {
                var mail = r["message_ids"].Select(id => p["mail"].FirstOrDefault(m => (int)m["id"] == (int)id)).ToList();
                if (mail.Contains(null))
                    return Api.Error("Message not found");
                mail.ForEach(m => m["is_read"] = true);
                return Api.Ok();
            });
            On("/api/mail/delete", (p, r) =>
            {
                foreach (var m in p["mail"].Where(m => r["messages_id"].Any(id => (int)id == (int)m["id"])).ToList())
                    m.Remove();
                return Api.Ok();
            });

            On("/api/premium/get", (p, r) => new JArray(Premium.Where(i => (string)i["type"] != "engineer" || !Bought(p).Any(b => (int)b == (int)i["id"]))));
            On("/api/premium/buy", (p, r) =>
            {
                var item = Premium.FirstOrDefault(i => (int)i["id"] == (int)r["id"]);
                var st = p["station"];
                bool captain = (string)item?["type"] == "captain";
                if (item == null || !captain && Bought(p).Any(b => (int)b == (int)item["id"]))
                    return Api.Error("The item is not on sale");
                if (captain && (int)st["max_captain"] >= 4)
                    return Api.Error("You have the most captains");
                if ((int)st["hard_credits"] < (int)item["price"])
                    return Api.Error("Not enough artifacts");
                st["hard_credits"] = (int)st["hard_credits"] - (int)item["price"];
                if (captain)
                    st["max_captain"] = (int)st["max_captain"] + 1;
                else
                {
                    st["engineers"] = (int)st["engineers"] + 1;
                    st["max_engineers"] = (int)st["max_engineers"] + 1;
                    Bought(p).Add(item["id"]);
                }
                return Api.Ok(new JObject { ["station"] = st });
            });
            // artifacts bought for money: only a transaction the store says was paid, once
            On("/api/donation", (p, r) =>
            {
                string t = (string)r["transaction_token"];
                if (!Paid(t) || !credited.Add(t))
                    return Api.Error("The payment was not received");
                p["station"]["hard_credits"] = (int)p["station"]["hard_credits"] + (int)r["value"];
                return Api.Ok(new JObject { ["station"] = p["station"] });
            });

            On("/api/corporation/storage/show", (p, r) =>
                Corp(p) is JObject c ? Api.Ok(new JObject { ["corporation_inventory"] = Storage(p, c) }) : Api.Error("You are not in a corporation"));
            foreach (bool take in new[] { false, true })
                On(take ? "/api/corporation/storage/take" : "/api/corporation/storage/put", (p, r) =>
                {
                    var c = Corp(p);
                    string key = (string)r["type"] == "corp" ? "corp" : r["type"] + "s";
                    if (c == null)
                        return Api.Error("You are not in a corporation");
                    if (take && (int)p["take_count"] >= (int)c["max_take_count"])
                        return Api.Error("You have taken the most items for today");
                    if (!Move((JArray)(take ? c : p["inventory"])[key], (JArray)(take ? p["inventory"] : c)[key], (int)r["item_id"]))
                        return Api.Error(take ? "The storage holds no such item" : "You have no such item");
                    if (take)
                        p["take_count"] = (int)p["take_count"] + 1;
                    return Api.Ok(new JObject { ["corporation_inventory"] = Storage(p, c), ["inventory"] = p["inventory"] });
                });
        }

        // counts progress on an achievement; its id when this completes it, else 0
        static int Achieve(JObject p, int id)
        {
            var a = p["achievements"].First(x => (int)x["id"] == id);
            a["cur"] = (int)a["cur"] + 1;
            if ((bool)a["get"] || (int)a["cur"] < (int)a["max"])
                return 0;
            a["get"] = true;
            return id;
        }

        static JArray Bought(JObject p)
        {
            return (JArray)(p["premium"] ?? (p["premium"] = new JArray()));
        }

        // one of an item from a list to another
        static bool Move(JArray from, JArray to, int id)
        {
            var item = from?.FirstOrDefault(i => (int)i["id"] == id);
            if (item == null || to == null)
                return false;
            var there = to.FirstOrDefault(i => (int)i["id"] == id);
            if (there == null)
            {
                to.Add(there = item.DeepClone());
                there["amount"] = 0;
            }
            there["amount"] = (int)there["amount"] + 1;
            item["amount"] = (int)item["amount"] - 1;
            if ((int)item["amount"] == 0)
                item.Remove();
            return true;
        }
    }
}
