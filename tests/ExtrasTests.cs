/*
 * Runs the game either as the seeded Pilot, whose token and name are written into the saved
 * preferences before start, or with extra players added to the server state. It checks asteroid
 * digging and the digger's engineer and one-at-a-time rules, lobby invitations carried by chat,
 * the chat server's per-channel relay, error logging, the server clock, the cheat, the confirm
 * window and the chat window. EnterStation accepts the agreement and waits for an asteroid clone,
 * and Wait polls a condition between short frame steps. Outside clients such as ChatClient and
 * MMClient connect over loopback, and their callbacks only fire when Tick is called.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using COSHMMClient;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// J25–J28: the asteroid and the digger, the chat and its lobby invitations, the logs, the server time and the cheat, the
// confirm window and the chat window's buttons.
public class ExtrasTests
{
    /// <summary>
    /// The Pilot property finds the player's JSON by this token, which is also the token AsPilot
    /// saves.
    /// </summary>
    const string PilotToken = "5f4dcc3b5aa765d61d8327deb882cf99";

    // The seed's Pilot (corporation 1, an asteroid near the station), signed in by the token and name the game saved.
    static void AsPilot(string save) =>
        File.WriteAllText(Path.Combine(save, "PlayerPrefs.json"), "{\"token\":\"" + PilotToken + "\",\"player_name\":\"Pilot\"}");

    static JObject Pilot => Game.Server.State.Find("token", PilotToken);

    static void EnterStation()
    {
        // The agreement is scrolled to 0 before OK is pressed; the 300 given to Until bounds the
        // wait for the asteroid clone.
        Shell.Run("set agreementScroll 0");
        Shell.Run("click OK");
        Assert.True(Shell.Until("asteroid(Clone)", 300));
    }

    static void Wait(Func<bool> done)
    {
        // Each pass advances Game.Frames(0.1f), for at most 1000 passes so a stuck condition
        // cannot hang the run. The final check makes a condition that never came true fail the
        // test.
        for (int i = 0; i < 1000 && !done(); i++) Game.Frames(0.1f);
        Assert.True(done());
    }

    [Fact]
    public void AnAsteroidBeingDugIsSpawnedWithItsSizeAndTimesAndTheDroneDigsItAway()
    {
        Player.Play(AsPilot, () =>
        {
            // Both times are written before the station loads, so the dig the game sees ends 15
            // seconds (15 / 3600 hours) after it started, and its timer reads 00:00:ss.
            Pilot["station"]["asteroid"]["start_time"] = StandIn.State.Time(0);
            Pilot["station"]["asteroid"]["time"] = StandIn.State.Time(15 / 3600.0);
            EnterStation();
            // the station's canvas stands before the camera
            AsteroidsManager.instance.transform.position = new Vector3(0, 0, 100);
            Assert.Contains("[text] asteroidTimer: 00:00:", Shell.Show());
            var asteroid = AsteroidsManager.instance.asteroidParent.GetChild(0);
            // The expected scale of 2 on each axis is what the asteroid's size must produce.
            Assert.Equal(Vector3.one * 2, asteroid.localScale);
            Digger digger = AsteroidsManager.instance.digger;
            // The drone flies to (120, 40, 0) and stays busy while it digs. After the dig time the
            // clone vanishes, the server clears the asteroid (HasValues false), and the drone
            // returns to the origin no longer busy.
            Wait(() => digger.transform.localPosition == new Vector3(120, 40, 0));
            Assert.True(digger.busy);
            Assert.True(Shell.Until("asteroid(Clone)", 600, false));
            Assert.False(Pilot["station"]["asteroid"].HasValues);
            Wait(() => !digger.busy && digger.transform.localPosition == Vector3.zero);
        });
    }

    [Fact]
    public void TheDiggerNeedsAFreeEngineerAndDigsOneAsteroidAtATime()
    {
        Player.Play(AsPilot, () =>
        {
            // With no free engineer the click is refused and the asteroid's time stays null. With
            // 2 engineers the dig starts and ends more than 15 seconds away, and a second click
            // during the dig is refused.
            Pilot["station"]["engineers"] = 0;
            EnterStation();
            Shell.Run("click Asteroid");
            Assert.True(Shell.Until("No free engineers", 300));
            Assert.Equal(JTokenType.Null, Pilot["station"]["asteroid"]["time"].Type);
            Shell.Run("click closeWarning");
            Pilot["station"]["engineers"] = 2;
            Shell.Run("click Asteroid");
            Assert.True(Shell.Until("asteroidTimer: 00:00:", 300));
            Assert.True((DateTime.Parse((string)Pilot["station"]["asteroid"]["time"]) - DateTime.UtcNow).TotalSeconds > 15);
            Shell.Run("click Asteroid");
            Assert.True(Shell.Until("The asteroid is being dug", 300));
        });
    }

    [Fact]
    public void ALobbyAnnouncedByAnotherPlayerReachesTheGameAsALobbyMessageWhoseButtonJoinsIt()
    {
        Player.Play(AsPilot, () =>
        {
            EnterStation();
            Assert.True(Shell.Until("[button] openChatButton: Chat", 300));
            Assert.Equal("local-test-player", (string)Pilot["user"]["os_id"]);
            Game.Server.State.AddPlayer("wingtoken", "Wing");
            // Wing joins the corporate channel and creates a corporation-versus-station lobby
            // through the matchmaking client on loopback port 4001; the client is ticked until
            // OnCreatedLobby has handed back the lobby token.
            var chat = new ChatClient("wingtoken");
            chat.Connect(IPAddress.Loopback, StationManager.CHAT_PORT);
            chat.Join("Corporate#1");
            var mm = new MMClient("wingtoken", AddressFamily.InterNetwork);
            mm.Connect(IPAddress.Loopback, 4001);
            string lobby = null;
            int members = 0;
            mm.OnCreatedLobby = t => lobby = t;
            mm.OnJoinLobby = n => members = n;
            mm.CreateCorporationVsStation(new[] { 2 }, true);
            Wait(() => { mm.Tick(); return lobby != null; });
            // The third argument attaches the lobby token to the message, which the game must show
            // with a button that joins that lobby.
            chat.Say("Corporate#1", "Station battle lobby: " + lobby, lobby);

            Assert.True(Shell.Until("Wing: Station battle lobby: " + lobby, 300));
            // After the game joins, the lobby reports two members and the game's room_token equals
            // the lobby Wing created.
            Shell.Run("click Alpha");
            Assert.True(Shell.Until("battleShip", 300));
            Shell.Run("click battleShip");
            Assert.Equal("ok", Shell.Run("click Join"));
            Wait(() => { mm.Tick(); return members == 2; });
            Assert.Equal(lobby, Globals.room_token);
            Shell.Run("click Chat");
            Assert.Contains("[Corporate#1] Wing: Station battle lobby: " + lobby, Shell.Show());
            chat.Disconnect();
            mm.Disconnect();
        });
    }

    [Fact]
    public void TheChatRelaysToTheOtherPlayersOfAChannelOnly()
    {
        Player.Play(null, () =>
        {
            // Only a and b join Common, and c speaks without being a member. The expected array
            // shows that a gets nothing back, b gets only "hi", c's message is relayed to no one,
            // and a's "bye" after b leaves reaches nobody.
            var players = new[] { "a", "b", "c" }.Select(n => Game.Server.State.AddPlayer(n + "token", n)).ToList();
            var clients = players.Select(p => new ChatClient((string)p["token"])).ToList();
            var got = new string[3];
            for (int i = 0; i < 3; i++)
            {
                // k copies i because a for loop's variable is shared by every lambda, so without
                // the copy each handler would write to the slot of the loop's last value.
                int k = i;
                clients[i].Connect(IPAddress.Loopback, StationManager.CHAT_PORT);
                clients[i].OnMessage = (sender, text, channel, room) => got[k] += channel + " " + sender + " " + text + room + ";";
                if (i < 2) clients[i].Join("Common");
            }
            // The pause gives the joins time to reach the server before anyone speaks.
            Thread.Sleep(200);
            clients[0].Say("Common", "hi");
            clients[2].Say("Common", "not a member");
            Wait(() => { clients.ForEach(c => c.Tick()); return got[1] != null; });
            clients[1].Leave("Common");
            Thread.Sleep(200);
            clients[0].Say("Common", "bye");
            Thread.Sleep(200);
            clients.ForEach(c => c.Tick());
            Assert.Equal(new[] { null, "Common a hi;", null }, got);

            var stranger = new ChatClient("unknown");
            stranger.Connect(IPAddress.Loopback, StationManager.CHAT_PORT);
            Thread.Sleep(200);
            // A client with an unknown token connects but is not added, so the peer count stays at
            // the three known players; the lock is taken because the peers are also used by the
            // server's side.
            lock (StandIn.Chat.Peers) Assert.Equal(3, StandIn.Chat.Peers.Count);
            clients.ForEach(c => c.Disconnect());
        });
    }

    [Fact]
    public void AnErrorReachesTheLogFileAndTheScreenTheServerClockSetsTheGameTimeAndTheCheatFillsTheStores()
    {
        Player.Play(AsPilot, () =>
        {
            // the server's clock an hour ahead, its answer a second and a half late
            Game.Server.Handlers["/api/time/get"] = r =>
            {
                var answer = new JObject { ["time"] = StandIn.State.Time(1) };
                Thread.Sleep(1500);
                return answer;
            };
            EnterStation();
            // errorsOnly is set on both outputs before logging. The error must then appear in the
            // combined text of every log file and, once logButton is clicked, on the screen log.
            Shell.Find<Logger>("logger").errorsOnly = Shell.Find<ScreenLog>("screenLog").errorsOnly = true;
            Debug.LogError("The reactor overheats");
            Debug.Log("All calm");
            Assert.Contains("Error: The reactor overheats", string.Concat(Directory.GetFiles(StationManager.DataPath, "log*.txt").Select(File.ReadAllText)));
            Shell.Run("click logButton");
            Assert.Contains("[text] screenLog: Error: The reactor overheats", Shell.Show());
            Shell.Run("click logButton");
            // With the server an hour ahead and answering 1.5 seconds late, the game's time must
            // still land within 2 seconds of UTC plus one hour.
            Assert.InRange((TimeChecker.timeNow - DateTime.UtcNow.AddHours(1)).TotalSeconds, -2, 2);
            Shell.Run("click Cheat");
            // The cheat must raise credits to 5000 and the stored technology to 2000.
            Assert.True(Shell.Until("[text] credits: 5000", 300));
            Assert.Equal(2000, (int)Pilot["station"]["technology"]);
        });
    }

    [Fact]
    public void AServerClockAnsweringAnErrorIsLeftAside()
    {
        Player.Play(AsPilot, () =>
        {
            Game.Server.Handlers["/api/time/get"] = r => StandIn.Api.Error("Busy");
            EnterStation();
            string logs = string.Concat(Directory.GetFiles(StationManager.DataPath, "log*.txt").Select(File.ReadAllText));
            // The logs are split into entries at each scene marker, and no entry may hold an
            // exception thrown from TimeChecker after the error answer.
            Assert.DoesNotContain(logs.Split("[SCENE:"), entry => entry.Contains("Exception: ") && entry.Contains("at TimeChecker"));
        });
    }

    [Fact]
    public void TheConfirmWindowRunsTheActionOnYesAndNotOnNoAndTheChatWindowOpensAndCloses()
    {
        Player.Play(AsPilot, () =>
        {
            EnterStation();
            Assert.True(Shell.Until("[button] openChatButton: Chat", 300));
            Shell.Run("click Chat");
            Assert.Contains("closeChat", Shell.Show());
            Shell.Run("click closeChat");
            Assert.DoesNotContain("closeChat", Shell.Show());
            // The darkening overlay is read from the confirm window so it can be checked to show
            // and hide with that window.
            GameObject darker = WindowController.instance.confirmWindow.GetComponent<DarkerActivator>().darker;
            Shell.Run("click settingsButton");
            Shell.Run("click logout");
            Assert.Contains("[button] rejectButton: No", Shell.Show());
            Assert.True(darker.activeSelf);
            // No must close the window and its overlay and keep player_name; after Yes the game
            // returns to registration and player_name is deleted.
            Shell.Run("click rejectButton");
            Assert.DoesNotContain("rejectButton", Shell.Show());
            Assert.False(darker.activeSelf);
            Assert.Equal("Pilot", PlayerPrefs.GetString("player_name"));
            Shell.Run("click logout");
            Shell.Run("click confirmButton");
            Assert.True(Shell.Until("regConfButton", 300));
            Assert.False(PlayerPrefs.HasKey("player_name"));
        });
    }

}
