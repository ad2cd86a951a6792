/*
 * Drives one ship team panel made of fixed slot objects, each holding a ModuleContainerHolder,
 * where a slot counts as free while its holder's ID is 0. AddTeam and AddTeammate copy a ship's
 * container, name and ID into slots and record the source holder in _shipsInfo. RemoveTeammate
 * returns a ship to ShipsTeam and frees its slot, and GetShipsID reports the recorded IDs. The
 * battle button opens the battle selection window with those IDs, and the dissolve button asks
 * ShipsTeam to dissolve this team by id.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using stationGrid;

public class Team : MonoBehaviour
{
    [SerializeField]
    private List<GameObject> ships;
    [SerializeField]
    private Button battleButton, dissolveButton;
    private int _id;
    private List<ModuleContainerHolder> _shipsInfo;

    public int id
    {
        get
        {
            return _id;
        }
        set
        {
            _id = value;
        }
    }
    public List<ModuleContainerHolder> shipsInfo
    {
        get
        {
            return _shipsInfo;
        }
    }
    public List<GameObject> getShips
    {
        get
        {
            return ships;
        }
    }

    void Awake()
    {
        _shipsInfo = new List<ModuleContainerHolder>();
        // Listeners are attached once in Awake and read _id at click time, so id must be set
        // before the dissolve button is pressed.
        battleButton.onClick.AddListener( () => 
        {
            WindowAnimation.instance.OpenWindow(ShipsOnSector.Current.battleSelect);
            BattleSceneChange.instance.CurrentShip(GetShipsID());
        });
        dissolveButton.onClick.AddListener( () => 
        {
            ShipsTeam.Current.DissolveTeam(_id);
        });
    }


    public void AddTeam(List<ModuleContainerHolder> ships)
    {
        // Fills slots from index 0 in list order; passing more ships than there are slots throws
        // ArgumentOutOfRangeException.
        for (int i = 0; i < ships.Count; i++)
        {
            this.ships[i].SetActive(true);
            this.ships[i].GetComponent<ModuleContainerHolder>().Initialize(ships[i].container, false, false, true, false, false);
            this.ships[i].GetComponent<ModuleContainerHolder>().name.text = ships[i].name.text;
            this.ships[i].GetComponent<ModuleContainerHolder>().SetID(ships[i].GetID());
            _shipsInfo.Add(ships[i]);
            Debug.Log(_shipsInfo[i].GetID());
        }
        
    }

    public void AddTeammate(ModuleContainerHolder ship)
    {
        foreach (var slot in ships)
        {
            // The first free slot takes the ship; if no slot is free, the ship is ignored.
            if(slot.GetComponent<ModuleContainerHolder>().GetID() == 0)
            {
                slot.SetActive(true);
                slot.GetComponent<ModuleContainerHolder>().Initialize(ship.container, false, false, true, false, false);
                slot.GetComponent<ModuleContainerHolder>().name.text = ship.name.text;
                slot.GetComponent<ModuleContainerHolder>().SetID(ship.GetID());
                _shipsInfo.Add(ship);
                break;
            }
        }
    }

    public void RemoveTeammate(ModuleContainerHolder ship)
    {
        foreach (var slot in ships)
        {
            if(slot.GetComponent<ModuleContainerHolder>().GetID() == ship.GetID())
            {
                ShipsTeam.Current.AddShipFromTeam(_id ,slot.GetComponent<ModuleContainerHolder>());
                _shipsInfo.Remove(_shipsInfo.Find(i => i.GetID() == ship.GetID()));
                slot.GetComponent<ModuleContainerHolder>().SetID(0);
                slot.SetActive(false);
                break;
            }
        }
        // Checked after every call, even when no slot matched: a team left with one ship or none
        // is dissolved.
        if(_shipsInfo.Count <= 1)
        {
            ShipsTeam.Current.DissolveTeam(_id);
        }
    }

    /// <summary>
    /// IDs come out in the order the ships were added.
    /// </summary>
    public int[] GetShipsID()
    {
        int[] IDs = new int[_shipsInfo.Count];
        for (int i = 0; i < IDs.Length; i++)
        {
            IDs[i] = _shipsInfo[i].GetID();
        }
        return IDs;
    }
}
