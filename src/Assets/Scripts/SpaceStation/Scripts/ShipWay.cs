/*
 * Drives one row of the moving-ships list: name, icon, destination, a progress bar and a countdown
 * to arrival. Status sends the first move-status request. Its reply sets the finish time, total
 * flight time and an optional pirate attack time, and BuildingTimer then counts down. At zero,
 * GetShipTravel takes its arrival branch: it marks the ship ready in ShipPointers, reloads the
 * station, updates the sectors and destroys the row. Confirm and Boost end a flight early for
 * crystals, and CheckAPirate turns the row into a button that loads a pirate battle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using System;

public class ShipWay : MonoBehaviour
{
    [SerializeField]
    private Text shipName;
    [SerializeField]
    private Image shipIcon;
    [SerializeField]
    private Text destination;
    [SerializeField]
    [Header("Slider")]
    private Image progress;
    [SerializeField]
    private Text timer;
    [SerializeField]
    [Header("Pirate")]
    private Image bg;
    [SerializeField]
    private GameObject field;
    [SerializeField]
    private Button shipBtn;
    [SerializeField]
    private Sprite redButton;
    [SerializeField]
    private GameObject warning;

    private int id;
    public int ID { get { return id; } }

    private int descID;
    public int DescID { get { return descID; } }

    /// <summary>
    /// nowTime is seconds until arrival and flyTime is the whole flight from start_time to time.
    /// start and finish are sector code names, with finish null meaning the station.
    /// </summary>
    private float nowTime, flyTime;
    private string start, finish;
    private DateTime finishTime;

    /// <summary>
    /// attackDate is the server's attack timestamp, and attackTime is the seconds until it, kept as
    /// a string; null means no attack.
    /// </summary>
    private string attackTime, attackDate;

    public bool init;
    /// <summary>
    /// startTimer blocks further status requests once a countdown has begun, until travelDone is
    /// set.
    /// </summary>
    private bool startTimer;

    bool travelDone;

    /// <summary>
    /// Sprite paths under Resources keyed by descID, with 0 used for ships without corps. Init
    /// requires descID to be one of these keys, since the indexer throws on others.
    /// </summary>
    Dictionary<int, string> icons = new Dictionary<int, string>
    {
        { 0, "Graphics/modules_ship/capsule" },
        { 1, "Graphics/ships/station_ships/scout_os_04" },
        { 2, "Graphics/ships/station_ships/scout_os_04" },
        { 3, "Graphics/ships/station_ships/scout_os_04" },
        { 4, "Graphics/ships/station_ships/fighter_os_04" },
        { 5, "Graphics/ships/station_ships/fighter_os_04" },
        { 6, "Graphics/ships/station_ships/fighter_os_04" },
        { 7, "Graphics/ships/station_ships/destroyer_os_04" },
        { 8, "Graphics/ships/station_ships/destroyer_os_04" },
        { 9, "Graphics/ships/station_ships/destroyer_os_04" },
        { 10, "Graphics/ships/station_ships/devastator_os_03" },
        { 11, "Graphics/ships/station_ships/devastator_os_03" },
        { 12, "Graphics/ships/station_ships/annihilator_os_03" },
        { 13, "Graphics/ships/station_ships/annihilator_os_03" },
        { 14, "Graphics/ships/station_ships/fighter_os_04" },
        { 15, "Graphics/ships/station_ships/destroyer_os_04" },
        { 16, "Graphics/ships/station_ships/scout_os_04" },
        { 17, "Graphics/ships/station_ships/annihilator_os_03" }
    };

    //для отправки запроса на ретёрн. Ид - корабля
    public void Init(int shipID, string name,int descID, string startPosition, string finishPosition)
    {
        this.id = shipID;
        this.descID = descID;
        // descID 0 shows localised string 346 instead of the server name.
        shipName.text = descID != 0 ? name : DontDestroy.GetLoc(346);
        shipIcon.sprite = Resources.Load<Sprite>(icons[descID]);

        if(finishPosition != null)
        {
            // Title comes from the first BattleSceneChange info whose codeName equals the finish
            // sector; with no match the text stays as it was.
            foreach (var info in BattleSceneChange.instance.infos)
            {
                if(info.codeName == finishPosition)
                {
                    destination.text = info.title.text;
                    break;
                }
            }
        }
        else
            destination.text = DBParser.lang == "ru" ? "Станция" : "Station";

        this.start = startPosition;
        this.finish = finishPosition;
    }

    public void ReInit()
    {
        // Recomputes from the stored timestamps, so time passed while no countdown ran is counted.
        nowTime = StationManager.NowDateToFloat(finishTime);
        if (attackTime != null)
            attackTime = StationManager.NowDateToFloat(DateTime.Parse(attackDate)).ToString();
        StartCoroutine(BuildingTimer());
    }

    public IEnumerator BuildingTimer()
    {
        startTimer = true;

        // If the attack point is already reached, the pirate state is shown without counting.
        if(attackTime != null)
        {
            if (nowTime <= float.Parse(attackTime))
            {
                CheckAPirate("pirate");
                yield break;
            }
        }
       
        while (nowTime > 0 && this != null)
        {           

            // The attack fires once nowTime counts down to the attackTime value: with 100 s left
            // and attackTime "40", that is after 60 s of ticks.
            if (attackTime != null 
                && nowTime <= float.Parse(attackTime))
            {
                CheckAPirate("pirate");
                yield break;
            }

            nowTime -= 0.1f;
            SetTime(nowTime);

            yield return new WaitForSeconds(.1f);
        }

        // travelDone lets GetShipTravel pass its guard again and take the arrival branch; a reply
        // with no times gets here at once.
        travelDone = true;
        StartCoroutine(GetShipTravel());
    }

    private void SetTime(float now)
    {
        string t = StationManager.FormatFloatToTime(now);
        // Bar shows the fraction of the flight left: 450 of 1800 seconds gives 0.25.
        progress.fillAmount = now / flyTime;
        timer.text = t;
    }

    // для запуска запроса
    public void Status()
    {
        // init makes ShipPointers.Check use ReInit from now on.
        StartCoroutine(GetShipTravel());
        init = true;
    }

    private IEnumerator GetShipTravel()
    {
        Debug.Log("TRAVEL!!!");
        // Runs only before a countdown exists or after it has finished, so repeated Check calls
        // cannot restart a running timer with a new request.
        if (!startTimer || travelDone)
        {
            Dictionary<string, string> request = new Dictionary<string, string>();
            request.Add("token", Tokenizer.GetMd5Hash());
            request.Add("ship_id", id.ToString());
            request.Add("start", start);
            request.Add("finish", finish);
            string json = JsonParcer.JsonParcer.ToJson(request);
            Debug.Log(json);
            yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_SHIP_MOVE_STATUS, json));

            // The reply is applied only while the flight is running; after arrival the request is
            // still sent, but only the arrival steps run.
            if (!ResponseRequestClass.request.Contains("error") && !travelDone)
            {
                var response = JSON.Parse(ResponseRequestClass.request);
                // When both time and start_time contain "null", nowTime and flyTime are 0 and the
                // timer ends immediately.
                if (!((string)response["data"]["time"]).ToString().Contains("null") || !((string)response["data"]["start_time"]).ToString().Contains("null"))
                { 
                    finishTime = System.DateTime.Parse((string)response["data"]["time"]);
                    if (!((string)response["data"]["attack_time"]).ToString().Contains("null"))
                    {
                        attackDate = response["data"]["attack_time"];
                        attackTime = StationManager.NowDateToFloat(DateTime.Parse(attackDate)).ToString();
                    }
                    else
                        attackTime = null;

                    nowTime = StationManager.NowDateToFloat(DateTime.Parse((string)response["data"]["time"]));
                    flyTime = StationManager.DateToFloat(DateTime.Parse((string)response["data"]["start_time"]), DateTime.Parse((string)response["data"]["time"]));
                }
                else
                {
                    nowTime = 0;
                    flyTime = 0;
                }
                StartCoroutine(BuildingTimer());
            }

            // The ship's ShipPointers entry is replaced with a ready one at finish. The station is
            // reloaded before the sectors are updated, and the row is destroyed last.
            if (travelDone)
            {
                ShipPointers.shipsStatus shipStatus = new ShipPointers.shipsStatus();
                shipStatus.id = id;
                shipStatus.status = "ready";
                shipStatus.current_sector = finish;
                shipStatus.target_sector = null;

                ShipPointers.Current.getShips.Remove(ShipPointers.Current.getShips.Find(s => s.id == id));
                ShipPointers.Current.getShips.Add(shipStatus);

                yield return StartCoroutine(StationManager.Current.GetStation());

                if (finish != null)
                    SectorList.Current.ShipIsDone(finish);
                else
                    SectorList.Current.CheckShipsInSector(ShipsOnSector.Current.getStationSector);

                // The sector ship list is rebuilt only if it is open.
                if (ShipsOnSector.Current.gameObject.activeInHierarchy)
                    ShipsOnSector.Current.Ships();

                Destroy(gameObject);
            }
            yield return null;
        }
    }

    public void Confirm()
    {
        // The dialog calls Boost only on confirmation, and only when enough crystals are held.
        if (Globals.resources[(int)Globals.General.crystals] >= Calculate())
        {
            WindowController.ConfirmCall(Boost, DBParser.lang == "ru" 
                ? "Ускорить перемещение корабля за " + Calculate() + " артефакт(ов)" 
                : "Speed \u200B\u200Bup the movement of the ship for " + Calculate() + " artifact(s)?");
        }
        else
            WindowController.ShowWarning(DBParser.lang == "ru" ? "У вас недостаточно ресурсов" : "You don't have enough resources");
    }

    private int Calculate()
    {
       // One crystal per started 900 seconds left: 1000 s costs 2, 900 s costs 1 and 0 s costs 0.
       return Mathf.CeilToInt(nowTime / 900);
    }

    private void Boost()
    {
        StartCoroutine(FastTravel());
    }

    private IEnumerator FastTravel()
    {
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        request.Add("ship_id", id.ToString());
        string json = JsonParcer.JsonParcer.ToJson(request);
        Debug.Log(json);
        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_SHIP_MOVE_FAST, json));

        if (!ResponseRequestClass.request.Contains("error"))
        {
            // A reached attack point still takes precedence over the boost.
            if(attackTime != null)
            {
                if (nowTime <= float.Parse(attackTime))
                {
                    CheckAPirate("pirate");
                    yield break;
                }
            }

            ShipPointers.shipsStatus shipStatus = new ShipPointers.shipsStatus();
            shipStatus.id = id;
            shipStatus.status = "ready";
            shipStatus.current_sector = finish;
            shipStatus.target_sector = null;

            ShipPointers.Current.getShips.Remove(ShipPointers.Current.getShips.Find(s => s.id == id));
            ShipPointers.Current.getShips.Add(shipStatus);

            // The local crystal count is lowered by one and the resource display redrawn before
            // the station reload.
            Globals.resources[(int)Globals.General.crystals]--;
            StationManager.Current.RepeatResources();

            yield return StartCoroutine(StationManager.Current.GetStation());

            if (finish != null)
                SectorList.Current.ShipIsDone(finish);
            else
                SectorList.Current.CheckShipsInSector(ShipsOnSector.Current.getStationSector);

            if (ShipsOnSector.Current.gameObject.activeInHierarchy)
                ShipsOnSector.Current.Ships();

            Destroy(gameObject);
        }

        yield return null;
    }

    public void CheckAPirate(string shipStatus)
    {
        // A status without "pirate" leaves the row unchanged.
        if (shipStatus.Contains("pirate"))
        {
            // Stopping coroutines ends the countdown and any running request coroutine. The bar is
            // filled, the red sprite is tinted grey, and the button's handlers are replaced so a
            // click starts the pirate battle.
            StopAllCoroutines();
            progress.fillAmount = 1;
            bg.sprite = redButton;
            bg.color = new Color(200f / 255f, 200f / 255f, 200f / 255f);
            field.SetActive(false);
            warning.SetActive(true);
            shipBtn.onClick.RemoveAllListeners();
            shipBtn.onClick.AddListener(() =>
            {
                BattleSceneChange.instance.Mode("pirate");
                BattleSceneChange.instance.Load();
            });
        }
        else
            return;
    }
}
