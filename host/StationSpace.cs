// Scene 1's space map, as the Unity scene would hold it: the solar system (SystemRotator: the sectors' planets, the star,
// the station orbiting its sector's planet), the sector markers (SectorList), the fleets on their way (ShipPointers with
// ShipWay rows); in the sector window (built with the battle's parts) the teams of ships (ShipsTeam, Team).
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using stationGrid;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void StationSpace(Transform c)
    {
        var battle = Scene<BattleSceneChange>();
        var map = Fill(Make<Window>("spaceMap", c));
        Label(Wire(Manager.spaceMapButton, () => map.gameObject.SetActive(true)), "Space map");
        NewButton("closeMap", map.transform, "Close", () => map.CloseWindow());

        // the solar system: the star, a planet a sector (the sector's planet button), the station
        var rot = Make<SystemRotator>("space", c);
        Set(Manager, "solarRotator", rot);
        rot.theStar = Make<RectTransform>("star", map.transform);
        rot.station = new Satellite { target = Make("station", map.transform).transform };
        rot.download = new Planets[0];
        rot.planets = battle.infos.Select(i =>
        {
            Under(map, Label(i.planetButton, i.sector.name));
            return new Planets { target = (RectTransform)i.planetButton.transform, id = i.sector.id, radius = 60, satellite = new Satellite[0] };
        }).ToArray();

        // the sector markers (title, the station, ships there or on their way) and the fleets, each in its tab
        var markers = Make("sectorMarkers", map.transform).transform;
        var fleets = Make("fleets", map.transform);
        var sectors = map.gameObject.AddComponent<SectorList>();
        var pointers = map.gameObject.AddComponent<ShipPointers>();
        Set(sectors, "sectorsPanel", NewButton("sectorsPanel", map.transform, "Sectors", () => { markers.gameObject.SetActive(true); fleets.SetActive(false); }));
        var shipsTab = NewButton("shipsPanel", map.transform, "Fleets", () => { map.gameObject.SetActive(true); fleets.SetActive(true); markers.gameObject.SetActive(false); pointers.Check(); });
        Set(sectors, "shipsPanel", shipsTab);
        Type entry = typeof(SectorList).GetNestedType("sector", BindingFlags.NonPublic);
        var list = GetField<IList>(sectors, "sectors");
        rot.panel = battle.infos.Select(i =>
        {
            var marker = Make(i.sector.name, markers);
            var ship = Make<Image>("shipIcon", marker.transform);
            Make<Text>("ships", ship.transform).text = "Ships";
            var anim = ship.gameObject.AddComponent<Animator>();
            anim.enabled = false;
            ship.gameObject.SetActive(false);
            object s = Activator.CreateInstance(entry);
            foreach (var (field, value) in new (string, object)[] { ("sectorObj", marker), ("id", i.sector.id), ("sectorName", i.sector.name),
                ("title", Make<Text>("title", marker.transform)), ("shipIcon", ship), ("shipAnim", anim) })
                entry.GetField(field).SetValue(s, value);
            list.Add(s);
            var station = Make<Text>("stationIcon", marker.transform);
            station.text = "Station";
            station.gameObject.SetActive(false);
            return new SystemRotator.sectorsPanel { id = i.sector.id, stationIcon = station.gameObject };
        }).ToArray();

        // a ship on its way: name, destination, progress and countdown, boost
        var way = Make<ShipWay>("shipWay");
        var field = Make("field", way.transform);
        Set(way, "field", field);
        Set(way, "timer", Make<Text>("timer", field.transform));
        Wire(NewButton("boost", field.transform, "Boost"), way.Confirm);
        var warning = Make("warning", way.transform);
        Set(way, "warning", warning);
        Fill(way);
        warning.SetActive(false);
        Set(pointers, "shipMoveList", fleets);
        Set(pointers, "shipMovePrefab", EngineLoop.MakePrefab(way.gameObject));
        Fill(pointers);
        // a ship sent from the sector window (PrepareShip) joins the fleets
        var prepare = Scene<PrepareShip>();
        Set(prepare, "shipMoveList", fleets);
        Set(prepare, "shipMovePrefab", way.gameObject);
        prepare.openShipsButton = shipsTab;
        fleets.SetActive(false);
        map.gameObject.SetActive(false);

        // the sector window's ships: on the station or in other sectors, and in the sector, where ships make teams
        var onSector = battle.windowShipsOnSector;
        Label(Wire(GetField<Button>(onSector, "onStationButton"), onSector.GetShipsOnStation), "On station");
        Label(Wire(GetField<Button>(onSector, "anotherSectorButton"), onSector.GetAnotherSectorShips), "In sectors");
        var info = GetField<GameObject>(onSector, "prefab").GetComponent<ModuleContainerHolder>().buttonInfo;
        info.AddComponent<Button>();
        Make<Text>("Text", info.transform).text = "Info";
        var teams = onSector.gameObject.AddComponent<ShipsTeam>();
        var team = Make<Team>("team");
        team.gameObject.AddComponent<DragAndDropModule>();
        Set(team, "ships", Enumerable.Range(0, 3).Select(i => Fill(Make<ModuleContainerHolder>("teammate", team.transform)).gameObject).ToList());
        Set(team, "battleButton", NewButton("teamBattle", team.transform, "Team battle"));
        Set(team, "dissolveButton", NewButton("dissolve", team.transform, "Dissolve"));
        Wire(NewButton("join", team.transform, "Join"), team.gameObject.AddComponent<TeamDrop>().Drop);
        foreach (var mate in team.getShips) mate.SetActive(false);
        var inSector = GetField<GameObject>(onSector, "shipInSectorPrefab");
        Wire(NewButton("team", inSector.transform, "Team"), inSector.AddComponent<TeamDrop>().Drop);
        inSector.GetComponent<ShipInSectorButtons>().check.AddComponent<Text>().text = "Picked";
        Set(teams, "teamPrefab", EngineLoop.MakePrefab(team.gameObject));
        Set(teams, "shipPrefab", inSector);
        Set(teams, "shipsList", onSector.shipInSectorList);
        Fill(teams);
        // closing the sector window empties its lists first (they are filled again for the next sector)
        Fill(battle.infoWindow.GetComponent<Window>());
        foreach (Transform t in battle.infoWindow.transform)
            if (t.name == "closeSector")
            {
                t.GetComponent<Button>().onClick.RemoveAllListeners();
                Wire(t.GetComponent<Button>(), () => { onSector.ClearList(); teams.ClearAll(); battle.infoWindow.GetComponent<Window>().CloseWindow(); });
            }
    }

    /// <summary>The scene's first object holding a T (inactive ones too).</summary>
    static T Scene<T>() where T : Component => EngineLoop.AllObjects.Select(g => g.GetComponent<T>()).FirstOrDefault(x => x != null);
}
