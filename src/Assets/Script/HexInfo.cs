/*
 * Drives a hex's info overlay: a name label with level, a countdown slider, and a LineGraphic line
 * pointing at a target RectTransform. SetInfo opens it, SetTime updates the countdown, and
 * CloseInfo hides everything.
 */
using UnityEngine;
using UnityEngine.UI;
using stationGrid;

public class HexInfo : MonoBehaviour
{
    [SerializeField]
    GameObject slider;
    [SerializeField]
    Text sliderText;
    [SerializeField]
    Text hexName;
    [SerializeField]
    GameObject textBg;

    LineGraphic lineRenderer;

    private void Start()
    {
        // Cached in Start, so SetInfo must not run before this object's Start.
        lineRenderer = gameObject.GetComponent<LineGraphic>();
    }

    private void Update()
    {
    }

    public void SetInfo(string name, int lvl, bool isUpdate, RectTransform vector)
    {
        slider.SetActive(isUpdate);
        sliderText.text = DBParser.lang == "ru" ? "ВЫЧИСЛЕНИЕ ВРЕМЕНИ" : "CALCULATE TIME";
        textBg.SetActive(true);
        // For example, name "Dock" at level 3 shows "Dock (Lvl. 3)" in English.
        hexName.text = name + (DBParser.lang == "ru" ? " (Ур. " + lvl + ")" : " (Lvl. " + lvl + ")");

        // The line is redrawn toward the given transform; SetAllDirty forces the graphic to
        // rebuild with the new endpoint.
        lineRenderer.toTransform = vector;
        lineRenderer.SetAllDirty();
        lineRenderer.enabled = true;
    }

    public void SetTimerActive(bool active)
    {
        slider.SetActive(active);
    }

    public void CloseInfo()
    {
        slider.SetActive(false);
        textBg.SetActive(false);
        gameObject.GetComponent<LineGraphic>().enabled = false;
    }

    public void SetTime(float nowTime, float totalTime)
    {
        string time = StationManager.FormatFloatToTime(nowTime);
        // The fill is the remaining fraction: 30 of 120 seconds gives 0.25.
        slider.GetComponent<Slider>().value = nowTime / totalTime;
        // When the formatted time reaches "00:00:00", a completion label replaces the digits.
        sliderText.text = time == "00:00:00" ? "ЗАВЕРШЕНИЕ" : time;
    }
}
