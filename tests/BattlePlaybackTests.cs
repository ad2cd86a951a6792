using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Assets.Battlefield.Scripts.Bodies;
using Assets.Battlefield.Scripts.Manager;
using COSHMMClient;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// J17–J18: a turn's results played back, the forced end of a turn, the battle's end with its results, the reconnect.
public class BattlePlaybackTests
{
    /// <summary>
    /// Single throws unless exactly one battle room exists, so each test may start only one battle.
    /// </summary>
    static StandIn.Battle Room => StandIn.Battle.Rooms.Single();
    /// <summary>
    /// This is null if no player named Tester exists on the server.
    /// </summary>
    static JObject Me => Game.Server.State.Find("user.name", "Tester");
    static string Log => BattleManager.Current.chat.chatText.text;

    // A new guest takes its first ship (Falcon) from the sector Alpha into a fight of that mode.
    static void Fight(string mode, bool wait = true)
    {
        // This is a static, so a previous test's game over would otherwise carry into this battle.
        Assets.Battlefield.Scripts.Manager.GameResults.WinLose.gameOver = false;
        Player.FightModes();
        Shell.Run("click " + mode);
        // With wait false this returns at once, since a duel only reaches planning once a second
        // player asks too.
        Assert.True(!wait || Shell.Until("Turn: planning", 10));
    }

    // On the server, the body keeps hit points (that many) only in the module of that index.
    static void Weaken(int body, int index, int hp)
    {
        lock (Room) Room.Bodies.Single(b => b.id == body).modules.ForEach(m => m.cur = m.index == index ? hp : 0);
    }

    // Falcon's laser at the pirate's (or the station's) hex, at its scanner module
    static void Shoot()
    {
        Shell.Run("click Laser turret");
        Shell.Run("tap 7 4");
        Shell.Run("click ModuleHex(Clone)#5");
    }

    // A duel with the seed's player (Pilot), who asks for one too.
    static MMClient Duel()
    {
        Fight("Duel", wait: false);
        // Players[0] is the seed's first player, a different token from the guest's.
        var other = new MMClient((string)Game.Server.State.Players[0]["token"], AddressFamily.InterNetwork);
        other.Connect(IPAddress.Loopback, 4001);
        other.CreateDuel(2);
        Assert.True(Shell.Until("Turn: planning", 10));
        return other;
    }

    static void Turn(string until = "Turn: planning")
    {
        Shell.Run("click End turn");
        Assert.True(Shell.Until(until, 30));
    }

    [Fact]
    public void TurnResultsMoveTheShipTakeTheHitPointsAndADestroyedShipLeavesTheGrid()
    {
        Player.Play(null, () =>
        {
            Fight("PvE");
            Weaken(2, 4, 10);
            Shell.Run("click Move");
            Shell.Run("tap 4 4");
            Shoot();
            Turn();
            var ships = BattleManager.Current.allObjectsList.OfType<Ship>().ToList();
            Assert.Equal((4, 4), (ships[0].cell.coordinates.X, ships[0].cell.coordinates.Z));
            // Weaken left 10 hit points in module 4 and one laser shot takes 6, so 4 remain.
            Assert.Equal(10 - 6, ships[1].GetModule(4).generalParameters.currentHP);
            Shoot();
            Turn("Victory");
            Assert.DoesNotContain("Pirate", BattleHost.Grid());
            Assert.Contains("<color=red>Pirate</color> was destroyed", Log);
            // the ship's death explosion played in the pooled system
            Assert.Equal("explosion8X8 3", EngineLoop.AllObjects.Single(g => g.name == "LocalExplosion").GetComponent<MeshRenderer>().material.name);
        });
    }

    [Fact]
    public void WhenTheTurnTimeRunsOutTheServerEndsTheTurn()
    {
        // The finally block restores 120, so later tests keep the usual turn time.
        StandIn.Battle.TurnTime = 2;
        try
        {
            Player.Play(null, () =>
            {
                Fight("PvE");
                // no frames meanwhile: the game's own timer stands still
                Thread.Sleep(3000);
                Game.Frames(0.2f);
                // Skip(1) passes over "Connected", and "Recieved" lines are dropped. With nothing
                // planned, the server sends the even 33/33/33 energy split.
                lock (Room) Assert.Equal(new[] { "turn time is out", "end turn ship 1 energy 33/33/33" }, Room.Received.Where(l => l != "Recieved").Skip(1).Take(2));
                Assert.Equal("00:01", Shell.Find<UnityEngine.UI.Text>("timerText").text);
            });
        }
        finally { StandIn.Battle.TurnTime = 120; }
    }

    [Fact]
    public void AStationsSlowGunDelaysItsShotToTheNextTurn()
    {
        Player.Play(null, () =>
        {
            Fight("Vs station");
            lock (Room)
            {
                var gun = Room.Bodies.Single(b => b.type == 8).modules[0];
                (gun.damage, gun.range, gun.actionTime) = (30, 20, 2);
            }
            Turn();
            Assert.Contains("station</color> delays a shot", Log);
            Assert.DoesNotContain("damage", Log);
            Turn();
            Assert.Contains("station</color> fires a delayed shot\n[BattleLog] Log: <color=white>station</color> deals 9 damage", Log);
        });
    }

    [Fact]
    public void GameOverShowsTheShipAndCrewChangesSendsGameEndedAndLeadsBackToTheStation()
    {
        Player.Play(null, () =>
        {
            Fight("PvE");
            // Rex at the last level: his bar ends at its fights
            Me["station"]["crew_id"][0]["lvl"] = 3;
            Weaken(2, 4, 1);
            Shoot();
            Turn("Victory");
            string shown = Shell.Show();
            // The totals are this battle's gains on top of the seed's: 1500 + 100 credits = 1600
            // and 800 + 20 energy = 820.
            foreach (string line in new[] { "nameText: Falcon:", "pointsValue: 1 / 10", "nameText: Rex:", "pointsValue: 1 / 15", "statusText: Fit",
                "rankSliderText: 75 / 100", "creditsValueText: 100", "totalCreditsValueText: 1600", "energyValueText: 20", "totalEnergyValueText: 820" })
                Assert.Contains(line, shown);
            lock (Room) Assert.Contains("GameEnded", Room.Received);
            // The server counts the finished battle on the ship: one battle so far.
            Assert.Equal(1, (int)Me["ships"].Single(s => (string)s["name"] == "Falcon")["battles"]);
            Shell.Run("click Exit");
            // The station shows the same total as the results screen.
            Assert.True(Shell.Until("credits: 1600", 30));
        });
    }

    [Fact]
    public void ADestroyedShipIsLostAndItsCrewDie()
    {
        Player.Play(null, () =>
        {
            Fight("PvE");
            // Body 1 is the player's ship (the "ship 1" of the turn messages), left with 1 hit
            // point, so the turn's results end in a defeat.
            Weaken(1, 0, 1);
            Turn("Defeat");
            Assert.Contains("statusText: Destroyed", Shell.Show());
            Assert.Contains("statusText: Killed", Shell.Show());
            // The lost ship is removed from the server's state, and its crew goes into dead_crew.
            Assert.DoesNotContain(Me["ships"], s => (string)s["name"] == "Falcon");
            Assert.Equal("Rex", (string)Me["dead_crew"].Last["crew"][0]["name"]);
        });
    }

    [Fact]
    public void APlayerWhoDroppedOutIsOfferedToRejoinOnTheNextStartAndReturnsToTheBattle()
    {
        Player.Play(null, () =>
        {
            var other = Duel();
            Assert.Equal(Room.Token, PlayerPrefs.GetString("room_token"));
            // the game stops in the battle; the next start (a new process: the search's statics anew) has the token
            StationManager.mmClient = null;
            typeof(BattleSceneChange).TypeInitializer.Invoke(null, null);
            Game.Start(Player.Port, Player.Save, false);
            StationManager.isEntered = false;
            ResponseRequestClass.ClearAll();
            Assert.True(Shell.Until("You are in a battle. Rejoin?", 60));
            Shell.Run("click Yes");
            Assert.True(Shell.Until("Turn: planning", 10));
            Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
            // There are two connections, the first join and the rejoin.
            lock (Room) Assert.Equal(2, Room.Received.Count(l => l == "Connected"));
            other.Disconnect();
        });
    }

    [Fact]
    public void AFailedReadReconnectsOnce()
    {
        Player.Play(null, () =>
        {
            var other = Duel();
            // a frame the client cannot read (a negative length)
            lock (Room) Room.Players.Single(p => p.stream != null).stream.Write(System.BitConverter.GetBytes(-1));
            Game.Frames(5);
            // Exactly two connections means one reconnect, not repeated ones.
            lock (Room) Assert.Equal(2, Room.Received.Count(l => l == "Connected"));
            other.Disconnect();
        });
    }
}
