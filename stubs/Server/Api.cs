// Stand-in for the game's web API server (plain; not a rebuilt game server): the endpoints of the start, game data and sign-in.
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public static class Api
    {
        public static void Register(Server s)
        {
            var h = s.Handlers;
            h["/api/time/get"] = r => new JObject { ["time"] = State.Time(0) };
            h["/api/update/info"] = r => new JObject
            {
                ["loc"] = (string)r["loc"] == Md5(Data(s, "loc.db")),
                ["db"] = (string)r["db"] == Md5(Data(s, "db.db"))
            };
            h["/api/download/localization"] = r => Data(s, "loc.db");
            h["/api/download/database"] = r => Data(s, "db.db");
            h["/api/checkname"] = r => s.State.Find("user.name", (string)r["name"]) == null ? Ok() : Error("Name already in use");
            h["/api/authguest"] = r =>
            {
                var p = s.State.Player(r);
                if (p == null)
                {
                    if (s.State.Find("user.name", (string)r["name"]) != null)
                        return Error("Name already in use");
                    p = s.State.AddPlayer((string)r["token"], (string)r["name"]);
                }
                return Ok(new JObject { ["user"] = p["user"], ["station"] = p["station"], ["inventory"] = p["inventory"] });
            };
            h["/api/station/get"] = r =>
            {
                var p = s.State.Player(r);
                return p == null ? Error("Player not found") : Ok(new JObject { ["station"] = p["station"] });
            };
            h["/api/link"] = r =>
            {
                var p = s.State.Player(r);
                var other = s.State.Find("user.email", (string)r["email"]);
                if (p == null)
                    return Error("Player not found");
                if (other != null && other != p)
                    return Error("E-mail already in use");
                p["user"]["email"] = r["email"];
                p["password"] = r["password"];
                return Ok();
            };
            h["/api/auth"] = r =>
            {
                var p = s.State.Find("user.email", (string)r["email"]);
                if (p == null || (string)p["password"] != (string)r["password"])
                    return Error("Wrong e-mail or password");
                return Ok(new JObject { ["token"] = p["token"], ["name"] = p["user"]["name"] });
            };
            h["/api/recover"] = r => s.State.Find("user.email", (string)r["email"]) == null ? Error("E-mail not found") : Ok();
        }

        public static JObject Ok(JObject fields = null)
        {
            var o = new JObject { ["status"] = "ok" };
            if (fields != null)
                o.Merge(fields);
            return o;
        }

        public static JObject Error(string text)
        {
            return new JObject { ["status"] = "error", ["errortext"] = text };
        }

        public static JToken Data(Server s, string file)
        {
            return State.Parse(File.ReadAllText(Path.Combine(s.Dir, "data", file)));
        }

        private static string Md5(JToken t)
        {
            using (var md5 = MD5.Create())
            {
                var sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(t.ToString(Formatting.None))))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
