/*
 * Fills one achievement row. It also writes the given progress, maximum and completion back into
 * the Achievement object, so that object holds the latest values.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchieveItem : MonoBehaviour
{
    public Image icon;
    public Text title;
    public Text info;
    public Slider progress;
    public Text progressText;
    public Text reward;
    public GameObject completed;

    public void Init(Achievement achieve, int cur, int max, bool get)
    {
        achieve.progress = cur;
        achieve.maxValue = max;
        achieve.isCompleted = get;

        icon.sprite = achieve.icon;
        // Any language other than "ru" gets the English texts.
        title.text = DBParser.lang == "ru" ? achieve.loc.ru_title : achieve.loc.eng_title;
        info.text = DBParser.lang == "ru" ? achieve.loc.ru_info : achieve.loc.eng_info;
        progress.maxValue = max;
        progress.value = cur;
        // For example, 3 of 10 shows "3/10".
        progressText.text = cur + "/" + max;
        reward.text = achieve.reward.ToString();
        completed.SetActive(get);
    }
}
