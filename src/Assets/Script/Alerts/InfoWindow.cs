/*
 * Shows a sector's icon and its Russian or English title and info text, depending on the language
 * set in DBParser.lang.
 */
using UnityEngine;
using UnityEngine.UI;
using stationGrid;

public class InfoWindow : MonoBehaviour
{
    public Image sectorIcon;
    public Text  sectorInfo, sectorTitle;

    public void Init(Sector sector)
    {
        sectorIcon.sprite = sector.icon;

        sectorInfo.text = DBParser.lang == "ru" ? sector.ruInfo.info : sector.enInfo.info;
        sectorTitle.text = DBParser.lang == "ru" ? sector.ruInfo.title : sector.enInfo.title;
    }

}
