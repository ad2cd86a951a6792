/*
 * Holds one achievement's data. Init reads id, desc_id and reward from entry index of
 * DBParser.dbJson["achievements"], keeps the passed localized text block, and loads the icon
 * sprite from Resources at "Achievements/Icons/" plus loc.icon. Progress and maxValue are reset to
 * zero.
 */
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class Achievement
{
    [System.Serializable]
    public struct AchieveLoc
    {
        public int desc_id;
        public string icon;
        public string ru_title;
        public string eng_title;
        public string ru_info;
        public string eng_info;
    }

    public string icon_url;
    public Sprite icon;
    public int id;
    public int desc_id;
    public int progress;
    public int maxValue;
    public int reward;
    public bool isInited = false;
    public bool isCompleted = false;

    private string res_url = "Achievements/Icons/";

    public AchieveLoc loc;
    /// <summary>
    /// Returns false and logs if any read inside the try throws. Fields assigned before the throw
    /// keep their new values, and isInited stays unchanged.
    /// </summary>
    public bool Init(int index, AchieveLoc loc)
    {
        var node = DBParser.dbJson["achievements"][index];
        try
        {
            id = node["id"].AsInt;
            desc_id = node["desc_id"].AsInt;
            progress = 0;
            maxValue = 0;
            reward = node["reward"].AsInt;
            this.loc = loc;
            icon = Resources.Load<Sprite>(res_url + loc.icon);
            isInited = true;
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex);
            return false;
        }
        return true;
    }
}
