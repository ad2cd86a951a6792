// Stand-in for the game's web API server (plain; not a rebuilt game server): the tutorial's phases in the player's state
// (user.tutorial, user.phase as Globals.TutorialPhase: FirstBattle, FirstMeta, SecondBattle, SecondMeta, Complete). The
// tutorial's station (seed.json "tutorial") is the player's when its first battle is asked for; each phase keeps the state
// it began with, which a restart of the phase puts back.
using System.IO;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public static class ApiTutorial
    {
        static readonly string[] Kept = { "station", "inventory", "ships" };

        public static void Register(Server s)
        {
            var h = s.Handlers;
            h["/api/tutorial/nextphase"] = r => Phase(s, r, p =>
            {
                p["user"]["phase"] = (int)p["user"]["phase"] + 1;
                Keep(p);
            });
            h["/api/tutorial/restart/phase"] = r => Phase(s, r, p =>
            {
                if (p["tutorial_start"] is JObject start)
                    foreach (var key in Kept)
                        p[key] = start[key].DeepClone();
            });
            h["/api/tutorial/complete"] = r => Phase(s, r, p =>
            {
                p["user"]["tutorial"] = true;
                p["user"]["phase"] = 4;
                p.Remove("tutorial_start");
            });
            // the tutorial from its start, on a new player's station
            h["/api/tutorial/regenerate"] = r =>
            {
                var p = s.State.Player(r);
                if (p == null)
                    return Api.Error("Player not found");
                var seed = Seed(s)["players"][0];
                foreach (var key in Kept)
                    p[key] = seed[key];
                p["station"]["id"] = p["inventory"]["id"] = p["user"]["id"];
                p["user"]["tutorial"] = false;
                p["user"]["phase"] = 0;
                p.Remove("tutorial_start");
                Begin(s, p);
                return Api.Ok(new JObject { ["station"] = p["station"], ["inventory"] = p["inventory"] });
            };
        }

        /// <summary>The first tutorial battle asked for: the player takes the tutorial's station, once.</summary>
        public static void Begin(Server s, JObject p)
        {
            if (p == null || (bool)p["user"]["tutorial"] || (int)p["user"]["phase"] != 0 || p["tutorial_start"] != null)
                return;
            p.Merge(Seed(s)["tutorial"], new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            Keep(p);
        }

        static void Keep(JObject p)
        {
            var start = new JObject();
            foreach (var key in Kept)
                start[key] = p[key].DeepClone();
            p["tutorial_start"] = start;
        }

        static JToken Seed(Server s) => State.Parse(File.ReadAllText(Path.Combine(s.Dir, "seed.json")));

        static JObject Phase(Server s, JObject r, System.Action<JObject> change)
        {
            var p = s.State.Player(r);
            if (p == null)
                return Api.Error("Player not found");
            if ((bool)p["user"]["tutorial"])
                return Api.Error("The tutorial is complete");
            change(p);
            return Api.Ok();
        }
    }
}
