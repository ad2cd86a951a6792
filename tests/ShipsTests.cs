/*
 * Drives the ship hangar, the academy, crew assignment to ships and the med centre through the
 * game's UI shell, each test inside Player.Play so it starts from an emptied save folder and reset
 * game statics. A test signs a guest in with Enter, sends click, drag and type lines through Run,
 * waits on shown text with Shell.Until, and then checks both the screen and the player's JSON on
 * the server state, which the game's requests change. Several tests also write into that JSON
 * directly (credits, artifacts, a ship's sector, a treatment time) to set up a case before the UI
 * acts on it.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using stationGrid;
using Xunit;

// J8–J11: the hangar, the academy, the crews on ships and the med centre, as a player runs them through the host.
public class ShipsTests
{
    // Signs in as a new guest and enters the building of the station's cell (none if below 0); the player's state on the stand-in.
    static JObject Enter(string name, int cell)
    {
        // ContainerGenerator.Current can outlive an earlier test in this process, because
        // Player.Play clears only the buildings list, so its modules are emptied before the new
        // player signs in.
        ContainerGenerator.Current?.GetAllModules().Clear();
        Player.Register(name);
        // With false, Until waits for tipField to be gone rather than to appear, and only then is
        // the warning closed.
        Assert.True(Shell.Until("tipField", 60, false));
        Run("click closeWarning");
        // A negative cell leaves the player on the station view. The tests here pass 3 for ship
        // building, 7 for hiring and 8 for crew treatment.
        if (cell >= 0)
            Run("click openStation", "hex " + cell, "click enter");
        Game.Frames(1);
        // The JObject is the player's entry in the server state itself, so later reads see what
        // the game's requests wrote, and writes made by a test shape the game's next answers.
        return Game.Server.State.Find("user.name", name);
    }

    static void Run(params string[] lines)
    {
        // Every line must answer "ok", so a key that can't be clicked or dragged fails the test at
        // that step rather than at a later assertion.
        foreach (string line in lines)
            Assert.Equal("ok", Shell.Run(line));
    }

    // Runs frames until the game or the stand-in is done (a minute of game time at most).
    static bool Within(System.Func<bool> done)
    {
        // 600 steps of 0.1 seconds make the minute. done is checked once more after the loop, so a
        // condition met on the last step still counts.
        for (int i = 0; i < 600 && !done(); i++)
            Game.Frames(0.1f);
        return done();
    }

    // Drags the shown object (as the typed line drag names it) and lets it go where no UI object lies under the pointer.
    static void DropOnNothing(string key) => Scenes.Drag(Scenes.ShownObject(key, true), null);

    /// <summary>
    /// Returns null when no crew member has that name, which the tests use to show that a hire or
    /// clone did not happen or that a dismissal did.
    /// </summary>
    static JToken Crew(JObject p, string name) => p["station"]["crew_id"].FirstOrDefault(c => (string)c["name"] == name);

    [Fact]
    public void AHullAndModulesDraggedOntoTheGridAreAssembledIntoAShipTheHangarShows()
    {
        Player.Play(null, () =>
        {
            var p = Enter("Builder", 3);
            Run("drag Scout MkI shipGrid", "drag Nuclear reactor Mk1 ShipHex#1", "drag Hyperdrive Mk1 ShipHex#2", "drag Conning tower Mk1 ShipHex#3");
            // a module let go off the grid stays on its cell, and the grid pans again
            DropOnNothing("ShipHex#1");
            // After a drop on nothing, the grid's GridZoomSwipe must be enabled again, or the grid
            // would stay unable to pan.
            Assert.True(ShipGridCreator.Current.GetComponent<GridZoomSwipe>().enabled);
            Run("click assemble");
            // The Boost button appears only once the ship is under assembly, so its text marks the
            // assemble answer as handled.
            Assert.True(Shell.Until("[button] getHard: Boost", 60));
            Assert.Contains("[button] select: Scout MkI", Shell.Show());
            var ship = p["ships"].Last;
            Assert.Equal("assembly", (string)ship["status"]);
            // Each hex after the @ is one less than the ShipHex number the module was dropped on:
            // ShipHex#1 gives hex 0, ShipHex#3 gives hex 2.
            Assert.Equal(new[] { "1@0", "6@1", "36@2" }, ship["modules_id"].Select(m => m["id"] + "@" + m["hex"]));
            Assert.Equal(new[] { 46 }, p["inventory"]["modules"].Select(m => (int)m["id"]));
            Assert.Empty(p["inventory"]["corp"]);
        });
    }

    [Fact]
    public void AModuleOnlyGoesOnACellAPlateOnlyOnItsSlotAndAShipNeedsABridge()
    {
        Player.Play(null, () =>
        {
            var p = Enter("Builder", 3);
            // The reactor dropped on the plate slot must not land there, and in plate mode the
            // steel plate dropped on a module hex must not land either, so both stay empty.
            Run("drag Scout MkI shipGrid", "drag Nuclear reactor Mk1 PlateInfo", "click plateBtn", "drag Steel plate ShipHex#1");
            string shown = Shell.Show();
            Assert.Contains("[text] cell: plate: empty", shown);
            Assert.Contains("[text] cell: hex 0: empty", shown);
            // a plate let go off the grid stays on its slot
            Run("drag Steel plate PlateInfo");
            DropOnNothing("PlateInfo");
            Assert.Contains("[text] cell: plate: Steel plate", Shell.Show());
            Run("click moduleBtn", "drag Nuclear reactor Mk1 ShipHex#1", "drag Hyperdrive Mk1 ShipHex#2", "click assemble");
            // Without the conning tower the assembly is refused with the bridge warning, and the
            // ship count stays at the two a new player starts with.
            Assert.True(Shell.Until("At least 1 captain's bridge must be installed!", 60));
            Assert.Equal(2, p["ships"].Count());
        });
    }

    [Fact]
    public void AShipIsBoostedThenReassembledAndItsOldModulesGoBack()
    {
        Player.Play(null, () =>
        {
            var p = Enter("Builder", 3);
            Run("drag Scout MkI shipGrid", "drag Nuclear reactor Mk1 ShipHex#1", "drag Hyperdrive Mk1 ShipHex#2", "drag Conning tower Mk1 ShipHex#3", "click assemble");
            Assert.True(Shell.Until("[button] getHard: Boost", 60));
            Run("click cardInfo");
            Assert.Contains("[text] cell: hex 2: Conning tower Mk1", Shell.Show());
            Assert.Contains("[text] assemblyTime: 00:0", Shell.Show());
            Run("click boostAssembly", "click confirmButton");
            // Boosting finishes the assembly, so the Boost button disappears and the artifact
            // count shown drops to 49.
            Assert.True(Shell.Until("getHard", 60, false));
            Assert.Contains("[text] artifacts: 49", Shell.Show());
            // Dragging ShipHex#3 onto ShipHex#4 moves the conning tower one hex on, so the
            // reassembled ship lists it at hex 3, and the turret on ShipHex#5 lists at hex 4.
            Run("click closeShipView", "drag Scout MkI shipGrid", "drag ShipHex#3 ShipHex#4", "click moduleBtn", "drag Laser turret ShipHex#5", "click assemble");
            Assert.True(Shell.Until("[button] getHard: Boost", 60));
            var ship = p["ships"].Last;
            Assert.Equal(new[] { "1@0", "6@1", "36@3", "46@4" }, ship["modules_id"].Select(m => m["id"] + "@" + m["hex"]));
            Assert.Equal("assembly", (string)ship["status"]);
            Assert.Equal(1, (int)p["inventory"]["modules"].Single()["amount"]);
        });
    }

    [Fact]
    public void AShipIsSavedAsATemplateBuiltFromItAndTheTemplateDeleted()
    {
        Player.Play(null, () =>
        {
            var p = Enter("Builder", -1);
            Run("click bigButtonsShips", "drag Scout MkI shipGrid", "drag Nuclear reactor Mk1 ShipHex#1", "drag Hyperdrive Mk1 ShipHex#2", "drag Conning tower Mk1 ShipHex#3",
                "drag Laser turret ShipHex#4", "click infoBtn", "type newTemplateName Scout A", "click saveTemplate");
            // The name appears in templateName only once the save answer is handled.
            Assert.True(Shell.Until("[field] templateName: Scout A", 60));
            // clearShip empties the grid, and openTemplate must bring back the whole saved layout,
            // including the turret that was placed on ShipHex#4 (hex 3).
            Run("click clearShip", "click openTemplate");
            Assert.Contains("[text] cell: hex 3: Laser turret", Shell.Show());
            Assert.Contains("[text] item: Laser turret", Shell.Show());
            Run("click assemble");
            Assert.True(Shell.Until("[button] getHard: Boost", 60));
            // Three ships: the two a new player starts with plus the one assembled from the
            // template.
            Assert.Equal(3, p["ships"].Count());
            Run("click infoBtn", "click deleteTemplate");
            // The template name is hidden as soon as delete is clicked, but ShipGridCreator's list
            // empties only when the answer arrives, so that check waits with Within.
            Assert.DoesNotContain("templateName", Shell.Show());
            Assert.True(Within(() => ShipGridCreator.Current.templates.Count == 0));
            Assert.Empty(p["templates"]);
        });
    }

    [Fact]
    public void HiringARookieDebitsItsPriceAndNotEnoughCreditsRefuses()
    {
        Player.Play(null, () =>
        {
            var p = Enter("Recruiter", 7);
            Assert.True(Shell.Until("[text] crewName: Lena", 60));
            // With 5000 credits, hiring Ivan leaves exactly 0, so the second hire, for Lena, can't
            // be paid.
            p["station"]["credits"] = 5000;
            Run("click hire", "click confirmButton");
            Assert.True(Shell.Until("[text] crewName: Ivan", 60, false));
            Assert.Equal(0, (int)p["station"]["credits"]);
            Assert.Equal(("gunner", "ready"), ((string)Crew(p, "Ivan")["class"], (string)Crew(p, "Ivan")["status"]));
            Run("click hire", "click confirmButton");
            Assert.True(Shell.Until("Not enough credits", 60));
            // A refused hire adds no crew member, and Lena stays the only rookie in the academy.
            Assert.Null(Crew(p, "Lena"));
            Assert.Equal("Lena", (string)p["academy"]["rookies"].Single()["name"]);
        });
    }

    // Hawk, in the seed at Alpha, waits on the station.
    static JObject AtStation(JObject p)
    {
        var hawk = (JObject)p["ships"][1];
        // Clearing current_sector is what puts Hawk on the station here. The returned object is
        // the live ship, so tests can watch its status change.
        hawk["current_sector"] = null;
        return hawk;
    }

    static void CrewWindow()
    {
        // Opens Beta on the space map, waits for Hawk to be offered for sending, and opens its
        // crew window, which is ready once Kim's card is shown.
        Run("click spaceMapButton", "click Beta");
        Assert.True(Shell.Until("[text] name: Hawk", 60));
        Run("click button", "click sendShipButton");
        Assert.True(Shell.Until("[text] crewName: Kim", 60));
    }

    [Fact]
    public void TwoCrewMembersEmbarkAShipOnTheStationAndItFliesToTheSector()
    {
        Player.Play(null, () =>
        {
            var p = Enter("Captain", -1);
            var hawk = AtStation(p);
            CrewWindow();
            // a crew card or a seat let go off the window stays where it was
            DropOnNothing("Ada");
            Run("drag Ada Recroot#1", "drag Kim Recroot#2");
            DropOnNothing("Ada");
            Run("click sendCrew");
            // The launch is handled asynchronously, so the test runs frames until Hawk's status
            // becomes move.
            Assert.True(Within(() => (string)hawk["status"] == "move"));
            Assert.Equal("Beta", (string)hawk["target_sector"]);
            // The crew ids are in seat order, which shows that the drop on nothing in between left
            // Ada on the first seat.
            Assert.Equal(new[] { 2, 4 }, hawk["crew_id"].Select(id => (int)id));
            Assert.Equal(2, (int)Crew(p, "Kim")["status"]);
        });
    }

    [Fact]
    public void ACrewMemberNeedsAModuleOfHisClassAndAShipNeedsACaptain()
    {
        Player.Play(null, () =>
        {
            var p = Enter("Captain", -1);
            var hawk = AtStation(p);
            // Each module with id 46 is removed from Hawk. After that, seating Rex is refused with
            // the no-module warning.
            hawk["modules_id"].Where(m => (int)m["id"] == 46).ToList().ForEach(m => m.Remove());
            // Rex, on board, is dismissed and dragged back
            hawk["crew_id"] = new JArray(1);
            CrewWindow();
            Run("click dismissShipCrew");
            Game.Frames(1);
            Assert.Equal("ready", (string)Crew(p, "Rex")["status"]);
            Run("drag Rex Recroot#1");
            Assert.True(Shell.Until("The ship has no module for this crew member", 60));
            Run("click closeWarning", "drag Kim Recroot#1", "click sendCrew");
            // Kim alone is not a captain, so the launch is refused: Hawk stays ready and its crew
            // list stays empty.
            Assert.True(Shell.Until("The ship has no captain!", 60));
            Assert.Equal("ready", (string)hawk["status"]);
            Assert.Empty(hawk["crew_id"]);
        });
    }

    [Fact]
    public void HealingASickCrewMemberCountsDownAndClearsHisCurableDisease()
    {
        Player.Play(null, () =>
        {
            var p = Enter("Medic", 8);
            Run("click Max");
            Assert.Contains("[button] disease(Clone): Fear of space", Shell.Show());
            Run("click Short sight");
            Assert.Contains("[text] diseaseText: Lower accuracy.", Shell.Show());
            Run("click heal");
            Assert.True(Shell.Until("Treatment takes 00:01:00", 60));
            Run("click confirmButton");
            Assert.True(Shell.Until("for healing", 60));
            Assert.Equal("healing", (string)Crew(p, "Max")["status"]);
            // Time(0) is no time ahead, so the treatment ends at the next status answer instead of
            // after the minute.
            Crew(p, "Max")["time"] = StandIn.State.Time(0);
            // The cured disease disappears, while the Clone one stays, and perks_id is left with
            // only 2.
            Assert.True(Shell.Until("Short sight", 90, false));
            Assert.Contains("[button] disease(Clone): Fear of space", Shell.Show());
            Assert.Equal(new[] { 2 }, Crew(p, "Max")["perks_id"].Select(id => (int)id));
        });
    }

    [Fact]
    public void ABiochipIsInstalledFromTheInventoryAndRemoved()
    {
        Player.Play(null, () =>
        {
            var p = Enter("Medic", 8);
            Run("click Ada", "click biochips", "click install", "click confirmButton");
            Assert.True(Shell.Until("[button] remove: Remove", 60));
            // The installed chip moves from the inventory to Ada's biochips_id.
            Assert.Equal(new[] { 1 }, Crew(p, "Ada")["biochips_id"].Select(id => (int)id));
            Assert.Empty(p["inventory"]["biochips"]);
            Run("click remove", "click confirmButton");
            Assert.True(Shell.Until("for biochip removal", 60));
            Assert.Empty(Crew(p, "Ada")["biochips_id"]);
            // Kim, the last, is fired: the info shows another
            Run("click Kim", "click dismissCrew", "click confirmButton");
            Assert.True(Shell.Until("[text] crewName: Kim", 60, false));
            Assert.Null(Crew(p, "Kim"));
        });
    }

    [Fact]
    public void ADeadCrewIsClonedForItsArtifactsAndRefusedWithoutThem()
    {
        Player.Play(null, () =>
        {
            var p = Enter("Medic", 8);
            // 10 artifacts are too few. With 50 the clone goes through and leaves 30, so cloning
            // Olaf costs 20.
            p["station"]["hard_credits"] = 10;
            Run("click deadCrew");
            Assert.True(Shell.Until("[text] crewName: Olaf", 60));
            Run("click clone", "click confirmButton");
            Assert.True(Shell.Until("Not enough artifacts", 60));
            Assert.Single(p["dead_crew"]);
            p["station"]["hard_credits"] = 50;
            Run("click closeWarning", "click clone", "click confirmButton");
            Assert.True(Shell.Until("[text] crewName: Olaf", 60, false));
            Assert.Equal(30, (int)p["station"]["hard_credits"]);
            Assert.Equal("ready", (string)Crew(p, "Sven")["status"]);
            Assert.Empty(p["dead_crew"]);
        });
    }
}
