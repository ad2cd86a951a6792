/*
 * Counts down a ship's assembly on its hangar card and sells a speed-up for crystals.
 * BuildingTimer shows nowTime and lowers it each second, then readies the card for dragging,
 * lowers the hangar's build count and reports the ship ready. Confirm asks before calling
 * Boosting, which sends the ship id and the hangar id set by GetHangareLvl and, on success, zeroes
 * nowTime so the countdown ends.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using stationGrid;
using UnityEngine;
using UnityEngine.UI;

// Assembly timer of a ship in the hangar list; its info button opens the ship view (ShipInfo) while it runs.
public class GetInfo : MonoBehaviour
{
    public Button getHard;

    public JSONNode station;
    public bool GetActive;
    public int buildTime;
    /// <summary>
    /// Seconds of assembly left; BuildingTimer lowers it by one each second and Price reads it.
    /// </summary>
    public float nowTime;

    private int _hangar;

    public Color ShipColor
    {
        set { GetComponent<ModuleContainerHolder>().image.color = value; }
    }

    // the hangar's building id (one per level), which the speed-up request names
    public void GetHangareLvl()
    {
        JSONArray blds = station["buildings_id"].AsArray;
        for (int i = 0; i < blds.Count; i++)
        {
            DB building = ContainerGenerator.Current.GetModuleByIdAndType(blds[i]["id"].AsInt, DBType.buildings);
            // Each hangar found overwrites _hangar, so the last one in the list wins; if none is
            // found, it stays 0.
            if (building != null && building.wType == GridBuilder.WindowType.Hangare)
                _hangar = building.id;
        }
    }

    public IEnumerator BuildingTimer(string shipName)
    {
        ModuleContainerHolder holder = GetComponent<ModuleContainerHolder>();
        holder.name.text = shipName;
        getHard.onClick.RemoveAllListeners();
        getHard.onClick.AddListener(Confirm);
        getHard.gameObject.SetActive(true);
        holder.Assembly(false);
        // Any fractional part leaves one extra tick: 2.5 shows 2.5, 1.5 and 0.5, then stops at
        // -0.5.
        while (nowTime > 0)
        {
            holder.time.text = StationManager.FormatFloatToTime(nowTime);
            yield return new WaitForSeconds(1f);
            nowTime -= 1;
        }
        holder.time.text = string.Empty;
        getHard.gameObject.SetActive(false);
        holder.InnactiveButton();
        GetActive = true;
        ShipColor = Color.white;
        GetComponent<DragAndDropModule>().enabled = true;
        ShipGridCreator.Current.buildCount--;
        ShipGridCreator.Current.ShipIsReady(GetComponent<DragAndDropModule>().id);
    }

    private int Price()
    {
        // One crystal per started 900 seconds: 901 seconds left costs 2, 900 costs 1 and 0 costs
        // 0.
        return Mathf.CeilToInt(nowTime / 900);
    }

    private void Confirm()
    {
        if (Globals.resources[(int)Globals.General.crystals] >= Price())
            WindowController.ConfirmCall(Boost, DBParser.lang == "ru"
                ? "Ускорить сборку корабля за " + Price() + " артефакт(ов)?"
                : "Speed up the assembly of the ship for " + Price() + " artifact(s)?");
        else
            WindowController.ShowWarning(DBParser.lang == "ru" ? "У вас недостаточно ресурсов" : "You don't have enough resources");
    }

    private void Boost()
    {
        StartCoroutine(Boosting());
    }

    private IEnumerator Boosting()
    {
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        request.Add("ship_id", GetComponent<DragAndDropModule>().id.ToString());
        request.Add("hangar", _hangar.ToString());
        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_SPEED_ASSEMBLY, JsonParcer.JsonParcer.ToJson(request)));
        // A response containing "error" anywhere counts as a failure: nowTime stays as it is and
        // the station isn't reloaded.
        if (!ResponseRequestClass.request.Contains("error"))
        {
            nowTime = 0;
            yield return StartCoroutine(StationManager.Current.GetStation());
        }
    }
}
