/*
 * Runs one entry in the module production list. Init stores the ModuleContainer and fills the
 * icon, name and lock overlay through property setters that also update the UI. If the entry is
 * unlocked, TryCreate asks for confirmation with a price message. CreateItem checks credits,
 * energy and tech against Globals.resources indices 0, 1 and 2. Buy then posts a build request to
 * a qualifying building and refreshes the production queue. ReInit changes only the lock state and
 * its text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using stationGrid;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using JsonParcer;

/// <summary>
///     Предмет для строительства на СБ
/// </summary>
public class ModuleForBuild : MonoBehaviour
{
    public Button openInfo;
    public Image image;
    public Text armor;
    public Text label;
    public GameObject lockedBG;
    public Text lockedInfo;
    private Sprite _icon;
    private int _id;
    private string _moduleName;
    private int _armorValue;
    private ModuleContainer _module;
    private bool _isLocked;

    public bool isLocked => _isLocked;

    public GridBuilder.WindowType moduleType => _module.parentType;

    public int armorValue
    {
        get { return _armorValue; }
        set
        {
            _armorValue = value;
            armor.text = _armorValue.ToString();
        }
    }

    public string moduleName
    {
        get { return _moduleName; }

        set
        {
            _moduleName = value;
            label.text = _moduleName;
        }
    }

    public Sprite icon
    {
        get { return _icon; }
        set
        {
            _icon = value;
            image.sprite = _icon;
        }
    }

    public int id => _id;

    public void TryCreate()
    {
        if (!_isLocked)
        {
            // Zero prices are left out: credits 100, energy 0 and tech 5 give Produce X for 100
            // credits and 5 technology ?
            string message = DBParser.lang == "ru"
                ? "Произвести " + _moduleName + " за " + (_module.price_credits != 0 ? _module.price_credits + " кредитов и" : string.Empty) + (_module.price_energy != 0 ? " " + _module.price_energy + " энергии" : string.Empty) + (_module.price_tech != 0 ? " " + _module.price_tech + " технологий " : string.Empty) + "?"
                : "Produce " + _moduleName + " for " + (_module.price_credits != 0 ? _module.price_credits + " credits and" : string.Empty) + (_module.price_energy != 0 ? " " + _module.price_energy + " energy" : string.Empty) + (_module.price_tech != 0 ? " " + _module.price_tech + " technology " : string.Empty) + "?";

            WindowController.ConfirmCall(CreateItem, message);
        }
    }

    private bool CheckPrice()
    {
        if (_module.price_credits > Globals.resources[0])
            return false;

        if (_module.price_energy > Globals.resources[1])
            return false;

        if (_module.price_tech > Globals.resources[2])
            return false;

        return true;
    }

    public void CreateItem()
    {
        if (CheckPrice())
        {
            StartCoroutine(Buy());
        }
        else
        {
            WindowController.ShowWarning(DBParser.lang == "ru" ? "Не хватает ресурсов" : "Not enough resources");
        }
    }

    private IEnumerator Buy()
    {
        // Chooses the building of the module's parent type whose level is at least needParentLevel
        // and whose buildTime is shortest. At least one must exist, or indexing the empty list
        // throws.
        ResponseRequestClass.Building building = ResponseRequestClass.buildings
            .FindAll(bld => bld.type == moduleType)
            .FindAll(bl => bl.level >= _module.needParentLevel)
            .OrderBy(o => o.buildTime).ToList()[0];

        Dictionary<string, string> request = new Dictionary<string, string>();

        request.Add("token", Tokenizer.GetMd5Hash());
        request.Add("building_id", building.id.ToString());
        request.Add("item_id", id.ToString());
        string typeForSend = BuildModuleWindow.GetCurrentType();
        // A trailing s is dropped from the current window type, so ships becomes ship.
        if (typeForSend[typeForSend.Length - 1] == 's')
            typeForSend = typeForSend.Remove(typeForSend.Length - 1);

        request.Add("type", typeForSend);
        request.Add("hex", building.hex.ToString());
        request.Add("hard","false");

        string json = JsonParcer.JsonParcer.ToJson(request);

        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_BUILD_MODULES, json));

        JSONNode node = JSON.Parse(ResponseRequestClass.request);
        // Only an ok status plays the production sound and applies the resources from the
        // response. The queue is refilled either way.
        if (node["status"].Value == "ok")
        {
            SoundManager.instance.GetSoundController("StationSounds").PlayTrack("StartProd", 0);
            JsonParser.SetResources(ResponseRequestClass.request);
        }

        BuildModuleWindow.instance.FillQueue(moduleType);
        yield return null;
    }

    public void Init(ModuleContainer module, ModuleInfo info, bool locked, bool isBlueprint)
    {
        _isLocked = locked;
        _module = module;
        icon = module.info.icon;
        _id = module.id;
        armor.enabled = false;
        moduleName = module.info.name;

        // The info button opens info for this module's parent type, desc_id and type, with -1 as
        // the last argument.
        openInfo.onClick.AddListener(() => { info.Init(_module.parentType, _module.info.desc_id, _module.info.type, -1); });
        lockedBG.SetActive(locked);

        // Blueprints show a blueprint label in place of the level requirement.
        if (!isBlueprint)
            lockedInfo.text = GetLockedText();
        else
            lockedInfo.text = DBParser.lang == "ru" ? "Чертеж" : "Blueprint";
    }

    public void ReInit(bool locked, bool isBlueprint)
    {
        _isLocked = locked;
        lockedBG.SetActive(locked);
        
        if (!isBlueprint)
            lockedInfo.text = GetLockedText();
        else
            lockedInfo.text = DBParser.lang == "ru" ? "Чертеж" : "Blueprint";
    }

    /// <summary>
    /// Builds the requirement text: level 3 for a Shipyard in English gives 3 lvl, a line break,
    /// then Shipyard. English uses the enum name except for ArmorPlates, which reads Manufactury.
    /// In Russian, types outside the five cases leave the name empty.
    /// </summary>
    private string GetLockedText()
    {
        string staticText = _module.needParentLevel + " " + (DBParser.lang == "ru" ? "ур." : "lvl") + "\r\n";
        string parentName = string.Empty;

        if (DBParser.lang == "ru")
        {
            switch (_module.parentType)
            {
                case GridBuilder.WindowType.Arsenal:
                    parentName = "Арсенал";
                    break;
                case GridBuilder.WindowType.Workroom:
                    parentName = "Мастерская";
                    break;
                case GridBuilder.WindowType.Shipyard:
                    parentName = "Верфь";
                    break;
                case GridBuilder.WindowType.ArmorPlates:
                    parentName = "Цех";
                    break;
                case GridBuilder.WindowType.Laboratory:
                    parentName = "Лаб. Биоимплантов";
                    break;
            }
        }
        else
        {
            if (_module.parentType == GridBuilder.WindowType.ArmorPlates)
            {
                parentName = "Manufactury";
            }
            else
                parentName = Enum.GetName(typeof (GridBuilder.WindowType), _module.parentType);
        }


        return staticText + parentName;
    }
}
