using System.Collections.Generic;
using UnityEngine;
using stationGrid;

// A ship in a sector dropped onto another ship or onto a team: a ship's Team button picks it, the Team button of another
// ship forms a team of the two, a team's Join adds it.
public class TeamDrop : MonoBehaviour
{
    static TeamDrop picked;

    public void Drop()
    {
        Team team = GetComponent<Team>();
        if (picked == this || picked == null && team == null)
        {
            picked = picked == this ? null : this;
            GetComponent<ShipInSectorButtons>().check.SetActive(picked == this);
            return;
        }
        if (picked == null)
            return;
        var ship = picked.GetComponent<ModuleContainerHolder>();
        ShipsTeam.Current.CreateTeam(team != null ? team.id : -1, team != null
            ? new List<ModuleContainerHolder> { ship } : new List<ModuleContainerHolder> { GetComponent<ModuleContainerHolder>(), ship });
        Destroy(picked.gameObject);
        if (team == null)
            Destroy(gameObject);
        picked = null;
    }
}
