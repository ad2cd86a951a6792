/*
 * Shows one module stack in a corporation inventory list and lets the player move it between
 * personal and corporate storage. Init resolves the module through ContainerGenerator, draws its
 * icon, count and health bar, and wires the button to TrySend. TrySend checks the daily take limit
 * on the CorporationManager and asks for confirmation. Send then posts the request, and on an "ok"
 * status hands the returned corporate inventory back to the manager.
 */
using stationGrid;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class InventorySlot : MonoBehaviour
{
    public CorporationManager corpManager;

    private int _count, _hp;

    private ModuleContainer _container;

    public ModuleContainer container
    {
        get { return _container; }
    }

    public int count
    {
        get { return _count; }
    }

    public int hp
    {
        get { return _hp; }
    }

    public Image icon, hpBar;
    public Text countText, label;

    public Button clickButton;

    bool _isCorporate;

    string _type;

    string _url;

    /// <summary>
    /// Can be called again on a reused slot; old click listeners are removed first so a press never
    /// fires twice.
    /// </summary>
    public void Init(int id, int hp, int count, DBType type, CorporationManager manager, bool isCorporate)
    {
        this._type = Enum.GetName(typeof(DBType), type);
        // The last character of the enum name is dropped, so DBType.corps becomes "corp" in the
        // request.
        _type = _type.Remove(_type.Length - 1);
        this._isCorporate = isCorporate;
        clickButton.onClick.RemoveAllListeners();
        clickButton.onClick.AddListener(TrySend);
        // Corporate slots send the take request and personal slots send the put request.
        _url = isCorporate ? StationManager.POST_CORP_TAKE_ITEM : StationManager.POST_CORP_PUT_ITEM;
        corpManager = manager;
        _container = ContainerGenerator.Current.GetModuleByIdAndDBType(id, type);
        if(type == DBType.corps)
        {
            // Corps icons are rotated 45 degrees; every other type is reset to 0 so a reused slot
            // loses the tilt.
            icon.transform.localEulerAngles = new Vector3(0, 0, 45);
        }
        else
        {
            icon.transform.localEulerAngles = new Vector3(0, 0, 0);
        }
        this.icon.sprite = _container.info.icon;
        label.text = _container.info.name;
        _count = count;
        countText.text = _count.ToString();
        _hp = hp;
        // A health of zero or less hides the bar. Otherwise the fill is hp over the module's full
        // hp. For example, 40 of 50 gives 0.8, which is yellow, because only ratios above 0.9 are
        // green and ratios of 0.6 or less are red.
        if (hp > 0)
        {
            float hpRatio = (float)hp / (float)_container.hp;
            hpBar.fillAmount = hpRatio;
            if (hpRatio > 0.9f)
            {
                hpBar.color = Color.green;
            }
            else if (hpRatio > 0.6f)
            {
                hpBar.color = Color.yellow;
            }
            else
            {
                hpBar.color = Color.red;
            }
            hpBar.gameObject.SetActive(true);
        }
        else
        {
            hpBar.gameObject.SetActive(false);
        }
    }

    void TrySend()
    {
        // Confirmation is offered only while the manager's taken count is below its daily maximum.
        // Otherwise a dialog with no action explains the limit.
        if (corpManager.max_take_count - corpManager.take_count > 0)
        {
            WindowController.ConfirmCall(Send, 
                "Вы точно хотите" + (_isCorporate ? " забрать " : " положить ") + label.text + "?");
        }
        else
        {
            WindowController.ConfirmCall(null, 
                "Вы уже взяли максимально возможное за день количество модулей.");
        }

    }

    void Send()
    {
        StartCoroutine(Sending());
    }

    System.Collections.IEnumerator Sending()
    {
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        request.Add("type", _type);
        request.Add("item_id", container.id.ToString());
        string json = JsonParcer.JsonParcer.ToJson(request);
        // Waits for the request coroutine to finish before reading the shared parsed response.
        yield return StartCoroutine(ResponseRequestClass.SendResponce(_url, json));
        if(ResponseRequestClass.parcedRequest["status"].Value == "ok")
        {
            corpManager.UpdateInventory(ResponseRequestClass.corpInventory);
        }
    }

}
