// Stand-in for the game's web API server (plain; not a rebuilt game server): the players' state in memory, seeded from seed.json.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public class State
    {
        public readonly JArray Players;
        public readonly JArray Sectors;
        /// <summary>The battle field's other bodies, each with its type and hex.</summary>
        public readonly JArray Field;
        private readonly string _seed;

        public State(string seedPath)
        {
            _seed = File.ReadAllText(seedPath);
            Players = (JArray)Parse(_seed)["players"];
            Sectors = (JArray)Parse(_seed)["sectors"];
            Field = (JArray)Parse(_seed)["field"];
        }

        public static JToken Parse(string json)
        {
            return JsonConvert.DeserializeObject<JToken>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }

        public static string Time(double hours)
        {
            return DateTime.UtcNow.AddHours(hours).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public JObject Find(string path, string value)
        {
            return Players.Children<JObject>().FirstOrDefault(p => value != null && (string)p.SelectToken(path) == value);
        }

        public JObject Player(JObject request)
        {
            var p = Find("token", (string)request["token"]);
            // as the daily server does: a day later than the last collection, the bonus can be collected again
            if (p?["bonus_day"] != null && (string)p["bonus_day"] != Time(0).Substring(0, 10))
                p["user"]["collect_bonus"] = false;
            return p;
        }

        // A new player gets the seed's first station, under protection for a day.
        public JObject AddPlayer(string token, string name)
        {
            var p = (JObject)Parse(_seed)["players"][0];
            int id = Players.Count + 1;
            p["token"] = token;
            p["password"] = null;
            p["user"]["id"] = id;
            p["user"]["name"] = name;
            p["user"]["email"] = null;
            p["user"]["tutorial"] = false;
            p["station"]["id"] = id;
            p["station"]["immortalityBegin"] = Time(0);
            p["station"]["immortalityEnd"] = Time(24);
            p["inventory"]["id"] = id;
            Players.Add(p);
            return p;
        }
    }
}
