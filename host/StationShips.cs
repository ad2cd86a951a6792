// Scene 1's ships and crew: the hangar, the academy and the med centre as tabs of the production window (a cell's
// "Enter" opens them), the ship view with its assembly timer, and the typed line that drags a card onto its place.
using System.Collections.Generic;
using System.Linq;
using MedCenter;
using stationGrid;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// ShipCell runs first because the hangar's grid and the ship view share its one cell prefab.
    /// Hangar runs before CrewWindow and the station bar wiring, which open tabs of the same
    /// production window.
    /// </summary>
    static partial void StationShips(Transform c)
    {
        Window prod = Manager.stationGrid.prodWindow;
        var cg = StationCanvas.GetComponentInChildren<ContainerGenerator>();
        GameObject cell = ShipCell();
        Hangar(prod, cg, cell);
        ShipView(c, cell);
        Academy(prod);
        MedCentre(prod, c);
        CrewWindow(c);

        // the station bar's buttons of the hangar, the academy and the med centre
        var opener = Manager.windowModule;
        // Two buttons lead to the academy, big[2] and crew[0]. Both open it on its Recroot sub
        // tab, the type Academy gives its only sub tab button.
        Button[] big = GetField<Button[]>(opener, "bigButtons"), crew = GetField<Button[]>(opener, "crewButtons");
        foreach (var (button, type, sub) in new[] { (big[1], GridBuilder.WindowType.Hangare, SubTabButton.SubType.None),
            (big[2], GridBuilder.WindowType.Academy, SubTabButton.SubType.Recroot), (crew[0], GridBuilder.WindowType.Academy, SubTabButton.SubType.Recroot),
            (big[3], GridBuilder.WindowType.Medicine, SubTabButton.SubType.None) })
            Wire(button, () => WindowController.instance.OpenWithSubTab(prod, type, sub));

        // what a dragged cell, plate or card shows under the finger
        var moved = Make<ShipHex>("movedCell", c);
        // The dragged cell and the dragged plate share this one Image, so whichever is dragged
        // draws into the same picture.
        moved.image = moved.gameObject.AddComponent<Image>();
        moved.gameObject.AddComponent<PlateInfo>().image = moved.image;
        Set(opener, "movedShipHex", moved.gameObject);
        Set(opener, "movedHangareContainer", Make<Image>("movedCard", c).gameObject);
        // Both drag images stay hidden until a drag shows them.
        moved.gameObject.SetActive(false);
        opener.GetMovedHangareContainer().SetActive(false);
    }

    /// <summary>A tab of the production window, with the button that opens it.</summary>
    static Tab ShipsTab(Window prod, string name, string label, GridBuilder.WindowType type, Tab.TabType tabType)
    {
        // The button's lambda reads tab only when clicked, after the assignment, so it always
        // changes to this tab.
        var tab = Make<Tab>(name, prod.transform);
        tab.w_type = type;
        tab.type = tabType;
        tab.openTabButton = NewButton(name + "Tab", prod.transform, label, () => prod.ChangeTab(tab));
        prod.tabs.Add(tab);
        // Every tab starts hidden; ChangeTab is the only way shown here to show one.
        tab.gameObject.SetActive(false);
        return tab;
    }

    /// <summary>The hangar: the ship's cells (ShipGridCreator), its name and plate slot, the lists of hulls, ships, modules and
    /// plates (ContainerGenerator's hangar cards; a cell dropped on a list goes back to it), the templates, assemble and clear.</summary>
    static void Hangar(Window prod, ContainerGenerator cg, GameObject cell)
    {
        Transform t = ShipsTab(prod, "hangar", "Hangar", GridBuilder.WindowType.Hangare, Tab.TabType.Hangar).transform;
        var creator = Make<ShipGridCreator>("shipGrid", t);
        var ship = creator.gameObject.AddComponent<HangareShip>();
        creator.gameObject.AddComponent<GridZoomSwipe>().grid = GridStateInfo.GridState.HangareGrid;
        Set(creator, "dropZone", Make("dropZone", creator.transform));
        Set(creator, "hexPrefab", cell);
        Set(creator, "platePanelPrefab", Plate("plate", t));
        Set(creator, "shipName", Make<InputField>("shipName", t));
        string[] names = { "hulls", "ships", "modules", "plates", "templates" }, labels = { "Hulls", "Ships", "Modules", "Plates", "Templates" },
            buttons = { "corpBtn", "shipBtn", "moduleBtn", "plateBtn", "infoBtn" };
        // Only the first four lists (hulls, ships, modules, plates) are Dropable, so a cell can be
        // dropped back onto them. The templates list is a plain object.
        GameObject[] lists = names.Select((n, i) => i < 4 ? Make<Dropable>(n + "List", t).gameObject : Make(n + "List", t)).ToArray();
        GameObject[] contents = names.Select((n, i) => Make(n, lists[i].transform)).ToArray();
        for (int i = 0; i < lists.Length; i++)
        {
            // This copies the loop index. All lambdas of a for loop share i, which is 5 once the
            // loop ends, so "j == i" would hide all five lists on every click.
            int shown = i;
            Set(creator, buttons[i], NewButton(buttons[i], t, labels[i], () => { for (int j = 0; j < lists.Length; j++) lists[j].SetActive(j == shown); }).gameObject);
        }
        Set(creator, "corpContent", contents[0]);
        Set(creator, "shipContent", contents[1]);
        Set(creator, "templatesContent", contents[4]);
        // The same content objects are handed to both ShipGridCreator and ContainerGenerator, so
        // the hulls list is the generator's "emptyShipContent".
        foreach (var (field, value) in new[] { ("emptyShipContent", contents[0]), ("shipContent", contents[1]), ("hangareContent", contents[2]), ("platesContent", contents[3]) })
            Set(cg, field, value);
        Set(cg, "shipCreator", creator);

        // the inventory cards' icons, and a ship card's assembly timer with its speed-up button
        foreach (string card in new[] { "hangareContainer", "plateContainer" })
            Make<Text>("item", GetField<GameObject>(cg, card).transform).gameObject.AddComponent<ItemView>().transform.SetSiblingIndex(0);
        var shipCard = GetField<GameObject>(cg, "shipContainer");
        var timer = Fill(shipCard.AddComponent<GetInfo>());
        Label(timer.getHard, "Boost").transform.SetSiblingIndex(1);
        timer.getHard.gameObject.SetActive(false);

        // The row has no parent and only serves as the template prefab. The live "new template"
        // row is built into the templates list below.
        var row = Make<Template>("template");
        Set(row, "name", Make<InputField>("templateName", row.transform));
        NewButton("openTemplate", row.transform, "Open", row.OpenTemplate);
        NewButton("deleteTemplate", row.transform, "Delete", row.DeleteTemplate);
        Set(creator, "templatePrefab", EngineLoop.MakePrefab(row));
        var fresh = Make<Template>("newTemplate", lists[4].transform);
        Set(fresh, "name", Make<InputField>("newTemplateName", fresh.transform));
        NewButton("saveTemplate", fresh.transform, "Save template", fresh.SaveTemplate);
        Set(creator, "newTemplate", fresh);
        NewButton("newTemplateButton", lists[4].transform, "New template", creator.NewTemplate);

        ship.assembleButton = NewButton("assemble", t, "Assemble", creator.SaveShip);
        NewButton("clearShip", t, "Clear", creator.DeletAll);
        Fill(creator);
        // Only the hulls list stays shown at start, matching the first of the five list buttons.
        foreach (GameObject list in lists.Skip(1))
            list.SetActive(false);
    }

    /// <summary>The ship view of a ship being assembled: its cells, plate, name, the timer and its speed-up.</summary>
    static void ShipView(Transform c, GameObject cell)
    {
        var view = Make<ShipInfo>("shipInfo", c);
        // The ShipInfo object stays active. Only its info child, the view itself, is hidden and
        // shown.
        Transform w = (view.info = Make("shipView", view.transform)).transform;
        view.gridTransform = Make("shipCells", w).transform;
        view.hexPrefab = cell;
        view.platePanelPrefab = Plate("shipPlate", w);
        view.shipName = Make<Text>("shipViewName", w);
        view.shipImage = Make<Image>("hull", w);
        view.slider = Make<Slider>("assemblyBar", w);
        view.time = Make<Text>("assemblyTime", w);
        view.boost = NewButton("boostAssembly", w, "Boost", view.Hard).gameObject;
        NewButton("closeShipView", w, "Close", view.Close);
        view.info.SetActive(false);
    }

    /// <summary>The academy: the rookies (AcademyManager loads them when shown), each with its hire button.</summary>
    static void Academy(Window prod)
    {
        Tab tab = ShipsTab(prod, "academy", "Academy", GridBuilder.WindowType.Academy, Tab.TabType.Crew);
        var academy = Make<AcademyManager>("rookies", tab.transform);
        academy.recrootList = Make("rookieList", academy.transform).transform;
        // A null parent keeps the rookie card out of the scene; it only serves as the prefab.
        Recroot rookie = Crew("rookie", null);
        NewButton("hire", rookie.transform, "Hire", rookie.CallConfirm);
        academy.recrootPrefab = EngineLoop.MakePrefab(rookie);
        var sub = NewButton("rookiesTab", tab.transform, "Rookies", () => academy.gameObject.SetActive(true));
        sub.gameObject.AddComponent<MultiToggle>();
        tab.subTabButtons.Add(sub.gameObject.AddComponent<SubTabButton>());
        // The sub tab is typed Recroot to match the SubType the station bar passes to
        // OpenWithSubTab.
        tab.subTabButtons[0].type = SubTabButton.SubType.Recroot;
    }

    /// <summary>The med centre: the crew (refreshed when shown), the chosen member's diseases, heal, dismiss, biochips, and the
    /// dead crews to clone. MedCenterManager itself stays awake: its Refresh fills the lists of other windows too.</summary>
    static void MedCentre(Window prod, Transform c)
    {
        Transform t = ShipsTab(prod, "medCentre", "Med centre", GridBuilder.WindowType.Medicine, Tab.TabType.Medicine).transform;
        // The manager sits under c, not under the tab, so it stays active while the tab is hidden.
        var med = Make<MedCenterManager>("medCenter", c);
        // The tab is already inactive, so OnEnable does not run when the component is added.
        // RefreshCrew then fires each time the tab is shown, not at build time.
        t.gameObject.AddComponent<OnShown>().shown.AddListener(med.RefreshCrew);
        med.recrootList = Make("crewList", t).transform;
        Recroot member = Crew("crew", null);
        Wire(member.gameObject.AddComponent<Button>(), member.Show);
        med.recrootPrefab = EngineLoop.MakePrefab(member.gameObject);

        Transform info = (med.info = Make("crewInfo", t)).transform;
        // Each of these takes an array; the med centre gives it one element.
        med.recName = new[] { Make<Text>("crewName", info) };
        med.recIcon = new[] { Make<Image>("crewIcon", info) };
        med.level = Make<Text>("crewLevel", info);
        med.infoLevel = Make<Text>("crewInfoLevel", info);
        med.healInfo = Make<Text>("healInfo", info);
        med.curableList = Make("curable", info).transform;
        med.incurableList = Make("incurable", info).transform;
        med.healButton = NewButton("heal", info, "Heal", med.CheckHealTime);
        med.refireButton = NewButton("dismissCrew", info, "Dismiss", med.RemoveRecroot);
        med.biochipsButton = NewButton("biochips", info, "Biochips", med.RefreshBiochips);
        NewButton("deadCrew", t, "Dead crew", med.ShowDeadCrews);

        var help = med.helpWindow = Make<HelpWindow>("diseaseHelp", t);
        help.text = Make<Text>("diseaseText", help.transform);
        NewButton("closeHelp", help.transform, "Close", () => help.gameObject.SetActive(false));
        var disease = Make<Text>("disease").gameObject.AddComponent<Disease>();
        // A persistent listener is serialized with the button, unlike one added with AddListener,
        // so an Instantiate copy of the prefab keeps it.
        EngineLoop.AddPersistentListener(disease.gameObject.AddComponent<Button>().onClick, disease.SetText);
        med.diseasePrefab = EngineLoop.MakePrefab(disease.gameObject);

        GameObject chips = med.biochipWindow = Make("biochipWindow", t);
        med.biochipScroll = Make("biochipList", chips.transform).transform;
        var chip = Chip("biochip", null);
        // A chip in the list never shows Remove. A slot below hides Install instead, so each chip
        // shows one action.
        chip.deleteButton.SetActive(false);
        med.biochipPrefab = EngineLoop.MakePrefab(chip.gameObject);
        // There are three fixed biochip slots. Each Remove is bound to its own slot through the
        // captured place.
        med.biochipPlace = Enumerable.Range(0, 3).Select(i =>
        {
            var place = Chip("chipSlot", chips.transform);
            place.button.gameObject.SetActive(false);
            place.empty.text = "Empty";
            Wire(place.deleteButton.GetComponent<Button>(), () => med.RemoveTry(place));
            return place;
        }).ToList();
        NewButton("closeBiochips", chips.transform, "Close", () => chips.SetActive(false));

        GameObject dead = med.deadCrewWindow = Make("deadCrewWindow", t);
        // There are three dead crews of three members each. ResetDeadCrew runs only after its
        // members, button and cost are assigned.
        med.dead_crews = Enumerable.Range(0, 3).Select(i =>
        {
            var slot = Make<Dead_crew>("deadCrew", dead.transform);
            slot.deadRecroots = Enumerable.Range(0, 3).Select(j => Crew("deadMember", slot.transform)).ToList();
            slot.reviveButton = NewButton("clone", slot.transform, "Clone", slot.CallConfirm);
            slot.cost = Make<Text>("cloneCost", slot.transform);
            slot.ResetDeadCrew();
            return slot;
        }).ToList();
        NewButton("closeDeadCrew", dead.transform, "Close", () => dead.SetActive(false));
        Fill(med);
        // Hiding comes after Fill, and only the sub windows are hidden; the crew list stays
        // visible when the tab is shown.
        foreach (GameObject hidden in new[] { info.gameObject, help.gameObject, chips, dead })
            hidden.SetActive(false);
    }

    /// <summary>The ship's crew window (PrepareShip): its seats, the free crew to drag onto them, send (embark and fly to the
    /// sector chosen on the map), dismiss the crew; the Clicker holds the station ship picked in the sector window, whose
    /// Send button opens the window.</summary>
    static void CrewWindow(Transform c)
    {
        var prepare = Make<PrepareShip>("prepareShip", c);
        Transform w = Make("crewWindow", prepare.transform).transform;
        Set(prepare, "darker", w.gameObject);
        Set(prepare, "shipName", Make<Text>("crewShipName", w));
        Set(prepare, "shipIcon", Make<Image>("crewShipIcon", w));
        Set(prepare, "slotList", Make("seats", w));
        // The free crew content sits inside a Dropable, so the list can take a dragged crew member
        // back.
        Set(prepare, "recrootsList", Make("freeCrew", Make<Dropable>("crewList", w).transform));
        // The seat, the free crew card and the dragged member use different drag components. The
        // dragged member lives under c, outside the window that gets hidden.
        Recroot seat = Crew("seat", null), member = Crew("crewMember", null), moved = Crew("movedMember", c);
        seat.gameObject.AddComponent<RecrootDrag>();
        member.gameObject.AddComponent<DragAndDropModule>();
        Set(prepare, "shipSlot", EngineLoop.MakePrefab(seat.gameObject));
        Set(prepare, "recrootPrefab", EngineLoop.MakePrefab(member.gameObject));
        Set(prepare, "movedHex", moved.gameObject);
        prepare.clear = NewButton("dismissShipCrew", w, "Dismiss crew", prepare.DismissCrews);
        NewButton("sendCrew", w, "Send", prepare.EquipCrew);
        // The ship is cleared before the window closes, so it does not keep the picked ship and
        // crew on the next opening.
        NewButton("closeCrew", w, "Close", () => { prepare.ClearShip(); w.gameObject.SetActive(false); });
        Fill(prepare);
        moved.gameObject.SetActive(false);
        w.gameObject.SetActive(false);

        var clicker = Make<Clicker>("clicker", c);
        clicker.gameObject.AddComponent<PickWiring>();
        clicker.button = NewButton("sendShipButton", clicker.transform, "Send ship", () =>
        {
            // The Send button closes the sector's card button first. The crew list is then loaded
            // into the window that was just shown.
            clicker.CloseButton();
            w.gameObject.SetActive(true);
            prepare.GetRecrootsList();
        }).gameObject;
        clicker.button.SetActive(false);
    }

    /// <summary>Gives the sector window's ship card its tap, once the scene is built.</summary>
    public class PickWiring : MonoBehaviour
    {
        void Awake()
        {
            // ShipPick is added to the card prefab itself, so every card made from it later
            // carries the tap. This needs ShipsOnSector and its prefab to exist when Awake runs.
            var card = GetField<GameObject>(Scene<ShipsOnSector>(), "prefab");
            Wire(card.GetComponent<ModuleContainerHolder>().button, card.AddComponent<ShipPick>().Pick);
        }
    }

    /// <summary>A crew member's card: name first (its label), level, class, face, heal progress, cross.</summary>
    static Recroot Crew(string name, Transform parent)
    {
        var rec = Make<Recroot>(name, parent);
        rec.recName = Make<Text>("crewName", rec.transform);
        return Fill(rec);
    }

    static Station.Biochip Chip(string name, Transform parent)
    {
        var chip = Make<Station.Biochip>(name, parent);
        chip.biochipName = Make<Text>("chipName", chip.transform);
        chip.button = NewButton("install", chip.transform, "Install");
        chip.deleteButton = NewButton("remove", chip.transform, "Remove").gameObject;
        return Fill(chip);
    }

    /// <summary>A ship cell: what it holds as a text (the icon's stand-in), its colour, image, label and health bar.</summary>
    static GameObject ShipCell()
    {
        var hex = Make<ShipHex>("shipCell");
        hex.gameObject.AddComponent<Image>();
        Make<Text>("cell", hex.transform).gameObject.AddComponent<ItemView>();
        // Without a fillRect the slider draws no value. The health bar stays hidden until a cell
        // needs it.
        Fill(hex).hpSlider.fillRect = (RectTransform)Make<Image>("fill", hex.hpSlider.transform).transform;
        hex.hpSlider.gameObject.SetActive(false);
        return EngineLoop.MakePrefab(hex.gameObject);
    }

    static PlateInfo Plate(string name, Transform parent)
    {
        var plate = Make<PlateInfo>(name, parent);
        plate.gameObject.AddComponent<Image>();
        Make<Text>("cell", plate.transform).gameObject.AddComponent<ItemView>();
        plate.image = Make<Image>("image", plate.transform);
        return plate;
    }

    /// <summary>Stands for the icon a ship cell, the plate slot or an inventory card draws: the item's name, as a text.</summary>
    public class ItemView : MonoBehaviour
    {
        void Update()
        {
            var hex = GetComponentInParent<ShipHex>();
            var card = GetComponentInParent<ModuleContainerHolder>();
            // The lookup order is cell, then inventory card, then plate slot. The first parent
            // found decides both the item and the prefix.
            ModuleContainer held = hex != null ? hex.container : card != null ? card.container : GetComponentInParent<PlateInfo>().GetContainer;
            // Examples: a cell with index 4 and nothing in it reads "hex 4: empty"; a card reads
            // just the item's name.
            GetComponent<Text>().text = (hex != null ? "hex " + hex.index + ": " : card != null ? "" : "plate: ") + (held == null ? "empty" : held.info.name);
        }
    }

    /// <summary>Stands for a call the scene makes when its object is shown.</summary>
    public class OnShown : MonoBehaviour
    {
        public UnityEngine.Events.UnityEvent shown = new UnityEngine.Events.UnityEvent();

        /// <summary>
        /// This fires on every activation, not only the first, so the listener reruns each time the
        /// object is shown.
        /// </summary>
        void OnEnable() => shown.Invoke();
    }

    /// <summary>The typed line "drag from to": drags a shown object (by name, label or component type, "#n" for the n-th)
    /// onto another, through its enabled drag handlers, as the event system does.</summary>
    public static string DragLine(string arg)
    {
        // The target is the text after the last space, so only the source may hold spaces.
        // "movedCell dropZone" cuts at 9, giving "movedCell" and "dropZone". With no space, or
        // only a leading one, cut ≤ 0 and nothing is dragged.
        int cut = arg.LastIndexOf(' ');
        GameObject from = cut > 0 ? ShownObject(arg.Substring(0, cut), true) : null, to = cut > 0 ? ShownObject(arg.Substring(cut + 1), false) : null;
        if (from == null || to == null)
            return "nothing to drag: " + arg;
        Drag(from, to);
        return "ok";
    }

    /// <summary>Drags the object through its own drag handlers and lets it go over <paramref name="to"/> (null: over nothing).</summary>
    public static void Drag(GameObject from, GameObject to)
    {
        // pointerEnter is the only field set; handlers that ask where they were dropped read it. A
        // null target means a drop over nothing.
        var e = new PointerEventData { pointerEnter = to };
        // Only components on the object itself count, not those of its children, and disabled ones
        // are left out.
        List<MonoBehaviour> handlers = from.GetComponentsInChildren<MonoBehaviour>().Where(m => m.gameObject == from && m.isActiveAndEnabled).ToList();
        // This follows the event system's order of begin, drag, end. Each list is copied before
        // calling, so a handler that changes components does not disturb the loop.
        handlers.OfType<IBeginDragHandler>().ToList().ForEach(h => h.OnBeginDrag(e));
        handlers.OfType<IDragHandler>().ToList().ForEach(h => h.OnDrag(e));
        handlers.OfType<IEndDragHandler>().ToList().ForEach(h => h.OnEndDrag(e));
        Game.Frames(0.2f);
    }

    public static GameObject ShownObject(string key, bool draggable)
    {
        int n = Shell.Nth(ref key);
        // Only the source must carry a drag handler; any shown object can be the target.
        var all = EngineLoop.AllObjects.Where(go => go.activeInHierarchy && (!draggable || go.GetComponent<IDragHandler>() != null)).ToList();
        // Matching falls from exact name to label to component type name. A later rule applies
        // only when the one before finds nothing.
        var found = all.Where(go => go.name == key).ToList();
        if (found.Count == 0) found = all.Where(go => Shell.Label(go) == key).ToList();
        if (found.Count == 0) found = all.Where(go => go.GetComponentsInChildren<MonoBehaviour>().Any(m => m.gameObject == go && m.GetType().Name == key)).ToList();
        // n counts from 1; fewer matches than n gives null.
        return found.Count >= n ? found[n - 1] : null;
    }
}
