// Scene 1's tutorial: the darker with its hole and click field over the button to press, the tip, the pointer,
// the dialogue (DialogMessage, tapped to go on), the drag overlay standing for the card to drag, and the station's shop
// icon; the Tutorial's pointers to the station, hangar, space and crew objects of the other areas.
using System.Linq;
using stationGrid;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void StationTutorial(Transform c)
    {
        var t = Make<Tutorial>("tutorial", c);
        GridBuilder grid = Manager.stationGrid;
        // Helper 2 is the cell's Enter and helper 4 its build speed-up.
        BuildHelper[] helpers = GetField<BuildHelper[]>(grid, "buttons");
        var creator = Scene<ShipGridCreator>();
        var prepare = Scene<PrepareShip>();
        var onSector = Scene<BattleSceneChange>().windowShipsOnSector;
        var confirm = Scene<ConfirmWindow>();
        var bmw = Scene<BuildModuleWindow>();
        // First throws when no button has the name, so every button named below must already be
        // built.
        Button Named(string name) => EngineLoop.AllObjects.Select(o => o.GetComponent<Button>()).First(b => b != null && b.name == name);

        t.blackScreen = Make<Image>("blackScreen", t.transform).gameObject;
        t.hole = Make<Image>("hole", t.transform).gameObject;
        t.clickField = Make<Text>("clickField", t.transform).gameObject;
        t.clickField.AddComponent<Button>();
        t.tipObject = Make("tip", t.transform);
        t.tipText = Make<Text>("tipText", t.tipObject.transform);
        t.pointer = (RectTransform)Make("pointer", t.transform).transform;
        var dialogue = Wire(Make("dialogue", t.transform).AddComponent<Button>(), t.SkipDialogue);
        t.dialogueWindow = dialogue.gameObject;
        t.messages = new[] { "mechanic", "captain" }.Select(n =>
        {
            var m = Make<DialogMessage>(n, dialogue.transform);
            m.phraseField = Make<Text>("phrase", m.transform);
            return m;
        }).Reverse().ToList(); // the newer phrase first, as the dialogue's label
        t.tutorialObj = Make<Image>("dragThis", t.transform).gameObject;
        t.tutorialObj.AddComponent<DragAndDropModule>();
        Make<Text>("dragWhat", t.tutorialObj.transform).gameObject.AddComponent<DragWhat>();
        t.dropZone = Make<Image>("dropZone", t.transform).gameObject;
        t.defaultSprite = new Sprite();

        // the station's shop icon: the shop of buildings, as an empty cell's Build opens it
        t.steps = new System.Collections.Generic.List<Button> { NewButton("shopButton", c, "Shop", () => grid.panelOpener.WindowBuilder(GridBuilder.WindowType.shopStationProgress, false)) };
        t.stationButton = Named("openStation").gameObject;
        t.grid = grid.gameObject;
        t.confirmBuildButton = Named("placeBuilding").gameObject;
        t.enterButton = helpers[2].button.gameObject;
        t.boostBuildButton = helpers[4].button.gameObject;
        t.confButton = confirm.confirmButton.gameObject;
        t.boostprodButton = bmw.fastProdButton.gameObject;
        t.arsenalTab = Named("weapons").gameObject;
        t.modTab = Named("modules").gameObject;
        t.hangareTab = Named("hangarTab").gameObject;
        t.exitButton = Named("closeProduction").gameObject;

        // the hangar
        t.shipGrid = creator.gameObject;
        // The hangar window is the hangar tab, the grid's parent as Hangar builds it.
        t.hangareWindow = creator.transform.parent.gameObject;
        t.targetDropZone = GetField<GameObject>(creator, "dropZone");
        t.hangareShips = GetField<GameObject>(creator, "corpContent");
        t.hangareModulesList = GetField<GameObject>(Scene<ContainerGenerator>(), "hangareContent");
        // moduleBtn is the hangar button that shows the modules list.
        t.equipButton = GetField<GameObject>(creator, "moduleBtn");
        t.assemblyShip = Named("assemble").gameObject;

        // space: the map, the sector, its ships, the crew window
        t.mapButton = Manager.spaceMapButton.gameObject;
        // The tutorial points at the first sector of the map.
        t.sectorButton = Scene<BattleSceneChange>().infos[0].button.gameObject;
        t.closeAssembleShipsButton = Named("closeSector").gameObject;
        t.shipsInSector = onSector.shipInSectorList;
        t.shipList = onSector.list;
        t.sendShipButton = Named("sendShipButton").gameObject;
        // The crew window and its panel are the same object, PrepareShip's "darker".
        t.shipWindow = t.shipPanel = GetField<GameObject>(prepare, "darker");
        t.shipPlaces = GetField<GameObject>(prepare, "slotList");
        t.recrootsList = GetField<GameObject>(prepare, "recrootsList");
        t.confirmSetCrew = Named("sendCrew").gameObject;
        // the shop's build button is tapped on its helper, which the tutorial points at
        BuildHelper buy = grid.panelOpener.shopButtonObj;
        // A Button is added only when none is there, so the helper is never wired twice.
        if (buy.GetComponent<Button>() == null) Wire(buy.gameObject.AddComponent<Button>(), () => buy.button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData()));
        // a module to make is tapped to choose it
        var toMake = bmw.forBuildPrefab.GetComponent<ModuleForBuild>();
        // The module prefab gets the same guard: at most one added Button, tapping TryCreate.
        if (toMake.GetComponent<Button>() == null) Wire(toMake.gameObject.AddComponent<Button>(), toMake.TryCreate);
        // a ship card's info and sell are buttons (in the tutorial ModuleContainerHolder takes their listeners off)
        foreach (string prefab in new[] { "shipInSectorPrefab", "prefab" })
            foreach (GameObject b in new[] { GetField<GameObject>(onSector, prefab).GetComponent<ModuleContainerHolder>().buttonInfo, GetField<GameObject>(onSector, prefab).GetComponent<ModuleContainerHolder>().buttonSell })
                if (b.GetComponent<Button>() == null) b.AddComponent<Button>();
        // a station ship's card is picked by its first image, the button
        GetField<GameObject>(onSector, "prefab").GetComponent<ModuleContainerHolder>().button.transform.SetSiblingIndex(0);
        // the lists the tutorial scrolls: production, the shop, the hangar's modules, the sectors
        t.prodScroll = bmw.scroll;
        // These scrollbars are made only for the tutorial, inside the lists it scrolls.
        t.shopScroll = Make<Scrollbar>("shopScroll", grid.shopWindow.transform);
        t.hangareModuleScroll = Make<Scrollbar>("modulesScroll", t.hangareModulesList.transform.parent);
        t.sectorsScroll = Make<Scrollbar>("sectorsScroll", EngineLoop.AllObjects.First(o => o.name == "spaceMap").transform);
        // Hiding comes after Fill; bigPanelDragShip, dragTarget, the crew drop zones and
        // draggedRecroot are not assigned above.
        Fill(t);
        foreach (GameObject hidden in new[] { t.blackScreen, t.hole, t.clickField, t.tipObject, t.pointer.gameObject, t.dialogueWindow, t.tutorialObj, t.dropZone, t.bigPanelDragShip,
            t.dragTarget, t.firstDropRecZone, t.secondDropRecZone, t.draggedRecroot })
            hidden.SetActive(false);
        // Both dialogue phrases start hidden along with their window.
        t.messages.ForEach(m => m.gameObject.SetActive(false));
    }

    /// <summary>Stands for what the drag overlay shows, the card to drag: its name.</summary>
    public class DragWhat : MonoBehaviour
    {
        void Update()
        {
            // With no card being dragged, the label is empty.
            GameObject card = GetComponentInParent<DragAndDropModule>().draggedObj;
            GetComponent<Text>().text = card == null ? "" : "drag: " + Shell.Label(card);
        }
    }
}
