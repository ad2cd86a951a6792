// Scene 1's station view: the hex grid with its cells, engineers and action buttons, the building info, the shop
// of buildings, the production window with its queue, and the ModuleContainer prefabs of ContainerGenerator.
using System.Linq;
using stationGrid;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Builds the station view under c and then hides it until the openStation button is used. The
    /// grid, the opener and the production window are stored in Manager.stationPanel,
    /// Manager.windowModule and Manager.stationGrid. StationShips reads
    /// Manager.stationGrid.prodWindow, Manager.windowModule and the opener's button arrays, so they
    /// must exist before it runs. Most objects are deactivated only at the end, after every field
    /// that is read back through GetField has been read.
    /// </summary>
    static partial void StationBuildings(Transform c)
    {
        Make<WindowAnimation>("windowAnimation", c).frames = 2;
        // First throws if no object in EngineLoop.AllObjects has a SoundManager. The two sound
        // controllers are added under it only when no child already has that name, so a second
        // call makes no duplicates.
        var sounds = EngineLoop.AllObjects.Select(o => o.GetComponent<SoundManager>()).First(m => m != null).transform;
        foreach (string n in new[] { "StationSounds", "StationBackSounds" })
            if (!sounds.GetComponentsInChildren<SoundController>().Any(x => x.name == n)) Make<SoundController>(n, sounds);
        // A CanvasScaler is added only if the canvas lacks one.
        if (StationCanvas.GetComponent<CanvasScaler>() == null) StationCanvas.AddComponent<CanvasScaler>();

        // the station panel (StationManager.ReInit shows it while the grid is rebuilt): the grid, its cells and engineers
        var view = Make("station", c);
        // The previous station panel is destroyed before the new view takes its place in
        // Manager.stationPanel.
        Object.Destroy(Manager.stationPanel);
        Manager.stationPanel = view;
        // The closer gets its own Animator and an empty buttons array.
        var closer = Set(view.AddComponent<ButtonsCloser>(), "anim", view.AddComponent<Animator>());
        Set(closer, "buttons", new GameObject[0]);
        var grid = Make<GridBuilder>("grid", view.transform);
        grid.gridZoom = grid.gameObject.AddComponent<GridZoomSwipe>();
        // The grid's cell prefab is made with isConst true, so it stays active. The new and moved
        // building cells are made with isConst false, so Hex deactivates them; they are then
        // placed under the view.
        Set(grid, "gexPrefab", EngineLoop.MakePrefab(Hex("hex", true)));
        HexHolder newHex = Hex("newBuilding", false), moved = Hex("movedBuilding", false);
        Under(view.transform, newHex, moved);
        Set(grid, "hexBuild", newHex);
        Set(grid, "movedHex", moved);
        Set(grid, "engineerPrefab", EngineLoop.MakePrefab(Set(Make<EngineerWeekdays>("engineer"), "radiusFactor", 0.2f)));
        Set(grid, "stationPanel", view);
        var informer = Fill(Make<HexInfo>("hexInfo", view.transform));
        informer.gameObject.AddComponent<LineGraphic>();
        // The informer's slider object gets a Slider component; the same object is hidden at the
        // end.
        GetField<GameObject>(informer, "slider").AddComponent<Slider>();
        Set(grid, "informer", informer);

        // the cell's buttons: info, upgrade, enter, cancel, speed up, build on an empty cell
        var helpers = new[] { ("info", "Info"), ("upgrade", "Upgrade"), ("enter", "Enter"), ("cancelBuild", "Cancel building"), ("boost", ""), ("build", "Build") }
            .Select(b => BuildButton(b.Item1, view.transform, b.Item2)).ToArray();
        // The order of the array above fixes these indexes: 3 is cancelBuild and 5 is build.
        // Reordering the tuples would wire the wrong buttons.
        Set(grid, "buttons", helpers);
        Wire(helpers[3].button, grid.CancelBuild);
        // grid.panelOpener is only assigned further down, but the lambda reads it at click time,
        // so the click still reaches the opener.
        Wire(helpers[5].button, () => grid.panelOpener.WindowBuilder(GridBuilder.WindowType.shopStationProgress, false));
        var place = Make("buildPanel", view.transform);
        Set(grid, "buildPanel", place);
        NewButton("placeBuilding", place.transform, "Build here", grid.BuildingDone);
        NewButton("cancelPlacing", place.transform, "Cancel", grid.BuildingCancel);
        Fill(grid);
        // The grid's slider starts hidden.
        GetField<Slider>(grid, "slider").gameObject.SetActive(false);
        // openStation sits under c rather than under the view, so it stays reachable while the
        // view is hidden. Closing calls CloseGrid before the view is deactivated.
        NewButton("openStation", c, "Station", () => { view.SetActive(true); grid.OpenGrid(); });
        NewButton("closeStation", view.transform, "Close station", () => { grid.CloseGrid(); view.SetActive(false); });

        // the shop of buildings (ModulePanelOpener's window 1) and the ModuleContainer prefabs
        var opener = Make<ModulePanelOpener>("windowModule", c);
        // The same opener serves as Manager.windowModule and as the grid's panel opener.
        Manager.windowModule = grid.panelOpener = opener;
        var shop = Make<Window>("shopWindow", opener.transform);
        grid.shopWindow = shop;
        // the cybernetic centre's window: the inventory's blueprints (CyberneticManager)
        var cyber = grid.cyberneticWindow = Fill(Make<Window>("cyberneticWindow", c));
        // The CyberneticManager is looked up under StationCanvas; its blueprint list is moved into
        // the new window.
        var cm = StationCanvas.GetComponentInChildren<CyberneticManager>();
        Under(cyber, cm.blueprintList);
        cm.blueprintPrefab = EngineLoop.MakePrefab(Fill(Make<Blueprint>("blueprint")));
        NewButton("closeCybernetic", cyber.transform, "Close", () => cyber.CloseWindowWithAnimation());
        cyber.gameObject.SetActive(false);
        // Index 1 of the six window slots is the shop; the other five are empty objects named
        // window0, window2 … window5.
        Set(opener, "openWindowType", Enumerable.Range(0, 6).Select(i => i == 1 ? shop.gameObject : Make("window" + i, opener.transform)).ToArray());
        // Each shop tab button captures its own tuple t, so each opens its own window type,
        // passing true.
        Set(opener, "shopAttachmensText", new[] { ("shopDefence", "Defence", GridBuilder.WindowType.shopDefendStation), ("shopResources", "Resources", GridBuilder.WindowType.shopResources),
            ("shopProgress", "Progress", GridBuilder.WindowType.shopStationProgress) }
            .Select(t => NewButton(t.Item1, shop.transform, t.Item2, () => opener.WindowBuilder(t.Item3, true)).GetComponentInChildren<Text>()).ToArray());
        var cg = StationCanvas.GetComponentInChildren<ContainerGenerator>();
        Set(cg, "shopContent", Make("shopContent", shop.transform));
        opener.shopButtonObj = BuildButton("buy", shop.transform, "Build");
        // The buy button starts non-interactable.
        opener.shopButtonObj.button.interactable = false;
        Set(opener.shopButtonObj, "stationPanel", view);
        Set(opener.shopButtonObj, "modulePanel", opener.gameObject);
        Wire(opener.shopButtonObj.button, opener.shopButtonObj.ConstructionBuild);
        opener.error = Make("shopError", shop.transform);
        opener.errorText = Make<Text>("shopErrorText", opener.error.transform);
        NewButton("closeError", opener.error.transform, "OK", () => opener.error.SetActive(false));
        NewButton("closeShop", shop.transform, "Close", () => opener.CloseWindow(false));
        // the station's bar: production buildings' buttons, made usable once their building stands (UpdateButtons)
        var bar = Make("stationBar", c);
        // Three groups of bar buttons are made, all non-interactable, each named after its field
        // plus its label, for example "bigButtonsProduction". StationShips wires bigButtons 1 to 3
        // and crewButtons 0.
        foreach (var (field, names) in new[] { ("moduleButtons", new[] { "Weapons", "Modules", "Hulls", "Polygon" }), ("crewButtons", new[] { "Recruits", "Biochips" }),
            ("bigButtons", new[] { "Production", "Ships", "Crew", "Medicine" }) })
            Set(opener, field, names.Select(n => { var b = NewButton(field + n, bar.transform, n); b.interactable = false; return b; }).ToArray());
        // bigButtons[0] (Production) opens the production window on its module tab with the Weapon
        // sub tab. grid.prodWindow is assigned later, at the production window, and is read only
        // when the button is clicked.
        Wire(GetField<Button[]>(opener, "bigButtons")[0], () => WindowController.instance.OpenWithSubTab(grid.prodWindow, GridBuilder.WindowType.moduleprod, SubTabButton.SubType.Weapon));
        Set(opener, "dShopAttachmensText", Enumerable.Range(0, 5).Select(i => Make<Text>("dShop", opener.transform)).ToArray());
        Set(opener, "priceList", new[] { Make<Text>("price", opener.transform) });
        Set(opener, "openWindowBg", new[] { Make("shopBg", opener.transform), Make("donateBg", opener.transform) });
        Fill(opener);
        // Six card prefabs go into ContainerGenerator's fields. StationShips later reads
        // hangareContainer, plateContainer and shipContainer back from it.
        foreach (var (field, prefab) in new[] { ("shopContainer", Card("shopCard")), ("container", Card("card")), ("topContainer", Card("topCard")), ("hangareContainer", Card("inventoryCard")),
            ("plateContainer", Card("plateCard")), ("shipContainer", Card("shipCard")) })
            Set(cg, field, EngineLoop.MakePrefab(prefab));

        // the building info window
        var info = Fill(Make<BuildInfo>("buildInfo", c));
        // An info row is a name text and a value text, kept as the prefab BuildInfo lists.
        var row = Make("infoRow");
        Make<Text>("name", row.transform);
        Make<Text>("value", row.transform);
        Set(info, "infoPrefab", EngineLoop.MakePrefab(row));
        var infoWindow = GetField<GameObject>(info, "info");
        // The name, description and list are moved under the info window, so its close button
        // hides them together.
        Under(infoWindow.transform, GetField<Text>(info, "buildName"), GetField<Text>(info, "buildDescription"), GetField<GameObject>(info, "infoList").transform);
        NewButton("closeInfo", infoWindow.transform, "Close", () => infoWindow.SetActive(false));

        // the production window: its tab of module production, the sub tabs by building, the list to make and the queue
        var prod = grid.prodWindow = Make<Window>("prodWindow", c);
        var tab = Make<Tab>("moduleprod", prod.transform);
        tab.w_type = GridBuilder.WindowType.moduleprod;
        tab.type = Tab.TabType.Modules;
        tab.openTabButton = NewButton("modulesTab", prod.transform, "Production", () => prod.ChangeTab(tab));
        // This list starts with the module tab only; StationShips' ShipsTab appends the hangar,
        // academy and med centre tabs.
        prod.tabs = new System.Collections.Generic.List<Tab> { tab };
        prod.startTab = tab;
        var bmw = Make<BuildModuleWindow>("buildModuleWindow", tab.transform);
        // Each sub tab pairs a SubTabButton type with the building window type its button passes
        // to SetType. For example, "Hulls" is the Corp sub type and calls SetType(Shipyard).
        foreach (var (sub, building, label) in new[] { (SubTabButton.SubType.Weapon, GridBuilder.WindowType.Arsenal, "Weapons"), (SubTabButton.SubType.Module, GridBuilder.WindowType.Workroom, "Modules"),
            (SubTabButton.SubType.Corp, GridBuilder.WindowType.Shipyard, "Hulls"), (SubTabButton.SubType.Armor, GridBuilder.WindowType.ArmorPlates, "Plates") })
        {
            var b = NewButton(label.ToLower(), tab.transform, label, () => bmw.SetType(building));
            b.gameObject.AddComponent<MultiToggle>();
            b.gameObject.AddComponent<SubTabButton>().type = sub;
            tab.subTabButtons.Add(b.GetComponent<SubTabButton>());
        }
        var forBuild = Make<ModuleForBuild>("item");
        // Wire returns the button, so label is the text inside the "produce" button.
        forBuild.label = Wire(Make<Button>("produce", forBuild.transform), forBuild.TryCreate).GetComponentInChildren<Text>();
        Fill(forBuild);
        // lockedInfo is moved under lockedBG.
        Under(forBuild.lockedBG.transform, forBuild.lockedInfo);
        Label(forBuild.openInfo, "Info");
        bmw.forBuildPrefab = EngineLoop.MakePrefab(forBuild.gameObject);
        var inQueue = Fill(Make<BuildModule>("queued"));
        NewButton("cancelItem", inQueue.transform, "Cancel", inQueue.DeleteModule);
        bmw.inQueuePrefab = EngineLoop.MakePrefab(inQueue.gameObject);
        bmw.fastProdButton = Make<Button>("speedUp", tab.transform);
        bmw.fastProdPrice = bmw.fastProdButton.GetComponentInChildren<Text>();
        Wire(bmw.fastProdButton, bmw.TryBoostProd);
        // The to-produce list and the queue each fill two fields with the same transform.
        bmw.forBuildModules = bmw.forBuild = Make("toProduce", tab.transform).transform;
        bmw.queueModules = bmw.queue = Make("queue", tab.transform).transform;
        var mi = bmw.info = Fill(Make<ModuleInfo>("moduleInfo", c));
        // The health slider gets a fill image so it can draw its value.
        mi.health.fillRect = Make<Image>("fill", mi.health.transform).GetComponent<RectTransform>();
        Set(mi, "infoPanel", EngineLoop.MakePrefab(Fill(Make<InfoPanel>("infoPanel")).gameObject));
        Under(mi.container.transform, mi.moduleName, mi.info, mi.damage, mi.heat, mi.range, mi.enegry, mi.maxHealth, mi.icon, mi.health, mi.hpPercents, GetField<GameObject>(mi, "infoList").transform);
        NewButton("closeModuleInfo", mi.container.transform, "Close", () => mi.container.SetActive(false));
        Fill(bmw);
        Make<Text>("text", bmw.medProdText.transform);
        Make<Text>("text", bmw.modProdText.transform);
        NewButton("closeProduction", prod.transform, "Close", () => prod.CloseWindowWithAnimation());
        bmw.errorWindow.SetActive(false);
        bmw.info.container.SetActive(false);

        // These objects are hidden only now, after every GetField read above. The six cell buttons
        // are hidden too, and the view itself is hidden until openStation is clicked.
        foreach (var hidden in new[] { view, place, GetField<GameObject>(informer, "slider"), GetField<GameObject>(informer, "textBg"), opener.gameObject, opener.error, infoWindow, prod.gameObject }
            .Concat(helpers.Select(h => h.gameObject)))
            hidden.SetActive(false);
        // The grid is published to Manager.stationGrid last, once its production window is set.
        Manager.stationGrid = grid;
    }

    /// <summary>A station cell: its image, the building's image, the collect icon (whose animation says when it has closed);
    /// a tap on it confirms a finished building and shows the cell's buttons.</summary>
    static HexHolder Hex(string name, bool isConst)
    {
        // Each cell is a 100 by 100 image. Its first child is the "building" image, which HexLine
        // uses as the drop target.
        var hex = Make<HexHolder>(name);
        hex.gameObject.AddComponent<Image>();
        hex.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
        Set(hex, "isConst", isConst);
        Set(hex, "buildingImage", Make<Image>("building", hex.transform));
        hex.collectIcon = Make("collectIcon", hex.transform);
        // The collect icon's Animator carries a CloseIcon state behaviour.
        EngineLoop.AddStateMachineBehaviour(hex.collectIcon.AddComponent<Animator>(), new CloseIcon());
        hex.icon = Make<Image>("icon", hex.collectIcon.transform);
        hex.gameObject.AddComponent<GridBuilderHelper>().darker = Make<Image>("darker", hex.transform).gameObject;
        // One Button on the cell is wired to both BuildConfirm and CreateButtons.
        var tap = hex.gameObject.AddComponent<Button>();
        Wire(tap, hex.BuildConfirm);
        Wire(tap, hex.CreateButtons);
        hex.collectIcon.SetActive(false);
        if (!isConst) hex.gameObject.SetActive(false);
        return hex;
    }

    /// <summary>
    /// Returns a BuildHelper whose button is a child of the same name, with its text and an empty
    /// icon object beside it.
    /// </summary>
    static BuildHelper BuildButton(string name, Transform parent, string label)
    {
        var helper = Make<BuildHelper>(name, parent);
        helper.button = Label(Make<Button>(name, helper.transform), label);
        helper.text = helper.button.GetComponentInChildren<Text>();
        helper.icon = Make("icon", helper.transform);
        return helper;
    }

    /// <summary>A ModuleContainer card: its name on its button, its price or count, info and sell buttons.</summary>
    static GameObject Card(string name)
    {
        // The card's name field takes the select button's text.
        var card = Make<ModuleContainerHolder>(name);
        card.button = Make<Button>("select", card.transform);
        card.name = card.button.GetComponentInChildren<Text>();
        card.textPrice = Make<Text>("price", card.transform).gameObject;
        card.buttonInfo = NewButton("cardInfo", card.transform, "Info").gameObject;
        card.buttonSell = NewButton("sell", card.transform, "Sell").gameObject;
        card.gameObject.AddComponent<DragAndDropModule>();
        card.gameObject.AddComponent<ModuleDelete>();
        // The sell button and the slider start hidden.
        card.buttonSell.SetActive(false);
        Fill(card).slider.gameObject.SetActive(false);
        return card.gameObject;
    }

    /// <summary>
    /// Reads a public or non-public instance field by name through reflection on the runtime type.
    /// A missing name gives a null FieldInfo, so the call throws. A wrong T makes the cast throw.
    /// </summary>
    static T GetField<T>(Component script, string field) =>
        (T)script.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(script);

    /// <summary>The typed line "hex": lists the station's cells; "hex N" taps cell N; "hex N M" drags the building of cell N onto cell M.</summary>
    public static string HexLine(string arg)
    {
        // Only active cells are counted, ordered by index, so hidden cells can be neither listed
        // nor tapped.
        var cells = GridBuilder.Current.GetGrid().Where(h => h != null && h.gameObject.activeInHierarchy).OrderBy(h => h.GetIndex()).ToList();
        // int.Parse throws on any part that is not a number.
        int[] n = arg.Split(' ', System.StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
        // With no numbers, each cell is listed as "index: empty" or "index: name lvl n", plus "
        // (building)" while GetUpdate is true.
        if (n.Length == 0)
            return string.Join("\n", cells.Select(h => h.GetIndex() + ": " + (h.IsEmpty ? "empty" : h.GetHexName + " lvl " + h.buildingLevel + (h.GetUpdate() ? " (building)" : ""))));
        HexHolder from = cells.Find(h => h.GetIndex() == n[0]), to = n.Length > 1 ? cells.Find(h => h.GetIndex() == n[1]) : null;
        // "3 7" fails if either cell is missing, while "3" needs only cell 3. Numbers after the
        // second are ignored.
        if (from == null || n.Length > 1 && to == null) return "no cell: " + arg;
        // A single number taps the cell through its Button.
        if (n.Length == 1)
            from.GetComponent<Button>().OnPointerClick(new PointerEventData());
        else
        {
            // The drop target is the target cell's first child, its building image, as made in
            // Hex.
            var e = new PointerEventData { pointerEnter = to.transform.GetChild(0).gameObject };
            from.OnBeginDrag(e);
            from.OnDrag(e);
            from.OnEndDrag(e);
        }
        // Game.Frames(0.2f) runs before "ok" is returned, as in Drag.
        Game.Frames(0.2f);
        return "ok";
    }
}
