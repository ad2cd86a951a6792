/*
 * Drives the per-sector ship markers on the sector map. Awake copies each sector's title from the
 * matching BattleSceneChange entry by code name. CheckShipsInAllSectors turns a ship's status and
 * sectors into a travel or arrival animation. After an arrival the marker is hidden again once no
 * ready ship remains in that sector. Arrival and hiding both first switch to the sectors panel, by
 * invoking its button, when the first sector object is not shown.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using SimpleJSON;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class SectorList : AutoSingletonBehaviour<SectorList>
{
    [SerializeField]
    Button sectorsPanel;
    [SerializeField]
    Button shipsPanel;
	[SerializeField]
	List<sector> sectors = new List<sector>();
    [Serializable]
    struct sector
    {
        public GameObject sectorObj;
        public int id;
        public string sectorName;
        public Text title;
        public Image shipIcon;
        public Animator shipAnim;
    }

    void Awake()
    {
        foreach (sector s in sectors)
        {
            // Requires each sectorName to appear as a codeName in infos.
            s.title.text = BattleSceneChange.instance.infos[Array.FindIndex(BattleSceneChange.instance.infos, (BattleSceneChange.StartInfo sector) => sector.codeName == s.sectorName)].title.text;
        }
    }

	public void ShipIsTravel(string sectorName)
	{
		foreach (var item in sectors)
		{
			if (item.sectorName == sectorName)
			{
                item.shipIcon.gameObject.SetActive(true);
                item.shipAnim.enabled = true;
				item.shipAnim.SetTrigger("move");
				break;
			}
		}
	}

	public void ShipIsDone(string sectorName)
	{
        if (!sectors[0].sectorObj.activeInHierarchy) sectorsPanel.onClick.Invoke();
		foreach (var item in sectors)
		{
            if (item.sectorName == sectorName)
			{
                item.shipIcon.gameObject.SetActive(true);
                item.shipAnim.enabled = true;
                item.shipAnim.SetTrigger("done");
                break;
			}
		}
        CheckShipsInSector(sectorName);
	}

    public void CheckShipsInSector(string sectorName)
    {
        if (ShipPointers.Current.getShips.FindAll(s => s.status == "ready" && s.current_sector == sectorName && s.current_sector != "station").Count == 0) NullShips(sectorName);
    }

    public void CheckShipsInAllSectors(string status, string currentSector, string targetSector)
    {
        // A null current sector is treated as the station, which the else branch skips, so a ship
        // still at the station shows no arrival.
        if (currentSector == null) currentSector = "station";
        if (status.Equals("move"))
        {
            ShipIsTravel(targetSector);
        }
        else
        {
            if (!currentSector.ToString().Contains("null") && !currentSector.Contains("station"))
            {                
                ShipIsDone(currentSector);
            }
        }
    }

    public void NullShips(string sectorName)
	{
        if (!sectors[0].sectorObj.activeInHierarchy) sectorsPanel.onClick.Invoke();
        foreach (var item in sectors)
		{
			if (item.sectorName == sectorName)
			{
                item.shipAnim.enabled = false;
                item.shipIcon.gameObject.SetActive(false);
				break;
			}
		}
	}
}
