/*
 * Keeps the client's list of ships with their travel status, plus one ShipWay row per moving ship
 * under shipMoveList. On its first Start it requests all ships from the server once. Moving ships
 * get a row through CheckShipInWay, every ship is stored as a shipsStatus, and SectorList is told
 * where each one is. Later enables replay the cached list to SectorList, and Check drives each
 * row's first request or timer resume. ShipWay and ChangeStatus write status changes back into the
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using stationGrid;

public class ShipPointers : AutoSingletonBehaviour<ShipPointers>
{
    [SerializeField]
    private GameObject shipMoveList, shipMovePrefab;
    [SerializeField]
    private List<GameObject> shipsMoves;
    /// <summary>
    /// Filled by GetShips; null until Start runs.
    /// </summary>
    private List<shipsStatus> ships;

    /// <summary>
    /// Set while GetShips runs and cleared at its end.
    /// </summary>
    Coroutine cor;

    public List<shipsStatus> getShips { get { return ships; } }

    /// <summary>
    /// Value type: entries read from the list are copies, so an update must replace the entry.
    /// </summary>
    public struct shipsStatus
    {
        public int id;
        public string status;
        public string current_sector;
        public string target_sector;
    }

    /// <summary>
    /// OnEnable runs before the first Start, while ships is still null; this flag holds off
    /// ShipCheck until Start has run.
    /// </summary>
    bool start = true;

    private void Start()
    {       
        ships = new List<shipsStatus>();

        // Fetch only when no rows exist yet and no request is running.
        if(shipMoveList.transform.childCount == 0 && cor == null)
            cor = StartCoroutine(GetShips());
        start = false;
    }

    private void OnEnable()
    {
        if (!start)
            ShipCheck();
    }

    private IEnumerator GetShips()
    {
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        string json = JsonParcer.JsonParcer.ToJson(request);
        Debug.Log(json);
        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_GET_SHIPS, json));

        JSONNode ships = ResponseRequestClass.flyingShips;

        // On an error response nothing is stored and SectorList is not updated.
        if (!ResponseRequestClass.request.Contains("error"))
        {
            if (ships.Count != 0)
            {
                for (int id = 0; id < ships.Count; id++)
                {
                    var i = new shipsStatus();
                    // Only statuses containing "move" get a row. ship_corp_id 0 passes descID 0;
                    // otherwise the corps module with that id supplies its desc_id.
                    if (((string)ships[id]["status"]).ToString().Contains("move"))
                    {
                        CheckShipInWay(ships[id]["id"].AsInt, ships[id]["name"],
                            ships[id]["ship_corp_id"].AsInt != 0 ? 
                            ContainerGenerator.Current.GetAllModules().Find(obj => obj.id == ships[id]["ship_corp_id"].AsInt && obj.info.type == DBType.corps).info.desc_id : 0,
                            ships[id]["status"], ships[id]["current_sector"], ships[id]["target_sector"]);
                    }
                    i.id = ships[id]["id"].AsInt;
                    i.status = ships[id]["status"];
                    i.current_sector = ships[id]["current_sector"];
                    i.target_sector = ships[id]["target_sector"];
                    this.ships.Add(i);
                }
            }

            foreach (var i in this.ships)
                SectorList.Current.CheckShipsInAllSectors(i.status, i.current_sector, i.target_sector);
        }
        cor = null;
        yield return null;
    }

    /// <summary>
    /// Restarts the countdown of every row in shipsMoves.
    /// </summary>
    private void ShipReInit()
    {
        if (shipsMoves.Count != 0)
        {
            foreach (var ship in shipsMoves)
            {
                ship.GetComponent<ShipWay>().ReInit();
            }
        }
    }

    /// <summary>
    /// Rows not yet initialised send their first status request; the rest restart their countdown
    /// from the stored finish time.
    /// </summary>
    public void Check()
    {
        foreach (Transform ship in shipMoveList.transform)
        {
            StartCheck(ship);
        }
    }

    public void ShipCheck()
    {
        foreach (var ship in ships)
        {
            SectorList.Current.CheckShipsInAllSectors(ship.status, ship.current_sector, ship.target_sector);
        }
    }

    private void StartCheck(Transform ship)
    {
        if (!ship.gameObject.GetComponent<ShipWay>().init)
            ship.gameObject.GetComponent<ShipWay>().Status();
        else
            ship.gameObject.GetComponent<ShipWay>().ReInit();
    }

    private void CheckShipInWay(int shipID, string shipName, int descID, string status, string current, string target)
    {
        Debug.Log(shipMoveList.transform.childCount);
        GameObject go;
        // A row is created only if no child already has this ship ID. A target containing "null"
        // is passed as null, which ShipWay shows as the station.
        if(shipMoveList.transform.childCount != 0)
        {
            bool exists = false;
            foreach (Transform ship in shipMoveList.transform)
            {
                if (ship.GetComponent<ShipWay>().ID == shipID)
                {
                    exists = true;
                    break;
                }
            }

            if (!exists)
            {
                go = Instantiate(shipMovePrefab, shipMoveList.transform, false);

                if (target.Contains("null"))
                    go.GetComponent<ShipWay>().Init(shipID, shipName, descID, current, null);
                else
                    go.GetComponent<ShipWay>().Init(shipID, shipName, descID, current, target);

                shipsMoves.Add(go);
            }
        }
        else{
            go = Instantiate(shipMovePrefab, shipMoveList.transform, false);

            if (target.Contains("null"))
                go.GetComponent<ShipWay>().Init(shipID, shipName, descID, current, null);
            else
                go.GetComponent<ShipWay>().Init(shipID, shipName, descID, current, target);

            shipsMoves.Add(go);
        }
        
    }

    public void ChangeStatus(int id, string status)
    {
        // Setting status on the struct copy leaves the list untouched, so the old entry is removed
        // and the updated copy is appended at the end.
        var ship = ships.Find(s => s.id == id);
        ship.status = status;
        ships.Remove(ships.Find(s => s.id == id));
        ships.Add(ship);
    }
}
