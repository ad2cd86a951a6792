/*
 * Drives one shop entry bought with artifacts. Init fills its labels and ids, and Confirm checks
 * purchase limits and the player's balance before asking for confirmation. BuyItem sends the
 * purchase, reloads the queue and station, and then sets the buy flag. Confirm later reads that
 * flag to block repeat buys of captains, of engineer 33 and of blueprints at 20 copies.
 */
using DigitalRuby.ThunderAndLightning;
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DonateItem : MonoBehaviour
{
    public GameObject item;
    public Text title;
    public Image icon;
    public Text price;

    private int _id;
    private DonateType _type;
    private int _value;
    private string _effects;
    /// <summary>
    /// Becomes true once this entry reaches its purchase limit; Confirm then shows a warning
    /// instead of a purchase dialog.
    /// </summary>
    private bool _buy = false;

    public int id { get { return _id; } }
    public DonateType type { get { return _type; } }
    public int value { get { return _value; } }
    public string effects { get { return _effects; } }
    public bool buy { 
        get { return _buy; } 
        set { _buy = value; } 
    }

    public void Init(string title, Sprite icon, int price, DonateType type, int id, int value, string effects)
    {
        _type = type;
        this.title.text = title;
        this.icon.sprite = icon;
        // Confirm parses this label back with int.Parse, so the displayed price must stay a plain
        // integer.
        this.price.text = price.ToString();
        _id = id;
        _value = value;
        _effects = effects;
    }

    public void Confirm()
    {
        if(type == DonateType.engineer && id == 33 && buy == true)
        {
            WindowController.ShowWarning((string)DontDestroy.localization["276"][DBParser.lang]);
        }
        else if(type == DonateType.captain && buy == true)
        {
            WindowController.ShowWarning((string)DontDestroy.localization["277"][DBParser.lang]);
        }
        else if(type == DonateType.blueprint && id != 20)
        {
            // value holds the module id here. The matching blueprint's copy count is checked
            // first, and 20 or more blocks the purchase; the blueprint entry with id 20 skips this
            // branch.
            if(type == DonateType.blueprint && CyberneticManager.instance.blueprints.Find(x => x.module.id == value).amount >= 20)
				WindowController.ShowWarning((string)DontDestroy.localization["278"][DBParser.lang]);
			else if(Globals.resources[3] >= int.Parse(price.text))
				WindowController.ConfirmCall(Buy, (DBParser.lang == "ru") ? "Вы действительно хотите купить \"" + title.text + "\" за " + price.text + " артефактов?" : "Do you really want to buy \"" + title.text + "\" for " + price.text + " artifacts?");
			else
                WindowController.ShowWarning((string)DontDestroy.localization["193"][DBParser.lang]);
        }
        else
        {
            // Other items only need Globals.resources[3] to cover the price; otherwise warning 193
            // is shown.
            if(Globals.resources[3] >= int.Parse(price.text))
			    WindowController.ConfirmCall(Buy, (DBParser.lang == "ru") ? "Вы действительно хотите купить \"" + title.text + "\" за " + price.text + " артефактов?" : "Do you really want to buy \"" + title.text + "\" for " + price.text + " artifacts?");
		    else
                WindowController.ShowWarning((string)DontDestroy.localization["193"][DBParser.lang]);
        }
    }	

	public void Buy()
	{
		StartCoroutine(BuyItem());
	}

	IEnumerator BuyItem()
	{
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        request.Add("id", id.ToString());
        var json = JsonParcer.JsonParcer.ToJson(request);
        Debug.Log(json);
        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_BUY_DONATE_ITEM, json));
        Debug.Log(ResponseRequestClass.request);
		if(!ResponseRequestClass.request.Contains("error"))
		{
            // The queue and station are reloaded first, so that ResponseRequestClass.station and
            // buildings reflect the purchase before the limits below are read.
            yield return StartCoroutine(StationManager.Current.CheckQueue());
            yield return StartCoroutine(StationManager.Current.GetStation());
			WindowController.ShowWarning((DBParser.lang == "ru") ? "Покупка прошла успешно!" : "Purchase was successful!");
			if(type == DonateType.captain)
			{
				// Captain limit: a max_captain of 4 marks the item as bought out. At 3 it is
				// marked only while the hangar is below level 3; for example, hangar level 2
				// blocks further buys.
				if(JSON.Parse(ResponseRequestClass.station)["max_captain"].AsInt == 4)
					_buy = true;
				else if(JSON.Parse(ResponseRequestClass.station)["max_captain"].AsInt == 3)
				{
					if(ResponseRequestClass.buildings.Find(b => b.type == stationGrid.GridBuilder.WindowType.Hangare).level < 3)
						_buy = true;
				}
			}
			else if(type == DonateType.engineer)
			{
				// Buying engineer 32 hides this entry and shows entry 33 in its place, if
				// LoadDonate lists it; buying 33 marks it as bought.
				if(id == 32)
				{
					if(LoadDonate.instance.getItems.Find(eng => eng.id == 33) != null)
					{
						item.SetActive(false);
						LoadDonate.instance.getItems.Find(eng => eng.id == 33).item.SetActive(true);
					}
				}
				if(id == 33)
					_buy = true;
			}
			else if(type == DonateType.blueprint)
			{
				foreach (var bp in CyberneticManager.instance.blueprints)
				{
					if(bp.module.id == value)
					{
						if(bp.amount >= 20)
							_buy = true;
						// Stops the coroutine at the first matching blueprint and skips the final
						// yield; at 20 copies the item is first marked as bought.
						yield break;
					}
				}
			}
		}
        yield return null;
	}

    public void CurrencyBuy()
    {

    }
}
