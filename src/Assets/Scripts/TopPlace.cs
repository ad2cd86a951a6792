/*
 * Fills one leaderboard row from a JSON entry with position, name and rating, and shows a medal
 * sprite only for the top places.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using System.Collections.Generic;

public class TopPlace : MonoBehaviour
{
    public Image placeImage;
    public Text placeText;
    public Text rankText;
    public Text nameText;
    public Text rankLabel;

    public List<Sprite> placeSprites = new List<Sprite>();

    public void Init(JSONNode node)
    {
        int i = node["position"].AsInt;
        // Positions 1 to 3 map to sprite indices 0 to 2; position 4 and below hide the image.
        if(i < 4)
        {
            placeImage.enabled = true;
            placeImage.sprite = placeSprites[i - 1];
        }
        else
        {
            placeImage.enabled = false;
        }
        placeText.text = i.ToString();
        nameText.text = node["name"].Value;
        rankText.text = node["rating"].Value;
        rankLabel.text = DBParser.lang == "ru" ? "Рейтинг" : "Rating";
    }
}
