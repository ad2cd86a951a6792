// Stand-in for the game's web API server (plain; not a rebuilt game server): the plainest answers to the
// endpoints that the start reaches, from the player's state, so that the start completes.
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public static class ApiStart
    {
        public static void Register(Server s)
        {
            var h = s.Handlers;
            h["/api/fetchos"] = r =>
            {
                var p = s.State.Player(r);
                if (p == null)
                    return Api.Error("Player not found");
                p["user"]["os_id"] = r["os_id"];
                return Api.Ok();
            };
        }
    }
}
