/*
 * Builds and runs the station's hex grid of buildings. SetNewBuildingInList fills static lists of
 * building definitions (DB) and display records (Gex). Init then reads the server's station JSON,
 * creates cells for finished buildings and resumes constructions, each with an engineer marker.
 * One GridBuilder is kept in Current. Its HexHolder cells live in grid, and unbuilt ones also sit
 * in emptyGrid, which NewBuild draws from. Building, upgrading and instant completion each send a
 * request from a coroutine and change the cell only when the stored reply contains no "error". The
 * static lists must be filled before Init or GetBuildHex, since both look buildings up by id
 * there.
 */
namespace stationGrid
{
    using SimpleJSON;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Управление постройками
    /// </summary>
    public class GridBuilder : MonoBehaviour
    {
        /// <summary>
        /// Parent for the instantiated engineer markers; SetFocusToBuilding moves it together with
        /// the grid so markers stay aligned with their cells.
        /// </summary>
        [SerializeField]
        private Transform engineersPanel;           //панель для подставки инжинеров
        [SerializeField]
        private GameObject stationPanel;            //сама панель
        [SerializeField]
        private HexHolder gexPrefab;                //префаб станционной ячейки
        [SerializeField]
        private EngineerWeekdays engineerPrefab;        //префаб бошки инжинера
        /// <summary>
        /// Preview cell shown by NewBuild, whose coordinates and Gex BuildingDone and TryBuild read
        /// back. Init also reuses it as scratch to produce the Gex for constructions being resumed.
        /// </summary>
        [SerializeField]
        private HexHolder hexBuild;                 //пустышка
        /// <summary>
        /// Single reused drag preview; MoveHex re-initialises it from whichever cell is dragged, so
        /// only one exists at a time.
        /// </summary>
        [SerializeField]
        private HexHolder movedHex;                 //перетаскиваемая ячейка
        [SerializeField]
        private HexInfo informer;                   //информация о постройке
        [SerializeField]
        private Slider slider;
        /// <summary>
        /// Build copies these helpers into a fresh array for every new cell.
        /// </summary>
        [SerializeField]
        private BuildHelper[] buttons;              //Кнопки построек
        public Window shopWindow;               //маг. отдел верфи
        public Window prodWindow;               //производство
        public Window cyberneticWindow;         //кибернетич. центр
        public ModulePanelOpener panelOpener;   //открыватель "новых" кнопок при создании постройки
        /// <summary>
        /// This attribute applies to StartGexInfo below, so Unity can serialise the gexInfo entries
        /// in the inspector.
        /// </summary>
        [System.Serializable]

        /// <summary>
        /// структура хранящая информацию о номере гекса и его id
        /// </summary>
        public struct StartGexInfo
        {
            public int hex;         //номер гекса
            public int id;          //id постройки в таблице

            /// <summary>
            /// Функция что б задать сразу всю информацию
            /// </summary>
            /// <param name="index">номер гекса</param>
            /// <param name="id">id постройки</param>
            public void SetGexInfo(int index, int id)
            {
                // StartGexInfo is a struct, so this changes the caller's variable in place, and
                // adding it to a list stores a copy; Init relies on this to reuse one local for
                // every entry.
                this.hex = index;
                this.id = id;
            }
        }

        /// <summary>
        /// все возможные постройки
        /// </summary>
        public enum WindowType
        {
            /// <summary>
            /// build_type maps ids 1 to 23 onto the members from CommandCenter to ShieldGenerator
            /// except Engineer. The order here differs from the id order, so a member's numeric
            /// value is not a building id; for example Laboratory is 1 here but id 14.
            /// </summary>
            CommandCenter,
            Laboratory,
            Arsenal,
            CyberneticCenter,
            Medicine,
            Shipyard,
            Workroom,
            CorporationOffice,
            Hangare,
            Academy,
            ArmorPlates,
            Engineer,
            TradeTerminal,
            Bank,
            SolarBattery,
            PowerStorage,
            Polygon,
            ResearchCenter,
            HitPoint,
            LaserTurel,
            PlasmaGun,
            DronStation,
            DeadHand,
            ShieldGenerator,
            shopCurrencies,
            shopStationProgress,
            shopResources,
            shopDefendStation,
            shopInvisibleDome,
            moduleprod,
            shopDonateArt,
            shopDonateRes,
            shopDonateBP,
            shopDonateInv,
            shopDonateCrew,
            Shield,
            Turret,
            Scientist
        }
        /// <summary>
        /// Pairs of hex index and building id. Init fills it, Build and GetBuildHex read it to
        /// decide what stands on a cell, and RefreshGrid resets it.
        /// </summary>
        public List<StartGexInfo> gexInfo;    //информация о постройках  
        /// <summary>
        /// панель покупки постройки
        /// </summary>
        [SerializeField]
        private GameObject buildPanel;
        /// <summary>
        /// Recreated on every Init, and looked through by GetFreeEngineer; calling that before Init
        /// leaves this null.
        /// </summary>
        private EngineerWeekdays[] engineers;

        /// <summary>
        /// Changed only through SetType; nothing else reacts to the change.
        /// </summary>
        private WindowType type; //переменная контролирующяя тип, который мы щас исследуем
        public WindowType Type
        {
            get { return this.type; }
            set { SetType(value); }
        }
        //установщик типа
        public void SetType(WindowType t)
        {
            this.type = t;
        }

        //словарь длы согласования id постройки со строительным типом
        public static Dictionary<int, WindowType> build_type = new Dictionary<int, WindowType>()
        {
            {1, WindowType.CommandCenter},
            {2, WindowType.Shipyard},
            {3, WindowType.Arsenal},
            {4, WindowType.Workroom},
            {5, WindowType.Hangare},
            {6, WindowType.ArmorPlates},
            {7, WindowType.CyberneticCenter},
            {8, WindowType.TradeTerminal},
            {9, WindowType.Bank},
            {10, WindowType.SolarBattery},
            {11, WindowType.PowerStorage},
            {12, WindowType.ResearchCenter},
            {13, WindowType.Polygon},
            {14, WindowType.Laboratory},
            {15, WindowType.Medicine},
            {16, WindowType.Academy},
            {17, WindowType.CorporationOffice},
            {18, WindowType.LaserTurel},
            {19, WindowType.PlasmaGun},
            {20, WindowType.HitPoint},
            {21, WindowType.DeadHand},
            {22, WindowType.DronStation},
            {23, WindowType.ShieldGenerator},
        };

        /// <summary>
        /// Holds every DB passed to SetNewBuildingInList, whatever its type, while allBuildings
        /// gets a Gex only for DBType.buildings. Both lists are static, so they outlive any one
        /// GridBuilder until ClearBuildings runs.
        /// </summary>
        public static List<DB> buildings = new List<DB>();
        private static List<Gex> allBuildings = new List<Gex>();
        /// <summary>
        /// Records a definition and, for buildings, builds the Gex the cells display. Any
        /// exception, such as no match in DontDestroy.build_h leaving info null, is only logged. In
        /// that case the DB stays in buildings but no Gex reaches allBuildings.
        /// </summary>
        public static void SetNewBuildingInList(DB obj)
        {
            try
            {
                buildings.Add(obj);
                if (obj.type == DBType.buildings)
                {
                    Gex hex = new Gex();
                    // Matched on both desc_id and type, so a description with the same desc_id but
                    // another type is not picked.
                    hex.info = DontDestroy.build_h.Find(hex_info => hex_info.desc_id == obj.desc_id && hex_info.type == obj.type); ;
                    hex.id = obj.id;
                    hex.wType = obj.wType;
                    hex.nameBuilding = hex.info.name;
                    hex.sprite = hex.info.icon;
                    hex.hp = obj.build_hp;
                    // Default action label; the desc_id cases below that use the collect icon
                    // replace it with localization entry "20".
                    hex.nameIcon = DBParser.lang == "ru" ? "Войти" : "Enter";
                    // Chooses the action icon by desc_id; cases that only break leave icon unset.
                    switch (obj.desc_id)
                    {
                        case 1:
                            break;
                        case 2:
                            hex.icon = Resources.Load<Sprite>("Graphics/interface/scr_stantion/icon_production");
                            break;
                        case 3:
                            hex.icon = Resources.Load<Sprite>("Graphics/interface/scr_stantion/icon_production");
                            break;
                        case 4:
                            hex.icon = Resources.Load<Sprite>("Graphics/interface/scr_stantion/icon_production");
                            break;
                        case 5:
                            hex.icon = Resources.Load<Sprite>("Graphics/interface/scr_stantion/icon_build");
                            break;
                        case 6:
                            hex.icon = Resources.Load<Sprite>("Graphics/interface/scr_stantion/icon_production");
                            break;
                        case 7:
                            hex.icon = Resources.Load<Sprite>("Graphics/interface/scr_stantion/icon_science");
                            break;
                        case 8:
                            hex.icon = Resources.Load<Sprite>("Graphics/interface/scr_stantion/icon_collect");
                            hex.nameIcon = DontDestroy.localization["20"][DBParser.lang];
                            break;
                        case 9:
                            break;
                        case 10:
                            hex.icon = Resources.Load<Sprite>("Graphics/interface/scr_stantion/icon_collect");
                            hex.nameIcon = DontDestroy.localization["20"][DBParser.lang];
                            break;
                        case 11:
                            break;
                        case 12:
                            hex.icon = Resources.Load<Sprite>("Graphics/interface/scr_stantion/icon_collect");
                            hex.nameIcon = DontDestroy.localization["20"][DBParser.lang];
                            break;
                        case 13:
                            break;
                        case 14:
                            hex.icon = Resources.Load<Sprite>("Graphics/interface/scr_stantion/icon_science");
                            break;
                        case 15:
                            hex.icon = Resources.Load<Sprite>("Graphics/interface/scr_stantion/icon_synthesis");
                            break;
                        case 16:
                            hex.icon = Resources.Load<Sprite>("Graphics/interface/scr_stantion/icon_training");
                            break;
                        case 17:
                            hex.icon = Resources.Load<Sprite>("Graphics/interface/scr_stantion/icon_accelerate");
                            break;
                        case 18:
                            break;
                        case 19:
                            break;
                        case 20:
                            break;
                        case 21:
                            break;
                        case 22:
                            break;
                        case 23:
                            break;
                    }
                    hex.lvl = obj.lvl;
                    hex.price_credits = obj.price_credits;
                    hex.price_energy = obj.price_energy;
                    hex.price_technology = obj.price_technology;
                    hex.price_hard = obj.price_hard_credits;
                    hex.prod_credits = obj.prod_credits;
                    hex.prod_energy = obj.prod_energy;
                    hex.prod_technology = obj.prod_technology;
                    hex.prod_hard = obj.prod_hard_credits;
                    hex.stor_credits = obj.store_credits;
                    hex.stor_energy = obj.store_energy;
                    hex.stor_technology = obj.store_technology;
                    hex.stor_hard = obj.store_hard_credits;
                    hex.time = obj.build_time;
                    // The next level's time is found only if that DB was added earlier. Example:
                    // if Shipyard level 2 arrives before level 1, level 1 gets level 2's
                    // build_time. If level 1 arrives first, it falls back to its own build_time.
                    DB d = buildings.Find(b => b.wType == hex.wType && b.lvl == hex.lvl + 1);
                    if (d != null)
                    {
                        hex.updateBuildTime = d.build_time;
                        d = null;
                    }
                    else
                    {
                        hex.updateBuildTime = obj.build_time;
                    }
                    // Command center level the definition requires, stored for the cell's own
                    // checks.
                    hex.buildingsAmountDependingComandCenterLevel = obj.station_req;
                    allBuildings.Add(hex);
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        }

        /// <summary>
        /// Returns the shared static list itself, so changes by callers affect every user of it.
        /// </summary>
        public List<Gex> GetAllBuildings()
        {
            return allBuildings;
        }

        public List<DB> GetBuildingsList()
        {
            return buildings;
        }

        /// <summary>
        /// Empties both static lists so a fresh set of definitions can be loaded.
        /// </summary>
        public static void ClearBuildings()
        {
            allBuildings.Clear();
            buildings.Clear();
        }

        /// <summary>
        /// Returns null when no Gex has this id.
        /// </summary>
        public Gex GetGex(int id)
        {
            return allBuildings.Find(build => build.id == id);
        }

        /// <summary>
        /// Получить данные о постройке
        /// </summary>
        /// <param name="hexId">id шестиугольника</param>
        public StartGexInfo GetBuildHex(int hexId)
        {
            // Returns the first entry on this hex whose id still has a Gex in allBuildings;
            // entries whose id is unknown are passed over.
            for(int i = 0; i < gexInfo.Count; i++)
            {
                if(gexInfo[i].hex == hexId && allBuildings.Find(build => build.id == gexInfo[i].id)!= null)
                {
                    return gexInfo[i];
                }
            }
            // With no match the result is hex 0 and id 0.
            StartGexInfo empty = new StartGexInfo();
            empty.SetGexInfo(0, 0);
            return empty;
        }

        /// <summary>
        /// Gives the name of the first Gex of this type, or localization entry "304" when none is
        /// loaded.
        /// </summary>
        public string GetBuildingName(WindowType wType)
        {
            foreach (Gex gex in allBuildings)
            {
                if (gex.wType == wType)
                    return gex.nameBuilding;
            }

            return DontDestroy.localization["304"][DBParser.lang];
        }

        /// <summary>
        /// Destroy on the previous instance removes that GridBuilder component rather than its
        /// GameObject; this instance then takes over Current.
        /// </summary>
        private void Awake()
        {
            if (Current != null)
            {
                Destroy(Current);
            }
            Current = this;
        }

        public GridZoomSwipe gridZoom;
        public static GridBuilder Current;  //экземпляр сей, ибо Singleton - есть зло

        /// <summary>
        /// Selected cell; the setter below moves the timer subscription along with the selection.
        /// </summary>
        private HexHolder currentSelectedHex; //текущий выбранный гекс о_О
        private bool _isBoosted;
        public HexHolder CurrentSelectedHex
        {
            get { return currentSelectedHex; }
            set
            {
                // Unsubscribing the old cell before subscribing the new one means only the
                // selected cell drives the informer's timer. Setting the same cell again does not
                // subscribe it twice.
                if (currentSelectedHex != null)
                {
                    currentSelectedHex.OnTimeChanged -= HexTimeChanged;
                }
                if (value != null)
                {
                    value.OnTimeChanged += HexTimeChanged;
                }
                currentSelectedHex = value;
            }
        }

        public RectTransform ships;
        /// <summary>
        /// Every cell instantiated by Build; emptyGrid holds those that were empty when added.
        /// </summary>
        private List<HexHolder> grid = new List<HexHolder>();
        private List<HexHolder> emptyGrid = new List<HexHolder>();
        /// <summary>
        /// Set by TryBuild to the hex index of the last build request.
        /// </summary>
        public int lastHexIndex;

        public void Init()
        {
            // Stretches the ships panel to the screen; OpenGrid shrinks it back to zero.
            ships.sizeDelta = new Vector2(Screen.width, Screen.height);
            List<int> onBuild = new List<int>();
            JSONNode node = JSON.Parse(ResponseRequestClass.station);
            // Destroys markers from an earlier Init so repeated calls do not stack them up.
            if (engineers != null)
            {
                for (int i = engineers.Length - 1; i >= 0; i--)
                {
                    Destroy(engineers[i].gameObject);
                }
            }
                // One marker per engineer resource plus one per construction in progress. Example:
                // resources[4] = 2 and one on_build entry gives 3 markers.
                engineers = new EngineerWeekdays[Globals.resources[4] + node["on_build"].Count];
            for (int i = 0; i < engineers.Length; i++)
            {
                engineers[i] = Instantiate(engineerPrefab, engineersPanel, false);
            }
            StartGexInfo startGex = new StartGexInfo();
            gexInfo.Clear();

            // Finished buildings are recorded first, because Build reads gexInfo to fill each
            // cell.
            for (int i = 0; i < node["buildings_id"].Count; i++)
            {
                int id = node["buildings_id"][i]["id"].AsInt;
                int hexIndex = node["buildings_id"][i]["hex"].AsInt;
                startGex.SetGexInfo(hexIndex, id);
                gexInfo.Add(startGex);
            }

            // Build returns the existing cell when one is already at those coordinates, so
            // duplicates are not created.
            foreach (var g in gexInfo)
            {
                Build(ShipGridCreator.IndexToXY(g.hex)[0], ShipGridCreator.IndexToXY(g.hex)[1]);
                panelOpener.UpdateButtons(buildings.Find(x => x.id == g.id).wType);
            }

            // A construction is placed only if FindHex finds a cell at its coordinates. Otherwise
            // targetHex is null, the next call throws, and the entry's index is queued in onBuild
            // for the retry loop.
            for (int i = 0; i < node["on_build"].Count; i++)
            {
                int id = node["on_build"][i]["id"].AsInt;
                int hexIndex = node["on_build"][i]["hex"].AsInt;
                DateTime time = DateTime.Parse(node["on_build"][i]["date"]);
                Debug.Log(id + " " + hexIndex);
                startGex.SetGexInfo(hexIndex, id);
                gexInfo.Add(startGex);
                GetFreeEngineer();
                try
                {
                    int[] xy = ShipGridCreator.IndexToXY(startGex.hex);
                    targetHex = FindHex(xy[0], xy[1]);
                    // hexBuild turns the Gex into the data that ReInit copies onto the real cell.
                    hexBuild.Init(targetHex.GetX(), targetHex.GetY(), allBuildings.Find(hx => hx.id == startGex.id));
                    Debug.Log(hexBuild.GetGex.wType.ToString());
                    targetHex.ReInit(hexBuild.GetGex, true);
                    targetHex.engineer = GetFreeEngineer();
                    // Resumes the timer from the server's date rather than starting a new build.
                    targetHex.ContinueBuild(time);
                }
                catch
                {
                    onBuild.Add(i);
                }
            }

            // retried while a pass places one (a placed building makes its neighbours' cells)
            int left = -1;
            // left starts at -1 so the first pass always runs. Example: 3 pending and one placed
            // gives left 3 and count 2, so the loop continues. A later pass that places none
            // leaves count equal to left, and the loop stops.
            while (onBuild.Count > 0 && onBuild.Count != left)
            {
                left = onBuild.Count;
                for (int i = 0; i < onBuild.Count; i++)
                {
                    int id = node["on_build"][onBuild[i]]["id"].AsInt;
                    int hexIndex = node["on_build"][onBuild[i]]["hex"].AsInt;
                    DateTime time = DateTime.Parse(node["on_build"][onBuild[i]]["date"]);
                    Debug.Log(id + " " + hexIndex);
                    startGex.SetGexInfo(hexIndex, id);
                    // The first loop already added this entry, and struct equality compares by
                    // value, so the check keeps gexInfo free of duplicates.
                    if (!gexInfo.Contains(startGex))
                        gexInfo.Add(startGex);
                    GetFreeEngineer();
                    try
                    {
                        int[] xy = ShipGridCreator.IndexToXY(startGex.hex);
                        targetHex = FindHex(xy[0], xy[1]);
                        hexBuild.Init(targetHex.GetX(), targetHex.GetY(), allBuildings.Find(hx => hx.id == startGex.id));
                        Debug.Log(hexBuild.GetGex.wType.ToString());
                        targetHex.ReInit(hexBuild.GetGex, true);
                        targetHex.engineer = GetFreeEngineer();
                        targetHex.ContinueBuild(time);
                        // Removing while i still advances means the entry that shifts into slot i
                        // waits for the next pass of the while loop.
                        onBuild.Remove(onBuild[i]);
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cell already at (x, y) if there is one. Otherwise it instantiates a cell,
        /// wires the windows, fills it from gexInfo when an entry points at these coordinates, and
        /// leaves it empty otherwise.
        /// </summary>
        public HexHolder Build(int x, int y)
        {
            foreach (var hex in grid)
            {
                if (hex != null && hex.GetX() == x && hex.GetY() == y)
                {
                    return hex;
                }
            }

            HexHolder current = Instantiate(gexPrefab, transform, false);
            current.targetWindow = shopWindow;
            current.prodWindow = prodWindow;
            current.cyberneticWindow = cyberneticWindow;
            grid.Add(current);
            int xCoordinate, yCoordinate;
            // If several entries share these coordinates, each later Init runs over the earlier
            // one.
            foreach (var g in gexInfo)
            {
                xCoordinate = ShipGridCreator.IndexToXY(g.hex)[0];
                yCoordinate = ShipGridCreator.IndexToXY(g.hex)[1]; 
                if (x == xCoordinate && y == yCoordinate)
                {
                    current.Init(x, y,allBuildings.Find(building => building.id == g.id));
                }
            }
            // Empty cells join emptyGrid so NewBuild and the highlight methods can reach them;
            // built cells link to their neighbours instead.
            if (current.IsEmpty)
            {
                current.Init(x, y);
                AddInEmptyGrid(current);
            }
            else
            {
                current.SetFriends();
            }
            current.informer = informer;

            // Each cell gets its own array holding the same helper objects.
            current.buttons = new BuildHelper[buttons.Length];
            for (int i = 0; i < buttons.Length; i++)
            {
                current.buttons[i] = buttons[i];
            }

            return current;
        }

        /// <summary>
        /// Linear search over grid; returns null when no cell has these coordinates.
        /// </summary>
        public HexHolder FindHex(int x, int y)
        {
            foreach (var hex in grid)
            {
                if (hex != null && hex.GetX() == x && hex.GetY() == y)
                {
                    return hex;
                }
            }
            return null;
        }

        /// <summary>
        /// Shared by NewBuild, TryBuild and Init, so each of them overwrites what the others left.
        /// </summary>
        private HexHolder targetHex;      //новый гекс, что типо близко к выбранному

        /// <summary>
        /// Targets the selected cell if it is empty, otherwise a random cell from emptyGrid; with
        /// emptyGrid empty the indexer throws.
        /// </summary>
        public void NewBuild(WindowType constructionType)
        {
            if (currentSelectedHex == null || !currentSelectedHex.IsEmpty)
            {
                targetHex = emptyGrid[UnityEngine.Random.Range(0, emptyGrid.Count)];
            }
            else
            {
                targetHex = currentSelectedHex;
            }
            SetFocusToBuilding(targetHex);
            if (currentSelectedHex != null)
            {
                currentSelectedHex.CloseAllInfo();
            }
            buildPanel.SetActive(true);
            hexBuild.gameObject.SetActive(true);
            hexBuild.transform.localScale = transform.localScale;

            // The last level-1 Gex of the type is shown; if none exists, hexBuild keeps whatever
            // data it had.
            foreach (var g in allBuildings)
            {
                if (g.wType == constructionType && g.lvl == 1)
                {
                    hexBuild.Init(targetHex.GetX(), targetHex.GetY(), g);
                }
            }
            // Scales the preview's position by the grid's x scale and adds the grid's offset, so
            // it sits over the target cell of the zoomed and panned grid.
            hexBuild.transform.localPosition *= transform.localScale.x;
            hexBuild.transform.localPosition += transform.localPosition;
            // Zoom and swipe stay off while placing; BuildingCancel or a successful TryBuild turns
            // them back on.
            transform.GetComponent<GridZoomSwipe>().enabled = false;
            IlluminationGrid();
        }

        public void SetFocusToBuilding(HexHolder hex)
        {
            // Resets the grid to the origin first, so the cell's world position is measured from a
            // centred grid. The grid is then shifted by its negation, bringing the cell to the
            // origin with the engineer panel following.
            RectTransform hexTransf = hex.GetComponent<RectTransform>();
            RectTransform me = GetComponent<RectTransform>();
            me.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            engineersPanel.GetComponent<RectTransform>().SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            me.SetPositionAndRotation(-hexTransf.position, Quaternion.identity);
            engineersPanel.GetComponent<RectTransform>().SetPositionAndRotation(me.position, Quaternion.identity);
        }

        public void BuildingCancel()
        {
            hexBuild.gameObject.SetActive(false);
            buildPanel.SetActive(false);
            transform.GetComponent<GridZoomSwipe>().enabled = true;
            DeIlluminationGrid();
        }

        public void BuildingDone()
        {
            // Sends the preview's hex index and building id; the result is handled in TryBuild.
            StartCoroutine(TryBuild(hexBuild.GetIndex(), hexBuild.GetGex.id));
        }

        /// <summary>
        /// Requests a normal build ("hard" false) and waits for the reply. Success means the stored
        /// reply text contains no "error" anywhere. On failure the preview and build panel stay
        /// open; exceptions are swallowed.
        /// </summary>
        private IEnumerator TryBuild(int index, int id)
        {
            Dictionary<string, string> request = new Dictionary<string, string>
        {
            { "hard", "false" },
            { "id", id.ToString() },
            { "hex", index.ToString() },
            { "token", Tokenizer.GetMd5Hash()}
        };
            lastHexIndex = index;
            string message = JsonParcer.JsonParcer.ToJson(request);
            yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_BUILD, message));
            try
            {
                if (!ResponseRequestClass.request.Contains("error"))
                {
                    transform.GetComponent<GridZoomSwipe>().enabled = true;
                    // Finds the empty cell under the preview; if none matches, targetHex keeps the
                    // cell NewBuild chose.
                    foreach (HexHolder hex in emptyGrid)
                    {
                        if (hex.GetX() == hexBuild.GetX() && hex.GetY() == hexBuild.GetY())
                        {
                            targetHex = hex;
                        }
                    }
                    targetHex.ReInit(hexBuild.GetGex, true);
                    targetHex.engineer = GetFreeEngineer();
                    // The preview is hidden only after the real cell has started building, so the
                    // two are not both left showing the building.
                    targetHex.BuildStart(false);
                    hexBuild.gameObject.SetActive(false);
                    buildPanel.SetActive(false);
                    ContainerGenerator.Current.RebuildAllBuildings();
                    DeIlluminationGrid();
                    try
                    {
                        SoundManager.instance.GetSoundController("StationSounds").PlayTrack("Build", 0);
                    }
                    catch
                    {
                    }

                }
            }
            catch (Exception)
            {
            }
            yield return null;
        }

        public void FastBuild()
        {
            // QuickBuild sets this flag before any check, so a second tap while a request runs
            // returns at once.
            if (currentSelectedHex._isBoosted)
                return;
            StartCoroutine(QuickBuild());
        }

        public IEnumerator QuickBuild()
        {
            currentSelectedHex._isBoosted = true;
            // Cost in resources[3] is the next build time in 900-second steps, rounded up.
            // Example: 2000 s gives ceil(2.22) = 3. If there is too little, no request is sent,
            // and _isBoosted stays set.
            if (Globals.resources[3] >= Mathf.CeilToInt(currentSelectedHex.GetGex.updateBuildTime / 900f))
            {
                Dictionary<string, string> request = new Dictionary<string, string>
        {
            { "id", currentSelectedHex.GetGex.id.ToString() },
            { "hex", currentSelectedHex.GetIndex().ToString() },
            { "token", Tokenizer.GetMd5Hash()}
        };
                string message = JsonParcer.JsonParcer.ToJson(request);
                yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_FAST_BUILD, message));
                try
                {
                    if (!ResponseRequestClass.request.Contains("error"))
                    {
                        currentSelectedHex.BuildDone();
                        // The local balance drops by the cell's GetHardPrice after the server
                        // accepts, not by the amount checked above.
                        Globals.resources[3] -= currentSelectedHex.GetHardPrice;
                        try
                        {
                            SoundManager.instance.GetSoundController("StationSounds").PlayTrack("Complete", 0);
                        }
                        catch
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are shown as a stack trace in the station's debug text.
                    StationManager.Current.debug.text = ex.StackTrace.ToString();
                }
                yield return null;
            }
            yield return null;
        }

        /// <summary>
        /// кнопка отмены постройки
        /// </summary>
        public void CancelBuild()
        {
            currentSelectedHex.CancelBuild();
        }

        /// <summary>
        /// The upgrade is requested by sending id + 1 as the building id. On success the cell gets
        /// a free engineer and BuildStart(true); the price is only logged.
        /// </summary>
        private IEnumerator TryUpdate(int index, int id)
        {
            Dictionary<string, string> request = new Dictionary<string, string>
        {
            { "hard", "false" },
            { "id", (id+1).ToString() },
            { "hex", index.ToString() },
            { "token", Tokenizer.GetMd5Hash()}
        };
            string message = JsonParcer.JsonParcer.ToJson(request);
            yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_BUILD, message));
            try
            {
                Debug.Log(JSON.Parse(ResponseRequestClass.request)["status"].Value);
                if (!ResponseRequestClass.request.Contains("error"))
                {
                    try
                    {
                        SoundManager.instance.GetSoundController("StationSounds").PlayTrack("Build", 0);
                    }
                    catch
                    {
                    }
                    int price = currentSelectedHex.GetPrice;
                    Debug.Log(price);
                    currentSelectedHex.engineer = GetFreeEngineer();
                    currentSelectedHex.BuildStart(true);
                }
            }
            catch (Exception ex)
            {
                StationManager.Current.debug.text = ex.StackTrace.ToString();
                Debug.Log(ex);
            }
            yield return null;
        }


        /// <summary>
        /// Acts on the selected cell, so one must be selected before the upgrade button is used.
        /// </summary>
        public void UpdateBuilding()
        {
            StartCoroutine(TryUpdate(currentSelectedHex.GetIndex(), currentSelectedHex.GetGex.id));
        }

        /// <summary>
        /// Returns the first marker that is not busy, or null when all are busy.
        /// </summary>
        private EngineerWeekdays GetFreeEngineer()
        {
            foreach (EngineerWeekdays engineer in engineers)
            {
                if (!engineer.isBusy)
                {
                    return engineer;
                }
            }
            return null;
        }

        /// <summary>
        /// Copies the dragged cell's coordinates and Gex onto the shared preview, sized and offset
        /// like the grid.
        /// </summary>
        public HexHolder MoveHex(HexHolder hex)
        {
            movedHex.gameObject.SetActive(true);
            movedHex.transform.localScale = transform.localScale;
            movedHex.Init(hex.GetX(), hex.GetY(), hex.GetGex);
            movedHex.transform.localPosition += transform.localPosition;
            return movedHex;
        }

        //удаляет занятый гекс из списка пустых гексов
        public void DeleteHexInEmptyGrid(HexHolder hex)
        {
            // Removes a cell only once it is no longer empty, so a cell that is still free stays
            // available to NewBuild.
            if (emptyGrid.Contains(hex) && !hex.IsEmpty)
            {
                emptyGrid.Remove(hex);
            }
        }

        public int GetHexAmount()
        {
            return grid.Count;
        }

        public int GetNonEmptyCellsAmount()
        {
            // Example: 12 cells with 5 empty gives 7.
            return GetHexAmount() - emptyGrid.Count;
        }

        public List<HexHolder> GetGrid()
        {
            return grid;
        }

        public Vector2 GetHexSize()
        {
            return gexPrefab.GetComponent<RectTransform>().sizeDelta;
        }

        public void AddInEmptyGrid(HexHolder hex)
        {
            // Adds only empty cells, and each at most once.
            if (!emptyGrid.Contains(hex) && hex.IsEmpty)
            {
                emptyGrid.Add(hex);
            }
        }

        public void RefreshGrid()
        {
            // Clears gexInfo and removes every empty cell. Going backwards lets each be destroyed
            // and dropped from grid by index. The remaining built cells then re-link their
            // neighbours.
            gexInfo = new List<StartGexInfo>();
            for (int i = emptyGrid.Count - 1; i >= 0; i--)
            {
                Destroy(emptyGrid[i].gameObject);
                grid.Remove(emptyGrid[i]);
            }
            emptyGrid = new List<HexHolder>();
            for (int i = 0; i < grid.Count; i++)
            {
                grid[i].SetFriends();
            }
        }

        /// <summary>
        /// Re-creates the selected cell's buttons, turns zoom back on at the default position, and
        /// switches the UI state to the station grid.
        /// </summary>
        public void OpenGrid()
        {
            if (currentSelectedHex != null)
            {
                currentSelectedHex.CreateButtons();
            }

            GetComponent<GridZoomSwipe>().enabled = true;
            gridZoom.SetDefaultPosition();
            stationPanel.GetComponent<ButtonsCloser>().OpenStation();
            GridStateInfo.SetState(GridStateInfo.GridState.StationGrid);
            ships.sizeDelta = new Vector2(0, 0);
        }

        public void CloseGrid()
        {
            stationPanel.GetComponent<ButtonsCloser>().CloseStation();
        }

        /// <summary>
        /// Full-alpha cyan marks a free cell as a target; DeIlluminationGrid restores the normal
        /// alpha of 150.
        /// </summary>
        public void IlluminationGrid()
        {
            foreach (HexHolder hex in emptyGrid)
            {
                hex.GetComponent<Image>().color = Color.cyan;
            }
        }

        /// <summary>
        /// Highlights every free cell, then dims each empty neighbour of the given cell that
        /// touches at most one building. Empty neighbours touching two or more buildings stay
        /// bright.
        /// </summary>
        public void IlluminationGrid(HexHolder cell)
        {
            IlluminationGrid();
            foreach (var hex in cell.neighbors)
            {
                if (hex != null && hex.IsEmpty)
                {
                    // Neighbour lists are filled lazily here when a cell has none yet.
                    if (hex.neighbors.Count == 0)
                    {
                        hex.FindFriends();
                    }
                    int notEmpty = 0;
                    for (int i = 0; i < hex.neighbors.Count; i++)
                    {
                        if (hex.neighbors[i] != null && !hex.neighbors[i].IsEmpty)
                        {
                            notEmpty++;
                        }
                    }
                    if (notEmpty <= 1)
                    {
                        hex.GetComponent<Image>().color = new Color32(0, 255, 255, 150);
                    }
                }
            }
        }

        /// <summary>
        /// Highlights only the given cells; cells brightened earlier keep their colour.
        /// </summary>
        public void IlluminationGrid(List<HexHolder> cells)
        {
            foreach (HexHolder hex in cells)
            {
                hex.GetComponent<Image>().color = Color.cyan;
            }
        }

        public void DeIlluminationGrid()
        {
            foreach (HexHolder hex in emptyGrid)
            {
                hex.GetComponent<Image>().color = new Color32(0, 255, 255, 150);
            }
        }

        public void HexTimeChanged(float nowTime, float totalTime)
        {
            informer.SetTime(nowTime, totalTime);
        }

        /// <summary>
        /// Returns one more than the highest level of this type on the grid. Example: levels 2 and
        /// 3 give 4; with none the result is 0.
        /// </summary>
        public int GetMaxBuildingTypeLevel(WindowType type)
        {
            int lvl = -1;
            foreach (var hex in grid)
            {
                if (!hex.IsEmpty && hex.GetHexType == type) 
                    if(lvl < hex.buildingLevel)
                        lvl = hex.buildingLevel;
            }
            lvl += 1;
            return lvl;
        }

        public int GetComandCenterLvl()
        {
            return ResponseRequestClass.command_center_level;
        }

        /// <summary>
        /// Button label and icon path per building type.
        /// </summary>
        public static Dictionary<WindowType, string[]> build_buttons = new Dictionary<WindowType, string[]>()
        {
            { WindowType.Laboratory, new string[]{ "Наука", "Graphics/interface/scr_stantion/icon_science" } },
            { WindowType.Medicine, new string[]{ "Синтез", "Graphics/interface/scr_stantion/icon_synthesis" } },
            { WindowType.Academy, new string[]{ "Повышене квалификации", "Graphics/interface/scr_stantion/icon_training" } },
            { WindowType.Arsenal, new string[]{ "Производство", "Graphics/interface/scr_stantion/icon_production" } },
            { WindowType.Hangare, new string[]{ "Ангар", "Graphics/interface/scr_stantion/icon_build" } }
        };

        /// <summary>
        /// Among definitions of this type that the current command center level unlocks, takes
        /// max_count of the highest level. With none the indexer throws and the catch returns 1.
        /// </summary>
        public int GetAmountOfBuildingsType(WindowType type)
        {
            List<DB> levels = StationManager.objects.FindAll(o => o.wType == type && o.station_req <= ResponseRequestClass.command_center_level).OrderBy(o=>o.lvl).ToList();
            try
            {
                return levels[levels.Count - 1].max_count;
            }
            catch
            {
                return 1;
            }

        }
        //количество созданных построек, и максимально возможное 
        public int[] GetBuildingAmounts(WindowType type)
        {
            // result[0] is the count already built. result[1] is max_count for the definition
            // whose station_req equals the command center level exactly. When none matches, Find
            // returns null, and the catch falls back to the last definition in list order. If no
            // Gex of the type is loaded, result[1] stays 0.
            int[] result = new int[2];
            result[0] = ResponseRequestClass.buildings.FindAll(o => o.type == type).Count;
            Gex gex = allBuildings.Find(building => building.wType == type);
            if(gex != null)
            {
                List<DB> levels = StationManager.objects.FindAll(obj => obj.wType == type && obj.type == DBType.buildings);
                try
                {
                    result[1] = levels.Find(obj => obj.station_req == ResponseRequestClass.command_center_level).max_count;
                }
                catch
                {
                    result[1] = levels[levels.Count - 1].max_count;
                }
            }
            return result;
        }

        public bool CanWeBuild(WindowType type)
        {
            // Example: 2 built with a limit of 3 gives true; a third building makes it false.
            return ResponseRequestClass.buildings.FindAll(o => o.type == type).Count < GetAmountOfBuildingsType(type);
        }

        public bool IsThereSuchABuilding(WindowType type)
        {
            // Empty cells are skipped, so only cells actually holding the type count.
            foreach (var hex in grid)
            {
                if(hex.IsEmpty != true && hex.GetHexType == type)
                {
                    return true;
                }
            }
            return false;
        }

        public HexHolder FindHex(WindowType type)
        {
            // Returns the first cell whose type matches, without checking IsEmpty the way
            // IsThereSuchABuilding does; null when none matches.
            return grid.Find(hx => hx.GetHexType == type);
        }
    }
}
