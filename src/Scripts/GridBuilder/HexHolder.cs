/*
 * Drives one cell of the hexagonal station grid in Unity UI. It places itself from integer grid
 * coordinates, holds the building data (_hex) on it, and reacts to taps and drags. A tap runs
 * CreateButtons, which either collects ready production or sets up the info, upgrade, open-window
 * and fast-build buttons, depending on the update, confirmWait and collectWait flags. Production
 * raises collectWait on a fixed cycle and holds until Collect gets a reply without "error".
 * Construction goes from BuildStart or ContinueBuild through BuildingTimer on StationManager, then
 * waits for BuildConfirm before BuildDone, while CancelBuild reverts it. Dragging a building
 * spawns a copy via GridBuilder.MoveHex, checks connectivity with Dfs, and on drop either posts a
 * move request or, for a non-const hex, just repositions it.
 */
using System;
using System.Linq;
using CorporationWindow;
using Corporatons;
using System.Collections;
using System.Collections.Generic;
using JsonParcer;
using StackTrace.UIComponents;
using UI.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace stationGrid
{
    /// <summary>
    /// Implementing the three drag interfaces makes the Unity EventSystem call OnBeginDrag, OnDrag
    /// and OnEndDrag on this component when the pointer drags over its raycast-target images.
    /// </summary>
    public class HexHolder : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Opened by the centre action button (buttons[2]) for building types that have no
        /// dedicated window in CreateButtons.
        /// </summary>
        public Window targetWindow;
        /// <summary>
        /// Opened with a sub-tab chosen from the building type, for the production types listed in
        /// CreateButtons.
        /// </summary>
        public Window prodWindow;
        public Window cyberneticWindow;

        /// <summary>
        /// BuildingTimer raises OnTimeChanged once per second, with the remaining time from
        /// GetNowTime and _hex.time as the total.
        /// </summary>
        public delegate void DelegateMethod(float nowTime, float totalTime);
        public event DelegateMethod OnTimeChanged;

        /// <summary>
        /// Handle to the BuildingTimer coroutine. It runs on StationManager, not on this object, so
        /// it must be stopped through StationManager.Current.StopCoroutine, and this object's
        /// StopAllCoroutines leaves it running.
        /// </summary>
        private Coroutine coroutine;
        /// <summary>
        /// Building data for this cell. It is null while the cell is empty; Init, ReInit and
        /// DeleteBuilding set and clear it.
        /// </summary>
        private Gex _hex;
        /// <summary>
        /// True while a build or upgrade is in progress. BuildStart and ContinueBuild set it, and
        /// BuildDone and a successful cancel clear it. It selects the in-progress branch of
        /// CreateButtons and blocks StartProduction.
        /// </summary>
        public bool update;
        /// <summary>
        /// Records whether the running construction is an upgrade, so Cancelling knows whether to
        /// delete the building or revert it to the previous level.
        /// </summary>
        private bool upgrade;

        /// <summary>
        /// Set by Production when resources are ready. It keeps the Production loop waiting and
        /// makes a tap collect instead of opening the menu, until Collect succeeds and clears it.
        /// </summary>
        private bool collectWait;
        private DateTime pauseTime;

        public bool _isBoosted = false;
        /// <summary>
        /// Set when the build timer reaches zero. BuildingTimer then waits until Confirm gets a
        /// successful reply and clears it, and while it is set StartProduction does nothing.
        /// </summary>
        public bool confirmWait = false;
        public GameObject collectIcon;
        public Image icon;
        public Sprite coin, energy, tech;

        /// <summary>
        /// currentHex and buildId are captured at drag start; newHex is the index of the drop
        /// target. currentHex and newHex are sent in the move request.
        /// </summary>
        private int currentHex;
        private int newHex;
        private int buildId;
        public EngineerWeekdays engineer;

        [HideInInspector]
        public int buildingLevel;

        /// <summary>
        /// False for a free-standing hex that moves itself on drop without a server call and is
        /// never tracked in GridBuilder's empty-cell list.
        /// </summary>
        [SerializeField]
        private bool isConst;
        [SerializeField] private Image buildingImage;
        /// <summary>
        /// Integer grid coordinates. Init turns them into a pixel position and GetIndex into a flat
        /// index.
        /// </summary>
        protected int x;
        protected int y;

        /// <summary>
        /// Filled by SetFriends or FindFriends in a fixed order: (x+1,y), (x+1,y-1), (x,y-1),
        /// (x-1,y), (x-1,y+1), (x,y+1). Entries can be null, and Dfs skips them.
        /// </summary>
        public List<HexHolder> neighbors = new List<HexHolder>();

        [HideInInspector]
        public HexInfo informer;
        [HideInInspector]
        public Slider slider;

        /// <summary>
        /// Positions are fixed roles: 0 info, 1 upgrade, 2 close/open window, 3 and 4 shown during
        /// construction (4 is fast build), 5 shown for an empty cell. CreateButtons needs at least
        /// six entries.
        /// </summary>
        [HideInInspector]
        public BuildHelper[] buttons;

        private bool isEmpty = true;
        [HideInInspector]
        private GridBuilder.WindowType type;
        /// <summary>
        /// movedHex is the copy from GridBuilder.MoveHex that follows the pointer; lastHex is the
        /// cell under the pointer at drop.
        /// </summary>
        private HexHolder movedHex, lastHex;
        /// <summary>
        /// Cells returned by FindGraphsIntersections when lifting this building would split the
        /// grid; they are highlighted instead of the whole grid.
        /// </summary>
        private List<HexHolder> cIntersections;
        private bool ok = false;

        /// <summary>
        /// Anchored position of the dragged copy at drag start; OnDrag adds the pointer offset to
        /// it.
        /// </summary>
        private Vector2 startPosition = new Vector2();

        public bool GetUpdate()
        {
            return update;
        }

        public bool GetUpgrade()
        {
            return upgrade;
        }

        /// <summary>
        /// Use the property rather than the field when the state changes: the setter runs
        /// RefreshEmptyGrid even when the value is unchanged, which keeps GridBuilder's empty-cell
        /// list in step.
        /// </summary>
        public bool IsEmpty
        {
            get { return isEmpty; }
            set
            {
                isEmpty = value;
                RefreshEmptyGrid();
            }
        }

        public int GetX()
        {
            return x;
        }

        public int GetY()
        {
            return y;
        }

        // новый метод получения индекса хекса
        public int GetIndex()
        {
            // This flat index identifies the cell in server requests and in
            // ResponseRequestClass.buildings lookups.
            return ShipGridCreator.XYToIndex(x, y);
        }

        //new method for getting hex's button's status
        public bool GetCanIsUpgradable
        {
            get
            {
                // Collects every DB row of the same building type ordered by level. The last entry
                // is the highest level: with levels 1 to 5 and _hex.lvl 5 the result is false. The
                // list needs at least one row, or the index becomes -1 and throws.
                List<DB> upgradeLevels = GridBuilder.buildings.FindAll(o => o.wType == _hex.wType).OrderBy(o => o.lvl).ToList();
                if (upgradeLevels[upgradeLevels.Count - 1].lvl <= _hex.lvl){
                    return false;
                }
                return true;
            }
        }

        public bool isAboveComCenLvl
        {
            get
            {
                // The command-center level comes from the server-side building list, not from the
                // grid.
                int commandCenterLevel = ResponseRequestClass.buildings.Find(o => o.type == GridBuilder.WindowType.CommandCenter).level;
                // Rows are matched by desc_id and sorted by level. The result is true only if the
                // current level is not the last one and the next level's station_req is at most
                // the command-center level. Example: current 2, level 3 requires 4, command center
                // 3, so false. The && stops the lookup of level+1 when the current level is last.
                List<DB> upgradeLevels = GridBuilder.buildings.FindAll(bl => bl.desc_id == _hex.info.desc_id).OrderBy(o => o.lvl).ToList();
                int levelIndex = upgradeLevels.FindIndex(obj => obj.lvl == _hex.lvl);
                if (levelIndex < upgradeLevels.Count - 1 && upgradeLevels.Find(o => o.lvl == _hex.lvl + 1).station_req <= commandCenterLevel) return true;
                return false;
            }
        }

        /// <summary>
        /// Both prices are computed for buildingLevel, which AddBuild copies from _hex.lvl and a
        /// move copies from the source cell.
        /// </summary>
        public int GetPrice => _hex.GetCurrentPrice_Credits(buildingLevel);
        public int GetHardPrice => _hex.GetCurrentPrice_Hard(buildingLevel);
        public string GetHexName => _hex.nameBuilding;
        public string GetHexButtonNameIcon => _hex.nameIcon;
        public Sprite GetHexButtonIcon => _hex.icon;
        public Sprite GetHexSprite => _hex.sprite;
        public Gex GetGex => _hex;
        public GridBuilder.WindowType GetHexType => _hex.wType;


        /// <summary>
        /// Lays cells out in offset rows: resX = (x + y/2) * width and resY = y * height * 0.75, so
        /// each row shifts half a cell and rows overlap by a quarter. Example: width 100, height
        /// 116, x=2, y=1 gives (250, 87). Const cells get a translucent cyan tint, others yellow.
        /// </summary>
        public void Init(int x, int y)
        {
            this.x = x;
            this.y = y;

            float width = GetComponent<RectTransform>().sizeDelta.x;
            float height = GetComponent<RectTransform>().sizeDelta.y;
            float vertical = height / 2.0f;
            float horizontal = width / 2.0f;

            float resX = (x + y * 0.5f) * (horizontal * 2.0f);
            float resY = y * vertical * 1.5f;

            transform.localPosition = new Vector2(resX, resY);
            if (isConst)
            {
                transform.GetComponent<Image>().color = new Color32(0, 255, 255, 150);
            }
            else
                transform.GetComponent<Image>().color = Color.yellow;
        }

        /// <summary>
        /// Runs at every activation. StartProduction's guards make it a no-op for empty, building
        /// or unconfirmed cells, but it also stops all coroutines on this object.
        /// </summary>
        void OnEnable()
        {
            StartProduction();
        }

        /// <summary>
        /// The order matters: position first, then _hex, because AddBuild and StartProduction both
        /// read _hex.
        /// </summary>
        public void Init(int x, int y, Gex superHex)
        {
            Init(x, y);
            _hex = superHex;
            AddBuild();
            StartProduction();
        }

        /// <summary>
        /// Unlike Init, this does not start production. It is used for the drop target of a move
        /// and for reverting a cancelled upgrade.
        /// </summary>
        public void ReInit(Gex superHex, bool upd = false)
        {
            update = upd;
            _hex = superHex;
            AddBuild();
        }

        /// <summary>
        /// Marks the cell occupied, which removes a const cell from the empty list. It copies the
        /// level, and if a DB row for the next level exists, stores its build_time as the upgrade
        /// time.
        /// </summary>
        private void AddBuild()
        {         
            IsEmpty = false;
            type = _hex.wType;
            buildingLevel = _hex.lvl;
            transform.GetComponent<Image>().color = Color.green;
            DB nextLevelData = GridBuilder.buildings.Find(b => b.wType == _hex.wType && b.lvl == _hex.lvl + 1);
            if (nextLevelData != null)
            {
                _hex.updateBuildTime = nextLevelData.build_time;
                nextLevelData = null;
            }
            buildingImage.sprite = _hex.sprite;
            // Const cells show the building fully opaque and rebuild their neighbor list. Other
            // hexes stay translucent, and their cell tint is set back to yellow after the green
            // above.
            if (isConst)
            {
                buildingImage.color = new Color32(255, 255, 255, 255);
                SetFriends();
            }
            else
            {
                buildingImage.color = new Color32(255, 255, 255, 180);
                transform.GetComponent<Image>().color = Color.yellow;
            }
        }

        /// <summary>
        /// The first collect icon appears 10 seconds after start. The loop then waits, one frame at
        /// a time, until Collect clears collectWait, and after 290 plus 10 more seconds the icon
        /// shows again, so one collection is offered about every 300 seconds. Types outside the
        /// switch keep whatever sprite the icon already has.
        /// </summary>
        private IEnumerator Production()
        {
            while (true)
            {
                yield return new WaitForSeconds(10);
                collectIcon.SetActive(true);
                switch (_hex.wType)
                {
                    case GridBuilder.WindowType.SolarBattery:
                        icon.sprite = energy;
                        break;
                    case GridBuilder.WindowType.TradeTerminal:
                        icon.sprite = coin;
                        break;
                    case GridBuilder.WindowType.ResearchCenter:
                        icon.sprite = tech;
                        break;
                }
                collectWait = true;
                while (collectWait) { yield return null; }
                yield return new WaitForSeconds(290);
            }
        }

        /// <summary>
        /// Можно грохнуть строение
        /// </summary>
        public void DeleteBuilding()
        {
            _hex = null;
            IsEmpty = true;
            buildingLevel = 0;
            buildingImage.sprite = null;
            buildingImage.color = new Color32(0, 0, 0, 0);
            transform.GetComponent<Image>().color = new Color(0, 255, 255, 150);
            if (isConst)
            {
                GridBuilder.Current.RefreshGrid();
            }
        }

        /// <summary>
        /// Находим и присваиваем соседа хекса
        /// </summary>
        public void SetFriends()
        {
            neighbors.Clear();
            if (!IsEmpty)
            {
                neighbors.Add(GridBuilder.Current.Build(x + 1, y));
                for (int i = 1; i > -1; i--)
                {
                    neighbors.Add(GridBuilder.Current.Build(x + i, y - 1));
                }
                neighbors.Add(GridBuilder.Current.Build(x - 1, y));
                for (int i = -1; i < 1; i++)
                {
                    neighbors.Add(GridBuilder.Current.Build(x + i, y + 1));
                }
            }
        }

        /// <summary>
        /// Ищем, но не присваиваем
        /// </summary>
        public void FindFriends()
        {
            // Same six coordinates and order as SetFriends, but through FindHex and regardless of
            // whether this cell is empty.
            neighbors.Clear();
            neighbors.Add(GridBuilder.Current.FindHex(x + 1, y));
            for (int i = 1; i > -1; i--)
            {
                neighbors.Add(GridBuilder.Current.FindHex(x + i, y - 1));
            }
            neighbors.Add(GridBuilder.Current.FindHex(x - 1, y));
            for (int i = -1; i < 1; i++)
            {
                neighbors.Add(GridBuilder.Current.FindHex(x + i, y + 1));
            }
        }

        /// <summary>
        /// Makes this cell the grid's current selection and hides every button. It then picks one
        /// of three paths: collect pending production, set up the menu for an occupied cell, or
        /// show the build button for an empty cell. Any exception is caught at the end, and only
        /// its stack trace is written to the debug text, so the buttons may be left partly set up.
        /// </summary>
        public void CreateButtons()
        {
            try
            {
                GridBuilder.Current.CurrentSelectedHex = this;
                CloseAllInfo();
                informer.gameObject.SetActive(!isEmpty);
                // A ready collection takes priority over the menu, but only when the cell is
                // neither building nor waiting for confirmation.
                if (collectWait && !confirmWait && !update)
                {
                    CollectProd();
                }
                else if (!IsEmpty)
                {
                    informer.transform.position = new Vector3(transform.position.x + 2, transform.position.y + 2);
                    if (!update) // может ли строение обновляться?
                    {
                        informer.SetInfo(_hex.nameBuilding, buildingLevel, false, GetComponent<RectTransform>());
                        // Activates buttons 0 to Length-4; with six buttons that is 0, 1 and 2.
                        for (int i = 0; i < buttons.Length - 3; i++)
                        {
                            buttons[i].gameObject.SetActive(true);
                            buttons[i].GexInit(this, i);
                        }

                        // Clearing first and then adding close-info means a tap on button 2 always
                        // closes the info panel and may also open a window added below.
                        buttons[2].button.onClick.RemoveAllListeners();
                        buttons[2].button.onClick.AddListener(() => { informer.CloseInfo(); });

                        // Types in this list get a dedicated window or a production sub-tab below;
                        // every other type opens targetWindow.
                        if (_hex.wType != GridBuilder.WindowType.Laboratory &&
                            _hex.wType != GridBuilder.WindowType.Arsenal &&
                            _hex.wType != GridBuilder.WindowType.Shipyard &&
                            _hex.wType != GridBuilder.WindowType.Workroom &&
                            _hex.wType != GridBuilder.WindowType.ArmorPlates &&
                            _hex.wType != GridBuilder.WindowType.Medicine &&
                            _hex.wType != GridBuilder.WindowType.Academy &&
                            _hex.wType != GridBuilder.WindowType.CyberneticCenter &&
                            _hex.wType != GridBuilder.WindowType.Hangare &&
                            _hex.wType != GridBuilder.WindowType.CorporationOffice)
                        {
                            buttons[2].button.onClick.AddListener(() => { WindowController.instance.OpenWindow(targetWindow); });
                        }
                        else if (_hex.wType == GridBuilder.WindowType.CyberneticCenter)
                        {
                            buttons[2].gameObject.SetActive(true);
                            buttons[2].button.onClick.AddListener(() =>
                            {
                                WindowController.instance.OpenWindowWithAnimation(cyberneticWindow);
                            });
                        }
                        else if (_hex.wType == GridBuilder.WindowType.CorporationOffice)
                        {
                            buttons[2].gameObject.SetActive(true);
                            buttons[2].button.onClick.AddListener(() =>
                            {
                                CorporationManager.instance.OpenCorp();
                            });
                        }

                        else
                        {

                            // Maps the building to a window type and sub-tab; for example,
                            // Laboratory opens the Academy window on the Biochips tab. The lambda
                            // captures the values chosen here.
                            GridBuilder.WindowType opentype = GridBuilder.WindowType.Arsenal;
                            SubTabButton.SubType subType = SubTabButton.SubType.Module;
                            switch (_hex.wType)
                            {
                                case GridBuilder.WindowType.Arsenal:
                                    opentype = GridBuilder.WindowType.moduleprod;
                                    subType = SubTabButton.SubType.Weapon;
                                    break;
                                case GridBuilder.WindowType.Shipyard:
                                    opentype = GridBuilder.WindowType.moduleprod;
                                    subType = SubTabButton.SubType.Corp;
                                    break;
                                case GridBuilder.WindowType.Workroom:
                                    opentype = GridBuilder.WindowType.moduleprod;
                                    subType = SubTabButton.SubType.Module;
                                    break;
                                case GridBuilder.WindowType.ArmorPlates:
                                    opentype = GridBuilder.WindowType.moduleprod;
                                    subType = SubTabButton.SubType.Armor;
                                    break;
                                case GridBuilder.WindowType.Hangare:
                                    opentype = GridBuilder.WindowType.Hangare;
                                    subType = SubTabButton.SubType.None;
                                    break;
                                case GridBuilder.WindowType.Laboratory:
                                    opentype = GridBuilder.WindowType.Academy;
                                    subType = SubTabButton.SubType.Biochips;
                                    break;
                                case GridBuilder.WindowType.Medicine:
                                    opentype = GridBuilder.WindowType.Medicine;
                                    subType = SubTabButton.SubType.None;
                                    break;
                                case GridBuilder.WindowType.Academy:
                                    opentype = GridBuilder.WindowType.Academy;
                                    subType = SubTabButton.SubType.Recroot;
                                    break;
                            }
                            buttons[2].gameObject.SetActive(true);
                            buttons[2].button.onClick.AddListener(() =>

                            {
                                WindowController.instance.OpenWithSubTab(prodWindow, opentype, subType);
                            });  
                        }

                        // Upgrade button outcomes, checked in order: maximum level reached,
                        // command center too low, building busy with production (prodStatus on the
                        // server entry found by hex index), or a confirmation dialog. A missing
                        // server entry throws, and the catch below handles it.
                        if (GetCanIsUpgradable)
                        {
                            if (isAboveComCenLvl)
                            {
                                if (!ResponseRequestClass.buildings.Find(bld => bld.hex == GetIndex()).prodStatus)
                                {
                                    // Red unless credits in resources[0] are strictly greater than
                                    // _hex.price_credits; equal credits show red.
                                    buttons[1].text.color = Globals.resources[0] > _hex.price_credits ? Color.white : Color.red;
                                    buttons[1].text.text = DontDestroy.localization["26"][DBParser.lang];
                                    // The next level's container is looked up as _hex.id + 1 with
                                    // the same type, so the dialog text shows that level's name,
                                    // level number and prices.
                                    ModuleContainer BuildToUpgrade = ContainerGenerator.Current.GetBuildingByIdAndType(_hex.id + 1, _hex.wType);
                                    string Label = DBParser.lang == "ru" ?
                                        $"Вы точно хотите улучшить {BuildToUpgrade.info.name} до уровня {BuildToUpgrade.level} за {BuildToUpgrade.price_credits} кредитов и {BuildToUpgrade.price_energy} энергии?" :
                                        $"Are you sure you want to upgrade {BuildToUpgrade.info.name} to {BuildToUpgrade.level} level for {BuildToUpgrade.price_credits} credits and {BuildToUpgrade.price_energy} energy?";
                                    buttons[1].button.onClick.RemoveAllListeners();
                                    buttons[1].button.onClick.AddListener(() => { WindowController.ConfirmCall(GridBuilder.Current.UpdateBuilding, Label); });
                                }
                                else
                                {
                                    buttons[1].button.onClick.RemoveAllListeners();
                                    buttons[1].button.onClick.AddListener(() =>
                                    {
                                        WindowController.ShowWarning(DBParser.lang == "ru" ? "Здание занято производством модулей" : "The building is occupied with the module production");
                                    });

                                }
                            }
                            else
                            {
                                buttons[1].button.onClick.RemoveAllListeners();
                                buttons[1].button.onClick.AddListener(() =>
                                {
                                    WindowController.ShowWarning(DBParser.lang == "ru" ? "Необходимо улучшить командный центр" : "It is necessary to improve the command center");
                                });
                            }
                        }
                        else
                        {
                            buttons[1].button.onClick.RemoveAllListeners();
                            buttons[1].button.onClick.AddListener(() =>
                            {
                                WindowController.ShowWarning(DBParser.lang == "ru" ? "Достигнут максимальный уровень здания" : "The maximum level of the building is reached");
                            });
                        }
                    }
                    else // Строение обновляется
                    {
                        // Uses the remaining time when the timer has produced one, otherwise the
                        // full build time. Fast build costs ceil(time / 900) of resources[3]: 1000
                        // seconds costs 2, 900 costs 1. The button is only interactable when the
                        // player holds that much.
                        float time = nowTime > 0 ? nowTime : _hex.time;
                        informer.SetInfo(_hex.nameBuilding, buildingLevel, true, GetComponent<RectTransform>());

                        buttons[0].GexInit(this, 0);

                        buttons[4].text.color = Globals.resources[3] >= Mathf.CeilToInt(time / 900f) ? Color.white : Color.red;
                        buttons[4].text.text = Mathf.CeilToInt(time / 900f).ToString();
                        buttons[4].button.interactable = Globals.resources[3] >= Mathf.CeilToInt(time / 900f);
                        buttons[4].button.onClick.RemoveAllListeners();
                        buttons[4].button.onClick.AddListener(() =>
                        {
                            GridBuilder.Current.FastBuild();
                        });
                        buttons[0].gameObject.SetActive(true);
                        buttons[0].GetComponentInChildren<Button>().onClick.RemoveAllListeners();
                        buttons[0].GetComponentInChildren<Button>().onClick.AddListener(() =>
                        {
                            BuildInfo.instance.Init(ContainerGenerator.Current.GetAllModules().Find(b => b.id == _hex.id && b.info.type == DBType.buildings));
                        });
                        buttons[0].gameObject.SetActive(true);
                        buttons[4].gameObject.SetActive(true);
                        buttons[3].gameObject.SetActive(true);
                    }

                    // по центру расположена кнопка «Информация»
                    buttons[0].GexInit(this, 0);
                    buttons[0].GetComponentInChildren<Button>().onClick.RemoveAllListeners();
                    buttons[0].GetComponentInChildren<Button>().onClick.AddListener(() =>
                    {
                        BuildInfo.instance.Init(ContainerGenerator.Current.GetAllModules().Find(b => b.id == _hex.id && b.info.type == DBType.buildings));
                    });
                }
                else
                {
                    buttons[5].gameObject.SetActive(true);
                }
            }
            catch (Exception e)
            {
                StationManager.Current.debug.text = e.StackTrace;
            }
        }
        /// <summary>
        /// Runs collection as a coroutine on this object, so StartProduction or BuildStart calling
        /// StopAllCoroutines cancels it.
        /// </summary>
        void CollectProd()
        {
            StartCoroutine(Collect());
        }

        IEnumerator Collect()
        {
            // Takes a snapshot of the first five global resource values before the request, so the
            // change can be measured after it returns.
            int[] globals = new int[5];
            for (int i = 0; i < globals.Length; i++)
            {
                globals[i] = Globals.resources[i];
            }

            var request = new Dictionary<string, string>();
            request.Add("id", _hex.id.ToString());
            request.Add("hex", GetIndex().ToString());
            request.Add("token", Tokenizer.GetMd5Hash());
            string requestJSON = JsonParcer.JsonParcer.ToJson(request);

            // The yield waits for the request to finish. Any response text containing "error"
            // counts as a failure, which leaves collectWait set so the icon stays and a later tap
            // retries.
            yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_COLLECT_PROD, requestJSON));
            if (!ResponseRequestClass.request.Contains("error"))
            {
                List<int> resCurr = GetResourcesChange(Globals.resources, globals);
                // Count - 2 limits the popups to indices 0 to 2 of the five resources, and only
                // gains are shown. Example: credits going from 100 to 150 shows +50 for index 0.
                for (int i = 0; i < resCurr.Count - 2; i++)
                {
                    if (resCurr[i] > 0)
                        StationManager.Current.ShowAdded(resCurr[i], i);
                }
                // Clearing collectWait releases the Production loop into its 290-second wait.
                collectWait = false;
                collectIcon.GetComponent<Animator>().SetTrigger("collect");
                StartCoroutine(WaitIconAnim());
            }
        }

        /// <summary>
        /// Polls each frame until the animator's "exit" bool turns true, then hides the icon.
        /// </summary>
        IEnumerator WaitIconAnim()
        {
            while (!collectIcon.GetComponent<Animator>().GetBool("exit"))
            {
                yield return null;
            }
            collectIcon.SetActive(false);
            yield return null;
        }

        /// <summary>
        /// Element-wise difference over the length of globals; currentResources must have at least
        /// as many entries.
        /// </summary>
        public List<int> GetResourcesChange(int[] currentResources, int[] globals)
        {
            List<int> res = new List<int>();
            for (int i = 0; i < globals.Length; i++)
            {
                res.Add(currentResources[i] - globals[i]);
            }
            return res;
        }

        [ContextMenu("closeAllInfo")]
        /// <summary>
        /// Прячем кнопки
        /// </summary>
        public void CloseAllInfo()
        {
            informer.CloseInfo();
            foreach (BuildHelper item in buttons) { item.gameObject.SetActive(false); }
        }

        #region Realication of draging hexes
        /// <summary>
        /// Only occupied cells start a drag. A const cell highlights where the building may go: the
        /// whole grid if lifting it keeps the others connected, otherwise only the cells
        /// FindGraphsIntersections returns. A cell under construction aborts after closing the
        /// selection, before MoveHex, so movedHex stays null and OnDrag and OnEndDrag do nothing.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            ok = false;
            if(informer != null)
            {
                informer.CloseInfo();
            }
            if (!IsEmpty)
            {
                currentHex = GetIndex();
                buildId = _hex.id;
                if (isConst)
                {
                    if (GraphIsConnected())
                    {
                        GridBuilder.Current.IlluminationGrid(this);
                    }
                    else{
                        cIntersections = FindGraphIntersections.FindGraphsIntersections(this);
                        if (cIntersections != null && cIntersections.Count > 0) {
                            GridBuilder.Current.IlluminationGrid(cIntersections);
                        }
                    }
                    //Если строение в процессе обновления то выключаем его кнопки автоматически при перемещении
                    if (update)
                    {
                        if (GridBuilder.Current.CurrentSelectedHex != null)
                        {
                            GridBuilder.Current.CurrentSelectedHex.CloseAllInfo();
                            GridBuilder.Current.CurrentSelectedHex = null;
                        }
                        GridBuilder.Current.DeIlluminationGrid();
                        return;
                    }
                }
                //Для хекса-ссылки ограничения на строения убираем
                else {
                    // A non-const hex turns off its own raycast targets, so at drop pointerEnter
                    // reports the cell underneath instead of itself. The raycasts are turned back
                    // on when the drag ends.
                    transform.GetComponent<GridBuilderHelper>().darker.GetComponent<Image>().raycastTarget = false;
                    buildingImage.raycastTarget = false;
                }
                // Const cells store the start position scaled by the grid's zoom (localScale.x);
                // OnDrag then adds the grid's localPosition, so zoom and pan are both taken into
                // account.
                movedHex = GridBuilder.Current.MoveHex(this);
                if (isConst)
                    startPosition = GetComponent<RectTransform>().anchoredPosition * GridBuilder.Current.transform.localScale.x;
                else
                    startPosition = GetComponent<RectTransform>().anchoredPosition;
                // Zoom and swipe are disabled so the drag doesn't also pan the grid. A cancelled
                // drop and ChangeBuildHex turn it back on for const cells.
                GridBuilder.Current.GetComponent<GridZoomSwipe>().enabled = false;
                //Перемещающийся хекс окрашиваем в зеленый(изначально зеленый вроде уже)
                if (isConst)
                    movedHex.transform.GetComponent<Image>().color = Color.green;
                else
                    movedHex.transform.GetComponent<Image>().color = Color.yellow;
            }
        }

        //перемещающийся хекс
        public void OnDrag(PointerEventData eventData)
        {
            // Extra touches are ignored so a pinch doesn't move the copy.
            if (Input.touchCount > 1)
                return;
            if (!IsEmpty && movedHex != null)
            {
                // The pointer offset is in screen pixels. Dividing by Screen.width / reference
                // width turns it into canvas units: on a 2160-pixel screen with a 1080 reference,
                // a 200-pixel drag moves the copy 100 units.
                Vector2 delta = eventData.position - eventData.pressPosition;
                float scaleFactor =
                Screen.width / transform.GetComponentInParent<Canvas>().GetComponent<CanvasScaler>().referenceResolution.x;
                if (isConst)
                    movedHex.GetComponent<RectTransform>().anchoredPosition = delta / scaleFactor + startPosition + (Vector2)GridBuilder.Current.transform.localPosition;
                else
                    movedHex.GetComponent<RectTransform>().anchoredPosition = delta / scaleFactor + startPosition;
            }

        }

        //когда закончить перемещение и стоит подверджать или отменить
        public void OnEndDrag(PointerEventData eventData)
        {
            // A drop counts only if the raycast hit's parent object has a HexHolder. Otherwise the
            // copy is cleared and hidden, zoom is re-enabled, the highlight is removed, and a
            // non-const hex gets its raycasts back.
            if (!IsEmpty && movedHex != null)
            {
                if (eventData.pointerEnter == null ||
                    eventData.pointerEnter.transform.parent.gameObject.GetComponent<HexHolder>() == null)
                {
                    movedHex.DeleteBuilding();
                    movedHex.gameObject.SetActive(false);
                    movedHex = null;
                    GridBuilder.Current.GetComponent<GridZoomSwipe>().enabled = true;
                    GridBuilder.Current.DeIlluminationGrid();
                    if (!isConst)
                    {
                        transform.GetComponent<GridBuilderHelper>().darker.GetComponent<Image>().raycastTarget = true;
                        buildingImage.raycastTarget = true;
                    }
                    return;
                }
                // The target index goes into the move request, and the target itself decides which
                // branch ChangeBuildHex takes.
                newHex = eventData.pointerEnter.transform.parent.gameObject.GetComponent<HexHolder>().GetIndex();
                lastHex = eventData.pointerEnter.transform.parent.gameObject.GetComponent<HexHolder>();

                if (lastHex != null)
                {
                    if (lastHex.IsEmpty)
                    {
                        StartCoroutine(ChangeBuildHex(lastHex.IsEmpty));
                    }
                    else
                    {
                        StartCoroutine(ChangeBuildHex(lastHex.IsEmpty));
                    }
                }
            }

        }

        /// <summary>
        /// Onto an empty target, a const cell posts a move, but only if the target's color is
        /// exactly Color.cyan; a non-const hex just snaps to the target's position. Onto an
        /// occupied target, nothing moves. In every case the dragged copy is cleared and hidden
        /// afterwards.
        /// </summary>
        IEnumerator ChangeBuildHex(bool isEmpty)
        {
            if (isEmpty == true)
            {
                if (isConst)
                {
                    Dictionary<string, string> request = new Dictionary<string, string>();
                    request.Add("token", Tokenizer.GetMd5Hash());
                    request.Add("id", _hex.id.ToString());
                    request.Add("hex", currentHex.ToString());
                    request.Add("new_hex", newHex.ToString());
                    string requestJSON = JsonParcer.JsonParcer.ToJson(request);

                    if (lastHex.GetComponent<Image>().color == Color.cyan)
                    {
                        yield return
                            StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_BUILD_MOVE, requestJSON));
                        // On success the target takes the copy's building data and this cell's
                        // level, becomes the selection with its buttons built, and only then is
                        // this cell cleared. On error the building stays where it was.
                        if (!ResponseRequestClass.request.Contains("error"))
                        {
                            lastHex.ReInit(movedHex.GetGex);
                            lastHex.buildingLevel = buildingLevel;
                            GridBuilder.Current.CurrentSelectedHex = lastHex;
                            GridBuilder.Current.CurrentSelectedHex.CreateButtons();
                            DeleteBuilding();
                        }
                    }
                }
                else
                {
                    // Init gives a grid-local position. Scaling by the grid's zoom and adding its
                    // offset places this hex over the target as the grid currently appears.
                    Init(lastHex.GetX(), lastHex.GetY());
                    transform.localPosition *= GridBuilder.Current.transform.localScale.x;
                    transform.localPosition += GridBuilder.Current.transform.localPosition;

                    transform.GetComponent<GridBuilderHelper>().darker.GetComponent<Image>().raycastTarget = true;
                    buildingImage.raycastTarget = true;
                }
            }
            else if (!isConst) 
            {
                lastHex = null;
                transform.GetComponent<GridBuilderHelper>().darker.GetComponent<Image>().raycastTarget = true;
                buildingImage.raycastTarget = true;
            }
            movedHex.DeleteBuilding();
            movedHex.gameObject.SetActive(false);
            movedHex = null;
            if (isConst)
            {
                GridBuilder.Current.GetComponent<GridZoomSwipe>().enabled = true;
                GridBuilder.Current.DeIlluminationGrid();
            }
            if (cIntersections != null && cIntersections.Count > 9)
            {
                Debug.Log("Врядли это здесь останется, но, если вы это видите, значит я не зря уничтожал свой мозг продумывая ситуацию в которой вы оказались. Спасибо вам, что это было не зря.");
            }
            yield return null;
        }
        #endregion
        /// <summary>
        /// Stops every coroutine on this object, including Production and a running Collect, before
        /// switching the cell to construction mode. Upgrades time the next id. The end time uses
        /// _hex.time, while totalTime comes from ContainerGenerator. This method doesn't start
        /// BuildingTimer itself; ContinueBuild does.
        /// </summary>
        public void BuildStart(bool isUpgrade)
        {
            StopAllCoroutines();

            informer.SetTimerActive(true);
            upgrade = isUpgrade;
            buildingImage.color = new Color32(255, 255, 255, 180);
            transform.GetComponent<Image>().color = Color.yellow;
            update = true;
            StopProduction();
            if (!isUpgrade)
            {
                totalTime = ContainerGenerator.Current.GetBuildingTime(_hex.id);
            }
            else
            {
                totalTime = ContainerGenerator.Current.GetBuildingTime(_hex.id + 1);
            }

            nowTime = totalTime;
            startTime = TimeChecker.timeNow;
            endTime = TimeChecker.timeNow.AddSeconds(_hex.time);
            CreateButtons();
            StationManager.Current.ReInit();
            if (engineer)
            {
                engineer.SetPointOfInterest(transform);
            }
        }

        /// <summary>
        /// Rebuilds the timer from a known end time: the start is end minus _hex.time. Any previous
        /// timer is stopped first, so only one runs. The new one runs on StationManager, so it
        /// keeps going while this object is inactive.
        /// </summary>
        public void ContinueBuild(DateTime end)
        {
            update = true;
            if (coroutine != null)
            {
                StationManager.Current.StopCoroutine(coroutine);
            }
            buildingImage.color = new Color32(255, 255, 255, 180);
            transform.GetComponent<Image>().color = Color.yellow;
            StopProduction();
            startTime = end.AddSeconds(-_hex.time);
            endTime = end;
            coroutine = StationManager.Current.StartCoroutine(BuildingTimer());
            if (engineer)
            {
                engineer.SetPointOfInterest(transform);
            }
        }

        /// <summary>
        /// Remaining time, updated by BuildingTimer. CreateButtons uses it for the fast-build
        /// price.
        /// </summary>
        private float nowTime = 0f;
        private DateTime startTime;
        private DateTime endTime;
        private float totalTime;

        /// <summary>
        /// Ends construction mode: hides the timer, stops the timer coroutine and restores the
        /// opaque look. A null engineer throws here and is only logged. The containers and station
        /// are then rebuilt, and the buttons are refreshed only if this cell is selected.
        /// </summary>
        public void BuildDone()
        {
            informer.SetTimerActive(false);
            update = false;
            if (coroutine != null)
            {
                StationManager.Current.StopCoroutine(coroutine);
            }
            buildingImage.color = new Color32(255, 255, 255, 255);
            transform.GetComponent<Image>().color = Color.green;
            try
            {
                engineer.DeletePointOfInterest();
            }
            catch(NullReferenceException)
            {
                Debug.Log("Engineer already have no target");
            }
            engineer = null;
            ContainerGenerator.Current.RebuildAllBuildings();
            ContainerGenerator.Current.RebuildAllDownContainers(type);
            StationManager.Current.ReInit();
            _isBoosted = false;
            if (GridBuilder.Current.CurrentSelectedHex == this)
                CreateButtons();
        }

        public void CancelBuild()
        {
         
            StartCoroutine(Cancelling());
        }

        /// <summary>
        /// Posts the cancellation and changes state only if the reply has no "error". A new build
        /// deletes the building, and an upgrade goes back to the building data for id - 1. Any
        /// exception in the handling is swallowed.
        /// </summary>
        IEnumerator Cancelling()
        {
            Dictionary<string, string> request = new Dictionary<string, string>();
            request.Add("id", _hex.id.ToString());
            request.Add("hex", GetIndex().ToString());
            request.Add("token", Tokenizer.GetMd5Hash());
            string requestJSON = JsonParcer.JsonParcer.ToJson(request);
            yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_CANCEL_BUILD, requestJSON));

            try
            {
                if (!ResponseRequestClass.request.Contains("error"))
                {
                    update = false;
                    if (coroutine != null)
                    {
                        StationManager.Current.StopCoroutine(coroutine);
                    }
                    if (!upgrade) DeleteBuilding(); // Если отмениил начало строения (стройка/выкл двери)
                    else // Если отмениил обновление строения
                    {
                        buildingImage.color = new Color32(255, 255, 255, 255);
                        transform.GetComponent<Image>().color = Color.green;
                       
                        ReInit(GridBuilder.Current.GetGex(_hex.id - 1));
                    }
                    if (engineer != null)
                    {
                        engineer.DeletePointOfInterest();
                        engineer = null;
                    }
                    CloseAllInfo();
                    ContainerGenerator.Current.RebuildAllBuildings();
                    if (GridBuilder.Current.CurrentSelectedHex == this)
                        CreateButtons();
                }
            }
            catch(Exception)
            {
                
            }
            yield return null;

        }

        /// <summary>
        /// Remaining time from now to endTime, as computed by StationManager.DateToFloat.
        /// BuildingTimer treats zero or less as finished.
        /// </summary>
        private float GetNowTime()
        {
            return StationManager.DateToFloat(TimeChecker.timeNow, endTime);
        }

        /// <summary>
        /// Runs on StationManager, so `this != null` checks whether this component has been
        /// destroyed. After the countdown it hides the timer, sets confirmWait and waits each frame
        /// until Confirm clears it, and only then calls BuildDone.
        /// </summary>
        public IEnumerator BuildingTimer()
        {
            Debug.Log("StartTimer");
            nowTime = GetNowTime();
            while (nowTime > 0 && this != null)
            {
                nowTime = GetNowTime();
                if (OnTimeChanged != null)
                    OnTimeChanged(nowTime, _hex.time);
                yield return new WaitForSeconds(1);
            }
            informer.SetTimerActive(false);
            confirmWait = true;
            while (confirmWait)
            {
                yield return null;
            }
            if (this != null)
            {
                BuildDone();
            }
        }

        /// <summary>
        /// Does nothing unless the timer has finished and is waiting, so a premature tap sends no
        /// request.
        /// </summary>
        public void BuildConfirm()
        {
            if (!confirmWait) return;
            StartCoroutine(Confirm());
        }

        IEnumerator Confirm()
        {
            if (confirmWait)
            {
                Dictionary<string, string> request = new Dictionary<string, string>();
                request.Add("id", _hex.id.ToString());
                request.Add("hex", GetIndex().ToString());
                request.Add("token", Tokenizer.GetMd5Hash());


                string requestJSON = JsonParcer.JsonParcer.ToJson(request);
                yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_CONFIRM_BUILD, requestJSON));
                
                // On success, clearing confirmWait lets BuildingTimer go on to BuildDone on a
                // later frame. The sound is optional, and its failures are ignored. On error
                // confirmWait stays set, so the player can confirm again.
                if (!ResponseRequestClass.request.Contains("error"))
                {
                    confirmWait = false;
                    StartProduction();
                    GridBuilder.Current.lastHexIndex = 0;
                    try
                    {
                        SoundManager.instance.GetSoundController("StationSounds").PlayTrack("Complete", 0);
                    }
                    catch
                    {
                    }
                }
            }
        }
        public void StopProduction()
        {
        }
        /// <summary>
        /// Also serves as a reset: it stops all coroutines on this object and hides a pending
        /// collect icon. A new cycle starts only for buildings with some positive production value.
        /// </summary>
        public void StartProduction()
        {
            StopAllCoroutines();
            if (_hex != null && collectIcon != null && !confirmWait && !update)
            {
                collectIcon.SetActive(false);
                collectWait = false;
                if (_hex.prod_credits > 0 || _hex.prod_energy > 0 || _hex.prod_hard > 0 || _hex.prod_technology > 0)
                {
                    StartCoroutine(Production());
                }
            }
        }

        /// <summary>
        /// Only const cells are tracked in GridBuilder's empty-cell list; other hexes are ignored.
        /// </summary>
        public void RefreshEmptyGrid()
        {
            if (isConst)
            {
                if (IsEmpty) GridBuilder.Current.AddInEmptyGrid(this);
                else GridBuilder.Current.DeleteHexInEmptyGrid(this);
            }
        }

        public override string ToString()
        {
            return ("x:" + GetX() + " y:" + GetY() + " IsEmpty:" + IsEmpty);
        }

        //Проверка находятся ли конкретные блоки в сети соединения без промежуточных прерываний
        private bool GraphIsConnected()
        {
            List<HexHolder> grid = GridBuilder.Current.GetGrid();
            Dictionary<int, bool> visited = new Dictionary<int, bool>();
            grid.Remove(this);
            int cellesInGridAmount = GridBuilder.Current.GetNonEmptyCellsAmount();
            foreach(HexHolder u in neighbors)
            {
                if (u != null && u.IsEmpty == false)
                {
                    int dfsRes = Dfs(u, visited);
                    if (dfsRes == cellesInGridAmount)
                    {
                        grid.Add(this);
                        return true;
                    }
                    break;
                }
            }
            grid.Add(this);
            return false;
        }
        /// <summary>
        /// Depth-first count of occupied cells reachable from u, counting u as 1, with cells marked
        /// in visited by flat index. Reaching this cell marks it visited but returns 0, so the walk
        /// never passes through the lifted building. Example: chain A-this-B, starting at A, counts
        /// 1. An IndexOutOfRangeException makes that branch count 0.
        /// </summary>
        private int Dfs(HexHolder u, Dictionary<int, bool> visited)
        {
            try
            {
                int numUnvisited = 1;

                visited.Add(ShipGridCreator.XYToIndex(u.GetX(), u.GetY()), true);
                if (u == this) { return 0; }
                for (int i = 0; i < u.neighbors.Count; i++)
                {
                    if (u.neighbors[i] != null)
                    {
                        if (u.neighbors[i].IsEmpty == false && visited.ContainsKey(ShipGridCreator.XYToIndex(u.neighbors[i].GetX(), u.neighbors[i].GetY())) == false)
                        {
                            numUnvisited += Dfs(u.neighbors[i], visited);
                        }
                    }

                }
                return numUnvisited;
            }
            catch (IndexOutOfRangeException)
            {
                return 0;
            }
        }
    }
}
