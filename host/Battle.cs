// Scene 2, the battle (and the tutorial battle's frame), as the Unity scene would hold it; the grid drawn as text and tapped.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Battlefield;
using Assets.Battlefield.Scripts;
using Assets.Battlefield.Scripts.Bodies;
using Assets.Battlefield.Scripts.Bodies.SentObjects;
using Assets.Battlefield.Scripts.Bodies.SmallObjects;
using Assets.Battlefield.Scripts.Grid;
using Assets.Battlefield.Scripts.Manager;
using Assets.Battlefield.Scripts.Manager.UIManager;
using Assets.Battlefield.Scripts.ShipGrid;
using Assets.Battlefield.Scripts.ViewContainers;
using BattleGrid;
using UnityEngine;
using UnityEngine.UI;
using static Scenes;

/// <summary>
/// Builds the battle scene's objects in code and answers the "tap" and "grid" lines that Shell.Run
/// passes on.
/// </summary>
public static class BattleHost
{
    /// <summary>
    /// The order of steps matters. Every Set on the BattleManager comes before Fill(bm), because
    /// Fill only gives objects to fields that are still null or hold a destroyed object. Every
    /// Field read comes after Fill(bm), because those fields hold nothing until Fill makes their
    /// child objects.
    /// </summary>
    public static void Build()
    {
        // The grid camera sits 1000 units up and is turned 90 degrees about X, so it looks
        // straight down. Its orthographicSize of 100 makes the screen height span 200 world units,
        // which OnScreen relies on.
        var gridCamera = Make<CameraZoomSwipe>("GridCamera");
        gridCamera.gameObject.AddComponent<Camera>().orthographicSize = 100;
        gridCamera.transform.position = new Vector3(130, 1000, 90);
        gridCamera.transform.rotation = Quaternion.Euler(new Vector3(90, 0, 0));
        var uiCamera = Make<CameraZoomSwipe>("UICamera");
        uiCamera.gameObject.AddComponent<Camera>();
        uiCamera.transform.position = new Vector3(0, -1000, 0);
        Make("SoundManager").AddComponent<SoundManager>();
        Transform canvas = Make("Canvas").transform;

        var sounds = Make<SoundsContainer>("SoundsContainer");
        // Makes one Track for each name in SoundsContainer.TrackNames. The last argument is true
        // only for "shipMoving2".
        Set(sounds, "tracks", System.Enum.GetNames(typeof(SoundsContainer.TrackNames)).Select(n => new Track(n, new AudioClip(), n == "shipMoving2")).ToList());
        var fx = Fill(Make<FxContainer>("FxContainer"));
        // Filled first, because Fill would leave this list empty. The three sprites are set after
        // it.
        fx.crewInterferences = new List<Sprite> { new Sprite(), new Sprite(), new Sprite() };
        Make<Client>("Client");
        var chat = Fill(Make<ChatManager>("Chat", canvas));

        var hexGrid = Make<HexGrid>("HexGrid");
        var chunk = Make<Chunk>("Chunk");
        Make<HexMesh>("HexMesh", chunk.transform);
        // The Chunk object, with its HexMesh child, becomes the grid's chunk prefab.
        hexGrid.chunkPrefab = EngineLoop.MakePrefab(chunk);

        var bm = Make<BattleManager>("BattleManager");
        // The editor sits on the BattleManager's own object. It takes the grid and a TouchParticle
        // child.
        var editor = bm.gameObject.AddComponent<HexMapEditor>();
        bm.gameObject.AddComponent<SoundController>();
        editor.hexGrid = hexGrid;
        editor.touchParticle = Make<ParticleSystem>("TouchParticle", bm.transform);

        // the HUD: move (the engines icon), end turn and energy buttons, weapons and crew in their scrolls
        var energy = Make<EnergyDistribution>("EnergyDistribution", Make("EnergyDarker", canvas).transform);
        // The energy panel is made under an "EnergyDarker" object. That parent is read back below
        // as the backdrop that is shown and hidden with it.
        energy.gameObject.AddComponent<SoundController>();
        Button move = NewButton("MoveButton", canvas, "Move", bm.GetMoveArea);
        // Set before Fill(energy), so Fill keeps the move button's image. Fill then makes the
        // three sliders that the next lines need; they are null before it.
        Set(energy, "enginesImage", move.GetComponent<Image>());
        Fill(energy);
        foreach (Slider s in new[] { energy.engineSlider, energy.shieldSlider, energy.weaponSlider }) s.maxValue = 100;
        // Each slider's change calls its own setter. The new value is ignored.
        EngineLoop.AddPersistentListener(energy.engineSlider.onValueChanged, v => energy.SetEngines());
        EngineLoop.AddPersistentListener(energy.shieldSlider.onValueChanged, v => energy.SetShields());
        EngineLoop.AddPersistentListener(energy.weaponSlider.onValueChanged, v => energy.SetWeapons());
        GameObject darker = energy.transform.parent.gameObject;
        // OK closes the energy panel and also hides its dark parent.
        NewButton("CloseEnergy", energy.transform, "OK", () => { energy.Close(); darker.SetActive(false); });
        Button endTurn = NewButton("EndTurnButton", canvas, "End turn", bm.EndTurn);
        Button energyButton = NewButton("EnergyButton", canvas, "Energy", bm.OpenEnergyDistribution);
        // The scroller gets the three main buttons in this order: move, end turn, energy.
        Set(Make<EndTurnButtonScroller>("EndTurnButtonScroller", canvas), "rectTransforms",
            new List<RectTransform> { (RectTransform)move.transform, (RectTransform)endTurn.transform, (RectTransform)energyButton.transform });
        NewButton("CancelButton", canvas, "Cancel", bm.Cancel);
        NewButton("SoundButton", canvas, "Sound", bm.ChangeSoundState);
        NewButton("MusicButton", canvas, "Music", bm.ChangeMusicState);
        Button evacuation = NewButton("EvacuationButton", canvas, "Escape", bm.PreEvacuation);
        var weapons = Scroll(Make<WeaponScroller>("Weapons", canvas));
        // Scroll has already made the ScrollRect and the Scrollbar. The two arrow objects are
        // added under the scroller.
        Set(weapons, "arrows", new[] { Make("ArrowLeft", weapons.transform), Make("ArrowRight", weapons.transform) });
        var crew = Scroll(Make<CrewScroller>("Crew", canvas));
        var ui = Make<UIScroller>("UIScroller", canvas);
        // The weapon info panel is kept here so that the three WeaponInfo texts can be made under
        // it further down.
        ui.weaponInfoPanel = (RectTransform)Make("WeaponInfo", canvas).transform;
        Fill(Make<PhaseManager>("PhaseManager", canvas));

        // the module grid of an opened ship
        var grid = Fill(Make<BattleShipGrid>("ShipModulesGrid", canvas));
        grid.gameObject.AddComponent<SoundController>();
        grid.shipInfoController = Make<ShipInfoController>("ShipInfo", grid.transform);
        // One entry for each ally state (our, friend, enemy), each with its own top and bottom
        // panel sprites.
        grid.infoPanelsVariables = new[] { AllyState.our, AllyState.friend, AllyState.enemy }
            .Select(a => new BattleShipGrid.InfoPanelsVariables { allyState = a, topPanel = new Sprite(), downPanel = new Sprite() }).ToList();
        NewButton("CloseShip", grid.transform, "Close", bm.CloseShip);
        // The ModuleHex prefab gets its Image and Button before Fill. Fill then makes hpSlider,
        // and only after that can the slider get a "Fill" image child as its fillRect.
        var hex = Make<ModuleHex>("ModuleHex");
        hex.gameObject.AddComponent<Image>();
        hex.btn = hex.gameObject.AddComponent<Button>();
        Fill(hex).hpSlider.fillRect = (RectTransform)Make<Image>("Fill", hex.hpSlider.transform).transform;
        grid.hexPrefab = EngineLoop.MakePrefab(hex);

        // These Set calls write private fields by name, looking through base types as well, just
        // as the scene's serialized values would.
        Set(bm, "gridCameraZoomSwipe", gridCamera);
        Set(bm, "uiCameraZoomSwipe", uiCamera);
        Set(bm, "_hexGrid", hexGrid);
        Set(bm, "uiEnergyDistribution", energy);
        Set(bm, "energyDistributionDarker", darker);
        Set(bm, "evacuationButton", evacuation.GetComponent<Image>());
        Set(bm, "cancelAllButton", NewButton("CancelAllButton", canvas, "Cancel all", bm.CancelAll).gameObject);
        // Three Text objects, Percent0 to Percent2, are made under the BattleManager.
        Set(bm, "percents", Texts(bm, "Percent", 3));
        Set(bm, "weaponInfoTexts", Texts(ui.weaponInfoPanel, "WeaponInfo", 3));
        Set(bm, "crewContent", crew.scrollRect.content);
        Set(bm, "weaponContainerContent", weapons.scrollRect.content);
        // The list pairs each ECreatableObjects value with the prefab that Bodies builds for it.
        Set(bm, "objPrefabs", Bodies());
        Set(bm, "shipButtonPrefab", Prefab<PlayerShipView>("ShipButton"));
        Set(bm, "weaponContainerPrefab", Prefab<WeaponContainer>("Weapon"));
        Set(bm, "crewViewPrefab", Prefab<PlayerCrewView>("CrewMember"));
        Set(bm, "creatableObjectsMaterial", new Material());
        bm.biochipViewPrefab = Prefab<BiochipView>("Biochip");
        bm.chat = chat;
        bm.timerSound = Make<SoundController>("TimerSound", bm.transform);
        bm.shipDeploymentSounds2 = Make<SoundController>("DeploymentSound", bm.transform);
        bm.shipModulesGrid = grid;
        // Every field still unset at this point becomes a child named after the field, among them
        // endWindow, battleResultPanel and leaveBattleButton, which are read below.
        Fill(bm);
        // Must follow Fill(bm), since it takes the battleResultPanel that Fill just made.
        BattleEndHost.Build(bm, fx, gridCamera.gameObject);
        Label(Field<Button>(bm, "leaveBattleButton"), "Leave");
        GameObject end = Field<GameObject>(bm, "endWindow");
        // A chained assignment: both the confirm button and the battleEnd text are moved under the
        // end window.
        Field<Button>(bm, "confirmButton").transform.parent = Field<Text>(bm, "battleEnd").transform.parent = end.transform;
        Label(Field<Button>(bm, "confirmButton"), "Yes");
        NewButton("No", end.transform, "No", () => end.SetActive(false));
        // The tips text is moved under the download window, so it shows only while that window
        // does.
        Field<Text>(bm, "tips").transform.parent = Field<GameObject>(bm, "downloadWindow").transform;
        // These start hidden: the end window, the result panel, the energy backdrop and the ship
        // module grid. Grid lists modules only while that grid is active.
        foreach (GameObject hidden in new[] { end, Field<GameObject>(bm, "battleResultPanel"), darker, grid.gameObject }) hidden.SetActive(false);
    }

    /// <summary>
    /// Gives a scroller a ScrollRect with a Content child and a Scrollbar, and fills its private
    /// scrollRect and scrollbar fields. The Content transforms are handed to the BattleManager. The
    /// scroller is returned so the call can be chained.
    /// </summary>
    static T Scroll<T>(T scroller) where T : Component
    {
        var rect = Make<ScrollRect>("ScrollRect", scroller.transform);
        rect.content = (RectTransform)Make("Content", rect.transform).transform;
        Set(scroller, "scrollRect", rect);
        Set(scroller, "scrollbar", Make<Scrollbar>("Scrollbar", scroller.transform));
        return scroller;
    }

    // The bodies BattleManager instantiates, one prefab a type, with the components their scripts look up.
    static List<PrefabsStruct> Bodies()
    {
        var list = new List<PrefabsStruct>();
        // For each type, the object is named after the enum value and gets a SoundController and a
        // MeshRenderer. The optional build step runs before Fill, so fields it sets are kept. The
        // result is then stored as a prefab under that type.
        void Add<T>(ECreatableObjects type, System.Action<T> build = null) where T : PhysicalBody
        {
            T body = Make<T>(type.ToString());
            body.gameObject.AddComponent<SoundController>();
            body.gameObject.AddComponent<MeshRenderer>();
            build?.Invoke(body);
            list.Add(new PrefabsStruct { type = type, obj = EngineLoop.MakePrefab(Fill(body)) });
        }
        // The ship's _illumination is a ParticleSystem on an "Illumination" child that has its own
        // MeshRenderer.
        Add<Ship>(ECreatableObjects.ship, s => Set(s, "_illumination", Make<MeshRenderer>("Illumination", s.transform).gameObject.AddComponent<ParticleSystem>()));
        Add<Assets.Battlefield.Scripts.Bodies.SentObjects.Station>(ECreatableObjects.station);
        // sprites and maps get the same list object of three textures.
        Add<Asteroid>(ECreatableObjects.asteroid, a => a.sprites = a.maps = new List<Texture> { new Texture(), new Texture(), new Texture() });
        Add<Mine>(ECreatableObjects.mine, m => m.gameObject.AddComponent<ParticleSystem>());
        Add<Collaps>(ECreatableObjects.collaps, c => c.gameObject.AddComponent<ParticleSystem>());
        Add<Capsule>(ECreatableObjects.capsule);
        Add<Drone>(ECreatableObjects.drone);
        Add<Rocket>(ECreatableObjects.rocket);
        Add<DestroyedShip>(ECreatableObjects.destroyedShip);
        return list;
    }

    // The UI prefabs: a button with its image and sound, the script's UI parts made.
    static T Prefab<T>(string name) where T : MonoBehaviour
    {
        // Each UI prefab gets an Image, a Button and a SoundController before the script is added
        // and filled.
        var go = Make(name);
        go.AddComponent<Image>();
        go.AddComponent<Button>();
        go.AddComponent<SoundController>();
        T script = Fill(go.AddComponent<T>());
        // Only the crew view needs this: its biochips content goes under the biochips background
        // image.
        if (script is PlayerCrewView) Field<Transform>(script, "biochipsContent").parent = Field<Image>(script, "biochipsBg").transform;
        return EngineLoop.MakePrefab(script);
    }

    /// <summary>
    /// Makes count Text objects named with an index, for example "Percent0", "Percent1", "Percent2"
    /// for a count of 3.
    /// </summary>
    static List<Text> Texts(Component parent, string name, int count) =>
        Enumerable.Range(0, count).Select(i => Make<Text>(name + i, parent.transform)).ToList();

    /// <summary>
    /// Reads an instance field by its exact name, public or not, on the object's runtime type, and
    /// casts it to T. Type.GetField does not return private fields declared on a base class.
    /// </summary>
    internal static T Field<T>(object script, string name) => (T)script.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(script);

    /// <summary>"tap X Z": a finger on the hex cell of those coordinates, through the grid camera.</summary>
    public static string Tap(string arg)
    {
        // Fewer than two words gives "no cell". The coordinates are parsed as integers, so a word
        // that is not a number throws.
        string[] p = arg.Split(' ');
        HexCell cell = p.Length < 2 ? null : HexGrid.GetCellByCoord(new HexCoordinates(int.Parse(p[0]), int.Parse(p[1])));
        if (cell == null || Camera.main == null) return "no cell: " + arg;
        // Presses at the cell's screen point, runs 0.05 s of frames, releases, then runs 0.1 s
        // more so the game can react to the tap.
        Input.Touch(OnScreen(cell.position), true);
        Game.Frames(0.05f);
        Input.Touch(OnScreen(cell.position), false);
        Game.Frames(0.1f);
        return "ok";
    }

    // Where the orthographic grid camera shows a world point.
    static Vector3 OnScreen(Vector3 world)
    {
        // k is the number of world units per pixel. With size 100 and a screen 1000 high, k = 0.2.
        Camera cam = Camera.main;
        float k = 2 * cam.orthographicSize / Screen.height;
        Vector3 d = world - cam.transform.position;
        // The offset from the camera is projected on the camera's right and up axes and scaled
        // into pixels, with the screen centre as origin. With the grid camera at (130, 1000, 90)
        // looking down and a 1600 by 1000 screen, a cell at (150, 0, 90) maps to (20 / 0.2 + 800,
        // 0 + 500) = (900, 500).
        return new Vector3(Vector3.Dot(d, cam.transform.rotation * Vector3.right) / k + Screen.width / 2f, Vector3.Dot(d, cam.transform.up) / k + Screen.height / 2f);
    }

    /// <summary>"grid": what the battle field draws: the bodies on their cells, the coloured cells, an opened ship's modules.</summary>
    public static string Grid()
    {
        // Without both a BattleManager.Current and a HexMapEditor.Current there is nothing to
        // list.
        if (BattleManager.Current == null || HexMapEditor.Current == null) return "no battle";
        var sb = new StringBuilder();
        string At(HexCell c) => c == null ? "-" : c.coordinates.X + " " + c.coordinates.Z;
        // Only active bodies are listed. Ships also show their ally state and hp, their changed
        // move cell when it differs from their cell, and whether they are the active ship.
        foreach (PhysicalBody b in BattleManager.Current.allObjectsList.Where(b => b.gameObject.activeSelf))
        {
            var s = b as Ship;
            sb.AppendLine("[" + b.type + "] " + b.id + " " + b.name + " at " + At(b.cell) + (b.visible ? "" : " hidden") + (s == null ? "" : " " + s.allyState + " hp " + s.generalParameters.currentHP + "/" +
                s.generalParameters.hp + (s.changedMoveCell != s.cell ? " moving to " + At(s.changedMoveCell) : "") + (s == BattleManager.Current.activeShip ? " (active)" : "")));
        }
        // Each colour except invisible that has cells gives one line, with repeated cells removed.
        foreach (EColors c in System.Enum.GetValues(typeof(EColors)))
            if (c != EColors.invisible && HexMapEditor.Current.GetColoredCells(c).Count > 0)
                sb.AppendLine("[" + c + "] " + string.Join(", ", HexMapEditor.Current.GetColoredCells(c).Distinct().Select(At)));
        // Modules are listed only while the module grid is open.
        if (BattleManager.Current.shipModulesGrid.gameObject.activeInHierarchy)
            foreach (ModuleHex h in BattleManager.Current.shipModulesGrid.grid)
            {
                // Reads the hex's private module field. A null module prints "empty"; otherwise
                // the line shows hp, whether the protected image is active and, when above zero,
                // the number of targeted shots.
                var m = Field<BattleScene.Bodies.Module>(h, "module");
                sb.AppendLine("[module] " + h.index + (m == null ? " empty" : " " + m.type + " hp " + m.generalParameters.currentHP + "/" + m.generalParameters.hp
                    + (Field<Image>(h, "protectedImage").gameObject.activeSelf ? " protected" : "") + (h.targetedShots > 0 ? " target x" + h.targetedShots : "")));
            }
        // The trailing newline is dropped. An empty field gives an empty string.
        return sb.ToString().TrimEnd();
    }
}
