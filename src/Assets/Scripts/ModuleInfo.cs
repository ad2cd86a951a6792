/*
 * Fills a details window for one station item. Init finds the matching record in
 * StationManager.objects and the matching container from ContainerGenerator. It then shows the
 * name, description, icon and a health bar, clears the old rows under infoList, and calls FillInfo
 * to build one InfoPanel row for each nonzero stat of the item's type. Only after that is the
 * window opened through WindowAnimation. Row labels are Russian when DBParser.lang is "ru" and
 * English otherwise, and infoPanels holds only the rows made in the current pass.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using stationGrid;
using UnityEngine.SceneManagement;

public class ModuleInfo : MonoBehaviour
{
    /// <summary>
    /// Window root handed to WindowAnimation.OpenWindow as the last step of Init.
    /// </summary>
    public GameObject container;
    /// <summary>
    /// Prefab for label/value rows, initialised with two strings.
    /// </summary>
    [SerializeField]
    private GameObject infoPanel;
    /// <summary>
    /// Prefab used only for the biochip effect text, initialised with a single string.
    /// </summary>
    [SerializeField]
    private GameObject infoPanelEffect;
    /// <summary>
    /// Parent of every row; rows are instantiated under it with worldPositionStays false, so they
    /// take its layout.
    /// </summary>
    [SerializeField]
    private GameObject infoList;
    public Text moduleName;
    public Text info;
    public Text damage, heat, range, enegry, maxHealth;
    public Image icon;
    public Slider health;
    public Text hpPercents;
    /// <summary>
    /// Supplies the name, description and icon, and its hp is the divisor for the health fraction.
    /// </summary>
    private ModuleContainer _container;

    /// <summary>
    /// Record whose type selects the FillInfo case and whose fields give the row values.
    /// </summary>
    private DB _db;
    private float _healthFraction = 1;

    /// <summary>
    /// Rows from the latest FillInfo pass only, so the last-row border check never sees rows that
    /// are still waiting to be destroyed.
    /// </summary>
    private List<GameObject> infoPanels;
    
    /// <summary>
    /// The type, desc_id and dbType must match an entry in both lookups, because the results are
    /// used without a null check. A current_hp of -1 means full health.
    /// </summary>
    public void Init(GridBuilder.WindowType type, int desc_id, DBType dbType, int current_hp)
    {
        _db = StationManager.objects.Find(obj=>obj.wType == type && obj.desc_id == desc_id && obj.type == dbType);
        _container = ContainerGenerator.Current.GetModulesByParentType(type).Find(mdl=>mdl.info.desc_id == desc_id && mdl.info.type==dbType);
        
        moduleName.text = _container.info.name;
        info.text = _container.info.desc;
        icon.sprite = _container.info.icon;
        // Example: current_hp 30 with a container hp of 40 gives 0.75, so the slider reads 0.75
        // and the text reads "75%". The float cast keeps this from becoming integer division,
        // which would give 0.
        if (current_hp != -1)
        {
            _healthFraction = (float)current_hp / _container.hp;
        }
        else
        {
            _healthFraction = 1;
        }
        health.value = _healthFraction;
        // Called after the slider value is set, so it receives the new value.
        ShipHex.SetColor(health);
        hpPercents.text = (_healthFraction * 100).ToString() + "%";

        infoPanels = new List<GameObject>();
        // Unity's Destroy takes effect at the end of the frame, so the old rows still exist while
        // FillInfo adds new ones. The fresh infoPanels list keeps them apart.
        foreach(Transform c in infoList.transform)
        {
            if(c.gameObject != infoList)
                Destroy(c.gameObject);
        }

        // The rows are built before the window opens, so it never animates in with stale or empty
        // content.
        FillInfo();
        WindowAnimation.instance.OpenWindow(container);
    }

    /// <summary>
    /// Depends on Init having set _db and _container and reset infoPanels. Each stat row appears
    /// only when its value is nonzero. Types outside the four cases add no rows.
    /// </summary>
    private void FillInfo()
    {
        switch (_db.type)
        {
            case DBType.modules:
                if (_db.module_hp != 0)
                {
                    var go = Instantiate(infoPanel, infoList.transform, false);
                    go.GetComponent<InfoPanel>()
                        .Init(DBParser.lang == "ru" ? "Прочность" : "Durability", _db.module_hp.ToString());
                    infoPanels.Add(go);
                }
                // Energy is shown in thousands: 2500 becomes "2.5K" and 800 becomes "0.8K".
                if (_db.produced_energy != 0)
                {
                    var go = Instantiate(infoPanel, infoList.transform, false);
                    go.GetComponent<InfoPanel>()
                        .Init(DBParser.lang == "ru" ? "Производимая энергия" : "Produced energy", (_db.produced_energy / 1000f).ToString() + "K");
                    infoPanels.Add(go);
                }
                if (_db.cons_energy != 0)
                {
                    var go = Instantiate(infoPanel, infoList.transform, false);
                    go.GetComponent<InfoPanel>()
                        .Init(DBParser.lang == "ru" ? "Потребляемая энергия" : "Consumed energy", (_db.cons_energy / 1000f).ToString() + "K");
                    infoPanels.Add(go);
                }
                if (_db.flight_range != 0)
                {
                    var go = Instantiate(infoPanel, infoList.transform, false);
                    go.GetComponent<InfoPanel>()
                        .Init(DBParser.lang == "ru" ? "Дальность полета (гексы)" : "Flight range (hexes)", _db.flight_range.ToString());
                    infoPanels.Add(go);
                }
                if (_db.detect_range != 0)
                {
                    var go = Instantiate(infoPanel, infoList.transform, false);
                    go.GetComponent<InfoPanel>()
                        .Init(DBParser.lang == "ru" ? "Радиус сканирования (гексы)" : "Scanning radius (hexes)", _db.detect_range.ToString());
                    infoPanels.Add(go);
                }
                // Flight speed, noise, shield power and extraction carry a "%" suffix. Durability,
                // ranges, accuracy, damage, overheat and action time are shown as plain numbers.
                if (_db.flight_speed != 0)
                {
                    var go = Instantiate(infoPanel, infoList.transform, false);
                    go.GetComponent<InfoPanel>()
                        .Init(DBParser.lang == "ru" ? "Скорость полета" : "Flight speed", _db.flight_speed.ToString() + "%");
                    infoPanels.Add(go);
                }
                if (_db.make_noise != 0)
                {
                    var go = Instantiate(infoPanel, infoList.transform, false);
                    go.GetComponent<InfoPanel>()
                        .Init(DBParser.lang == "ru" ? "Шумо-генерация" : "Noise generation", _db.make_noise.ToString() + "%");
                    infoPanels.Add(go);
                }
                if (_db.shield_power != 0)
                {
                    var go = Instantiate(infoPanel, infoList.transform, false);
                    go.GetComponent<InfoPanel>()
                        .Init(DBParser.lang == "ru" ? "Мощность щита" : "Shield power", _db.shield_power.ToString() + "%");
                    infoPanels.Add(go);
                }
                if (_db.accuracy != 0)
                {
                    var go = Instantiate(infoPanel, infoList.transform, false);
                    go.GetComponent<InfoPanel>()
                        .Init(DBParser.lang == "ru" ? "Точность" : "Accuracy", _db.accuracy.ToString());
                    infoPanels.Add(go);
                }
                if (_db.extraction != 0)
                {
                    var go = Instantiate(infoPanel, infoList.transform, false);
                    go.GetComponent<InfoPanel>()
                        .Init(DBParser.lang == "ru" ? "Модификатор добычи" : "Extraction modifier", _db.extraction.ToString() + "%");
                    infoPanels.Add(go);
                }
                if (_db.module_damage != 0)
                {
                    var go = Instantiate(infoPanel, infoList.transform, false);
                    go.GetComponent<InfoPanel>()
                        .Init(DBParser.lang == "ru" ? "Урон" : "Damage", _db.module_damage.ToString());
                    infoPanels.Add(go);
                }
                if (_db.overheat != 0)
                {
                    var go = Instantiate(infoPanel, infoList.transform, false);
                    go.GetComponent<InfoPanel>()
                        .Init(DBParser.lang == "ru" ? "Перегрев" : "Overheat", _db.overheat.ToString());
                    infoPanels.Add(go);
                }
                if (_db.fire_range != 0)
                {
                    var go = Instantiate(infoPanel, infoList.transform, false);
                    go.GetComponent<InfoPanel>()
                        .Init(DBParser.lang == "ru" ? "Дальность атаки" : "Attack range", _db.fire_range.ToString());
                    infoPanels.Add(go);
                }
                if (_db.action_time != 0)
                {
                    var go = Instantiate(infoPanel, infoList.transform, false);
                    go.GetComponent<InfoPanel>()
                        .Init(DBParser.lang == "ru" ? "Время действия (ход)" : "Action time (turn)", _db.action_time.ToString());
                    infoPanels.Add(go);
                }
                break;
            case DBType.corps:
                if (_db.mass != 0)
                {
                    var go = Instantiate(infoPanel, infoList.transform, false);
                    go.GetComponent<InfoPanel>()
                        .Init(DBParser.lang == "ru" ? "Массивность" : "Massiveness", _db.mass.ToString() + "%");
                    infoPanels.Add(go);
                }
                if (_db.mure != 0)
                {
                    var go = Instantiate(infoPanel, infoList.transform, false);
                    // Example: mure 2 gives GetHexCount 19, and 3 additional hexes make "22". A
                    // null additional_hexes list counts as 0.
                    go.GetComponent<InfoPanel>()
                        .Init(DBParser.lang == "ru" ? "Кол-во модулей" : "Number of modules", (GetHexCount(_db.mure) + (_db.additional_hexes == null ? 0 : _db.additional_hexes.Count)).ToString());
                    infoPanels.Add(go);
                }
                if (_db.max_crew != 0)
                {
                    var go = Instantiate(infoPanel, infoList.transform, false);
                    go.GetComponent<InfoPanel>()
                        .Init(DBParser.lang == "ru" ? "Кол-во членов экипажа" : "Number of crew members", _db.max_crew.ToString());
                    infoPanels.Add(go);
                }
                break;
            case DBType.biochips:
                // Biochips always get exactly one passive row, reading Yes or No.
                if (_db.is_passive)
                {
                    var go = Instantiate(infoPanel, infoList.transform, false);
                    go.GetComponent<InfoPanel>()
                        .Init(DBParser.lang == "ru" ? "Пассивный эффект" : "Passive effect", DBParser.lang == "ru" ? "Да" : "Yes");
                    infoPanels.Add(go);
                }
                else if (!_db.is_passive)
                {
                    var go = Instantiate(infoPanel, infoList.transform, false);
                    go.GetComponent<InfoPanel>()
                        .Init(DBParser.lang == "ru" ? "Пассивный эффект" : "Passive effect", DBParser.lang == "ru" ? "Нет" : "No");
                    infoPanels.Add(go);
                }

                // _db.effect only decides whether the row appears. The text shown comes from the
                // DontDestroy.biochips entry whose desc_id matches the container.
                if (_db.effect != string.Empty && _db.effect != null)
                {
                    var go = Instantiate(infoPanelEffect, infoList.transform, false);
                    go.GetComponent<InfoPanel>()
                        .Init(DontDestroy.biochips.Find((Module_Info b) => b.desc_id ==
                            _container.info.desc_id).effect);
                    infoPanels.Add(go);
                }
                break;
            case DBType.steelplates:
                // In this case module_hp is shown as a percentage bonus, while the modules case
                // shows it as a raw number.
                if (_db.module_hp != 0)
                {
                    var go = Instantiate(infoPanel, infoList.transform, false);
                    go.GetComponent<InfoPanel>()
                        .Init(DBParser.lang == "ru" ? "Доп. прочность модулей" : "Additional durability of modules", _db.module_hp.ToString() + "%");
                    infoPanels.Add(go);
                }

                // The label comes from GetCurrentPropName and the value is mod_value plus "%", so
                // 15 becomes "15%". A mod key it does not recognise gives a null label.
                if (_db.mod != null && _db.mod != string.Empty)
                {
                    string s = _db.mod_value.ToString();
                    s += "%";

                    var go = Instantiate(infoPanel, infoList.transform, false);
                    go.GetComponent<InfoPanel>()
                        .Init(GetCurrentPropName(_db.type, _db.mod), s);
                    infoPanels.Add(go);
                }
                break;
        }
        // The last row has its border turned off. When no row was added, this step is skipped.
        if (infoPanels.Count != 0)
            infoPanels[infoPanels.Count - 1].GetComponent<InfoPanel>().InActiveBorder();
    }

    /// <summary>
    /// Counts the hexes within mure rings around a centre hex: 1 + 6·1 + … + 6·mure, which equals 1
    /// + 3·mure·(mure+1). So 0 gives 1, 1 gives 7 and 2 gives 19, and a negative mure leaves the
    /// loop unrun and returns 1.
    /// </summary>
    private int GetHexCount(int mure)
    {
        int cnt = 1;

        if (mure == 0) return cnt;

        for (int i = 1; i <= mure; i++)
        {
            cnt += 6 * i;
        }
        return cnt;
    }

    /// <summary>
    /// Turns a steelplates mod key into a localised label. Every biochips key, and any other key or
    /// type, falls through to null.
    /// </summary>
    private string GetCurrentPropName(DBType type, string propName)
    {
        switch (type)
        {
            case DBType.biochips:
                switch (propName)
                {
                    case "health":
                        return null;
                    case "energy":
                        return null;
                    case "level":
                        return null;
                }
                break;
            case DBType.steelplates:
                switch (propName)
                {
                    case "corp_mass":
                        return DBParser.lang == "ru" ? "Доп. массивность корпуса" : "Additional hull massiveness";
                    case "inferno_def":
                        return DBParser.lang == "ru" ? "Защита от Инферно" : "Protection from Inferno";
                    case "dmg":
                        return DBParser.lang == "ru" ? "Увеличение наносимого урона" : "Damage increase";
                }
                break;
        }

        return null;
    }

    /// <summary>
    /// Destroys every row child except one named "Content", then starts a new empty row list.
    /// </summary>
    public void ClearAllInfo()
    {
        foreach(Transform c in infoList.transform)
        {
            if (c.name != "Content")
                Destroy(c.gameObject);
        }
        infoPanels = new List<GameObject>();
    }
}
