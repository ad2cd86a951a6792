// Scene 1's battle parts: the sectors with their info window and ships (ShipsOnSector), the fight modes, the search and
// lobby panel (BattleSceneChange), which ask the matchmaking server for a fight.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Builds the battle objects under the canvas c. StationSpace later finds the BattleSceneChange
    /// made here and rewires parts of it, so Station() calls this before StationSpace.
    /// </summary>
    static partial void StationBattle(Transform c)
    {
        // StationMeta's One<WindowAnimation> makes an object only if none has the component, and
        // this runs first, so this two-frame one is the scene's.
        Make<WindowAnimation>("windowAnimation", c).frames = 2;
        var battle = Make<BattleSceneChange>("battleSceneChange", c);
        var sectors = Make("sectors", c).transform;
        var info = battle.infoWindow = Fill(Make<InfoWindow>("sectorInfo", c));
        info.gameObject.AddComponent<Window>();
        // This listener only hides the window. StationSpace removes every listener of the child
        // named closeSector and wires one that empties the lists first.
        NewButton("closeSector", info.transform, "Close", () => info.gameObject.SetActive(false));
        // Each (name, title) pair becomes a sector whose id and sceneId are its index plus one:
        // Alpha gets 1 and Beta gets 2.
        Set(battle, "infos", new[] { ("Alpha", "Alpha belt"), ("Beta", "Beta field") }.Select((s, i) =>
        {
            var sector = new Sector { name = s.Item1, id = i + 1, sceneId = i + 1, icon = new Sprite(),
                enInfo = new Sector.en { title = s.Item2, info = "Sector " + s.Item1 }, ruInfo = new Sector.ru { title = s.Item2, info = "Сектор " + s.Item1 } };
            Resources.Register("Sectors/" + s.Item1, sector);
            // StationSpace moves the planet button made here onto the space map and labels it with
            // the sector's name.
            return new BattleSceneChange.StartInfo { sector = sector, title = Make<Text>("title", sectors), icon = Make<Image>("icon", sectors),
                button = NewButton(s.Item1, sectors, s.Item2), planetButton = Make<Button>("planet", sectors) };
        }).ToArray());

        // the ships in the chosen sector, each with its battle button, and the fight modes
        var ships = battle.windowShipsOnSector = Make<ShipsOnSector>("shipsOnSector", info.transform);
        var select = ships.battleSelect = Make("battleSelect", c);
        // Each mode button sets the mode before calling Load, so Load runs with that mode. Each
        // mode's block window sits in the same select panel.
        Set(battle, "modes", new[] { ("single", "Duel"), ("pve", "PvE"), ("chaos", "Scramble"), ("teamfight2", "Group fight"), ("station", "Vs station"), ("pirate", "Vs pirates") }
            .Select(m => new BattleSceneChange.battleModes { mode = m.Item1, blockWindow = Make("block", select.transform),
                modeButton = NewButton(m.Item1, select.transform, m.Item2, () => { battle.Mode(m.Item1); battle.Load(); }).gameObject }).ToList());
        NewButton("lobbyStation", select.transform, "Lobby vs station", () => battle.CreateLobby(true));
        NewButton("lobbyPirates", select.transform, "Lobby vs pirates", () => battle.CreateLobby(false));
        NewButton("closeSelect", select.transform, "Close", () => select.SetActive(false));
        // Reads back the private modes list set above and hides every mode's block window.
        foreach (var m in battle.GetType().GetField("modes", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(battle) as System.Collections.IList)
            ((BattleSceneChange.battleModes)m).blockWindow.SetActive(false);
        var inSector = Make<ShipInSectorButtons>("shipInSector");
        inSector.gameObject.AddComponent<DragAndDropModule>();
        Fill(inSector.gameObject.AddComponent<stationGrid.ModuleContainerHolder>());
        // Fill makes the buttons through Add, which gives each one a Text as its first child, so
        // the Label calls below find their text.
        Fill(inSector);
        Label(inSector.battleShip, "Battle");
        Label(inSector.returnShip, "Return");
        Label(inSector.openActionsButton, "Actions");
        inSector.check.SetActive(false);
        // The prefab is taken after setup. StationSpace later adds a Team button and a Picked text
        // to this same prefab object.
        Set(ships, "shipInSectorPrefab", EngineLoop.MakePrefab(inSector.gameObject));
        var away = Make<DragAndDropModule>("ship");
        Make<Text>("name", away.transform);
        // StationSpace turns this holder's buttonInfo into an Info button.
        Fill(away.gameObject.AddComponent<stationGrid.ModuleContainerHolder>());
        Set(ships, "prefab", EngineLoop.MakePrefab(away.gameObject));
        // Filling after the Set calls keeps the prefabs, since Fill only touches fields that are
        // still unset.
        Fill(ships);

        // the search panel: waiting text, its cancel, the lobby's members and countdown
        var search = Make("search", c);
        Set(battle, "search", search);
        Set(battle, "searchText", Make<Text>("searchText", search.transform));
        // the ship icon of the wait: its animator's clip loops, each loop a ship of the list (ChangeShipIcon)
        var icon = Make<Image>("searchIcon", search.transform);
        Set(battle, "searchIcon", icon);
        Set(battle, "shipSearchIcons", new System.Collections.Generic.List<Sprite> { new Sprite(), new Sprite(), new Sprite() });
        EngineLoop.AddStateMachineBehaviour(icon.gameObject.AddComponent<Animator>(), new ChangeShipIcon(), 1f);
        battle.leaveButton = NewButton("leaveSearch", search.transform, "Cancel", battle.SendLeave);
        battle.leaveButton.interactable = false;
        battle.countDownText = Make<Text>("countDown", search.transform);
        battle.members = Make("members", search.transform);
        // Four member images are made up front, all under members.
        battle.corpMembers = Enumerable.Range(0, 4).Select(i => Make<Image>("member", battle.members.transform)).ToList();
        // This comes last, so only fields not set above get fresh child objects.
        Fill(battle);
        // These start hidden once everything is built; the sectors list and the battle object
        // itself stay active.
        foreach (GameObject hidden in new[] { info.gameObject, select, search, battle.members, battle.countDownText.gameObject }) hidden.SetActive(false);
    }
}
