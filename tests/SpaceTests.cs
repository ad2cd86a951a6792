/*
 * Drives the space map, the sector windows and the fleet list through the UI shell, each test
 * inside Player.Play from an emptied save. Tests set up a case by editing the player's JSON, or
 * the server's sector list and request handlers, before or while the game runs. Fly turns a ship
 * into a trip to Beta with an arrival time, and a later change of that time to now makes the next
 * status answer end the trip. The assertions then read both the shown text and the same JSON after
 * the game's requests.
 */
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// J12–J13: the space map, the sectors and the fleets, as a player runs them through the host.
public class SpaceTests
{
    // Signs in as a new guest; the player's state on the stand-in.
    static JObject Enter(string name)
    {
        Player.Register(name);
        // The player's entry in the server state itself, so edits to it shape the game's next
        // answers.
        return Game.Server.State.Find("user.name", name);
    }

    // The ship as a flight order leaves it: on its way from the station to Beta, arriving in the given seconds.
    static JToken Fly(JObject player, string name, double seconds)
    {
        var ship = player["ships"].First(s => (string)s["name"] == name);
        ship["status"] = "move";
        ship["current_sector"] = null;
        ship["target_sector"] = "Beta";
        // Time takes hours, so the seconds are divided by 3600: Fly(p, "Hawk", 6) sets an arrival
        // 6/3600 of an hour ahead.
        ship["time"] = StandIn.State.Time(seconds / 3600);
        return ship;
    }

    // Opens the space map, waits for the fleets to be known, and shows them.
    static void Fleets()
    {
        Shell.Run("click spaceMapButton");
        // The ships tab text marks the map as loaded before the fleet panel is clicked.
        Assert.True(Shell.Until("[text] ships: Ships", 60));
        Shell.Run("click shipsPanel");
    }

    [Fact]
    public void MapPlacesEachSectorsPlanetAtTheAngleServedAndOpensASector()
    {
        var culture = CultureInfo.CurrentCulture;
        // ru-RU writes 110.4 as 110,4. The culture is restored in finally, so later tests in this
        // process keep their own culture.
        CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
        try
        {
            Player.Play(null, () =>
            {
                // a player whose numbers take a decimal comma; Beta served first, at a distance with a fraction
                var sectors = Game.Server.State.Sectors;
                var beta = sectors[1];
                beta.Remove();
                // Beta is moved to the front of the served list, so the map can't rely on the list
                // order to place its planet.
                sectors.AddFirst(beta);
                beta["angle"] = 135;
                beta["speed"] = 0;
                beta["radius"] = 110.4;
                Enter("Navigator");
                Shell.Run("click spaceMapButton");
                var rotator = SystemRotator.instance;
                foreach (var (planet, angle) in rotator.planets.Zip(new[] { 90.0, 135.0 }))
                {
                    Vector3 p = planet.target.localPosition - rotator.theStar.position;
                    // Atan2(x, y) measures the angle from the star's up axis toward x. It must
                    // match 90 for the first planet and Beta's served 135 for the second, to one
                    // decimal place.
                    Assert.Equal(angle, Math.Atan2(p.x, p.y) * 180 / Math.PI, 1);
                }
                string shown = Shell.Show();
                // Removing \r makes the check independent of line endings.
                Assert.Contains("[text] title: ALPHA BELT\n[text] stationIcon: Station\n[text] title: BETA FIELD", shown.Replace("\r", ""));
                Shell.Run("click Beta field");
                Assert.True(Shell.Until("[text] time: 10 minutes", 60));
                Assert.Contains("[text] sectorInfo: Sector Beta", Shell.Show());
                Assert.Contains("[text] distance: 60 m. km", Shell.Show());
                Assert.Equal(1, rotator.planets.Single(planet => planet.satellite.Contains(rotator.station)).id);
            });
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void AnglesErrorShowsItsWarning()
    {
        Player.Play(null, () =>
        {
            // Without the angles handler that request fails, and the game must show its warning
            // after registration.
            Game.Server.Handlers.Remove("/angles/get");
            Player.Agree();
            Shell.Run("type nameField Stargazer");
            Shell.Until("OK (disabled)", 10, false);
            Shell.Run("click regConfButton");
            Assert.True(Shell.Until("Couldn't get the angles of the planets", 60));
        });
    }

    [Fact]
    public void ShipOnItsWayCountsDownAndArrives()
    {
        Player.Play(null, () =>
        {
            var p = Enter("Traveller");
            var hawk = Fly(p, "Hawk", 6);
            // a third ship on its way home from Alpha, the station's sector, where Falcon stays
            var home = (JObject)hawk.DeepClone();
            home["id"] = 3;
            home["name"] = "Kestrel";
            home["current_sector"] = "Alpha";
            home["target_sector"] = null;
            home["time"] = StandIn.State.Time(30 / 3600.0);
            ((JArray)p["ships"]).Add(home);
            Player.Click("spaceMapButton", "Alpha belt");
            Assert.True(Shell.Until("[text] name: Falcon", 60));
            Player.Click("closeSector", "shipsPanel");
            // Hawk arrives in 6 seconds, so its timer is shown under ten seconds.
            Assert.True(Shell.Until("[text] timer: 00:00:0", 60));
            Assert.Contains("[text] destination: BETA FIELD", Shell.Show());
            // Setting the time to now makes the next status answer land Hawk at Beta, so its
            // destination row disappears.
            hawk["time"] = StandIn.State.Time(0);
            Assert.True(Shell.Until("[text] destination: BETA FIELD", 60, false));
            Assert.Equal(("ready", "Beta"), ((string)hawk["status"], (string)hawk["current_sector"]));
            Assert.Contains("[text] ships: Ships\n[text] title: BETA FIELD", Shell.Show().Replace("\r", ""));
            // Kestrel lands at the station: Alpha keeps its ships icon for Falcon
            home["time"] = StandIn.State.Time(0);
            Shell.Run("click shipsPanel");
            Assert.True(Shell.Until("[text] shipName: Kestrel", 60, false));
            Assert.Contains("[text] ships: Ships\n[text] title: ALPHA BELT", Player.Click("sectorsPanel").Replace("\r", ""));
        });
    }

    [Fact]
    public void PiratesAttackingAShipOnItsWayShowTheirWarning()
    {
        Player.Play(null, () =>
        {
            var hawk = Fly(Enter("Prey"), "Hawk", 600);
            var status = Game.Server.Handlers["/api/ship/travel/status"];
            // Wraps the existing handler: its answer is kept and given an attack_time equal to
            // Hawk's arrival time, so the trip reports an attack.
            Game.Server.Handlers["/api/ship/travel/status"] = r =>
            {
                var answer = status(r);
                answer["data"]["attack_time"] = hawk["time"];
                return answer;
            };
            Fleets();
            Assert.True(Shell.Until("[text] shipName: Hawk", 60));
            Game.Frames(1);
            // The warning must be active inside a ShipWay, not just anywhere in the scene.
            Assert.Contains(EngineLoop.AllObjects, g => g.name == "warning" && g.activeInHierarchy && g.GetComponentInParent<ShipWay>() != null);
        });
    }

    [Fact]
    public void BoostWithEnoughArtifactsEndsTheTripAndOneWithoutIsRefused()
    {
        Player.Play(null, () =>
        {
            var p = Enter("Racer");
            int artifacts = (int)p["station"]["hard_credits"];
            var falcon = Fly(p, "Falcon", 13 * 3600);
            var hawk = Fly(p, "Hawk", 1000);
            Fleets();
            // 1000 seconds shows as 00:16 (16 minutes 40 seconds), and 13 hours shows as 12:59
            // once a moment has passed.
            Assert.True(Shell.Until("[text] timer: 00:16", 60));
            Assert.True(Shell.Until("[text] timer: 12:59", 60));
            // boost#2 is Hawk's button, the second listed. Its boost costs 2 artifacts, which the
            // last check below confirms.
            Shell.Run("click boost#2");
            Assert.Contains("for 2 artifact(s)", Shell.Show());
            Shell.Run("click confirmButton");
            Assert.True(Shell.Until("[text] shipName: Hawk", 60, false));
            Assert.Equal(("ready", "Beta", artifacts - 2), ((string)hawk["status"], (string)hawk["current_sector"], (int)p["station"]["hard_credits"]));
            Shell.Run("click shipsPanel");
            Shell.Run("click boost");
            Assert.True(Shell.Until("You don't have enough resources", 60));
            // The refused boost leaves Falcon moving and the artifact count unchanged.
            Assert.Equal(("move", artifacts - 2), ((string)falcon["status"], (int)p["station"]["hard_credits"]));
        });
    }

    [Fact]
    public void SectorListsItsShipsBesideOneOnItsWayAndDissolvesTheTeamChosen()
    {
        Player.Play(null, () =>
        {
            var p = Enter("Admiral");
            var ships = (JArray)p["ships"];
            for (int id = 3; id <= 6; id++)
            {
                // Ships 3 to 6 are copies of Falcon placed in Alpha. Falcon itself moves to Beta,
                // and Hawk is on its way while still recorded in Alpha.
                var copy = ships[0].DeepClone();
                copy["id"] = id;
                copy["name"] = "Ship" + id;
                copy["current_sector"] = "Alpha";
                ships.Add(copy);
            }
            ships[0]["current_sector"] = "Beta";
            Fly(p, "Hawk", 600)["current_sector"] = "Alpha";
            Shell.Run("click spaceMapButton");
            Shell.Run("click Beta field");
            Assert.True(Shell.Until("[text] name: Falcon", 60));
            Shell.Run("click closeSector");
            Shell.Run("click Alpha belt");
            Assert.True(Shell.Until("[text] name: Ship6", 60));
            // teams (Ship4, Ship3) and (Ship6, Ship5); the first, dissolved and formed again, is dissolved: the other stays
            foreach (string button in new[] { "team", "team#2", "team", "team#2", "dissolve", "team", "team#2", "dissolve#2" })
                Shell.Run("click " + button);
            // Only one Team object may remain, and it must hold the second pair.
            var team = EngineLoop.AllObjects.Select(g => g.GetComponent<Team>()).Single(t => t != null);
            Assert.Equal(new[] { 6, 5 }, team.GetShipsID());
        });
    }
}
