// Stand-in for the game's web API server (plain; not a rebuilt game server): the asteroid near the station, the user, the cheat.
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public static class ApiExtras
    {
        public static void Register(Server s)
        {
            var h = s.Handlers;
            h["/api/get/user"] = r => Player(s, r, p => Api.Ok(new JObject { ["user"] = p["user"] }));
            // the cheat fills the station's stores
            h["/api/cheat"] = r => Player(s, r, p =>
            {
                var st = p["station"];
                foreach (string res in new[] { "credits", "energy", "technology" })
                    st[res] = st["max_" + res];
                return Api.Ok(new JObject { ["station"] = st });
            });
            // an engineer digs the asteroid, ten seconds per unit of its size
            h["/api/asteroid/sendengineer"] = r => Player(s, r, p =>
            {
                var st = p["station"];
                var a = st["asteroid"] as JObject;
                if (a == null || !a.HasValues)
                    return Api.Error("No asteroid");
                if (a["time"].Type != JTokenType.Null)
                    return Api.Error("The asteroid is being dug");
                if ((int)st["engineers"] <= ((JArray)st["on_build"]).Count)
                    return Api.Error("No free engineer");
                a["start_time"] = State.Time(0);
                a["time"] = State.Time((int)a["size"] / 360.0);
                return Api.Ok(new JObject { ["station"] = st });
            });
            // once dug, the asteroid is gone
            h["/api/asteroid/condition"] = r => Player(s, r, p =>
            {
                var st = p["station"];
                var time = st["asteroid"]?["time"];
                if (time != null && time.Type != JTokenType.Null && DateTime.Parse((string)time, CultureInfo.InvariantCulture) <= DateTime.UtcNow)
                    st["asteroid"] = new JObject();
                return Api.Ok(new JObject { ["station"] = st });
            });
        }

        static JToken Player(Server s, JObject r, Func<JObject, JObject> answer)
        {
            var p = s.State.Player(r);
            return p == null ? Api.Error("Player not found") : answer(p);
        }
    }
}
