/*
 * Drives the game through Player.Play and Shell commands to check the station grid: what each hex
 * holds, building info, buying, boosting, upgrading and cancelling builds, dragging buildings,
 * item production, shop tabs, selling modules and blueprints. Each test begins with Enter, which
 * registers the player Builder and opens the station grid. Its assertions compare the screen text
 * returned by Shell and by Click, which comes from the statically imported Player class, with the
 * JSON the server keeps for that player, read through Station. Click presses the named controls in
 * turn and returns the screen text that follows the last press.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using stationGrid;
using UnityEngine;
using Xunit;
using static Player;

// J4–J7: the station view, its buildings, production and shop, as a player runs them through the host.
public class BuildingsTests
{
    /// <summary>
    /// Looks the player up by user name on every access, so each read sees the JSON as the game's
    /// requests have left it; the cast requires the station field to be an object.
    /// </summary>
    static JObject Station => (JObject)Game.Server.State.Find("user.name", "Builder")["station"];

    // registers, waits for the station and opens its grid
    static void Enter()
    {
        // The null-conditional skips the clear when no generator is current yet.
        ContainerGenerator.Current?.GetAllModules().Clear();
        Player.Register("Builder");
        // The false argument waits for the tip field to disappear, for up to 60; the test fails if
        // it never does, and only then are the warning and the station button clicked.
        Assert.True(Shell.Until("tipField", 60, false));
        Shell.Run("click closeWarning");
        Shell.Run("click openStation");
    }

    [Fact]
    public void StationShowsItsResourcesAndItsBuildingsOnTheirHexes()
    {
        Player.Play(null, () =>
        {
            Enter();
            // With no argument, hex lists each cell as "index: building lvl n" or "index: empty".
            // Here the Command center, Solar battery and Arsenal stand on hexes 0 to 2, and hex 4
            // is free.
            string cells = Shell.Run("hex");
            Assert.Contains("0: Command center lvl 1", cells);
            Assert.Contains("1: Solar battery lvl 1", cells);
            Assert.Contains("2: Arsenal lvl 1", cells);
            Assert.Contains("4: empty", cells);
            // 1500 credits is the starting balance that later tests subtract from, for example
            // 1500 - 300 = 1200 after a Solar battery is bought.
            Assert.Contains("[text] credits: 1500", Shell.Show());
            Shell.Run("hex 2");
            Assert.Contains("[text] hexName: Arsenal (Lvl. 1)", Click("info"));
            Assert.Contains("[text] buildDescription: Produces weapons.", Shell.Show());
            // the protection counts down to its end, whatever the frames
            Game.Frames(70);
            // The expected text is recomputed from immortalityEnd and the UTC clock after the 70
            // frames and formatted as hours and minutes, so it matches however much time the
            // frames took.
            var left = System.DateTime.Parse((string)Station["immortalityEnd"]) - System.DateTime.UtcNow;
            Assert.Contains("[text] time: " + left.ToString(@"hh\:mm"), Shell.Show());
        });
    }

    [Fact]
    public void TheInfoOfABuildingListsEachResourceItStoresAndProduces()
    {
        Player.Play(null, () =>
        {
            Enter();
            // a Solar battery that also stores and makes credits
            var battery = GridBuilder.Current.GetGex(3);
            // Setting both fields to 5 puts credits beside the battery's own 500 energy store and
            // 10 energy/hour output. The shop card opened from empty hex 4 must then show the same
            // two lines.
            battery.stor_credits = battery.prod_credits = 5;
            Shell.Run("hex 1");
            string shown = Click("info");
            Assert.Contains("[text] value: 5 credits, 500 energy", shown);
            Assert.Contains("[text] value: 5 credits/hour, 10 energy/hour", shown);
            Shell.Run("click closeInfo");
            Shell.Run("hex 4");
            // Clicking the Solar battery's name and then cardInfo opens the shop card's info
            // panel, whose lines are checked like the hex info.
            shown = Click("build", "shopResources", "cardInfo");
            Assert.Contains("[text] value: 5 credits, 500 energy", shown);
            Assert.Contains("[text] value: 5 credits/hour, 10 energy/hour", shown);
        });
    }

    [Fact]
    public void BuyingABuildingDebitsItsPriceShowsItsTimerAndABoostFinishesIt()
    {
        Player.Play(null, () =>
        {
            // the game's clock 55 seconds ahead of the server's: a minute's build ends 5 seconds after it is bought
            Game.Server.Handlers["/api/time/get"] = r => new Newtonsoft.Json.Linq.JObject { ["time"] = StandIn.State.Time(55 / 3600.0) };
            Enter();
            // hard_credits is what the artifacts counter shows, so reading 0 after the boost
            // proves that exactly one artifact was charged.
            Station["hard_credits"] = 1; // the boost's price, exactly
            Shell.Run("hex 4");
            string shop = Click("build", "shopResources", "Solar battery");
            // The Solar battery costs 300, so placing it takes credits from 1500 to 1200 and
            // occupies one of the two engineers.
            Assert.Contains("[button] buy: 300", shop);
            string shown = Click("buy", "placeBuilding");
            Assert.Contains("[text] credits: 1200", shown);
            Assert.Contains("[text] engineers: 1/2", shown);
            // Single fails unless exactly one build is queued, then reads the hex that build is
            // on.
            Assert.Equal(4, (int)Station["on_build"].Single()["hex"]);
            Shell.Run("click openStation");
            Shell.Run("hex 4");
            Game.Frames(2);
            // The pattern accepts any remaining time below two minutes, whichever minute digit the
            // clock skew and frame timing leave.
            Assert.Matches(@"sliderText: 00:0[01]:\d\d", Shell.Show());
            Assert.Contains("4: Solar battery lvl 1 (building)", Shell.Run("hex"));
            // The boost spends the only artifact and finishes the build on the server, so the
            // queue empties and building id 3 stands on hex 4.
            Assert.Contains("[text] artifacts: 0", Click("boost"));
            Assert.Empty(Station["on_build"]);
            Assert.Contains(Station["buildings_id"], b => (int)b["hex"] == 4 && (int)b["id"] == 3);
            // its timer stopped: once the build time is over, a tap on the hex asks no confirmation
            System.Threading.Thread.Sleep(7000);
            Game.Frames(2);
            Shell.Run("click openStation");
            Shell.Run("hex 4");
            Game.Frames(2);
            Assert.DoesNotContain("The building is not finished", Shell.Show());
            Assert.Contains("sliderText: CALCULATE TIME", Shell.Show());
        });
    }

    [Fact]
    public void UpgradingBeyondTheCreditsIsRefused()
    {
        Player.Play(null, () =>
        {
            Enter();
            Shell.Run("hex 0");
            // The Command center's next level costs more than 1500, so the confirm is refused. The
            // shown credits, the stored credits and the empty build queue must all stay as they
            // were.
            string shown = Click("upgrade", "confirmButton");
            Assert.Contains("Not enough resources", shown);
            Assert.Contains("[text] credits: 1500", shown);
            Assert.Equal(1500, (int)Station["credits"]);
            Assert.Empty(Station["on_build"]);
        });
    }

    [Fact]
    public void AnUpgradeDebitsTheNextLevelOnceAndCancellingItRefunds()
    {
        Player.Play(null, () =>
        {
            Enter();
            Shell.Run("hex 5");
            // Workroom is on the shop's default tab. Worked from the asserts, it costs 700 (1500
            // to 800), its upgrade costs 400 (800 to 400), and cancelling the upgrade refunds
            // those 400, back to 800.
            Click("build", "Workroom", "buy", "placeBuilding");
            Click("openStation");
            Shell.Run("hex 5");
            Click("boost");
            Click("openStation");
            Shell.Run("hex 5");
            string shown = Click("upgrade", "confirmButton");
            Assert.Contains("[text] credits: 400", shown);
            Assert.Contains("[text] engineers: 1/2", shown);
            // Exactly one entry may be queued, so the upgrade is charged and queued once; its id
            // is 8.
            Assert.Equal(8, (int)Station["on_build"].Single()["id"]);
            Shell.Run("click openStation");
            Shell.Run("hex 5");
            Assert.Contains("[text] credits: 800", Click("cancelBuild"));
            Assert.Contains("5: Workroom lvl 1", Shell.Run("hex"));
            Assert.Empty(Station["on_build"]);
        });
    }

    [Fact]
    public void ANewBuildingDroppedOffTheGridCanBeTakenAgain()
    {
        Player.Play(null, () =>
        {
            Enter();
            Shell.Run("hex 4");
            Click("build", "shopResources", "Solar battery", "buy");
            // Dragging the new building onto the build panel drops it off the grid, and every
            // Image under it must still take raycasts so it can be grabbed again.
            Assert.Equal("ok", Shell.Run("drag newBuilding buildPanel"));
            var placed = EngineLoop.AllObjects.Single(o => o.name == "newBuilding");
            Assert.All(placed.GetComponentsInChildren<UnityEngine.UI.Image>(), i => Assert.True(i.raycastTarget));
        });
    }

    [Fact]
    public void AModuleWindowOpenedOverTheShopClosesTheOneOpenBefore()
    {
        Player.Play(null, () =>
        {
            Enter();
            Shell.Run("hex 4");
            Click("build");
            // After the second window is opened over the first, window0 must be hidden and window4
            // shown.
            ModulePanelOpener.instance.OpenArsenal();
            ModulePanelOpener.instance.OpenMedicine();
            Assert.False(EngineLoop.AllObjects.Single(o => o.name == "window0").activeSelf);
            Assert.True(EngineLoop.AllObjects.Single(o => o.name == "window4").activeSelf);
        });
    }

    [Fact]
    public void ABuildingDraggedOntoAnEmptyLitHexMovesThere()
    {
        Player.Play(null, () =>
        {
            Enter();
            // "hex 1 9" drags the building on hex 1 to hex 9 and answers "ok". The two frames let
            // the move reach the server before its hex is checked, and reopening the station
            // redraws the grid from the new state.
            Assert.Equal("ok", Shell.Run("hex 1 9"));
            Game.Frames(2);
            Assert.Contains(Station["buildings_id"], b => (int)b["id"] == 3 && (int)b["hex"] == 9);
            Shell.Run("click openStation");
            string cells = Shell.Run("hex");
            Assert.Contains("1: empty", cells);
            Assert.Contains("9: Solar battery lvl 1", cells);
        });
    }

    [Fact]
    public void QueueingAnItemShowsItsCountdownAndCancellingRemovesIt()
    {
        Player.Play(null, () =>
        {
            Enter();
            Shell.Run("hex 2");
            // Entering the Arsenal on hex 2 offers the Laser turret. Queueing it costs 600 (1500
            // to 900) and adds one entry to item_production, and cancelling it restores 1500.
            Assert.Contains("[button] produce: Laser turret", Click("enter"));
            string shown = Click("Laser turret", "confirmButton");
            Assert.Contains("[button] cancelItem: Cancel", shown);
            Assert.Matches(@"sliderText: 00:01:\d\d", shown);
            Assert.Contains("[text] credits: 900", shown);
            Assert.Single(Game.Server.State.Find("user.name", "Builder")["item_production"]["modules"]);
            shown = Click("cancelItem", "confirmButton");
            Assert.DoesNotContain("cancelItem", shown);
            Assert.Contains("[text] credits: 1500", shown);
        });
    }

    [Fact]
    public void ShopCardsShowTheBuildingsOfEachTabWithTheirCounts()
    {
        Player.Play(null, () =>
        {
            Enter();
            Shell.Run("hex 4");
            // The default tab lists the Workroom and a disabled Arsenal but not the Solar battery,
            // which only the resources tab shows, with its count text reading 1/4.
            string shop = Click("build");
            Assert.Contains("[button] select: Workroom", shop);
            Assert.Contains("[button] select: Arsenal (disabled)", shop);
            Assert.DoesNotContain("Solar battery", shop);
            shop = Click("shopResources");
            Assert.Contains("[button] select: Solar battery", shop);
            Assert.Contains("[text] price: 1/4", shop);
            Assert.DoesNotContain("Workroom", shop);
        });
    }

    [Fact]
    public void SellingAnInventoryModuleCreditsHalfItsWorthAndTakesItFromTheInventory()
    {
        Player.Play(null, () =>
        {
            Enter();
            Shell.Run("hex 3");
            Click("enter");
            // A hull is dragged onto the ship grid and the Laser turret onto its first hex before
            // sell is offered. Selling quotes 300, raises credits from 1500 to 1800 and leaves one
            // module 46 in the inventory.
            Shell.Run("drag Scout MkI shipGrid");
            Shell.Run("drag Laser turret ShipHex#1");
            Assert.Contains("sell the module / hull for 300 credits?", Click("sell"));
            string shown = Click("confirmButton");
            Assert.Contains("[text] credits: 1800", shown);
            Assert.DoesNotContain("item: Laser turret", shown);
            Assert.Equal(1800, (int)Station["credits"]);
            Assert.Equal(1, (int)Game.Server.State.Find("user.name", "Builder")["inventory"]["modules"].Single(m => (int)m["id"] == 46)["amount"]);
        });
    }

    [Fact]
    public void ADamagedModuleOfAnotherStackHasItsOwnCardAndItsInfoShowsItsShareOfHealth()
    {
        // Writing the preferences before start makes the game sign in with the builder token
        // instead of registering, which is why the tutorial prompt has to be declined below.
        Player.Play(save => File.WriteAllText(Path.Combine(save, "PlayerPrefs.json"), "{\"agreement\":1,\"player_name\":\"Builder\",\"token\":\"builder\"}"), () =>
        {
            ContainerGenerator.Current?.GetAllModules().Clear();
            Game.Server.State.AddPlayer("builder", "Builder");
            ((JArray)Game.Server.State.Find("token", "builder")["inventory"]["modules"]).Insert(2, new JObject { ["id"] = 46, ["amount"] = 1, ["current_hp"] = 35 });
            Assert.True(Shell.Until("Continue the tutorial?", 60));
            Shell.Run("click rejectButton");
            Assert.True(Shell.Until("tipField", 60, false));
            Shell.Run("click closeWarning");
            Shell.Run("click openStation");
            Shell.Run("hex 3");
            Click("enter", "moduleBtn");
            Assert.Contains("[text] hpPercents: 50%", Click("cardInfo#3"));
        });
    }

    [Fact]
    public void TheCyberneticCentreShowsTheBlueprintsOfTheInventory()
    {
        Player.Play(null, () =>
        {
            Enter();
            // Hex 6 holds the cybernetic centre; it must list the inventory's Plasma gun Mk1
            // blueprint with its amount text 12/20.
            Shell.Run("hex 6");
            string shown = Click("enter");
            Assert.Contains("[text] blueprintName: Plasma gun Mk1", shown);
            Assert.Contains("[text] amountText: 12/20", shown);
        });
    }
}
