/*
 * Runs the station tutorial and the tutorial battles through the host. AsPupil writes the device's
 * PlayerPrefs for Rookie with the token "pupil" before the start. Pupil then registers that token
 * on Game.Server, begins the tutorial there and sets its phase. It returns the live player
 * JObject, which tests read and edit while the game runs. Steps walks pairs of screen text and
 * command, retrying each command until it succeeds. The tests cover the whole of phase 1 up to a
 * battle, a first win that moves the phase from 0 to 1, and resuming a phase and then skipping the
 * tutorial.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;
using Xunit;

// J19: the station tutorial's phases and the tutorial battles, as a player runs them through the host.
public class TutorialTests
{
    // This device's player, Rookie, whom the stand-in holds in the tutorial at that phase, on the tutorial's station.
    static void AsPupil(string save) => File.WriteAllText(Path.Combine(save, "PlayerPrefs.json"), "{\"agreement\":1,\"player_name\":\"Rookie\",\"token\":\"pupil\"}");

    /// <summary>
    /// Must run inside the play body, after the game has started against Game.Server. The phase is
    /// written after Begin, so the given value is the one the game finds.
    /// </summary>
    static JObject Pupil(int phase)
    {
        Game.Server.State.AddPlayer("pupil", "Rookie");
        JObject p = Game.Server.State.Find("token", "pupil");
        StandIn.ApiTutorial.Begin(Game.Server, p);
        p["user"]["phase"] = phase;
        return p;
    }

    // Each step: what the screen shows, then the player's line.
    static void Steps(params string[] steps)
    {
        // Each step is "text>command": s[0] is the text awaited, s[1] the command. Neither part
        // may contain '>'.
        foreach (string[] s in steps.Select(x => x.Split('>')))
        {
            Assert.True(Shell.Until(s[0], 60), s[0] + "\n" + Shell.Show());
            // A short pause lets the screen settle before the command is sent.
            Game.Frames(0.5f);
            string done = "";
            // Retries up to 20 times, with Frames(0.25f) between tries, while Run answers anything
            // but "ok" (such as "disabled: X"). done keeps the last answer for the failure
            // message.
            for (int i = 0; i < 20 && (done = Shell.Run(s[1])) != "ok"; i++) Game.Frames(0.25f);
            Assert.True(done == "ok", done + "\n" + Shell.Show());
        }
    }

    /// <summary>
    /// Four steps joined by '|'. It is spliced into longer step strings and split with them, so its
    /// steps join the list.
    /// </summary>
    const string Boost = "Fleets>wait 2|Fleets>click shipsPanel|button] boost: Boost>click boost|Yes>click confirmButton";

    [Fact]
    public void FirstMetaPhaseStepsAdvanceOnThePlayersActionsAndEndInTheSecondTutorialBattle()
    {
        Player.Play(AsPupil, () =>
        {
            JObject p = Pupil(1);
            // Builds a step that waits for that tipText and then taps clickField.
            string Tip(string tip) => "tipText: " + tip + ">click clickField";
            Steps(("Continue the tutorial?>click confirmButton|dialogue: Our ship is back from the sector.>click dialogue|" + Tip("Open the map") + "|"
                + Tip("Choose the sector") + "|" + Tip("Return the ship") + "|" + Boost + "|" + Tip("Close the window") + "|" + Tip("Go back to the station")
                + "|dialogue: Time to arm ourselves.>click dialogue").Split('|'));
            // the dialogue's next phrase waits for its tap
            Assert.True(Shell.Until("dialogue: The Arsenal makes weapons.", 60));
            // A frame later the next tip must still be absent, because the dialogue holds it back.
            Game.Frames(1);
            Assert.DoesNotContain("Tap the Arsenal", Shell.Show());
            Steps(("dialogue: The Arsenal makes weapons.>click dialogue|" + Tip("Tap the Arsenal") + "|"
                + Tip("Enter the compartment") + "|dialogue: Let's order a laser turret.>click dialogue|" + Tip("Choose the laser turret") + "|" + Tip("Confirm")
                + "|" + Tip("Speed up production") + "|" + Tip("Confirm speeding up") + "|" + Tip("Open the modules tab") + "|" + Tip("Choose the module") + "|"
                + Tip("Confirm") + "|" + Tip("Speed up production") + "|dialogue: Ships are assembled in the Hangar.>click dialogue|" + Tip("Open the hangar") + "|"
                + Tip("Equip the ship") + "|drag: Laser turret>drag dragThis ShipHex#7|drag: Privacy scanner Mk1>drag dragThis ShipHex#8|" + Tip("Assemble the ship")
                + "|getHard>click getHard|Yes>click confirmButton|" + Tip("Go back to the station") + "|" + Tip("Open the map") + "|" + Tip("Choose a sector") + "|"
                + Tip("Choose a ship") + "|" + Tip("Send the ship") + "|" + Tip("Confirm") + "|" + Boost + "|" + Tip("Start the battle")).Split('|'));
            // Once the last step starts the battle, the battle scene (build index 2) runs in
            // tutorial mode and the server already records phase 2.
            Assert.True(Shell.Until("hintText: Tap Move", 60));
            Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal("tutorial", StandIn.Battle.Rooms.Single().Mode);
            Assert.Equal(2, (int)p["user"]["phase"]);
            JToken ship = p["ships"].Single();
            Assert.Equal("Alpha", (string)ship["current_sector"]);
            Assert.Equal(new[] { 36, 1, 6, 11, 47, 50, 46, 16 }, ship["modules_id"].Select(m => (int)m["id"]));
        });
    }

    [Fact]
    public void WinningTheFirstTutorialBattleReportsThePhaseAndTheStationGoesOnWithTheNext()
    {
        Player.Play(null, () =>
        {
            Player.Agree();
            Shell.Run("type nameField Rookie");
            Assert.True(Shell.Until("OK (disabled)", 60, false));
            // The steps register, accept the tutorial and choose Plasma gun Mk2 in the first
            // battle dialog.
            Steps("regConfButton>click regConfButton", "Continue the tutorial?>click confirmButton", "dialog: Captain, an enemy on the radar!>click Plasma gun Mk2");
            // the pirate is a wreck but for its radar
            StandIn.Battle room = StandIn.Battle.Rooms.Single();
            // Bodies are changed under the room's lock, since the battle reads them while the game
            // runs.
            lock (room) room.Bodies.Last(b => b.type == 7).modules.ForEach(m => m.cur = m.radar > 0 ? 1 : 0);
            Steps("choose a target>tap 7 4");
            Shell.Run("click End turn");
            Assert.True(Shell.Until("resultText: Victory", 60));
            JObject p = Game.Server.State.Find("user.name", "Rookie");
            // Polls up to 50 times, 0.1 apart, because the server's phase may change after the
            // victory text shows.
            for (int i = 0; i < 50 && (int)p["user"]["phase"] == 0; i++) Game.Frames(0.1f);
            Assert.Equal(1, (int)p["user"]["phase"]);
            Steps("exitButton>click exitButton");
            Assert.True(Shell.Until("dialogue: Our ship is back from the sector.", 60));
            // Coming back after the win resumes phase 1 without asking again.
            Assert.DoesNotContain("Continue the tutorial?", Shell.Show());
        });
    }

    [Fact]
    public void APlayerWhoStoppedMidPhaseGetsThePhasesStateBackAndMaySkipTheTutorial()
    {
        Player.Play(AsPupil, () =>
        {
            JObject p = Pupil(1);
            // the ship had been brought home before the player left
            p["ships"][0]["current_sector"] = null;
            Assert.True(Shell.Until("Continue the tutorial?", 60));
            // By the time the prompt shows, the phase's state has been restored, so the ship is
            // back in Alpha.
            Assert.Equal("Alpha", (string)p["ships"][0]["current_sector"]);
            Shell.Run("click rejectButton");
            Assert.True(Shell.Until("Bind account to your e-mail", 60));
            // After rejecting, the server marks the tutorial done at phase 4 and the client treats
            // it as Complete.
            Assert.Equal((true, 4), ((bool)p["user"]["tutorial"], (int)p["user"]["phase"]));
            Assert.Equal(Globals.TutorialPhase.Complete, Globals.currentPhase);
        });
    }
}
