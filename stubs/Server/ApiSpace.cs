// Stand-in for the game's web API server and its orbit host (plain; not a rebuilt game server): the sectors of the space
// map and their planets' angles, the ships and their flights. A flight takes 10 s a million km between the sectors' orbits
// (a station counts as its sector), plus 10 million km to leave one sector and reach the other; a ship arrives once its
// time has run out; a boost costs an artifact for each 15 minutes left.
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public static class ApiSpace
    {
        const double SecondsPerMkm = 10, Departure = 10;

        public static void Register(Server s)
        {
            var h = s.Handlers;
            h["/api/sectors/get"] = r => Api.Ok(new JObject
            {
                ["sectors"] = new JArray(s.State.Sectors.Select(x => new JObject { ["id"] = x["id"], ["name"] = x["name"], ["speed"] = x["speed"], ["radius"] = x["radius"] }))
            });
            h["/angles/get"] = r => new JObject(s.State.Sectors.Select(x => new JProperty((string)x["id"], x["angle"])));
            h["/api/ship/get"] = r => Player(s, r, p => Api.Ok(new JObject { ["ships"] = Arrive(p) }));
            h["/api/ship/arrival/get"] = r => Player(s, r, p =>
            {
                double mkm = Distance(s, p, r["start"], r["finish"]);
                return Api.Ok(new JObject { ["arrival_time"] = State.Time(mkm * SecondsPerMkm / 3600), ["distance"] = mkm });
            });
            h["/api/ship/travel/status"] = r => Player(s, r, p =>
            {
                var ship = Ship(Arrive(p), r["ship_id"]);
                if (ship == null)
                    return Api.Error("Ship not found");
                bool moving = (string)ship["status"] == "move";
                DateTime start = moving ? When(ship["time"]).AddSeconds(-Distance(s, p, ship["current_sector"], ship["target_sector"]) * SecondsPerMkm) : default;
                return Api.Ok(new JObject
                {
                    ["data"] = new JObject
                    {
                        ["start_time"] = moving ? start.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : null,
                        ["time"] = moving ? ship["time"] : null,
                        ["attack_time"] = null
                    }
                });
            });
            h["/api/ship/travel/boost"] = r => Player(s, r, p =>
            {
                var ship = Ship(Arrive(p), r["ship_id"]);
                if (ship == null || (string)ship["status"] != "move")
                    return Api.Error("The ship is not on its way");
                int price = (int)Math.Ceiling((When(ship["time"]) - DateTime.UtcNow).TotalSeconds / 900);
                if ((int)p["station"]["hard_credits"] < price)
                    return Api.Error("Not enough artifacts");
                p["station"]["hard_credits"] = (int)p["station"]["hard_credits"] - price;
                ship["time"] = State.Time(0);
                Arrive(p);
                return Api.Ok();
            });
        }

        static JToken Player(Server s, JObject r, Func<JObject, JToken> answer)
        {
            var p = s.State.Player(r);
            return p == null ? Api.Error("Player not found") : answer(p);
        }

        // The player's ships, once those whose flight time has run out have arrived.
        static JArray Arrive(JObject p)
        {
            var ships = (JArray)(p["ships"] ?? (p["ships"] = new JArray()));
            foreach (var ship in ships.Children<JObject>())
                if ((string)ship["status"] == "move" && When(ship["time"]) <= DateTime.UtcNow)
                {
                    ship["status"] = "ready";
                    ship["current_sector"] = ship["target_sector"];
                    ship["target_sector"] = null;
                    ship["time"] = null;
                }
            return ships;
        }

        static JObject Ship(JArray ships, JToken id) => ships.Children<JObject>().FirstOrDefault(x => (string)x["id"] == (string)id);

        // Millions of km between two sectors (no sector or an unknown one: the station's).
        static double Distance(Server s, JObject p, JToken from, JToken to) => Math.Abs(Radius(s, p, from) - Radius(s, p, to)) + Departure;

        static double Radius(Server s, JObject p, JToken sector)
        {
            JToken Find(string name) => s.State.Sectors.FirstOrDefault(x => (string)x["name"] == name);
            return (double)(Find((string)sector) ?? Find((string)p["station"]["sector"]))["radius"];
        }

        static DateTime When(JToken time) => DateTime.ParseExact((string)time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }
}
