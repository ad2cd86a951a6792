/*
 * Runs the station production window: it lists the items a building type can make, shows the
 * production queues of those buildings and sends check, boost and cancel requests. SetType is the
 * entry point. It maps a building window type to a request type string, swaps between the module
 * panels and the biochip panels, and then calls FillModulesForBuild and FillQueue. FillQueue reads
 * the shared buildings list, has MedCenterManager.Refresh size a pool of queue objects and
 * initialises one BuildModule per queued item. Queue entries reach this window through the static
 * instance set in Awake. They call CheckModules and GetCurrentType, and each server reply without
 * error text reloads the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using JsonParcer;
using static ResponseRequestClass;
using System.Collections;
using stationGrid;

public class BuildModuleWindow : MonoBehaviour
{
    /// <summary>
    /// Editor test inputs for FindModule, which writes testLvl and testDescId back from the module
    /// it finds.
    /// </summary>
    public GridBuilder.WindowType testWindowType;
    /// <summary>
    /// Тестерные параметры
    /// </summary>
    public int testId;
    public int testLvl;
    public int testDescId;

    /// <summary>
    /// Список для постройки.
    /// </summary>
    public List<ModuleForBuild> modulesForBuild = new List<ModuleForBuild>();

    /// <summary>
    /// Список в очереди на внедрение/производство.
    /// </summary>
    public List<GameObject> modulesQueue = new List<GameObject>();
    public List<GameObject> disabledModulesQueue = new List<GameObject>();
    /// <summary>
    /// Список для внедрения биочипов.
    /// </summary>
    public List<GameObject> bioChipsQueue = new List<GameObject>();
    public List<GameObject> disabledBioChipsQueue = new List<GameObject>();
    /// <summary>
    /// Информация на панели создания.
    /// </summary>
    public ModuleInfo info;
    /// <summary>
    /// Префаб модуля в списке.
    /// </summary>
    public GameObject forBuildPrefab;

    /// <summary>
    /// Префаб модуля в очереди.
    /// </summary>
    public GameObject inQueuePrefab;

    /// <summary>
    /// Панель родителя для списка для постройки.
    /// </summary>
    public Transform forBuild;

    /// <summary>
    /// Панель родителя для очереди.
    /// </summary>
    public Transform queue;

    /// <summary>
    /// Панель родителя для списка для постройки (биочипы)
    /// </summary>
    public Transform forBuildBiochips;

    /// <summary>
    /// Панель родителя для очереди (биочипы)
    /// </summary>
    public Transform queueBiochips;

    /// <summary>
    /// Панель родителя для списка для постройки (модули)
    /// </summary>
    public Transform forBuildModules;

    /// <summary>
    /// Панель родителя для очереди (модули)
    /// </summary>
    public Transform queueModules;

    /// <summary>
    /// Список построек.
    /// </summary>
    public List<Building> b;

    /// <summary>
    /// Экземпляр класса из меню.
    /// </summary>
    public static BuildModuleWindow instance;
    private string _type;
    private string _sub_type;
    private GridBuilder.WindowType _win_type;

    /// <summary>
    /// After ChangeBuildTargetWindow runs, these point at the active panel's lists: currentQueue
    /// holds the shown queue objects and disabledQueue the hidden pooled ones.
    /// </summary>
    private List<GameObject> disabledQueue = new List<GameObject>();
    private List<GameObject> currentQueue = new List<GameObject>();

    public Button fastProdButton;

    /// <summary>
    /// The last price from CalculateBoostPrice, read by TryBoostProd and RefreshBoostButton.
    /// </summary>
    private int _price;

    public Text fastProdPrice;

    public Button refreshButton;
    public Text refreshText;
    public Text refreshLabel;

    public Image medProdText;
    public Image modProdText;

    public GameObject errorWindow;

    public static string parcedJson = string.Empty;

    /// <summary>
    /// Полоса прогресса
    /// </summary>
    public Scrollbar scroll;

    /// <summary>
    /// Editor context menu command that looks up the module for testId and testWindowType and
    /// copies its parent level and description id into the test fields.
    /// </summary>
    [ContextMenu("FindModule")]
    public void FindModule()
    {
        ModuleContainer module = ContainerGenerator.Current.GetModuleByIdAndType(testId, this.testWindowType);
        testLvl = module.needParentLevel;
        testDescId = module.info.desc_id;
    }

    // Use this for initialization
    void Start()
    {

    }

    /// <summary>
    /// Сменить цель производства (0-Модули, 1-Биочипы)
    /// </summary>
    /// <param name="index"></param>
    public void ChangeBuildTargetWindow(int index)
    {
        // Hides the objects shown for the old panel and moves them into its hidden pool. After a
        // switch, currentQueue is the same list object as modulesQueue or bioChipsQueue, so Clear
        // empties that list too.
        if (currentQueue != null || disabledQueue != null)
        {
            for (int i = 0; i < currentQueue.Count; i++)
            {
                currentQueue[i].SetActive(false);
                disabledQueue.Add(currentQueue[i]);
            }

            currentQueue.Clear();
        }


        // Index 0 selects the module panels and lists, and 1 selects the biochip ones. Any other
        // index leaves the targets unchanged, even though the old queue has already been hidden.
        switch (index)
        {
            case 0:
                forBuild = forBuildModules;
                queue = queueModules;
                currentQueue = modulesQueue;
                disabledQueue = disabledModulesQueue;
                break;
            case 1:
                forBuild = forBuildBiochips;
                queue = queueBiochips;
                currentQueue = bioChipsQueue;
                disabledQueue = disabledBioChipsQueue;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Проверить наличие доступных для производства построек.
    /// </summary>
    public void CheckAccess()
    {
        // Only Arsenal, ArmorPlates, Shipyard and Workroom buildings count here, so a Laboratory
        // alone leaves the error window as it is.
        if (buildings.Exists((o) => o.type == GridBuilder.WindowType.Arsenal || o.type == GridBuilder.WindowType.ArmorPlates || o.type == GridBuilder.WindowType.Shipyard || o.type == GridBuilder.WindowType.Workroom))
        {
            errorWindow.SetActive(false);
        }
    }

    public void ChangeButtonAction(int index)
    {
        // Listeners are removed first so the button never runs both actions. Index 0 makes it
        // boost production; any other index makes it the academy refresh with a fixed price text
        // of 15.
        this.refreshButton.onClick.RemoveAllListeners();
        if (index == 0)
        {
            this.refreshButton.onClick.AddListener(() => { TryBoostProd(); });
            this.refreshLabel.text = DBParser.lang == "ru" ? "Ускорить" : "Boost";
            this.refreshButton.interactable = true;
        }
        else
        {
            this.refreshButton.onClick.AddListener(() => AcademyManager.instance.ConfirmRefresh());
            this.refreshLabel.text = DBParser.lang == "ru" ? "Обновить" : "Refresh";
            this.refreshText.text = "15";
            this.refreshButton.interactable = true;
        }
    }

    /// <summary>
    /// Запретить процесс.
    /// </summary>
    public void DisableProd()
    {
        // Requests zero queue objects, then hides every buildable entry and the error window.
        MedCenter.MedCenterManager.instance.Refresh(currentQueue, disabledQueue, 0, inQueuePrefab, queue);

        foreach (ModuleForBuild go in modulesForBuild)
        {
            go.gameObject.SetActive(false);
        }
        errorWindow.SetActive(false);
    }

    /// <summary>
    /// Запрос типа модуля.
    /// </summary>
    public static string GetCurrentType()
    {
        // BuildModule reads this when it builds a cancel request, so SetType must already have run
        // on the instance.
        return instance._type;
    }

    void Awake()
    {
        // Every static member goes through this field, so those members work only after this
        // object has woken.
        instance = this;
    }

    /// <summary>
    /// Выставить текущий тип строения
    /// </summary>
    public void SetType(GridBuilder.WindowType currentType)
    {
        _win_type = currentType;
        _sub_type = String.Empty;

        // Laboratory maps to biochips, Arsenal and Workroom to modules, Shipyard to corp and
        // ArmorPlates to steelplates. Any other type keeps the previous _type.
        switch (currentType)
        {
            case GridBuilder.WindowType.Laboratory:
                _type = "biochips";
                break;
            case GridBuilder.WindowType.Arsenal:
                _type = "modules";
                _sub_type = "Weapon";
                break;
            case GridBuilder.WindowType.Shipyard:
                _type = "corp";
                break;
            case GridBuilder.WindowType.Workroom:
                _type = "modules";
                break;
            case GridBuilder.WindowType.ArmorPlates:
                _type = "steelplates";
                break;
            default:
                break;
        }

        Debug.Log("Set type " + _type);

        // Biochips use the biochip panels; every other type uses the module panels.
        ChangeBuildTargetWindow(_type == "biochips" ? 1 : 0);

        scroll.value = 1;

        // The buildable list is filled before the queue, and both read the _win_type set above.
        FillModulesForBuild();

        FillQueue(_win_type);
    }

    /// <summary>
    /// Рассчитать стоимость ускорения.
    /// </summary>
    /// <returns></returns>
    private int CalculateBoostPrice()
    {
        // Sums buildTime over every building of the current type and charges one unit for each
        // started 900 of it. For example, 1000 plus 800 gives 1800 and a price of 2, 901 gives 2,
        // and 0 gives 0.
        float sec = 0;



        var builds = buildings.FindAll(bld => bld.type == _win_type);

        foreach (Building bld in builds)
        {
            sec += bld.buildTime;
        }

        _price = Mathf.CeilToInt(sec / 900);

        return _price;
    }

    /// <summary>
    /// Sends only the token to the check endpoint, waits one more frame, and reloads the queue
    /// unless the reply text contains error.
    /// </summary>
    private IEnumerator Check()
    {
        var request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());

        string json = JsonParcer.JsonParcer.ToJson(request);
        Debug.Log(json);

        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_CHECK_MODULES, json));
        yield return null;
        if (!ResponseRequestClass.request.Contains("error"))
            FillQueue(_win_type);
    }

    private IEnumerator Boost()
    {
        // Drops one trailing s from the type string: modules becomes module, biochips becomes
        // biochip and steelplates becomes steelplate, while corp stays as it is.
        string singularType = _type[_type.Length - 1] == 's' ? _type.Remove(_type.Length - 1) : _type;

        List<int> builds = new List<int>();

        var buids = buildings.FindAll(blds => blds.type == _win_type && blds.queue.Count > 0);

        foreach (var b in buids)
        {
            builds.Add(b.id);
        }

        var request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        request.Add("type", singularType);

        string json = JsonParcer.JsonParcer.ToJson(request);
        Debug.Log(json);

        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_BOOST_PROD, json));
        // As in Check, the queue is reloaded only when the reply contains no error text.
        if (!ResponseRequestClass.request.Contains("error"))
            FillQueue(_win_type);
    }

    private void BoostProd()
    {
        StartCoroutine(Boost());
    }

    public void TryBoostProd()
    {
        // Recomputes _price first so the check below uses the current queues. When the player has
        // too few crystals, no dialog opens and nothing happens.
        CalculateBoostPrice();

        if (_price <= Globals.resources[(int)Globals.General.crystals])
            WindowController.ConfirmCall(BoostProd, DBParser.lang == "ru" ? "Ускорить производство за " + _price + " артефактов?" : "Speed up the production for " + _price + " artifacts?");
    }

    /// <summary>
    /// Проверка окончания строительства.
    /// </summary>
    public static void CheckModules()
    {
        // This is static so queue entries can call it, and the coroutine runs on the instance set
        // in Awake.
        instance.StartCoroutine(instance.Check());
    }

    /// <summary>
    /// Удалить модуль из коллекции
    /// </summary>
    public static void DeleteModule(BuildModule module)
    {
        // Removes the object from modulesQueue only, not from the biochip list, and a failure is
        // logged and ignored.
        try
        {
            instance.modulesQueue.Remove(module.gameObject);
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }

    /// <summary>
    /// Заполнение списка для постройки
    /// </summary>
    public void FillModulesForBuild()
    {
        for (int i = 0; i < this.modulesForBuild.Count; i++)
        {
            // Shows only the entries of the current building type and hides those created for
            // other types, before the locks are applied below.
            this.modulesForBuild[i].gameObject.SetActive(this.modulesForBuild[i].moduleType == this._win_type);
        }

        // The level of the last building of this type decides which level-gated items unlock; with
        // no such building the level is 0.
        Building lastBuilding = buildings.FindLast(bld => bld.type == _win_type);

        int reqLvl;

        if (lastBuilding != null)
            reqLvl = lastBuilding.level;
        else
            reqLvl = 0;

        bool isActive = false;


        List<ModuleContainer> modules = ContainerGenerator.Current.GetModulesByParentType(this._win_type);
        // Items whose info type is buildings are left out of the list.
        modules.RemoveAll(cnts => cnts.info.type == DBType.buildings);

        foreach (ModuleContainer module in modules)
        {
            isActive = false;

            ModuleForBuild lockItem = modulesForBuild.Find(mdl => mdl.id == module.id && mdl.moduleType == _win_type);

            // A Unity object converts to false when it is missing or destroyed, so a new entry is
            // created only when none exists for this id and type. An existing entry is
            // re-initialised with its current lock state.
            if (!lockItem)
            {
                GameObject forBuildItem = Instantiate(forBuildPrefab, forBuild);

                forBuildItem.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

                modulesForBuild.Add(forBuildItem.GetComponent<ModuleForBuild>());

                // The last argument is true for items with no parent level, which are the
                // blueprint-gated ones.
                forBuildItem.GetComponent<ModuleForBuild>().Init(module, info, CheckLockedModule(module, reqLvl), module.needParentLevel == 0);
            }
            else if (lockItem != null)
            {
                lockItem.GetComponent<ModuleForBuild>().ReInit(CheckLockedModule(module, reqLvl) , module.needParentLevel == 0);

                lockItem.gameObject.SetActive(true);
            }
        }


        // Unlocked entries come first and each group is ordered by id; for example, id 3 locked
        // with ids 1 and 2 unlocked gives the order 1, 2, 3. Sibling indexes then follow this
        // order, and locked entries are hidden.
        this.modulesForBuild = this.modulesForBuild.OrderBy(o => o.isLocked).ThenBy(o => o.id).ToList();

        for (int i = 0; i < modulesForBuild.Count; i++)
        {
            modulesForBuild[i].transform.SetSiblingIndex(i);

            if (modulesForBuild[i].isLocked)
            {
                modulesForBuild[i].gameObject.SetActive(false);
            }
        }

        // TrueForAll is also true for an empty list, so whenever nothing is visible the window
        // shows localised text 495 followed by the building name: on the biochip panel for the
        // Laboratory and on the module panel otherwise.
        if (modulesForBuild.TrueForAll((o) => !o.gameObject.activeInHierarchy))
        {
            if (_win_type == GridBuilder.WindowType.Laboratory)
            {
                medProdText.gameObject.SetActive(true);
                medProdText.GetComponentInChildren<Text>().text = DontDestroy.GetLoc(495) + GetLockedText();
                modProdText.gameObject.SetActive(false);
            }
            else
            {
                medProdText.gameObject.SetActive(false);
                modProdText.GetComponentInChildren<Text>().text = DontDestroy.GetLoc(495) + GetLockedText();
                modProdText.gameObject.SetActive(true);
            }
        }
        else
        {
            modProdText.gameObject.SetActive(false);
            medProdText.gameObject.SetActive(false);
        }

    }


    /// <summary>
    /// Items with needParentLevel 0 unlock through blueprints and stay locked until the player
    /// holds at least 20 of that blueprint. Other items stay locked while their needed level
    /// exceeds req_lvl; for example, a needed level of 3 is locked against a building of level 2
    /// and unlocked against level 3.
    /// </summary>
    private bool CheckLockedModule(ModuleContainer module, int req_lvl)
    {
        if (module.needParentLevel == 0)
        {
            Blueprint bp = CyberneticManager.instance.blueprints.Find(o => o.module.id == module.id);
            if (bp != null && bp.amount >= 20)
                return false;
            else
                return true;
        }
        else
        {
            if (module.needParentLevel > req_lvl)
            {
                
                return true;
            }
            else
            {
                
                return false;
            }
        }
    }

    /// <summary>
    /// Показать панель информации.
    /// </summary>
    public void OpenInfo()
    {
        this.info.gameObject.SetActive(true);
    }


    /// <summary>
    /// Заполнение очереди строительства/внедрения.
    /// </summary>
    public void FillQueue(GridBuilder.WindowType type)
    {
        try
        {
            this.b = buildings;

            QueueItem curItem = null;

            List<QueueItem> queueItems = new List<QueueItem>();

            // The first pass takes the first non-waiting item of each building of this type, so
            // running items lead the list.
            foreach (var bld in buildings.FindAll(bld => bld.type == _win_type))
            {
                curItem = bld.queue.Find(itm => !itm.wait);
                if (curItem != null)
                {
                    try
                    {
                        queueItems.Add(curItem);
                    }
                    catch
                    {
                        Debug.Log("Модуля нет");
                    }

                    curItem = null;
                }
            }

            // The second pass appends every item after index 0 of each queue.
            foreach (var bld in buildings.FindAll(bld => bld.type == _win_type))
            {
                if(bld.queue.Count > 1)
                {
                    for (int i = 1; i < bld.queue.Count; i++)
                    {
                        queueItems.Add(bld.queue[i]);
                    }
                }
            }

            // Fewer new items than shown objects means something has finished, so the completion
            // sound plays.
            if (currentQueue.Count > queueItems.Count)
            {
                SoundManager.instance.GetSoundController("StationSounds").PlayTrack("ProdComplete", 0);
            }

            // The loop below pairs currentQueue[i] with queueItems[i], so it relies on this call
            // leaving exactly one object per item in currentQueue.
            MedCenter.MedCenterManager.instance.Refresh(currentQueue, disabledQueue, queueItems.Count, inQueuePrefab, queue);

            for (int i = 0; i < currentQueue.Count; i++)
            {
                currentQueue[i].GetComponent<BuildModule>().StopAllCoroutines();

                ModuleContainer module = ContainerGenerator.Current.GetModuleByIdAndType(queueItems[i].id, type);
                currentQueue[i].gameObject.SetActive(true);

                // An entry runs its countdown when its index is below the number of buildings of
                // this type with a non-empty queue. For example, two such buildings make entries 0
                // and 1 run and the rest wait.
                currentQueue[i].GetComponent<BuildModule>().Init(queueItems[i].endTime, module, queueItems[i].building,
                    i < buildings.FindAll((blds) => blds.queue.Count > 0 && blds.type == _win_type).Count ? true : false);
            }

            // Running entries are ordered by remaining time and moved to the top of the panel, and
            // waiting entries stay after them.
            var sortedQueue = currentQueue.FindAll(md => !md.GetComponent<BuildModule>().wait).OrderBy(o => o.GetComponent<BuildModule>().nowTime).ToList();

            for (int i = 0; i < sortedQueue.Count; i++)
            {
                sortedQueue[i].transform.SetSiblingIndex(i);
            }

            // The Laboratory shows its boost price on refreshButton; other types show it on
            // fastProdButton.
            RefreshBoostButton(_win_type == GridBuilder.WindowType.Laboratory ? refreshButton : fastProdButton, _win_type == GridBuilder.WindowType.Laboratory ? refreshText : fastProdPrice);
        }
        catch (Exception e)
        {
            // Any exception ends the whole refill and is only logged.
            Debug.Log(e.ToString());
        }
    }

    private void RefreshBoostButton(Button button, Text text)
    {
        text.text = CalculateBoostPrice().ToString();
        // The price turns red when the player lacks crystals, and the button is usable only for a
        // price from 1 up to the crystal count.
        text.color = _price <= Globals.resources[(int)Globals.General.crystals] ? Color.white : Color.red;
        button.interactable = _price > 0 && _price <= Globals.resources[(int)Globals.General.crystals];
    }

    private string GetLockedText()
    {
        string txt = string.Empty;

        // Returns the building name appended to the empty-list message. Russian gives one name per
        // type and an empty string for other types, while English uses the enum name except for
        // ArmorPlates.
        if (DBParser.lang == "ru")
        {
            switch (_win_type)
            {
                case GridBuilder.WindowType.Arsenal:
                    txt = "Арсенал";

                    break;
                case GridBuilder.WindowType.Workroom:
                    txt = "Мастерская";
                    break;
                case GridBuilder.WindowType.Shipyard:
                    txt = "Верфь";
                    break;
                case GridBuilder.WindowType.ArmorPlates:
                    txt = "Цех";
                    break;
                case GridBuilder.WindowType.Laboratory:
                    txt = "Лаб. Биоимплантов";
                    break;
                default:
                    break;
            }
        }
        else
        {
            if(this._win_type == GridBuilder.WindowType.ArmorPlates)
            {
                txt = "Manufactury";
            }
            else
            {
                txt = Enum.GetName(typeof(GridBuilder.WindowType), this._win_type);
            }
        }

        return txt;
    }
}
