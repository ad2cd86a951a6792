/*
 * Loads the player's ships from the server and lays them out as cards for the sector picked on the
 * map. Sectors stores the chosen sector and starts a chain of coroutines: GetDistAndTime asks for
 * the travel time and distance from the station's sector and fills the panel texts, then GetShips
 * downloads the ship list, merges it into shipList and creates cards. Cards go either into
 * shipInSectorList, for ships already in the chosen sector, or into list, for ships elsewhere.
 * GetShipsOnStation and GetAnotherSectorShips switch which cards in list are visible. Awake must
 * have read the station sector before any request is sent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using JsonParcer;
using stationGrid;
using static stationGrid.ContainerGenerator;

/// <summary>
/// Ships are kept as value-type structs, so changing a ship means changing a copy and writing it
/// back into shipList by index.
/// </summary>
public class ShipsOnSector : MonoBehaviour
{
    [System.Serializable]
    public struct crew
    {
        public int id;
        public string name;
        public int level;
        public string recClass;
        public bool gender;
        public int index;
        public List<int> perks;
        public bool inShip;
    }

    [System.Serializable]
    public struct hex
    {
        public int index;
        public int descID;
        public DBType type;
        public int current_hp;
    }

    [System.Serializable]
    public struct plate
    {
        public int index;
        public DBType type;
        public int desc_id;
        public int hp;
        public string modificator;
        public int value;
    }

    [System.Serializable]
    public struct sector
    {
        public int id;
        public string name;
        public double speed;
        public double radius;
    }

    [System.Serializable]
    public struct ship
    {
        public string shipName;
        public int id;
        public int lvl;
        /// <summary>
        /// GetShips sets this to false on every ship it adds, and its lookups only match records
        /// where it is false.
        /// </summary>
        public bool isEmpty;
        public bool isTemporary;
        public int descID;

        public DBType type;
        public List<hex> modules;
        public plate armor;

        public int exp;

        public List<crew> crews;

        /// <summary>
        /// Holds the sector string from the server, or "station" when the server sends JSON null.
        /// </summary>
        public string currentSector;
        public string targetSector;
        public string status;
        /// <summary>
        /// GetShips sets both to 0; the panel values shown on screen come from the class fields
        /// with the same names.
        /// </summary>
        public int panelTime, panelDist;
    }

    public GameObject list;
    [SerializeField]
    private GameObject left, right;
    [SerializeField]
    private Button onStationButton;
    [SerializeField]
    private Button anotherSectorButton;
    [SerializeField]
    private Text position;
    [SerializeField]
    private Text distance;
    [SerializeField]
    private Text time;
    [SerializeField]
    public GameObject choosebuttons;
    [Header("Ship Buttons")]
    [SerializeField]
    public GameObject battleSelect;
    [SerializeField]
    public GameObject returnStation;
    [Header("Ship")]
    [SerializeField]
    private GameObject prefab;
    [SerializeField]
    private GameObject shipSlot;
    [SerializeField]
    public GameObject slotList;
    [SerializeField]
    public GameObject shipMoveList;
    [SerializeField]
    private GameObject shipMovePrefab;
    [SerializeField]
    private GameObject shipInSectorPrefab;
    [SerializeField]
    public GameObject shipInSectorList;
    /// <summary>
    /// Cached results of the last successful distance request, so GetShipsOnStation can put the
    /// panel text back after the texts are changed.
    /// </summary>
    private int panelTime, panelDist;
    private string panelPosition;
    /// <summary>
    /// Sector of the player's station, read once in Awake; it is the start point of every distance
    /// request.
    /// </summary>
    private string stationSector;

    private List<ship> shipList = new List<ship>();
    /// <summary>
    /// 49/255 is about 0.19. It is used as a dark text colour for the tab button that is currently
    /// shown.
    /// </summary>
    private float grey = 49f / 255;
    /// <summary>
    /// Set by the first Init call only; ShipsTeam reads ship records through it.
    /// </summary>
    public static ShipsOnSector Current;

    private sector currentSector = new sector();

    public List<ship> GetShipList { get { return shipList; } }
    public sector GetCurrentSector { get { return currentSector; } }

    public string getStationSector { get { return stationSector; } }

    void Awake()
    {
        // Reads the "sector" field from the station JSON that ResponseRequestClass already holds,
        // so that JSON must be loaded before this component wakes.
        stationSector = JSON.Parse(ResponseRequestClass.station)["sector"];
    }

    // Use this for initialization
    public void Init()
    {
        // A second instance calling Init leaves Current on the first one.
        if (Current == null)
            Current = this;
    }

    void Start()
    {
    }

    /// <summary>
    /// Only the id and name are copied; speed and radius of currentSector stay as they were.
    /// Arrival then starts the request chain.
    /// </summary>
    public void Sectors(Sector info)
    {
        currentSector.id = info.id;
        currentSector.name = info.name;

        Arrival();
    }

    public void Arrival()
    {
        StartCoroutine(GetDistAndTime());
    }

    /// <summary>
    /// Coroutine that fills the position, time and distance panel and then starts GetShips, so ship
    /// cards are always built after the panel request ends.
    /// </summary>
    IEnumerator GetDistAndTime()
    {
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        request.Add("start", stationSector);
        request.Add("finish", currentSector.name);
        string json = JsonParcer.JsonParcer.ToJson(request);
        Debug.Log(json);

        // Waits until the POST finishes; the reply text is then read from the static
        // ResponseRequestClass.request.
        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_GET_SECTOR_TIME, json));

        // Any reply text that contains "error" skips the panel update, and the cached panel values
        // stay as they were.
        if (!ResponseRequestClass.request.Contains("error"))
        {
            try
            {
                var response = JSON.Parse(ResponseRequestClass.request);
                // Looks up the display title of the station's sector by codeName. If no entry
                // matches, FindIndex returns -1, the array index throws, and the catch below
                // leaves the rest of the panel unchanged.
                this.position.text = BattleSceneChange.instance.infos[Array.FindIndex(BattleSceneChange.instance.infos, i => i.codeName == this.stationSector)].title.text;

                // The rounded value is divided by 60 with integer division before it is shown as
                // minutes. For example, 605 becomes 10.
                this.time.text = Mathf.RoundToInt(StationManager.NowDateToFloat(DateTime.Parse(response["arrival_time"]))) / 60 + (DBParser.lang == "ru" ? " минут" : " minutes");
                // The distance is parsed with the invariant culture, so a value like "12.7" reads
                // as 12.7 on any device locale and is shown rounded as 13.
                this.distance.text = Mathf.RoundToInt(float.Parse(response["distance"], System.Globalization.CultureInfo.InvariantCulture)) + (DBParser.lang == "ru" ? " млн. км." : " m. km");

                panelPosition = this.position.text;
                panelTime = Mathf.RoundToInt(StationManager.NowDateToFloat(DateTime.Parse(response["arrival_time"]))) / 60;
                panelDist = Mathf.RoundToInt(float.Parse(response["distance"], System.Globalization.CultureInfo.InvariantCulture));
            }
            catch (Exception e)
            {
                Debug.Log(e.ToString());
            }
        }

        // Runs whether or not the request succeeded, so ships still load when the panel request
        // fails.
        Ships();
        yield return null;
    }

    public void Ships()
    {
        StartCoroutine(GetShips());
    }

    /// <summary>
    /// Merges the server ship list into shipList and creates a card for each ship that is not in
    /// transit, assembling or in battle. A ship already in shipList only gets a card when it is in
    /// the chosen sector or at the station and no card with its id exists yet. The coroutine ends
    /// by calling GetShipsOnStation.
    /// </summary>
    IEnumerator GetShips()
    {
        GameObject shipObj = null;
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        string json = JsonParcer.JsonParcer.ToJson(request);
        Debug.Log(json);

        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_GET_SHIPS, json));

        // flyingShips is read after the request completes and is assumed to be filled by
        // SendResponce from the same reply.
        var ships = ResponseRequestClass.flyingShips;

        if (!ResponseRequestClass.request.Contains("error"))
        {
            ship newShip;
            crew newCrew;
            hex newHex;
            plate armor;
            for (int i = 0; i < ships.Count; i++)
            {
                shipObj = null;
                // Find returns a default ship when no non-empty record has this id, and Contains
                // on that result picks the branch. Ids not yet in shipList build a new record
                // here.
                if (!shipList.Contains(shipList.Find(shipId => shipId.id == ships[i]["id"].AsInt && !shipId.isEmpty)))
                {
                    // A ship with hull id 0 has no hull and gets neither a record nor a card.
                    if (ships[i]["ship_corp_id"].AsInt == 0)
                        continue;

                    newShip = new ship();
                    newShip.id = ships[i]["id"].AsInt;
                    newShip.shipName = ships[i]["name"];
                    newShip.lvl = ships[i]["lvl"].AsInt;
                    newShip.type = DBType.corps;
                    // The hull's descID comes from the module catalogue entry whose id equals
                    // ship_corp_id and whose type is corps.
                    newShip.descID = AutoSingletonBehaviour<ContainerGenerator>.Current.GetAllModules().Find(obj => obj.id == ships[i]["ship_corp_id"].AsInt && obj.info.type == newShip.type).info.desc_id;
                    newShip.exp = ships[i]["battles"].AsInt;
                    newShip.currentSector = string.Empty;
                    newShip.crews = new List<crew>();
                    // Only crew ids are stored; the other crew fields keep their defaults.
                    for (int i2 = 0; i2 < ships[i]["crew_id"].Count; i2++)
                    {
                        newCrew = new crew();
                        newCrew.id = ships[i]["crew_id"][i2].AsInt;
                        newShip.crews.Add(newCrew);
                    }
                    newShip.modules = new List<hex>();
                    for (int i2 = 0; i2 < ships[i]["modules_id"].Count; i2++)
                    {
                        newHex = new hex();
                        // Each module is matched by its id among catalogue entries of type
                        // modules. Its hex slot and current hp come from the server entry.
                        var moduleInfo = AutoSingletonBehaviour<ContainerGenerator>.Current.GetAllModules().Find(obj => obj.id == ships[i]["modules_id"][i2]["id"].AsInt && obj.info.type == DBType.modules).info;

                        newHex.index = ships[i]["modules_id"][i2]["hex"].AsInt;
                        newHex.descID = moduleInfo.desc_id;
                        newHex.type = moduleInfo.type;
                        newHex.current_hp = ships[i]["modules_id"][i2]["current_hp"].AsInt;
                        newShip.modules.Add(newHex);
                    }
                    // A steelplate id of 0 means no armour, and the record then holds an empty
                    // plate with index 0.
                    if (ships[i]["steelplate"].AsInt != 0)
                    {
                        armor = new plate();
                        var plateContainer = AutoSingletonBehaviour<ContainerGenerator>.Current.GetAllModules().Find(obj => obj.id == ships[i]["steelplate"].AsInt && obj.info.type == DBType.steelplates);
                        // The plate's index holds the steelplate id, not a slot number. hp and the
                        // modifier are taken from the catalogue container, not from the server
                        // reply.
                        armor.index = ships[i]["steelplate"].AsInt;
                        var plateInfo = plateContainer.info;
                        armor.desc_id = plateInfo.desc_id;
                        armor.type = plateInfo.type;
                        armor.hp = plateContainer.current_hp;
                        armor.modificator = plateContainer.mod;
                        armor.value = plateContainer.mod_value;
                        newShip.armor = armor;
                    }
                    else
                    {
                        newShip.armor = new plate();
                        newShip.armor.index = 0;
                    }
                    newShip.isEmpty = false;
                    newShip.isTemporary = false;

                    // SimpleJSON prints a JSON null as "null", so a missing sector means the ship
                    // is at the station.
                    if (ships[i]["current_sector"].ToString() != "null")
                    {
                        newShip.currentSector = ships[i]["current_sector"];
                    }
                    else
                    {
                        newShip.currentSector = "station";
                    }
                    if (ships[i]["target_sector"].ToString() != "null")
                    {
                        newShip.targetSector = ships[i]["target_sector"];
                    }
                    else
                    {
                        newShip.targetSector = null;
                    }
                    newShip.status = ships[i]["status"];

                    newShip.panelDist = 0;
                    newShip.panelTime = 0;

                    // The record is stored before any card is made, so a ship that is moving still
                    // gets a record but no card.
                    shipList.Add(newShip);

                    // A card is made only when the status contains none of "move", "assembly" or
                    // "battle".
                    if (!newShip.status.Contains("move") && !newShip.status.Contains("assembly") && !newShip.status.Contains("battle"))
                    {
                        // This is a substring test against the chosen sector's name. A match gets
                        // an interactive card with ShipInSectorButtons in the sector list.
                        if (newShip.currentSector.Contains(currentSector.name))
                        {
                            shipObj = Instantiate(shipInSectorPrefab, shipInSectorList.transform, false);
                            shipObj.GetComponent<ModuleContainerHolder>().Initialize(AutoSingletonBehaviour<ContainerGenerator>.Current.GetModuleByType(newShip.descID, newShip.type), false, false, true, false, false);
                            shipObj.GetComponent<ShipInSectorButtons>().ship = newShip;
                            shipObj.GetComponent<ModuleContainerHolder>().name.text = newShip.shipName;
                            shipObj.GetComponent<DragAndDropModule>().id = newShip.id;
                            shipObj.GetComponent<ModuleContainerHolder>().SetID(newShip.id);
                        }
                        else
                        {
                            // Ships not in the chosen sector get a card in the general list,
                            // marked with Assembly(true), and dragging is turned off.
                            shipObj = Instantiate(prefab, list.transform, false);

                            shipObj.GetComponentInChildren<Text>().text = newShip.shipName;
                            shipObj.GetComponent<ModuleContainerHolder>().Initialize(AutoSingletonBehaviour<ContainerGenerator>.Current.GetModuleByType(newShip.descID, newShip.type), false, false, true, false, false);
                            shipObj.GetComponent<ModuleContainerHolder>().name.text = newShip.shipName;
                            shipObj.GetComponent<DragAndDropModule>().id = newShip.id;
                            shipObj.GetComponent<ModuleContainerHolder>().SetID(newShip.id);
                            shipObj.GetComponent<ModuleContainerHolder>().Assembly(true);
                            shipObj.GetComponent<DragAndDropModule>().enabled = false;
                        }
                    }

                    // This test uses exact equality. A card for a ship that is neither at the
                    // station nor exactly in this sector is hidden, while skipped ships leave
                    // shipObj null.
                    if (newShip.currentSector != "station" && newShip.currentSector != currentSector.name && shipObj != null)
                        shipObj.SetActive(false);
                }
                else if (ships[i]["current_sector"].ToString().Contains(currentSector.name) || ships[i]["current_sector"].ToString() == "null")
                {
                    // Searches both card lists by DragAndDropModule id so a second card is never
                    // created for the same ship.
                    bool alreadyShown = false;
                    foreach (Transform ship in list.transform)
                    {
                        if (ship.GetComponent<DragAndDropModule>().id == ships[i]["id"].AsInt)
                        {
                            alreadyShown = true;
                            break;
                        }
                    }
                    foreach (Transform ship in shipInSectorList.transform)
                    {
                        if (ship.GetComponent<DragAndDropModule>().id == ships[i]["id"].AsInt)
                        {
                            alreadyShown = true;
                            break;
                        }
                    }
                    if (alreadyShown) continue;

                    if (ships[i]["ship_corp_id"].AsInt == 0)
                        continue;

                    // Find returns a copy of the struct, so the updated sector and status only
                    // reach shipList through the indexed assignment below.
                    newShip = shipList.Find(shipId => shipId.id == ships[i]["id"].AsInt && !shipId.isEmpty);
                    newShip.isEmpty = false;
                    newShip.isTemporary = false;

                    if (ships[i]["current_sector"].ToString() != "null")
                    {
                        newShip.currentSector = ships[i]["current_sector"];
                    }
                    else
                    {
                        newShip.currentSector = "station";
                    }
                    if (ships[i]["target_sector"].ToString() != "null")
                    {
                        newShip.targetSector = ships[i]["target_sector"];
                    }
                    else
                    {
                        newShip.targetSector = null;
                    }
                    newShip.status = ships[i]["status"];

                    // Writes the updated copy back at the index of the same matching record.
                    shipList[shipList.FindIndex(shipId => shipId.id == ships[i]["id"].AsInt && !shipId.isEmpty)] = newShip;

                    if (!newShip.status.Contains("move") && !newShip.status.Contains("assembly") && !newShip.status.Contains("battle"))
                    {
                        if (newShip.currentSector.Contains(currentSector.name))
                        {
                            shipObj = Instantiate(shipInSectorPrefab, shipInSectorList.transform, false);
                            shipObj.GetComponent<ModuleContainerHolder>().Initialize(AutoSingletonBehaviour<ContainerGenerator>.Current.GetModuleByType(newShip.descID, newShip.type), false, false, true, false, false);
                            shipObj.GetComponent<ShipInSectorButtons>().ship = newShip;
                            shipObj.GetComponent<ModuleContainerHolder>().name.text = newShip.shipName;
                            shipObj.GetComponent<DragAndDropModule>().id = newShip.id;
                            shipObj.GetComponent<ModuleContainerHolder>().SetID(newShip.id);
                        }
                        else
                        {
                            shipObj = Instantiate(prefab, list.transform, false);

                            shipObj.GetComponentInChildren<Text>().text = newShip.shipName;
                            shipObj.GetComponent<ModuleContainerHolder>().Initialize(AutoSingletonBehaviour<ContainerGenerator>.Current.GetModuleByType(newShip.descID, newShip.type), false, false, true, false, false);
                            shipObj.GetComponent<ModuleContainerHolder>().name.text = newShip.shipName;
                            shipObj.GetComponent<DragAndDropModule>().id = newShip.id;
                            shipObj.GetComponent<ModuleContainerHolder>().SetID(newShip.id);
                            shipObj.GetComponent<ModuleContainerHolder>().Assembly(true);
                            shipObj.GetComponent<DragAndDropModule>().enabled = false;
                        }
                    }

                    if (newShip.currentSector != "station" && newShip.currentSector != currentSector.name && shipObj != null)
                        shipObj.SetActive(false);
                }
            }

            yield return null;
        }

        // When the sector list has at most one child, its first child's actions button is clicked
        // so that card opens by itself.
        if (shipInSectorList.transform.childCount <= 1)
        {
            foreach (Transform child in shipInSectorList.transform)
            {
                child.gameObject.GetComponent<ShipInSectorButtons>().openActionsButton.onClick.Invoke();
                break;
            }
        }

        GetShipsOnStation();
        yield return null;
    }

    /// <summary>
    /// Shows only the cards in list whose ship's currentSector contains "station", and hides the
    /// rest. It also greys the station tab text, restores the cached panel texts and shows the left
    /// panel.
    /// </summary>
    public void GetShipsOnStation()
    {
        foreach (Transform ship in list.transform)
        {
            ship.gameObject.SetActive(true);
            // Each card is matched to its record by DragAndDropModule id. Because the ship struct
            // is a value type, an id not found in shipList still returns a default record, whose
            // sector is null.
            if (!shipList.Find(s => s.id == ship.gameObject.GetComponent<DragAndDropModule>().id).currentSector.Contains("station"))
            {
                ship.gameObject.SetActive(false);
            }
            else
            {
                ship.gameObject.SetActive(true);
            }
        }

        anotherSectorButton.GetComponentInChildren<Text>().color = Color.white;
        onStationButton.GetComponentInChildren<Text>().color = new Vector4(grey, grey, grey, 1f);

        position.text = panelPosition;
        // Uses the cached values, not the server reply, so the panel also shows the last
        // successful numbers after a failed request.
        time.text = panelTime + (DBParser.lang == "ru" ? " минут" : " minutes");
        distance.text = panelDist + (DBParser.lang == "ru" ? " млн. км." : " m. km");

        right.SetActive(false);
        left.SetActive(true);
    }

    /// <summary>
    /// Works the opposite way to GetShipsOnStation: it hides station ships, shows ships elsewhere,
    /// switches the tab colours and shows the right panel. The panel texts are left as they are.
    /// </summary>
    public void GetAnotherSectorShips()
    {
        foreach (Transform ship in list.transform)
        {
            ship.gameObject.SetActive(true);
            if (shipList.Find(s => s.id == ship.gameObject.GetComponent<DragAndDropModule>().id).currentSector.Contains("station"))
            {
                ship.gameObject.SetActive(false);
            }
            else
            {
                ship.gameObject.SetActive(true);
            }
        }

        anotherSectorButton.GetComponentInChildren<Text>().color = new Vector4(grey, grey, grey, 1f);
        onStationButton.GetComponentInChildren<Text>().color = Color.white;
        left.SetActive(false);
        right.SetActive(true);
    }

    /// <summary>
    /// Switches to the station view first, then destroys every card except children named "Content"
    /// and "ShipsInSector". Resetting shipList makes the next GetShips treat every server ship as
    /// new.
    /// </summary>
    public void ClearList()
    {
        GetShipsOnStation();

        foreach (Transform ship in list.transform)
        {
            if (ship.name != "Content")
                Destroy(ship.gameObject);
        }

        foreach (Transform ship in shipInSectorList.transform)
        {
            if (ship.name != "ShipsInSector")
                Destroy(ship.gameObject);
        }

        shipList = new List<ship>();
    }

    /// <summary>
    /// Clicks the actions button of every open sector card whose id differs from the given one, so
    /// only that ship's card can stay open.
    /// </summary>
    public void SetShipAnim(int id)
    {
        foreach (Transform child in shipInSectorList.transform)
        {
            if (child.gameObject.GetComponent<DragAndDropModule>().id != id && child.gameObject.GetComponent<ShipInSectorButtons>().open)
            {
                child.gameObject.GetComponent<ShipInSectorButtons>().openActionsButton.onClick.Invoke();
            }
        }
    }
}
