// Stand-in for the game's battle server (plain; not a rebuilt game server): the tutorial's second battle (its player's
// user.phase is SecondBattle) brings two more pirates, copies of the player's ship, once its fourth turn is played.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public partial class Battle
    {
        void Reinforce()
        {
            if (Mode != "tutorial" || turn != 4)
                return;
            Player human = Players.First(p => !p.bot);
            if ((int)server.State.Find("token", human.hash)["user"]["phase"] != 2)
                return;
            JObject ship = human.ships[0].json;
            for (int i = 0; i < 2; i++)
                AddShip(Players.First(p => p.bot), new JObject { ["name"] = "Pirate", ["ship_corp_id"] = ship["ship_corp_id"],
                    ["modules_id"] = new JArray(ship["modules_id"].Select(m => new JObject { ["id"] = m["id"], ["hex"] = m["hex"] })) }, null);
        }
    }
}
