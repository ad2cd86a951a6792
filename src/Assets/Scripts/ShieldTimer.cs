/*
 * Shows the station's remaining shield time as a countdown text and a slider, reading the begin
 * and end times from the station JSON. The object hides itself when the time runs out.
 */
using System.Collections;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
 
public class ShieldTimer : MonoBehaviour
{
    [SerializeField]
    Slider slider;
    [SerializeField]
    Text time;
    private float nowTime;
    private float protectTime;
    private System.DateTime endTime;

    public void PrepareTime()
    {
        gameObject.SetActive(true);
        // Stops any earlier countdown so that repeated calls run only one timer.
        StopAllCoroutines();
        JSONNode parced = JSON.Parse(ResponseRequestClass.station);
        this.endTime = System.DateTime.Parse(parced["immortalityEnd"]);
        this.nowTime = StationManager.NowDateToFloat(endTime);
        this.protectTime = StationManager.DateToFloat(System.DateTime.Parse(parced["immortalityBegin"]), System.DateTime.Parse(parced["immortalityEnd"]));
        StartCoroutine(BuildingTimer());
    }

	public IEnumerator BuildingTimer ()
    {
        while (nowTime > 0 && this != null)
        {
            nowTime = StationManager.NowDateToFloat(endTime);
            SetTime(nowTime);
            yield return new WaitForSeconds(0.1f);
        }
        gameObject.SetActive(false);
        yield return null;
    }

    void SetTime(float now)
    {
        var timeStr = StationManager.FormatFloatToTime(now);
        // Fraction of the whole shield span that is left: 900 of 3600 gives 0.25.
        slider.value = now / protectTime;
        time.text = timeStr;
    }
}
