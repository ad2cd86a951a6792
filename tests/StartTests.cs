/*
 * Starts the game through Player.Play, which takes an optional setup step for the save folder and
 * then a body that runs against the live game. The body drives the game with Shell text commands:
 * Run clicks, types and sets controls, Show dumps the screen, and Until waits for a text within a
 * limit. Each test then checks the active scene, PlayerPrefs, the files in the data folder, the
 * loaded lists or the server's stored player.
 */
using System.IO;
using System.Linq;
using stationGrid;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// J1–J3: the start, as a player runs it through the host.
public class StartTests
{
    [Fact]
    public void PreloaderWaitsForTheAgreementThenActivatesTheStation()
    {
        // A null setup starts the game with nothing written to the save folder beforehand.
        Player.Play(null, () =>
        {
            Game.Frames(3);
            // Until the agreement is accepted, the game stays on build index 0.
            Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
            Assert.Contains("[scroll] agreementScroll", Shell.Show());
            // Shell.Run answers "disabled: OK" instead of clicking. The click only goes through
            // after agreementScroll is set to 0.
            Assert.Equal("disabled: OK", Shell.Run("click OK"));
            Shell.Run("set agreementScroll 0");
            Shell.Run("click OK");
            // The station scene counts as reached once regConfButton shows up within the limit of
            // 60.
            Assert.True(Shell.Until("regConfButton", 60));
            Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal(1, PlayerPrefs.GetInt("agreement"));
            Assert.True(DontDestroy.instance != null);
        });
    }

    [Fact]
    public void FirstStartDownloadsGameDataAndRefreshesAnOutdatedFile()
    {
        // Before the game starts, the setup writes a loc.db with an empty building list into the
        // save folder's DataBase. Reading "Command center" from that file afterwards proves the
        // start replaced it.
        Player.Play(save => File.WriteAllText(Path.Combine(save, "DataBase", "loc.db"), "{\"buildings\":[]}"), () =>
        {
            Player.Agree();
            Assert.Contains("Command center", File.ReadAllText(Path.Combine(StationManager.DataPath, "loc.db")));
            Assert.Contains("\"ranks\"", File.ReadAllText(Path.Combine(StationManager.DataPath, "db.db")));
            // The downloaded data has to reach the in-memory lists DontDestroy.modules and
            // DontDestroy.build_h, with both names and descriptions filled in.
            Assert.Contains(DontDestroy.modules, m => m.type == DBType.modules && m.name == "Laser turret" && m.desc == "A simple gun.");
            Assert.Contains(DontDestroy.build_h, b => b.name == "Command center" && b.desc == "The heart of the station.");
            // Single throws if there is no building with id 4 or more than one.
            Assert.Equal(GridBuilder.WindowType.Arsenal, StationManager.objects.Single(o => o.type == DBType.buildings && o.id == 4).wType);
            Assert.Contains(StationManager.objects, o => o.type == DBType.steelplates);
        });
    }

    [Fact]
    public void NewPlayerRegistersSignsInAsGuestAndLoadsTheStation()
    {
        Player.Play(null, () =>
        {
            Player.Agree();
            Shell.Run("type nameField Pilot");
            // "Pilot" is already taken on the server, so the form reports it and regConfButton
            // stays disabled.
            Assert.True(Shell.Until("Name already in use", 10));
            Assert.Equal("disabled: regConfButton", Shell.Run("click regConfButton"));
            Shell.Run("type nameField Rookie");
            Assert.True(Shell.Until("OK (disabled)", 10, false));
            Assert.Equal("ok", Shell.Run("click regConfButton"));
            // Rejecting the tutorial goes straight to the station, where the e-mail binding prompt
            // shows.
            Assert.True(Shell.Until("Continue the tutorial?", 60)); Shell.Run("click rejectButton");
            Assert.True(Shell.Until("Bind account to your e-mail", 60));
            string shown = Shell.Show();
            Assert.Contains("[text] credits: 1500", shown);
            Assert.Contains("[text] engineers: 2/2", shown);
            Assert.DoesNotContain("tipField", shown);
            // The token saved on the device must match the one the server stores for Rookie.
            Assert.Equal(PlayerPrefs.GetString("token"), (string)Game.Server.State.Find("user.name", "Rookie")["token"]);
        });
    }
}
