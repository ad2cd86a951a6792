using System.Linq;
using System.Net;
using System.Net.Sockets;
using Assets.Battlefield.Scripts.Bodies;
using Assets.Battlefield.Scripts.Manager;
using BattleGrid;
using COSHMMClient;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// J14–J16: matchmaking from a sector, the battle's start and the player's turn, as a player runs them through the host.
public class BattleTests
{
    // Signs in as a new guest, opens the sector Alpha and a ship's fight modes, and picks one.
    static void AskForFight(string mode, System.Action beforeMode = null)
    {
        Player.FightModes();
        // Runs with the modes on screen but before the click, so a test can change the server's
        // state first (as the error tests clear the ships).
        beforeMode?.Invoke();
        Assert.Equal("ok", Shell.Run("click " + mode));
    }

    /// <summary>
    /// Single throws unless exactly one battle exists, so each test must have created one and only
    /// one room.
    /// </summary>
    static StandIn.Battle Room => StandIn.Battle.Rooms.Single();

    // Asks for a lobby of that kind; the seed's player (Pilot) connects to the matchmaking server, the lobby's token in hand
    // (the invitation in the corporation's chat carries it).
    static (MMClient mate, string room) Lobby(string mode, System.Action beforeMode = null, System.Action afterMode = null)
    {
        AskForFight(mode, beforeMode);
        // Runs before the wait for the lobby line, so the retry test can answer the error dialog
        // here.
        afterMode?.Invoke();
        var chat = EngineLoop.AllObjects.Select(g => g.GetComponent<ChatManager>()).First(x => x != null).chatText;
        // Up to 50 frames of 0.1 s (5 s of game time) for the lobby line to reach the chat.
        for (int i = 0; i < 50 && !chat.text.Contains("lobby: "); i++) Game.Frames(0.1f);
        var mate = new MMClient((string)Game.Server.State.Players[0]["token"], AddressFamily.InterNetwork);
        mate.Connect(IPAddress.Loopback, 4001);
        // The token is the 32 characters after "lobby: ", which is 7 characters long.
        return (mate, chat.text.Substring(chat.text.IndexOf("lobby: ") + 7, 32));
    }

    [Fact]
    public void DuelIsMatchedWithASecondPlayerAndLoadsTheBattle()
    {
        Player.Play(null, () =>
        {
            AskForFight("Duel");
            Assert.True(Shell.Until("Search for an opponent", 10));
            Game.Frames(2); // the search icon's clip loops, each loop a ship of the list
            Assert.Contains(Shell.Find<UnityEngine.UI.Image>("searchIcon").sprite, BattleSceneChange.instance.GetShipIcon());
            // The handler is set before Connect so that the match message cannot arrive with no
            // handler in place.
            var other = new MMClient((string)Game.Server.State.Players[0]["token"], AddressFamily.InterNetwork);
            MMClient.MatchInfo match = null;
            other.OnMatchFound = m => match = m;
            other.Connect(IPAddress.Loopback, 4001);
            other.CreateDuel(2);
            Assert.True(Shell.Until("Turn: planning", 10));
            // The mate's client is ticked before match is read in the last assertion.
            other.Tick();
            Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal(("127.0.0.1", Room.Port.ToString(), Room.Token), (Globals.ip, Globals.port, Globals.room_token));
            Assert.Equal("127.0.0.1:" + Room.Port, match.Address);
        });
    }

    [Fact]
    public void LobbyMateJoinsLeavesAndRejoinsThenTheCountdownStartsTheFightVsStation()
    {
        Player.Play(null, () =>
        {
            var (mate, room) = Lobby("Lobby vs station");
            string queued = null;
            mate.OnMatchQueued = t => queued = t;
            mate.JoinCorporationVsStation(new[] { 1 }, room);
            // The countdown shows that the mate's join reached the creator's lobby.
            Assert.True(Shell.Until("Launch in: ", 10));
            // The mate's queue token comes through OnMatchQueued; it is needed below to leave that
            // queue entry.
            for (int i = 0; i < 50 && queued == null; i++) { mate.Tick(); Game.Frames(0.1f); }
            mate.Leave(queued);
            Assert.True(Shell.Until("Launch in: ", 10, false));
            mate.JoinCorporationVsStation(new[] { 1 }, room);
            // A lobby vs station has no timer on the server; it starts only when the creator's
            // client forces it after its own countdown, which is why the wait here is 60 s.
            Assert.True(Shell.Until("Turn: planning", 60));
            Assert.Equal("station", Room.Mode);
            // The player's ship and the mate's, and no enemy ship; the enemy is the single
            // station.
            Assert.Equal(new[] { AllyState.our, AllyState.friend }, BattleManager.Current.allObjectsList.OfType<Ship>().Select(s => s.allyState));
            Assert.Single(BattleManager.Current.allObjectsList.OfType<Assets.Battlefield.Scripts.Bodies.SentObjects.Station>());
        });
    }

    [Fact]
    public void LobbyVsPiratesStartsOnTheServerOnceTheSecondMemberJoined()
    {
        // One second, so the server's countdown after the second member joins fires quickly;
        // finally puts back 30 for the other tests.
        StandIn.Matchmaking.LobbyTime = 1;
        try
        {
            Player.Play(null, () =>
            {
                var (mate, room) = Lobby("Lobby vs pirates");
                mate.JoinCorporationVsStation(new[] { 1 }, room);
                Assert.True(Shell.Until("Turn: planning", 30));
                Assert.Equal("pirate", Room.Mode);
                Assert.Equal(new[] { AllyState.our, AllyState.friend, AllyState.enemy, AllyState.enemy }, BattleManager.Current.allObjectsList.OfType<Ship>().Select(s => s.allyState));
            });
        }
        finally { StandIn.Matchmaking.LobbyTime = 30; }
    }

    [Fact]
    public void MatchmakingErrorShowsItsWarning()
    {
        Player.Play(null, () =>
        {
            // the ship is gone meanwhile (dismantled on another device)
            AskForFight("PvE", () => ((JArray)Game.Server.State.Find("user.name", "Tester")["ships"]).Clear());
            Assert.True(Shell.Until("Couldn't find the game. Do you want to try again?", 10));
            // After the error the client stays in scene 1 rather than loading the battle scene.
            Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        });
    }

    [Fact]
    public void RetryAfterAFailedLobbyCreatesTheLobby()
    {
        Player.Play(null, () =>
        {
            JArray ships = null;
            JToken[] kept = null;
            // the ship is gone meanwhile, and back for the retry
            var (mate, room) = Lobby("Lobby vs station", () => { ships = (JArray)Game.Server.State.Find("user.name", "Tester")["ships"]; kept = ships.ToArray(); ships.Clear(); }, () =>
            {
                Assert.True(Shell.Until("Couldn't find the game. Do you want to try again?", 10));
                foreach (JToken ship in kept) ships.Add(ship);
                // The retry runs with the ships restored, so the second attempt creates the lobby
                // that Lobby then reads from the chat.
                Shell.Run("click confirmButton");
            });
            mate.JoinCorporationVsStation(new[] { 1 }, room);
            Assert.True(Shell.Until("Launch in: ", 10));
        });
    }

    [Fact]
    public void BattleStartBuildsTheGridAndTheBodiesOnTheirHexes()
    {
        Player.Play(null, () =>
        {
            AskForFight("PvE");
            Assert.True(Shell.Until("Turn: planning", 10));
            Assert.Equal(StandIn.Battle.SizeX * StandIn.Battle.SizeZ, HexGrid.cells.Count);
            var bodies = BattleManager.Current.allObjectsList;
            Assert.Equal(new[] { AllyState.our, AllyState.enemy }, bodies.OfType<Ship>().Select(s => s.allyState));
            // the field's other bodies, one of each kind
            Assert.Equal("mine collaps asteroid drone rocket capsule destroyedShip", string.Join(" ", bodies.Where(b => !(b is Ship)).Select(b => b.type)));
            foreach (PhysicalBody body in bodies)
            {
                StandIn.Battle.Body sent = Room.Bodies.Single(b => b.id == body.id);
                // Each body stands on the hex the server gave it, and its transform sits over that
                // cell's position on x and z.
                Assert.Equal((sent.x, sent.z), (body.cell.coordinates.X, body.cell.coordinates.Z));
                Assert.Equal((body.cell.position.x, body.cell.position.z), (body.transform.position.x, body.transform.position.z));
                if (body is Ship ship) Assert.Equal(sent.modules.Count, ship.modules.Count);
            }
            // The first body in the list is the player's ship, which starts as the active one.
            Assert.Same(bodies[0], BattleManager.Current.activeShip);
            Game.Frames(1);
            // A second later the server has seen only the connect and the receipt, nothing the
            // player planned.
            lock (Room) Assert.Equal(new[] { "Connected", "Recieved" }, Room.Received);
        });
    }

    [Fact]
    public void PlannedMoveAndShotReachTheServerAndACancelledMoveDoesNot()
    {
        Player.Play(null, () =>
        {
            AskForFight("PvE");
            Assert.True(Shell.Until("Turn: planning", 10));
            Ship ship = BattleManager.Current.activeShip;
            HexCell start = ship.cell;
            Shell.Run("click Move");
            Shell.Run("tap 12 4");
            // Tapping (12, 4) plans no move: the planned cell is still the start hex.
            Assert.Same(start, ship.changedMoveCell);
            Shell.Run("click Move");
            Shell.Run("tap 5 4");
            Assert.Equal((5, 4), (ship.changedMoveCell.coordinates.X, ship.changedMoveCell.coordinates.Z));
            Shell.Run("click Cancel");
            Shell.Run("tap 5 4");
            // Cancel followed by a tap on the planned hex drops the plan back to the start hex.
            Assert.Same(start, ship.changedMoveCell);
            Shell.Run("click Move");
            Shell.Run("tap 4 5");
            Shell.Run("click Laser turret");
            Shell.Run("tap 7 4");
            Assert.Contains("[module] 3 simpleShotWeapon hp 70/70", BattleHost.Grid());
            // The clicked module hex (#4) reaches the server as module 3, as the expected shot
            // line shows.
            Shell.Run("click ModuleHex(Clone)#4");
            Shell.Run("click Energy");
            // the other two shares follow, none below zero (the shields' share at zero first)
            Shell.Run("set shieldSlider 0");
            // From the default 33/33/33, shields at 0 and engines at 100 leave nothing for the
            // other share, so the end-turn line carries 100/0/0.
            Shell.Run("set engineSlider 100");
            Shell.Run("click OK");
            Assert.Contains("[text] Percent1: 0%", Shell.Show());
            Shell.Run("click End turn");
            // the turn's timer stops with the end of the turn
            string timer = Shell.Find<UnityEngine.UI.Text>("timerText").text;
            Assert.True(Shell.Until("Turn: actions", 10));
            // The text read just after End turn is still shown once the actions phase begins, so
            // the timer stopped.
            Assert.Equal(timer, Shell.Find<UnityEngine.UI.Text>("timerText").text);
            lock (Room)
                Assert.Equal(new[] { "move ship 1 to (4, 5)", "shot ship 1 to (7, 4) weapon 3 module 3", "end turn ship 1 energy 100/0/0" }, Room.Received.Skip(2).Take(3));
        });
    }

    [Fact]
    public void AChosenBiochipFlashesAgainWhenItsShipIsShownAgain()
    {
        Player.Play(null, () =>
        {
            // Registers directly instead of using AskForFight, because this test picks a team
            // battle with a second ship.
            Player.Register("Tester");
            Player.Click("closeWarning", "Alpha belt");
            Player.Click("team", "team#2", "teamBattle", "PvE");
            Assert.True(Shell.Until("Turn: planning", 10));
            Player.Click("ShipButton(Clone)#2");
            Player.Click("CrewMember(Clone)", "Biochip(Clone)", "ShipButton(Clone)");
            // Leaving ship 2 and coming back to it is what should make the chosen biochip flash
            // again.
            Player.Click("ShipButton(Clone)#2");
            var image = Shell.Find<UnityEngine.UI.Image>("changedBiochipImage");
            // Fifteen samples 0.2 s apart (3 s); a flashing image changes its alpha between them.
            var alphas = Enumerable.Range(0, 15).Select(i => { Game.Frames(0.2f); return image.color.a; }).ToList();
            Assert.True(alphas.Distinct().Count() > 1, string.Join(" ", alphas));
        });
    }

    [Fact]
    public void ConfirmingTheEscapeRunsOnlyTheEscape()
    {
        Player.Play(null, () =>
        {
            AskForFight("PvE");
            Assert.True(Shell.Until("Turn: planning", 10));
            Shell.Run("click Leave");
            // Declining the leave sends nothing, so only the escape is expected at the server.
            Shell.Run("click No");
            Shell.Run("click Escape");
            Assert.Contains("Evacuate the crew?", Shell.Show());
            Shell.Run("click Yes");
            Shell.Run("click End turn");
            Assert.True(Shell.Until("Turn: actions", 10));
            // After the two start lines the server gets the escape and the end of the turn, and no
            // leave.
            lock (Room) Assert.Equal(new[] { "escape ship 1", "end turn ship 1 energy 33/33/33" }, Room.Received.Skip(2).Take(2));
        });
    }
}
