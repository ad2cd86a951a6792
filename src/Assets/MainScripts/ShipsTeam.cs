/*
 * Groups ship cards into teams on the sector screen. It keeps two lists with matching ids: Team
 * components in teams, and teamShips records that hold the active ship objects of each team.
 * CreateTeam either adds a ship to an existing team or creates a new team object at the top of
 * shipsList. AddShipFromTeam and DissolveTeam rebuild loose ship cards from a team's ships,
 * copying the record from ShipsOnSector.Current. Both lists are created in Start, so calls made
 * before Start run find null lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using stationGrid;

public class ShipsTeam : AutoSingletonBehaviour<ShipsTeam>
{
    [SerializeField]
    public struct teamShips
    {
        public int id;
        public List<GameObject> ships;
    }

    [SerializeField]
    private GameObject teamPrefab, shipPrefab, shipsList;
    [SerializeField]
    public GameObject movedContainer;

    /// <summary>
    /// Each entry mirrors the Team with the same id and lists only the ship objects that were
    /// active when added.
    /// </summary>
    private List<teamShips> ships;

    private List<Team> teams;

    // Use this for initialization
    void Start()
    {
        ships = new List<teamShips>();
        teams = new List<Team>();
    }

    /// <summary>
    /// A teamId of -1 means a new team. Any other id adds only the last ship of the list to that
    /// existing team.
    /// </summary>
    public void CreateTeam(int teamId, List<ModuleContainerHolder> ships)
    {
        if (teamId != -1)
        {
            AddShipInTeam(teamId, ships[ships.Count - 1]);
        }
        else
        {
            var team = Instantiate(teamPrefab, shipsList.transform, false);
            // Moving the new team to first sibling places it above the loose ship cards in
            // shipsList.
            team.transform.SetAsFirstSibling();
            team.GetComponent<Team>().AddTeam(ships);
            teams.Add(team.GetComponent<Team>());
            // The new id is one more than the id of the team added before it, or 1 for the first
            // team. For example, with teams 1 and 4 the next team gets 5.
            team.GetComponent<Team>().id = teams.Count > 1 ? teams[teams.Count - 2].id + 1 : 1;

            teamShips newTeam = new teamShips();
            newTeam.id = team.GetComponent<Team>().id;
            newTeam.ships = new List<GameObject>();
            foreach (GameObject ship in team.GetComponent<Team>().getShips)
            {
                if (ship.activeSelf)
                {
                    newTeam.ships.Add(ship);
                }
            }
            this.ships.Add(newTeam);
        }
    }

    public void AddShipInTeam(int teamId, stationGrid.ModuleContainerHolder ship)
    {
        teams.Find(t => t.id == teamId).AddTeammate(ship);
        // Adds to the matching record every team ship it does not hold yet, so repeated calls add
        // no duplicates.
        foreach (GameObject shipInTeam in teams.Find(t => t.id == teamId).getShips)
        {
            if (!ships.Find(s => s.id == teamId).ships.Contains(shipInTeam))
            {
                ships.Find(s => s.id == teamId).ships.Add(shipInTeam);
            }
        }
    }

    /// <summary>
    /// Removes the ship object from the team record and creates a new loose card with the same
    /// container, name and id. The record is looked up again in ShipsOnSector by that id.
    /// </summary>
    public void AddShipFromTeam(int teamId, stationGrid.ModuleContainerHolder ship)
    {
        ships.Find(s => s.id == teamId).ships.Remove(ship.gameObject);

        var shipCard = Instantiate(shipPrefab, shipsList.transform, false);
        shipCard.GetComponent<ModuleContainerHolder>().Initialize(ship.GetComponent<ModuleContainerHolder>().container, false, false, true, false, false);
        shipCard.GetComponent<ModuleContainerHolder>().name.text = ship.GetComponent<ModuleContainerHolder>().name.text;
        shipCard.GetComponent<ModuleContainerHolder>().SetID(ship.GetComponent<ModuleContainerHolder>().GetID());
        shipCard.GetComponent<DragAndDropModule>().id = ship.GetComponent<ModuleContainerHolder>().GetID();
        shipCard.GetComponent<ShipInSectorButtons>().ship = ShipsOnSector.Current.GetShipList.Find(s => s.id == ship.GetComponent<ModuleContainerHolder>().GetID());
    }

    /// <summary>
    /// Creates a loose card for each active ship in the team, then destroys the team object and
    /// removes the matching entries from both lists.
    /// </summary>
    public void DissolveTeam(int teamId)
    {
        foreach (var team in teams)
        {
            if (team.id == teamId)
            {
                foreach (var ship in team.getShips)
                {
                    if (ship.activeSelf)
                    {
                        var shipCard = Instantiate(shipPrefab, shipsList.transform, false);
                        shipCard.GetComponent<ModuleContainerHolder>().Initialize(ship.GetComponent<ModuleContainerHolder>().container, false, false, true, false, false);
                        shipCard.GetComponent<ModuleContainerHolder>().name.text = ship.GetComponent<ModuleContainerHolder>().name.text;
                        shipCard.GetComponent<ModuleContainerHolder>().SetID(ship.GetComponent<ModuleContainerHolder>().GetID());
                        shipCard.GetComponent<DragAndDropModule>().id = ship.GetComponent<ModuleContainerHolder>().GetID();
                        shipCard.GetComponent<ShipInSectorButtons>().ship = ShipsOnSector.Current.GetShipList.Find(s => s.id == ship.GetComponent<ModuleContainerHolder>().GetID());
                    }
                }
                break;
            }
        }

        Destroy(teams.Find(t => t.id == teamId).gameObject);
        ships.Remove(ships.Find(t => t.id == teamId));
        teams.Remove(teams.Find(t => t.id == teamId));
    }

    /// <summary>
    /// Replaces both lists with empty ones; team objects already in the scene are not destroyed
    /// here.
    /// </summary>
    public void ClearAll()
    {
        ships = new List<teamShips>();
        teams = new List<Team>();
    }
}
