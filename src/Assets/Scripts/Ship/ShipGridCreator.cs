/*
 * Runs the hangar's ship editor. It keeps one list of ships that holds both free hulls from the
 * inventory and ships assembled on the server, lays out a hexagonal module grid for the selected
 * hull, and sends assembly, reassembly and template requests. Start and GetInventory pull
 * inventory hulls and the server ship list into ships and the hangar holders. OpenShip rolls back
 * unsaved edits before it loads another ship, and OpenTemplate lays a saved layout over a hull.
 * SaveShip checks hangar counts, then AssemblyShip checks the grid's makeup, posts it, clears the
 * grid and reloads the list. Hex positions use a spiral numbering around index 0, which IndexToXY
 * and XYToIndex convert to axial coordinates, and the editing methods share grid, nowShip and
 * platePanelPrefab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using stationGrid;

public class ShipGridCreator : AutoSingletonBehaviour<ShipGridCreator>
{
    /// <summary>
    /// Fetched from this same GameObject in Start and told through SomethingHasChanged whenever the
    /// grid, the plate or the ship list changes.
    /// </summary>
    HangareShip hangareShip;

    [SerializeField]
    ModulePanelOpener modulePanel;
    /// <summary>
    /// Shows the opened hull's icon; Start and OnEnable give it zero alpha, so it is invisible
    /// until a hull is loaded.
    /// </summary>
    [SerializeField] Image shipImage;
    // Sets GameObject for Hexes
    [SerializeField] GameObject hexPrefab;
    // Sets GameObject for Plates
    [SerializeField] PlateInfo platePanelPrefab;
   
    
    /// <summary>
    /// The plate slot that the grid code reads and writes through GetContainer, IsEmpty, Init and
    /// NowIsEmpty; PlateOnShip can swap the instance, so GetPlate returns whichever panel is
    /// current at the time.
    /// </summary>
    public PlateInfo GetPlate { get { return platePanelPrefab; } }
    /// <summary>
    /// Hexes of the open hull, rebuilt by CreateShipGrid; null means no hull is open, which
    /// CheckAssembleButton reports as a missing hull and AssemblyShip and OnDisable set back after
    /// tearing the grid down.
    /// </summary>
    List<ShipHex> grid;
    public List<ShipHex> GetGrid { get { return grid; } }
    [SerializeField] InputField shipName;
    /// <summary>
    /// Reads the input field's live text, so it includes edits the user has not saved.
    /// </summary>
    public string GetShipName { get { return shipName.text; } }
    /// <summary>
    /// Copy of the ships entry now on the grid; since ship is a struct, edits to nowShip never
    /// reach the list, and RollbackOfChanges and CheckAssembleButton compare the grid against this
    /// saved state.
    /// </summary>
    ship nowShip;
    public ship GetOpenShip { get { return nowShip; } }
    /// <summary>
    /// Last template opened; Start sets its id to -1 before any template is chosen.
    /// </summary>
    templateStruct nowTemplate;

    /// <summary>
    /// ContainerGenerator.Current captured in Start; hangar module counts, holders and container
    /// lookups all go through it.
    /// </summary>
    ContainerGenerator contManager;
    [SerializeField] GameObject dropZone;
    /// <summary>
    /// corpContent holds the holders of free hulls and shipContent those of assembled ships; the
    /// highlight and id-matching loops read ModuleContainerHolder and DragAndDropModule from every
    /// child transform through GetComponent.
    /// </summary>
    [SerializeField] GameObject corpContent, shipContent;
    [SerializeField]
    Scrollbar corpBar, shipBar;

    #region Buttons
    /// <summary>
    /// The code invokes these buttons' onClick handlers to switch tabs: modules when a free hull
    /// opens, ships after an assembly, and hulls and info when the window is disabled.
    /// </summary>
    [Header("Buttons")]
    [SerializeField] GameObject corpBtn;
    [SerializeField] GameObject shipBtn, moduleBtn, plateBtn, infoBtn;
    #endregion
    /// <summary>
    /// Holds free hulls (isEmpty true) and server ships (isEmpty false) together; ids of the two
    /// kinds can coincide, so nearly every lookup pairs id with isEmpty.
    /// </summary>
    public List<ship> ships;
    /// <summary>
    /// Hull definitions rebuilt by GetCorps; matched by descID to get the mure and additional hexes
    /// that shape the grid.
    /// </summary>
    public List<ShipBody> corps;

    #region Templates
    /// <summary>
    /// templatePrefab is cloned once per template that LoadTemplates adds; newTemplate is the fixed
    /// entry that NewTemplate numbers and renames.
    /// </summary>
    [SerializeField] GameObject templatesContent;
    [SerializeField] Template templatePrefab, newTemplate;
    /// <summary>
    /// Template records loaded from the server; LoadTemplates only appends entries whose id is not
    /// already present.
    /// </summary>
    public List<templateStruct> templates;
    #endregion

    public void ActivateDropZone()
    {
        dropZone.SetActive(true);
    }

    public GameObject GetShipContent()
    {
        return shipContent;
    }

    public void DeactivateDropZone()
    {
        dropZone.SetActive(false);
    }

    /// <summary>
    /// Unity calls OnEnable before Start on the first activation, so OnEnable skips loading until
    /// Start has done the first load and set this to true; later activations then reload.
    /// </summary>
    bool first;
    int _buildCount;

    #region Public Func

    /// <summary>
    /// AssemblyShip increments the backing field after each reassembly request and after each
    /// assembly the server accepts.
    /// </summary>
    public int buildCount
    {
        get
        {
            return _buildCount;
        }

        set
        {
            _buildCount = value;
        }
    }

    #region Grid
    /// <summary>
    /// Editor context-menu action: only the first occupied hex whose module desc_id is 49 is
    /// re-initialised with its own container and hp 150; the break stops after that match.
    /// </summary>
    [ContextMenu("SetPlasmaGunHp")]
    public void SetPlasmaGunHp()
    {
        foreach (ShipHex sh in grid)
        {
            if (!sh.isEmpty && sh.container.info.desc_id == 49)
            {
                sh.Init(sh.container, 150);
                break;
            }
        }
    }

    // Creates grid depends on number of Mure
    void CreateShipGrid(int mure, List<int> additionalHexes)
    {
        // Builds the grid in three steps: it tears down the old hexes and empties the plate slot,
        // collects the spiral indices the hull uses, then instantiates one hexPrefab per index.
        // The old hex objects are destroyed from the back and grid is replaced with a fresh list,
        // so any modules on them have to be returned to the hangar first, as RollbackOfChanges
        // does before OpenShip calls this.
        platePanelPrefab.SetActiveField(true);
        if (grid != null)
            for (int i = grid.Count - 1; i >= 0; i--)
            {
                Destroy(grid[i].gameObject);
            }
        if (platePanelPrefab != null)
        {
            platePanelPrefab.NowIsEmpty();
        }
        grid = new List<ShipHex>();

        // Sized for the seven base hexes plus one slot per additional hex; the mure 2 branch
        // reallocates it with 19 base slots.
        int[] indexes;
        if (additionalHexes != null)
            indexes = new int[7 + additionalHexes.Count]; // Array with hexes indexes
        else
            indexes = new int[7];
        // 0 is start of grid
        // Set indexes to main array depends of mure
        if (mure == 1)
        {
            // Mure 1 uses the centre and the first ring, spiral indices 0 to 6.
            for (int i = 0; i < 7; i++)
            {
                indexes[i] = i;
            }
        }
        else if (mure == 2)
        {
            if (additionalHexes != null)
                indexes = new int[19 + additionalHexes.Count];
            else
                indexes = new int[19];
            // Mure 2 adds the second ring, which runs from index 7 to 18, for 19 hexes.
            for (int i = 0; i < 19; i++)
            {
                indexes[i] = i;
            }
        }

        // Set indexes to main array from additional hexes


        if (additionalHexes != null)
        {
            // Additional hexes fill the array from the end backwards: with mure 1 and additional
            // [20, 21] the array has 9 slots, indexes[8] = 20 and indexes[7] = 21, and slots 0–6
            // keep the base indices.
            for (int i = 0; i < additionalHexes.Count; i++)
            {
                indexes[indexes.Length - 1 - i] = additionalHexes[i];
            }
        }




        for (int i = 0; i < indexes.Length; i++)
        {
            // Spiral index to axial (q, r); for example index 2 gives (1, -1) and index 7 gives
            // (2, 0).
            int[] coords = IndexToXY(indexes[i]);
          
            GameObject new_hex = Instantiate(hexPrefab, transform, false);
            float width = new_hex.GetComponent<RectTransform>().rect.width;
            float height = new_hex.GetComponent<RectTransform>().rect.height;

            // Pointy-top axial layout: each q step moves one full width, each r step moves half a
            // width sideways and 1.5 half-heights up. With a 100×116 prefab, index 2 at (1, -1)
            // lands at x = (1 − 0.5) × 100 = 50 and y = −1 × 58 × 1.5 = −87.
            float R = height / 2;
            float r = width / 2;
            float x = (coords[0] + coords[1] * 0.5f) * (r * 2);
            float y = coords[1] * R * 1.5f;

            new_hex.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
            grid.Add(new_hex.GetComponent<ShipHex>());
            // Placement and saving match modules to hexes by this spiral index, never by the hex's
            // position in grid.
            new_hex.GetComponent<ShipHex>().index = indexes[i];
        }
    }

    /// <summary>
    /// Client record for a free hull or an assembled ship. It is a struct, so a copy taken from
    /// ships must be written back, by index in GetShip or by remove-and-add in ShipIsReady.
    /// </summary>
    [Serializable]
    public struct ship
    {
        public string shipName;
        public int id, lvl;
        /// <summary>
        /// isEmpty marks a free hull rather than an assembled ship; isTemporary marks a hull that
        /// OpenTemplate created through newShip when no free hull matched, which SaveShip refuses
        /// and RollbackOfChanges removes.
        /// </summary>
        public bool isEmpty, isTemporary;
        public int descID;
        public DBType type;
        public List<hex> modules;
        /// <summary>
        /// An index of 0 means no plate; otherwise it holds the plate container's server id.
        /// </summary>
        public plate armor;
        public int battles;
        public string crewId;
        /// <summary>
        /// Server status text; the code tests it with Contains for "ready" and "assembly", and free
        /// hulls leave it null.
        /// </summary>
        public string status;
        /// <summary>
        /// Server sector text; the hangar list shows only ships whose sector equals the text
        /// "null".
        /// </summary>
        public string current_sector;
        /// <summary>
        /// Parsed from the server's time field and turned into the build countdown by
        /// ShipBuildTimer; it keeps the default value when the server sends null.
        /// </summary>
        public DateTime time;
        public int moduleID;

        /// <summary>
        /// Mutates the struct it is called on, so calling it on a copy leaves the ships entry
        /// unchanged.
        /// </summary>
        public void SetStatus (string status)
        {
            this.status = status;
        }
    }

    /// <summary>
    /// Body of the assembly, reassembly and save-template requests, serialised with JsonUtility;
    /// every id goes out as a string, and steelplate is set to null when the plate slot holds
    /// nothing.
    /// </summary>
    [Serializable]
    struct AssemblyShipRequest
    {
        public string token;
        public string ship_id;
        public string hangar;
        public string name;
        public string corp;
        public string steelplate;
        [SerializeField]
        public List<ModuleInShip> modules;
    }

    /// <summary>
    /// One placed module: container id, spiral hex index and hp, all as strings; SaveTemplate
    /// leaves current_hp null, while AssemblyShip fills it.
    /// </summary>
    [Serializable]
    struct ModuleInShip
    {
        public string id;
        public string hex;
        public string current_hp;
    }

    /// <summary>
    /// Hull definition from GetCorps; mure picks how many base rings the grid has, and
    /// additional_hexes lists extra spiral indices or is null.
    /// </summary>
    [Serializable]
    public struct ShipBody
    {
        public int descID;
        public DBType type;
        public int mure;
        public int mass;
        public int max_crew;
        public List<int> additional_hexes;
    }

    /// <summary>
    /// Saved module position: index is the spiral hex index that placement matches against
    /// ShipHex.index.
    /// </summary>
    [Serializable]
    public struct hex
    {
        public int index;
        public int descID;
        public DBType type;
        public int current_hp;
    }

    /// <summary>
    /// index holds the plate container's server id, and 0 means no plate; CreatePlateOnShip and
    /// CreatePlateOnTemplate branch on that value.
    /// </summary>
    [Serializable]
    public struct plate
    {
        public int index;
        public DBType type;
        public int desc_id;
        public int hp;
        public string modificator;
        public int value;
    }

    /// <summary>
    /// Template record as LoadTemplates fills it: name is the hull container's name, descID and
    /// type identify the hull, and armor stays default with index 0 when the template has no plate.
    /// </summary>
    [Serializable]
    public struct templateStruct
    {
        public string name;
        public int id;
        public int descID;
        public DBType type;
        public List<hex> modules;
        public plate armor;
    }

    /// <summary>
    /// Looks the requested ship up again in ships by id and emptiness and loads that entry, so the
    /// list's copy wins over the argument. An assembled ship loads only if its status contains
    /// "ready" and its sector contains "null"; otherwise nothing changes but the cleared name. Each
    /// branch sets nowShip before CreatePlateOnShip, which reads nowShip.isEmpty, and returns after
    /// the first match.
    /// </summary>
    void CreateShipOnGrid(ship ourShip, bool IsEmpty) // Creates ship from creating shipStruct
    {
        shipName.text = null;

        foreach (ship s in ships)
        {
            if (s.id == ourShip.id && s.isEmpty == IsEmpty)
            {
                if (!IsEmpty)
                {
                    if (s.status.Contains("ready") && s.current_sector.Contains("null"))
                    {
                        nowShip = s;
                        shipName.text = s.shipName;
                        shipImage.sprite = contManager.GetModuleByType(s.descID, s.type).info.icon;
                        shipImage.color = new Color(255, 255, 255, 125);

                        foreach (ShipBody b in corps)
                        {
                            if (b.descID == ourShip.descID)
                            {
                                CreateShipGrid(b.mure, b.additional_hexes);
                                break;
                            }
                        }

                        CreateModulesOnShip(s.modules);
                        CreatePlateOnShip(s.armor);

                        // Highlights the assembled ship's holder in the ship list and clears every
                        // border in the hull list, so only one holder is marked.
                        foreach (Transform obj in shipContent.transform)
                        {
                            if (obj.gameObject.GetComponent<DragAndDropModule>().id == s.id)
                            {
                                obj.gameObject.GetComponent<ModuleContainerHolder>().ActivateBorder();
                            }
                            else
                            {
                                obj.gameObject.GetComponent<ModuleContainerHolder>().DeactivateBorder();
                            }
                        }
                        foreach (Transform obj in corpContent.transform)
                        {
                            obj.gameObject.GetComponent<ModuleContainerHolder>().DeactivateBorder();
                        }
                        if (hangareShip != null)
                        {
                            hangareShip.SomethingHasChanged();
                        }
                        return;
                    }
                }
                else
                {
                    nowShip = s;
                    shipName.text = s.shipName;
                    shipImage.sprite = contManager.GetModuleByType(s.descID, s.type).info.icon;
                    shipImage.color = new Color(255, 255, 255, 125);
                    // Opens the modules tab by invoking that button's click handlers before the
                    // grid is built.
                    moduleBtn.GetComponent<Button>().onClick.Invoke();

                    foreach (ShipBody b in corps)
                    {
                        if (b.descID == ourShip.descID)
                        {
                            CreateShipGrid(b.mure, b.additional_hexes);
                            break;
                        }
                    }

                    CreateModulesOnShip(s.modules);
                    CreatePlateOnShip(s.armor);

                    // Same highlighting as for an assembled ship, but a free hull's holder is
                    // searched in the hull list and the ship list is cleared instead.
                    foreach (Transform obj in corpContent.transform)
                    {
                        if (obj.gameObject.GetComponent<DragAndDropModule>().id == s.id)
                        {
                            obj.gameObject.GetComponent<ModuleContainerHolder>().ActivateBorder();
                        }
                        else
                        {
                            obj.gameObject.GetComponent<ModuleContainerHolder>().DeactivateBorder();
                        }
                    }
                    foreach (Transform obj in shipContent.transform)
                    {
                        obj.gameObject.GetComponent<ModuleContainerHolder>().DeactivateBorder();
                    }
                    if (hangareShip != null)
                    {
                        hangareShip.SomethingHasChanged();
                    }
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Variant that only shows the hull icon and builds an empty grid from a hull definition; it
    /// does not touch nowShip, the name field or the highlights.
    /// </summary>
    void CreateShipOnGrid(int corpDescID) // Creates ship from creating shipStruct
    {
        shipImage.sprite = contManager.GetModuleByType(corpDescID, DBType.corps).info.icon;
        shipImage.color = new Color(255, 255, 255, 125);

        foreach (ShipBody b in corps)
        {
            if (b.descID == corpDescID)
            {
                CreateShipGrid(b.mure, b.additional_hexes);
                break;
            }
        }
    }

    /// <summary>
    /// Places each saved module on the grid hex with the same spiral index, and skips saved indices
    /// that are not on the grid; unlike CreateModulesOnTemplate it leaves hangar counts alone.
    /// </summary>
    void CreateModulesOnShip(List<hex> hexes)
    {
        foreach (hex h in hexes)
        {
            foreach (ShipHex sHex in grid)
            {
                if (sHex.index == h.index)
                {
                    sHex.Init(contManager.GetModuleByType(h.descID, h.type), h.current_hp);

                }
            }
        }
    }

    /// <summary>
    /// Plate index 0 means no plate, and the slot stays enabled for drops. A saved plate disables
    /// the slot component on an assembled ship and leaves it enabled on a free hull; this reads
    /// nowShip, so nowShip must already hold the ship being loaded.
    /// </summary>
    void CreatePlateOnShip(plate armor)
    {
        if (armor.index != 0)
        {
            platePanelPrefab.Init(contManager.GetModuleByType(armor.desc_id, armor.type));
            if (!nowShip.isEmpty)
            {
                platePanelPrefab.enabled = false;
            }
            else
            {
                platePanelPrefab.enabled = true;
            }
        }
        else
            platePanelPrefab.enabled = true;
    }

    /// <summary>
    /// Replaces the plate panel reference the rest of the class uses; a null argument clears it.
    /// </summary>
    public void PlateOnShip(PlateInfo lastPlate)
    {
        if (lastPlate != null)
        {
            platePanelPrefab = lastPlate;          
        }
        else
        {
            platePanelPrefab = null;
        }
    }
    #endregion

    #endregion

    /// <summary>
    /// First load: hides the name and image, captures the shared container manager and the
    /// HangareShip component, marks that no grid and no template are open, builds the hull
    /// definitions, adds empty ships for inventory hulls and starts fetching server ships. first is
    /// set only at the end, so later OnEnable calls do the reloading.
    /// </summary>
    public void Start()
    {
        shipName.text = null;
        shipImage.color = new Color(255, 255, 255, 0);
        contManager = ContainerGenerator.Current;
        hangareShip = this.GetComponent<HangareShip>();
        grid = null;
        nowTemplate.id = -1;

        GetCorps();


        GetFromInventory();
        StartCoroutine(GetShip());

        first = true;

    }

    /// <summary>
    /// Each activation hides the hull image again; the reload runs only once Start has set first.
    /// </summary>
    private void OnEnable()
    {
        shipImage.color = new Color(255, 255, 255, 0);

        if (!first)
            return;

        Debug.Log("Enable");

        GetInventory();
    }

    /// <summary>
    /// Public entry for reloading; the grid state switches to the hangar on every call, but
    /// inventory and ship fetching wait until first is set.
    /// </summary>
    public void GetInventory()
    {

        GridStateInfo.SetState(GridStateInfo.GridState.HangareGrid);

        if (!first)
            return;

        Debug.Log("Get Inventory");
        GetFromInventory();
        StartCoroutine(GetShip());
    }

    // Checking am get new ship's corps from inventory
    void GetFromInventory()
    {
        // Refreshes the three inventory kinds, then makes sure each free hull holder has an empty
        // ship in ships. For the holder at position id, if fewer empty ships share its desc_id
        // than the holder's amount, one empty ship is added with id = id + 1, and that id is also
        // written to the holder so clicks can find it. A holder gains at most one ship per call,
        // so one with amount 3 and none present gets one.
        contManager.GetModulesFromInventory(DBType.modules);
        contManager.GetModulesFromInventory(DBType.corps);
        contManager.GetModulesFromInventory(DBType.steelplates);
        if (contManager.GetShipContainer().FindAll(invShip => invShip.container.info.type == DBType.corps && invShip.isEmpty).Count != 0)
        {
            List<ModuleContainerHolder> corps = contManager.GetShipContainer().FindAll(
            delegate (ModuleContainerHolder invShip)
            {
                return invShip.container.info.type == DBType.corps && invShip.isEmpty && invShip != null;
            }
            );

            for (int id = 0; id < corps.Count; id++)
            {
                if (ships.FindAll(delegate (ship s) 
                {
                    return s.descID == corps[id].container.info.desc_id && s.isEmpty;
                }
                ).Count < corps[id].container.amount)
                {
                    ship newEmptyShip = new ship();
                    // Chained assignment: the holder's DragAndDropModule and the new ship receive
                    // the same id.
                    newEmptyShip.id = corps[id].gameObject.GetComponent<DragAndDropModule>().id = id + 1;
                    corps[id].gameObject.GetComponent<ModuleContainerHolder>().SetID(newEmptyShip.id);
                    newEmptyShip.shipName = corps[id].container.info.name;
                    newEmptyShip.isEmpty = true;
                    newEmptyShip.isTemporary = false;
                    newEmptyShip.descID = corps[id].container.info.desc_id;
                    newEmptyShip.type = corps[id].container.info.type;
                    newEmptyShip.modules = new List<hex>();
                    newEmptyShip.battles = 0;
                    newEmptyShip.lvl = DontDestroy.GetLevelById(true, 1).lvl;
                    ships.Add(newEmptyShip);
                }
            }
        }
        hangareShip.SomethingHasChanged();
    }

    /// <summary>
    /// Finds an id no template uses: it starts at count + 1, steps past ids met while scanning, and
    /// repeats until no template has it. With ids {3, 4} it starts at 3, steps to 4 then 5, and
    /// returns 5. The id and a default name in the current language go to the newTemplate UI entry,
    /// then the list is reloaded from the server.
    /// </summary>
    public void NewTemplate()
    {
        int newID = 0;
        int i = templates.Count + 1;
        while (newID == 0)
        {
            foreach (templateStruct templ in templates)
            {
                if (i == templ.id)
                    i++;
            }
            newID = templates.Exists(templ => templ.id == i) ? 0 : i;
        }

        newTemplate.id = newID;
        newTemplate.NewName(DBParser.lang == "ru" ? "Новый шаблон" : "New template");
        StartCoroutine(LoadTemplates());
    }

    /// <summary>
    /// Posts the token, and on status ok appends each server template whose id is not yet in
    /// templates, as a Template UI entry under templatesContent plus a templateStruct. The server
    /// sends hull, modules and plate as container ids, and each is resolved to a desc_id through
    /// GetAllModules by matching id and type. Templates already present are not updated, and none
    /// are removed here.
    /// </summary>
    IEnumerator LoadTemplates()
    {
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());

        string json = JsonParcer.JsonParcer.ToJson(request);

        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_GET_TEMPLATES, json));

        // The status node is turned into a string and its quotes trimmed before it is compared
        // with "ok"; the same test follows every request in this class.
        if (SimpleJSON.JSON.Parse(ResponseRequestClass.request)["status"].ToString().Trim('"') == "ok")
        {
            SimpleJSON.JSONNode templs = SimpleJSON.JSON.Parse(ResponseRequestClass.request);

            Debug.Log(templates.Count);

            for (int id = 0; id < templs["templates"].Count; id++)
            {
                Debug.Log(templs["templates"][id]["id"].AsInt);

                if (!templates.Contains(templates.Find(templ => templ.id == templs["templates"][id]["id"].AsInt)))
                {
                    Template t = Instantiate(templatePrefab, templatesContent.transform, false);
                    t.id = templs["templates"][id]["id"].AsInt;
                    t.NewName(templs["templates"][id]["name"]);

                    // This local shadows the newTemplate field; it is the data record, not the UI
                    // entry.
                    templateStruct newTemplate = new templateStruct();
                    newTemplate.id = templs["templates"][id]["id"].AsInt;
                    // The record's name comes from the hull container, while the server's template
                    // name goes only to the UI entry above.
                    newTemplate.name = ContainerGenerator.Current.GetAllModules().Find(corp => corp.id == templs["templates"][id]["template"]["corp"].AsInt && corp.info.type == DBType.corps).info.name;
                    newTemplate.descID = ContainerGenerator.Current.GetAllModules().Find(corp => corp.id == templs["templates"][id]["template"]["corp"].AsInt && corp.info.type == DBType.corps).info.desc_id;
                    newTemplate.type = DBType.corps;
                    newTemplate.modules = new List<hex>();
                    for (int i = 0; i < templs["templates"][id]["template"]["modules"].Count; i++)
                    {
                        hex newHex = new hex();
                        newHex.index = templs["templates"][id]["template"]["modules"][i]["hex"].AsInt;
                        newHex.descID = ContainerGenerator.Current.GetAllModules().Find(module => module.id == templs["templates"][id]["template"]["modules"][i]["id"].AsInt && module.info.type == DBType.modules).info.desc_id;
                        newHex.type = DBType.modules;
                        // Module hp is copied from the matched container rather than read from the
                        // template JSON.
                        newHex.current_hp = ContainerGenerator.Current.GetAllModules().Find(module => module.id == templs["templates"][id]["template"]["modules"][i]["id"].AsInt && module.info.type == DBType.modules).current_hp;
                        newTemplate.modules.Add(newHex);
                    }
                    if (templs["templates"][id]["template"]["steelplate"].AsInt != 0)
                    {
                        // armor.index stores the plate's container id; a template without a
                        // steelplate keeps a default plate with index 0.
                        newTemplate.armor = new plate()
                        {
                            index = templs["templates"][id]["template"]["steelplate"].AsInt,
                            type = DBType.steelplates,
                            desc_id = ContainerGenerator.Current.GetAllModules().Find(module => module.id == templs["templates"][id]["template"]["steelplate"].AsInt && module.info.type == DBType.steelplates).info.desc_id
                        };
                    }
                    templates.Add(newTemplate);
                }
            }
        }
        yield return null;
    }

    /// <summary>
    /// Sends the current grid as a template under the given name: the hull container is resolved
    /// from nowShip.descID, the plate container id goes along if the slot holds one, and every
    /// occupied hex becomes an entry with null hp. ship_id is sent as "0". On status ok the list is
    /// reloaded, which picks the new template up under its server id.
    /// </summary>
    public IEnumerator SaveTemplate(int id, string name)
    {
        AssemblyShipRequest request = new AssemblyShipRequest();
        request.modules = new List<ModuleInShip>();
        request.hangar = ResponseRequestClass.buildings.Find(bld => bld.type == GridBuilder.WindowType.Hangare).id.ToString();
        request.name = name;
        request.corp = ContainerGenerator.Current.GetAllModules().Find(corpId => corpId.info.desc_id == nowShip.descID && corpId.info.type == DBType.corps).id.ToString();
        if (platePanelPrefab.GetContainer != null)
        {
            request.steelplate = platePanelPrefab.GetContainer.id.ToString();
        }
        else
        {
            request.steelplate = null;
        }

        foreach (ShipHex hex in grid)
        {
            if (!hex.isEmpty)
            {
                ModuleInShip mdl;
                mdl.id = hex.container.id.ToString();
                mdl.hex = hex.index.ToString();
                mdl.current_hp = null;
                request.modules.Add(mdl);
            }
        }
        request.token = Tokenizer.GetMd5Hash();
        request.ship_id = 0.ToString();

        string json = JsonUtility.ToJson(request);

        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_SAVE_TEMPLATES, json));

        if (SimpleJSON.JSON.Parse(ResponseRequestClass.request)["status"].ToString().Trim('"') == "ok")
        {
            StartCoroutine(LoadTemplates());
        }
        yield return null;
    }

    /// <summary>
    /// Deletes the template on the server, and on status ok drops the local record with that id,
    /// scanning from the end and stopping at the first match; the Template UI object is not touched
    /// here.
    /// </summary>
    public IEnumerator DeleteTemplate(int id)
    {
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        request.Add("id", id.ToString());

        string json = JsonParcer.JsonParcer.ToJson(request);

        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_DELETE_TEMPLATES, json));

        if (SimpleJSON.JSON.Parse(ResponseRequestClass.request)["status"].ToString().Trim('"') == "ok")
        {
            for (int i = templates.Count - 1; i >= 0; i--)
            {
                if (templates[i].id == id)
                {
                    templates.Remove(templates[i]);
                    yield break;
                }
            }
        }
        yield return null;
    }

    /// <summary>
    /// Empties the grid into the hangar: each occupied hex hands its container and current hp back
    /// through AddContainerInHangare before it is cleared, so a damaged module returns with its
    /// damage.
    /// </summary>
    public void DeletAll()
    {
        platePanelPrefab.SetActiveField(false);
        foreach(ShipHex h in grid)
        {
            if(!h.isEmpty)
            {
                contManager.AddContainerInHangare(h.container, h.currentHP);
                h.ClearCell();
            }
        }
        if (hangareShip != null)
        {
            hangareShip.SomethingHasChanged();
        }
    }

    // Checking and send request for saving ship
    public void SaveShip()
    {
        // Checks run before any request. Every occupied hex's module type must have a hangar count
        // of zero or more, because placing from a template decrements counts and a negative value
        // means more modules placed than held. A temporary hull cannot be saved, nor can a plate
        // whose count is negative. Only then does AssemblyShip run, which applies the makeup and
        // change checks.
        if (grid != null)
        {
            foreach (ShipHex h in grid)
            {
                if (!h.isEmpty)
                {
                    if (contManager.GetCountHangareModule(h.container.info.desc_id, h.container.info.type, h.currentHP) < 0)
                    {
                        WindowController.ShowWarning(DBParser.lang == "ru" ? "Не хватает модулей" : "Not enough modules");
                        hangareShip.ErrorAnim();
                        return;
                    }
                }
            }
            foreach (ship s in ships)
            {
                if (nowShip.id == s.id && s.isTemporary)
                {
                    WindowController.ShowWarning(DBParser.lang == "ru" ? "Нет нужного корпуса" : "No corps needed");
                    hangareShip.ErrorAnim();
                    return;
                }
            }
            if (!platePanelPrefab.IsEmpty() && contManager.GetCountHangareModule(platePanelPrefab.GetContainer.info.desc_id, platePanelPrefab.GetContainer.info.type) < 0)
            {
                WindowController.ShowWarning(DBParser.lang == "ru" ? "Нет нужной бронепластины" : "No armor plates needed");
                hangareShip.ErrorAnim();
                return;
            }

            StartCoroutine(AssemblyShip());
        }              
        // Указание на то что корабль не был создан/изменён
        else if (!CheckAssembleButton(true, true))
        {
            // With no grid, CheckAssembleButton shows the missing-hull warning and returns false,
            // so the error animation plays.
            hangareShip.ErrorAnim();
        }
    }

    // Get info for new ship when oppening a Hangare Scene
    IEnumerator GetShip()
    {
        // Fetches the server ship list and merges it into ships. shipsCount is taken before the
        // merge so AddShipsInHangare can tell which entries were appended. After the request
        // returns ok, entries are read from ResponseRequestClass.flyingShips rather than from the
        // parsed request text.
        ship ship = new ship();
        ship.status = "assembly";

        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        string json = JsonParcer.JsonParcer.ToJson(request);
        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_GET_SHIPS, json));
        int shipsCount = ships.Count;

        if (SimpleJSON.JSON.Parse(ResponseRequestClass.request)["status"].ToString().Trim('"') == "ok")
        {
            #region Ships
            SimpleJSON.JSONNode shipList = ResponseRequestClass.flyingShips;

            int id = 0;

            for (; id < shipList.Count; id++)
            {
                // Keeps ships that are in this station's sector, whose sector text is "null", or
                // whose status lacks "ready"; every other entry is skipped.
                if (shipList[id]["current_sector"].ToString().Contains((string)SimpleJSON.JSON.Parse(ResponseRequestClass.station)["sector"]) || shipList[id]["current_sector"].ToString() == "null" || !shipList[id]["status"].ToString().Contains("ready"))
                {
                    // A server ship with no non-empty entry of the same id is created; one that
                    // already has an entry is updated in the else branch.
                    if (!ships.Contains(ships.Find(shipId => shipId.id == shipList[id]["id"].AsInt && shipId.isEmpty == false)))
                    {
                        // Entries whose hull container id is 0 are skipped and get no record.
                        if (shipList[id]["ship_corp_id"].AsInt == 0)
                        {
                            continue;
                        }
                        ship = new ship();
                        ship.status = "assembly";

                        ship.id = shipList[id]["id"].AsInt;
                        ship.shipName = shipList[id]["name"];
                        ship.lvl = shipList[id]["lvl"].AsInt;
                        ship.type = DBType.corps;
                        // The server sends container ids; desc_id is found by matching that id and
                        // the corps type among all containers.
                        ship.descID = ContainerGenerator.Current.GetAllModules().Find(obj => obj.id == shipList[id]["ship_corp_id"].AsInt && obj.info.type == ship.type).info.desc_id;
                        ship.battles = shipList[id]["battles"].AsInt;
                        ship.crewId = null;
                        ship.modules = new List<hex>();
                        for (int i = 0; i < shipList[id]["modules_id"].Count; i++)
                        {
                            hex newHex = new hex();
                            Module_Info info = ContainerGenerator.Current.GetAllModules().Find(obj => obj.id == shipList[id]["modules_id"][i]["id"].AsInt && obj.info.type == DBType.modules).info;
                            newHex.index = shipList[id]["modules_id"][i]["hex"].AsInt;
                            newHex.descID = info.desc_id;
                            newHex.type = info.type;
                            newHex.current_hp = shipList[id]["modules_id"][i]["current_hp"].AsInt;
                            ship.modules.Add(newHex);
                        }
                        // A steelplate id of 0 gives an empty plate with index 0; otherwise hp,
                        // modifier and value come from the matched plate container.
                        if (shipList[id]["steelplate"].AsInt != 0)
                        {
                            plate newPlate = new plate();
                            ModuleContainer container = ContainerGenerator.Current.GetAllModules()
                                .Find(obj => obj.id == shipList[id]["steelplate"].AsInt && obj.info.type == DBType.steelplates);

                            newPlate.index = shipList[id]["steelplate"].AsInt;
                            var info = container.info;
                            newPlate.desc_id = info.desc_id;
                            newPlate.type = info.type;
                            newPlate.hp = container.current_hp;
                            newPlate.modificator = container.mod;
                            newPlate.value = container.mod_value;
                            ship.armor = newPlate;
                        }
                        else
                        {
                            ship.armor = new plate();
                            ship.armor.index = 0;
                        }
                        ship.isEmpty = false;
                        ship.isTemporary = false;
                        ship.status = shipList[id]["status"];
                        ship.current_sector = shipList[id]["current_sector"];
                        if (shipList[id]["time"].ToString() != "null")
                        {
                            ship.time = DateTime.Parse((string)shipList[id]["time"]);
                        }
                        ships.Add(ship);
                    }
                    else
                    {
                        Debug.Log("Rework");
                        // The record is a copy of the list entry; the edits below reach ships only
                        // through the index assignment at the end.
                        ship = new ship();
                        ship = ships.Find(shipId => shipId.id == shipList[id]["id"].AsInt && shipId.isEmpty == false);
                        ship.shipName = shipList[id]["name"];
                        ship.lvl = shipList[id]["lvl"].AsInt;
                        ship.battles = shipList[id]["battles"].AsInt;
                        ship.current_sector = shipList[id]["current_sector"];

                        ship.modules = new List<hex>();
                        for (int i = 0; i < shipList[id]["modules_id"].Count; i++)
                        {
                            hex newHex = new hex();

                            Module_Info info = ContainerGenerator.Current.GetAllModules().Find(obj => obj.id == shipList[id]["modules_id"][i]["id"].AsInt && obj.info.type == DBType.modules).info;
                            newHex.index = shipList[id]["modules_id"][i]["hex"].AsInt;
                            newHex.descID = info.desc_id;
                            newHex.type = info.type;
                            newHex.current_hp = shipList[id]["modules_id"][i]["current_hp"].AsInt;
                            ship.modules.Add(newHex);
                        }
                        if (shipList[id]["steelplate"].AsInt != 0)
                        {
                            // The plate record is rebuilt only when the plate's desc_id changed,
                            // so an unchanged plate keeps its stored hp, modifier and value.
                            if (ship.armor.desc_id != ContainerGenerator.Current.GetAllModules()
                                .Find(obj => obj.id == shipList[id]["steelplate"].AsInt && obj.info.type == DBType.steelplates).info.desc_id)
                            {
                                plate newPlate = new plate();
                                ModuleContainer container = ContainerGenerator.Current.GetAllModules()
                                .Find(obj => obj.id == shipList[id]["steelplate"].AsInt && obj.info.type == DBType.steelplates);

                                newPlate.index = shipList[id]["steelplate"].AsInt;
                                var info = container.info;
                                newPlate.desc_id = info.desc_id;
                                newPlate.type = info.type;
                                newPlate.hp = container.current_hp;
                                newPlate.modificator = container.mod;
                                newPlate.value = container.mod_value;
                                ship.armor = newPlate;
                            }
                        }
                        else
                        {
                            ship.armor = new plate();
                            ship.armor.index = 0;
                        }
                        ship.isEmpty = false;
                        ship.isTemporary = false;
                        ship.status = shipList[id]["status"];
                        if (shipList[id]["time"].ToString() != "null")
                        {
                            ship.time = DateTime.Parse((string)shipList[id]["time"]);
                        }
                        // Writes the updated copy back over the matching non-empty entry.
                        ships[ships.FindIndex(shipId => shipId.id == ship.id && shipId.isEmpty == false)] = ship;
                    }
                }
            }
            // AddShipsInHangare runs before ShipBuildTimer, which searches the children of
            // shipContent by id to start countdowns.
            AddShipsInHangare(shipsCount);
            ShipBuildTimer();
            hangareShip.SomethingHasChanged();
            shipBar.value = 1;
            // Drops non-empty ships that have no status; free hulls also have a null status but
            // are kept because of the isEmpty test.
            ships.RemoveAll(o => string.IsNullOrEmpty(o.status) && !o.isEmpty);
            #endregion
        }
    }

    /// <summary>
    /// For each ship with a status, walks the ship list holders. A holder whose id matches a ship
    /// in assembly is dimmed and made non-draggable, and a countdown starts whose buildTime is the
    /// module count and whose nowTime is NowDateToFloat of the ship's time plus 1; the search for
    /// that ship then stops. A matching holder for any other status only gets the ship's name.
    /// </summary>
    public void ShipBuildTimer()
    {
        foreach (ship s in ships)
        {
            if (s.status != null)
            {
                foreach (Transform obj in shipContent.transform)
                {
                    GameObject container = obj.gameObject;
                    if (s.id == container.GetComponent<DragAndDropModule>().id && s.status.Contains("assembly"))
                    {
                        container.GetComponent<GetInfo>().station = SimpleJSON.JSON.Parse(ResponseRequestClass.station);
                        container.GetComponent<GetInfo>().GetActive = false;
                        container.GetComponent<GetInfo>().ShipColor = new Color(1, 1, 1, 0.43f);
                        container.GetComponent<GetInfo>().GetHangareLvl();
                        container.GetComponent<GetInfo>().buildTime = s.modules.Count;
                        container.GetComponent<GetInfo>().nowTime = StationManager.NowDateToFloat(s.time) + 1;
                        container.GetComponent<DragAndDropModule>().enabled = false;
                        StartCoroutine(container.GetComponent<GetInfo>().BuildingTimer(s.shipName));
                        break;
                    }
                    else if(s.id == container.GetComponent<DragAndDropModule>().id)
                    {
                        container.GetComponent<ModuleContainerHolder>().name.text = s.shipName;
                    }
                }
            }
        }
    }

    // Ship assembly
    IEnumerator AssemblyShip()
    {
        //Проверка на то что корабль уже существует
        if (ships.Contains(ships.Find(s => s.id == nowShip.id && nowShip.isEmpty == false)))
        {
            // A ship already held as non-empty is a reassembly and is checked with assembly false,
            // which rejects an unchanged grid; otherwise the full assembly check runs, including
            // the hangar ship limit.
            if (!CheckAssembleButton(true, false))
            {
                hangareShip.ErrorAnim();
                yield break;
            }
        }
        else if (!CheckAssembleButton(true, true))
        {
            hangareShip.ErrorAnim();
            yield break;
        }


        // Формирование тела запроса
        AssemblyShipRequest request = new AssemblyShipRequest();
        // ship_id is the open ship's id; for a new assembly this is the client id given to the
        // free hull.
        request.ship_id = nowShip.id.ToString();
        request.hangar = ResponseRequestClass.buildings.Find(bld => bld.type == GridBuilder.WindowType.Hangare).id.ToString(); 
        request.name = shipName.text;
        // The hull goes out as the id of the first corps container whose desc_id matches nowShip.
        request.corp = ContainerGenerator.Current.GetAllModules().Find(corpId => corpId.info.desc_id == nowShip.descID && corpId.info.type == DBType.corps).id.ToString();
        if (platePanelPrefab.GetContainer != null)
        {
            request.steelplate = platePanelPrefab.GetContainer.id.ToString();
        }
        else
        {
            request.steelplate = null;
        }

        request.modules = new List<ModuleInShip>();
        foreach (ShipHex hex in grid)
        {
            if (!hex.isEmpty)
            {
                ModuleInShip mdl;
                mdl.id = hex.container.id.ToString();
                mdl.hex = hex.index.ToString();
                // Unlike SaveTemplate, every module's current hp is sent.
                mdl.current_hp = hex.currentHP.ToString();
                request.modules.Add(mdl);
            }
        }
        request.token = Tokenizer.GetMd5Hash();

        string json = JsonUtility.ToJson(request);


        // Отправка запроса на создание или переделывание корабля
        if (ships.Contains(ships.Find(s => s.id == nowShip.id && nowShip.isEmpty == false)))
        {
            // A reassembly adds to buildCount whatever status the server returns.
            yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_REASSEMBLY_SHIP, json));
            _buildCount++;
        }
        else
        {          

            yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_ASSEMBLY_SHIP, json));

            if (SimpleJSON.JSON.Parse(ResponseRequestClass.request)["status"].ToString().Trim('"') == "ok")
            {
                _buildCount++;
                // On success the first free hull with the same desc_id is removed, along with the
                // hull holder that carries nowShip.id; the break right after Remove is needed,
                // because changing a List during foreach makes the next step throw.
                foreach (ship s in ships)
                {
                    if (s.isEmpty && nowShip.descID == s.descID)
                    {
                        if (corpContent != null)
                        {
                            foreach (Transform obj in corpContent.transform)
                            {
                                Debug.Log(obj.gameObject.GetComponent<ModuleContainerHolder>().GetID() == nowShip.id);
                                if (obj.GetComponent<ModuleContainerHolder>().GetID() == nowShip.id)
                                {
                                    contManager.GetShipContainer().Remove(obj.GetComponent<ModuleContainerHolder>());
                                    Destroy(obj.gameObject);
                                    break;
                                }
                            }
                        }       
                        ships.Remove(s);
                        break;
                    }
                }
            }
        }

        // Tears the grid down: every cell is cleared, hexes not named "grid" are destroyed, and
        // grid becomes null so later checks see no hull.
        foreach (ShipHex h in grid)
        {
            h.ClearCell();
            if (h.gameObject.name != "grid")
                Destroy(h.gameObject);
        }
        grid = null;
        platePanelPrefab.NowIsEmpty();



        // Switches to the ships tab through that button's click handlers.
        shipBtn.GetComponent<Button>().onClick.Invoke();
        shipName.text = null;

        hangareShip.SomethingHasChanged();

        bool openShip = false;

        // Clears the border on nowShip's holder, looking in the ship list first and in the hull
        // list only if it was not found there.
        foreach (Transform obj in shipContent.transform)
        {
            if (obj.GetComponent<ModuleContainerHolder>().GetID() == nowShip.id)
            {
                obj.gameObject.GetComponent<ModuleContainerHolder>().DeactivateBorder();
                openShip = true;
                break;
            }
        }
        if (!openShip)
        {
            foreach (Transform obj in corpContent.transform)
            {
                if (obj.GetComponent<ModuleContainerHolder>().GetID() == nowShip.id)
                {
                    obj.gameObject.GetComponent<ModuleContainerHolder>().DeactivateBorder();
                    break;
                }
            }
        }
        // Reloads the server list so the new or rebuilt ship shows up with its assembly countdown.
        StartCoroutine(GetShip());

        yield return null;
    }

    /// <summary>
    /// Syncs ship list holders with ships after GetShip, showing a ship only when its status
    /// contains "ready" or "assembly" and its sector is the text "null". If no entries were
    /// appended and ships.Count equals the holder count, existing holders are only shown or hidden.
    /// If none were appended but the counts differ, missing holders are also created. If entries
    /// were appended, holders are added only for those, and in any other case for every eligible
    /// ship.
    /// </summary>
    void AddShipsInHangare (int shipsCount)
    {
        if (ships.Count != 0)
        {
            if (ships.Count == shipsCount)
            {
                ship s;
                if (ships.Count == shipContent.transform.childCount)
                {
                    foreach (Transform obj in shipContent.transform)
                    {
                        // Holders match only non-empty ships by DragAndDropModule id; a holder
                        // with no match keeps its current state.
                        if (ships.FindAll(sh => sh.id == obj.GetComponent<DragAndDropModule>().id && sh.isEmpty == false).Count > 0)
                        {
                            s = ships.Find(sh => sh.id == obj.GetComponent<DragAndDropModule>().id && sh.isEmpty == false);
                            if ((s.status.Contains("ready") || s.status.Contains("assembly")) && s.current_sector == "null")
                            {
                                obj.gameObject.SetActive(true);
                            }
                            else
                            {
                                obj.gameObject.SetActive(false);
                            }
                        }

                    }
                }
                else
                {
                    bool newObj;
                    foreach (ship st in ships)
                    {
                        newObj = true;
                        foreach (Transform obj in shipContent.transform)
                        {
                            if (obj.GetComponent<DragAndDropModule>().id == st.id && !st.isEmpty)
                            {
                                s = st;
                                if ((s.status.Contains("ready") || s.status.Contains("assembly")) && s.current_sector == "null")
                                {
                                    obj.gameObject.SetActive(true);
                                }
                                else
                                {
                                    obj.gameObject.SetActive(false);
                                }
                                newObj = false;
                                break;
                            }
                        }
                        if (newObj == true && !st.isEmpty)
                        {
                            if ((st.status.Contains("ready") || st.status.Contains("assembly")) && st.current_sector == "null")
                            {
                                contManager.AddShipInHangare(contManager.GetModuleByType(st.descID, st.type), st.id, st.shipName, st.isEmpty);
                            }
                        }
                    }
                }
            }
            else if (ships.Count > shipsCount)
            {
                // GetShip appends new ships at the end, so only positions from shipsCount on need
                // holders.
                for (int i = shipsCount; i < ships.Count; i++)
                {
                    if (ships[i].isEmpty)
                    {
                        continue;
                    }
                    if (!ships[i].status.Contains("ready") && !ships[i].status.Contains("assembly"))
                    {
                        continue;
                    }
                    if (ships[i].current_sector != "null")
                    {
                        continue;
                    }
                    contManager.AddShipInHangare(contManager.GetModuleByType(ships[i].descID, ships[i].type), ships[i].id, ships[i].shipName, ships[i].isEmpty);
                }
            }
            else
            {
                // Adds a holder for every non-empty ship that meets the status and sector rule.
                foreach (ship s in ships)
                {
                    if (s.isEmpty)
                    {
                        continue;
                    }
                    if ((s.status.Contains("ready")||s.status.Contains("assembly")) && s.current_sector == "null")
                    {
                        contManager.AddShipInHangare(contManager.GetModuleByType(s.descID, s.type), s.id, s.shipName, s.isEmpty);
                    }
                }
            }
        }
    }

    // Open ship by id, or the first available one if id is 0
    public void OpenShip(int shipID = 0, bool isEmpty = false)
    {
        // With an id, opens the first ship of that id and emptiness whose status is not
        // "assembly"; an assembled ship that is out in a sector stops the search instead.
        // RollbackOfChanges must run before CreateShipOnGrid, because it works from the old
        // nowShip and grid, and CreateShipOnGrid replaces both.
        if (shipID != 0)
        {
            foreach (ship ourShip in ships)
            {
                if (ourShip.status != "assembly" && shipID == ourShip.id && ourShip.isEmpty == isEmpty)
                {
                    if (!isEmpty && !ourShip.current_sector.Contains("null") && ourShip.current_sector != null)
                    {
                        break;
                    }
                    if (grid != null)
                        RollbackOfChanges();

                    CreateShipOnGrid(ourShip, isEmpty);

                    shipImage.sprite = contManager.GetModuleByType(ourShip.descID, ourShip.type).info.icon;
                    shipImage.color = new Color32(255, 255, 255, 125);
                    // Highlights are set again here, matching the requested id in the list that
                    // holds this kind of ship and clearing the other list.
                    if (!isEmpty)
                    {
                        foreach (Transform obj in shipContent.transform)
                        {
                            if (obj.GetComponent<DragAndDropModule>().id == shipID)
                            {
                                obj.gameObject.GetComponent<ModuleContainerHolder>().ActivateBorder();
                            }
                            else
                            {
                                obj.gameObject.GetComponent<ModuleContainerHolder>().DeactivateBorder();
                            }
                        }
                        foreach (Transform obj in corpContent.transform)
                        {
                            obj.gameObject.GetComponent<ModuleContainerHolder>().DeactivateBorder();
                        }
                    }
                    else
                    {
                        foreach (Transform obj in corpContent.transform)
                        {
                            if (obj.gameObject.GetComponent<DragAndDropModule>().id == shipID)
                            {
                                obj.gameObject.GetComponent<ModuleContainerHolder>().ActivateBorder();
                            }
                            else
                            {
                                obj.gameObject.GetComponent<ModuleContainerHolder>().DeactivateBorder();
                            }
                        }
                        foreach (Transform obj in shipContent.transform)
                        {
                            obj.gameObject.GetComponent<ModuleContainerHolder>().DeactivateBorder();
                        }
                    }
                    hangareShip.SomethingHasChanged();
                    return;
                }
            }

        }
        else if (ships.FindAll(s => s.isEmpty).Count > 0)
        {
            // Without an id, the first free hull not in assembly is opened through recursion; free
            // hulls have a null status, so they pass this test.
            foreach (ship s in ships.FindAll(s => s.isEmpty == true))
            {
                if (s.status != "assembly")
                {
                    OpenShip(s.id, s.isEmpty);
                    return;
                }
            }
        }
        else
        {
            // With no free hulls, the first assembled ship whose sector contains "null" is opened.
            foreach (ship s in ships)
            {
                if (s.status != "assembly" && s.current_sector != null && s.current_sector.Contains("null"))
                {
                    OpenShip(s.id, s.isEmpty);
                    return;
                }
            }
        }
        // Reached only when no ship was opened.
        Debug.Log("Выходной!");
    }

    public void OpenTemplate(int templateId)
    {

        // nowTemplate is set before the search, so an unknown id leaves it as the default record.
        nowTemplate = templates.Find(tmp => tmp.id == templateId);
        foreach (templateStruct template in templates)
        {
            if (templateId == template.id)
            {
                // The first free hull with the template's desc_id and type is opened through
                // OpenShip, which also rolls back earlier edits. If none exists, a temporary free
                // hull is made with newShip and its grid is built directly, with the icon tinted
                // red.
                int ourId = -1;
                foreach (ship s in ships)
                {
                    if (s.isEmpty && s.descID == template.descID && s.type == template.type)
                    {
                        ourId = s.id;
                        OpenShip(ourId, s.isEmpty);
                        break;
                    }
                }
                if (ourId < 0)
                {
                    // newShip returns the id it assigned, which is then used to find the new entry
                    // for CreateShipOnGrid.
                    ourId = newShip(contManager.GetModuleByType(template.descID, template.type), true);
                    foreach (ship s in ships)
                    {
                        if (s.isEmpty && ourId == s.id)
                        {
                            CreateShipOnGrid(s, s.isEmpty);
                            break;
                        }
                    }
                    shipImage.sprite = contManager.GetModuleByType(template.descID, template.type).info.icon;
                    shipImage.color = new Color32(255, 0, 0, 125);
                }

                // The template's name, modules and plate are laid on top of whatever hull was
                // opened, and each placed part lowers a hangar count.
                shipName.text = template.name;
                CreateModulesOnTemplate(template.modules);
                CreatePlateOnTemplate(template.armor);

                if (hangareShip != null)
                {
                    hangareShip.SomethingHasChanged();
                }
                return;
            }
        }
        Debug.Log("Template is Null");
    }

    /// <summary>
    /// Places template modules the way CreateModulesOnShip does, but also takes one of each from
    /// the hangar count and tints the hex red when that count drops below zero. With two hexes
    /// needing a type the hangar holds once, the count goes 1 → 0 → −1 and only the second hex
    /// turns red.
    /// </summary>
    void CreateModulesOnTemplate(List<hex> hexes)
    {
        foreach (hex h in hexes)
        {
            foreach (ShipHex sHex in grid)
            {
                if (sHex.index == h.index)
                {
                    sHex.Init(contManager.GetModuleByType(h.descID, h.type), h.current_hp);
                    contManager.GetHangareModule(h.descID, h.type).DecAmountContainers();
                    if (contManager.GetCountHangareModule(h.descID, h.type) < 0)
                    {
                        sHex.GetComponent<Image>().color = new Color32(255, 0, 0, 150);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same for the plate: index 0 means the template has none; otherwise the slot is filled, the
    /// hangar count lowered by one, and the slot tinted red if that count is negative.
    /// </summary>
    void CreatePlateOnTemplate(plate armor)
    {
        if (armor.index != 0)
        {
            platePanelPrefab.Init(contManager.GetModuleByType(armor.desc_id, armor.type));
            contManager.GetHangareModule(armor.desc_id, armor.type).DecAmountContainers();
            if (contManager.GetCountHangareModule(armor.desc_id, armor.type, 0) < 0)
            {
               platePanelPrefab.gameObject.GetComponent<Image>().color = new Color32(255, 0, 0, 150);
            }
        }
    }

    // If changes has been made and not saved
    // Count of assembling modules new being minus and count of module is plus of the Inventory
    void RollbackOfChanges()
    {
        // Undoes the effect of unsaved edits on hangar counts. Each occupied hex returns one
        // module to its count and is cleared, then one is taken back for every module saved on
        // nowShip. The net change per type is placed minus saved: with two saved and one added,
        // the count rises by 1. The plate is handled the same way, and those plate steps run even
        // when there is no grid.
        if (grid != null)
        {
            for (int i = 0; i < grid.Count; i++)
            {
                if (!grid[i].isEmpty)
                {
                    contManager.GetHangareModule(grid[i].container.info.desc_id, grid[i].container.info.type).IncAmountContainers();
                    grid[i].ClearCell();
                }
            }


            foreach (hex h in nowShip.modules)
            {
                contManager.GetHangareModule(h.descID, h.type).DecAmountContainers();
            }
        }
        if (!platePanelPrefab.IsEmpty())
        {
            contManager.GetHangareModule(platePanelPrefab.GetContainer.info.desc_id, platePanelPrefab.GetContainer.info.type).IncAmountContainers();
            platePanelPrefab.NowIsEmpty();
        }
        if (nowShip.armor.index != 0)
        {
            contManager.GetHangareModule(nowShip.armor.desc_id, nowShip.armor.type).DecAmountContainers();
        }

        // Temporary hulls from templates are dropped; iterating from the end keeps removals from
        // skipping entries.
        for (int i = ships.Count - 1; i >= 0; i--)
        {
            if (ships[i].isTemporary)
            {
                ships.Remove(ships[i]);
            }
        }
    }

    #region AditionalFunc

    // Resets the grid and the selection when the hangar window is closed
    private void OnDisable()
    {
        // Rollback runs before the hexes are destroyed because it reads their containers. After
        // borders and the name are reset, the hull and info tab buttons are invoked, so those tabs
        // are selected when the window is next shown.
        platePanelPrefab.SetActiveField(false);
        GridStateInfo.SetPreviousState();
        bool openShip = false;

        RollbackOfChanges();
        if (grid != null)
        {
            foreach (ShipHex h in grid)
            {
                h.ClearCell();
                if (h.gameObject.name != "grid")
                    Destroy(h.gameObject);
            }
        }
        grid = null;
        platePanelPrefab.NowIsEmpty();
        hangareShip.SomethingHasChanged();

        foreach (Transform obj in shipContent.transform)
        {
            if (obj.GetComponent<ModuleContainerHolder>().GetID() == nowShip.id)
            {
                obj.gameObject.GetComponent<ModuleContainerHolder>().DeactivateBorder();
                openShip = true;
                break;
            }
        }
        if (!openShip)
        {
            foreach (Transform obj in corpContent.transform)
            {
                if (obj.GetComponent<ModuleContainerHolder>().GetID() == nowShip.id)
                {
                    obj.gameObject.GetComponent<ModuleContainerHolder>().DeactivateBorder();
                    break;
                }
            }
        }

        shipName.text = null;
        corpBtn.GetComponent<Button>().onClick.Invoke();
        infoBtn.GetComponent<Button>().onClick.Invoke();
    }

    // Creates a new ship from empty creationg ship list - ships
    public int newShip(ModuleContainer cont, bool isTemporary)
    {
        // Adds a free hull for the given container, with level from DontDestroy.GetLevelById(true,
        // 1), and returns its id. The id is found as in NewTemplate: start at ships.Count + 1,
        // step past matching ids, and repeat until the value is unused. With ids {1, 2, 3} it
        // returns 4; with ids {2, 3} it starts at 3, steps to 4 and returns 4.
        ship newShip = new ship();

        newShip.shipName = cont.info.name;
        newShip.descID = cont.info.desc_id;
        newShip.lvl = DontDestroy.GetLevelById(true, 1).lvl;
        newShip.type = cont.info.type;
        newShip.battles = 0;
        newShip.isEmpty = true;
        newShip.isTemporary = isTemporary;
        newShip.modules = new List<hex>();
        int newId = 0;
        int i = ships.Count + 1;
        while (newId == 0)
        {


            foreach (ship s in ships)
            {
                if (i == s.id)
                    i++;
            }


            newId = ships.Exists(s => s.id == i) ? 0 : i;
        }
        newShip.id = newId;

        ships.Add(newShip);

        return newShip.id;
    }

    // Converting X, Y to index of hex
    public static int XYToIndex(int x, int y)
    {
        // Inverse of IndexToXY for axial (x, y) with z = −x − y. N, the largest of |x|, |y| and
        // |z|, is the ring, and ring N starts at index 3N(N − 1) + 1. The side comes from which
        // coordinate reaches N and its sign, and the offset along it from another coordinate's
        // magnitude. For (1, −1): z = 0, N = 1, the ring starts at 1, |x| = N with x > 0 gives
        // side 0 and offset |y| = 1, so the index is 2.
        int index;
        int z = -x - y;
        int a = Mathf.Abs(x);
        int b = Mathf.Abs(y);
        int c = Mathf.Abs(z);
        int N = Mathf.Max(Mathf.Max(a, b), c);
        int signN;
        if (N == 0) signN = 0;
        else if (N > 0) signN = 1;
        else signN = -1;
        int ind2 = N * (N - 1) / 2 * 6 + signN;
        if (a == N)
        {
            if (x > 0) index = 0;
            else index = 3;
            index *= N;
            index += b;
        }
        else if (b == N)
        {
            if (y > 0) index = 4;
            else index = 1;
            index *= N;
            index += c;
        }
        else
        {
            if (z > 0) index = 2;
            else index = 5;
            index *= N;
            index += a;
        }
        return ind2 + index;
    }

    // Converting index to X, Y
    public static int[] IndexToXY(int index)
    {
        // The while loop finds the ring s that holds the index by growing s until the next ring's
        // first index, 3s(s + 1) + 1, is past it. k then becomes ring s's first index, and h the
        // offset within its 6s cells, where each side has s cells: i picks the side and j the step
        // along it. Index 0 ends with s = 0 and returns (0, 0). Index 8: ring 2 starts at 7, h =
        // 1, i = 0, j = 1, giving (2, −1).
        int[] XY = new int[2];
        int s;
        if (index == 0) s = 0;
        else if (index > 0) s = 1;
        else s = -1;
        int k = s;
        while (k <= index)
        {
            k = s * (s + 1) / 2 * 6 + 1;
            s++;
        }
        s--;
        k = s * (s - 1) / 2 * 6 + 1;
        int h = index - k;
        if (s <= 0)
        {
            XY[0] = 0;
            XY[1] = 0;
            return XY;
        }
        int i = h / s;
        int j = h % s;
        int tmp;
        switch (i)
        {
            case 0:
                XY[0] = s;
                XY[1] = -j;
                break;
            case 1:
                XY[1] = -s;
                tmp = j;
                XY[0] = -XY[1] - tmp;
                break;
            case 2:
                tmp = s;
                XY[0] = -j;
                XY[1] = -XY[0] - tmp;
                break;
            case 3:
                XY[0] = -s;
                XY[1] = j;
                break;
            case 4:
                XY[1] = s;
                tmp = -j;
                XY[0] = -XY[1] - tmp;
                break;
            case 5:
                tmp = -s;
                XY[0] = j;
                XY[1] = -XY[0] - tmp;
                break;
        }
        return XY;
    }

    // Another method for getting X,Y
    public int[] NewIndexToXY(int index)
    {
        // Gets the same mapping without a loop: c estimates the ring from the index, t is that
        // ring's first index, and the six sides come from alternating signs over the triple (−c, c
        // − j, j). Traced for indices 0, 1, 2, 7 and 8 it gives (0, 0), (1, 0), (1, −1), (2, 0)
        // and (2, −1), the same as IndexToXY.
        int[] newInd;

        int c = (index + 5) / 6;
        c = (int)(Mathf.Sqrt(2 * c) + .5f);
        int t = c * (c - 1) * 3 + 1;
        if (c <= 0)
        {
            return newInd = new int[2];
        }
        int h = index - t;
        int i = h / c;
        int j = h % c;

        int[] arrX = { -c, c - j, j };

        newInd = new int[2];
        newInd[0] = (i % 2 * 2 - 1) * arrX[i % 3];
        newInd[1] = (i % 2 * 2 - 1) * arrX[(i + 2) % 3];
        return newInd;
    }

    // Recolor all empty hexes in white
    public void IlluminationGrid()
    {
        // Only empty hexes change colour, so occupied hexes, including those tinted red by a
        // template, keep their colour; both this and DeIlluminationGrid read grid, which is null
        // when no hull is open.
        foreach (ShipHex shipHex in grid)
        {
            if (shipHex.isEmpty)
            {
                shipHex.GetComponent<Image>().color = Color.white;
            }
        }
    }

    // Recolor all empty hexes in translucent white
    public void DeIlluminationGrid()
    {
        // Brings empty hexes back to alpha 150 after IlluminationGrid.
        foreach (ShipHex shipHex in grid)
        {
            if (shipHex.isEmpty)
            {
                shipHex.GetComponent<Image>().color = new Color32(255, 255, 255, 150);
            }
        }
    }

    /// <summary>
    /// Because ship is a struct, the found copy is edited and then swapped in: the old entry is
    /// removed and the copy appended, which moves the ship to the end of ships. Only the first
    /// non-empty entry with that id is affected.
    /// </summary>
    public void ShipIsReady(int shipId)
    {
        ship s = ships.Find(o => o.id == shipId && !o.isEmpty);
        s.status = "ready";

        ships.Remove(ships.Find(o => o.id == shipId && !o.isEmpty));
        ships.Add(s);
    }

    #endregion

    /// <summary>
    /// Rebuilds corps from every corps entry in ContainerGenerator.buildings, copying mure, mass,
    /// crew and extra hexes; descID and type are looked up in DontDestroy.modules by the same
    /// desc_id and type. One ShipBody variable is reused, which works because Add stores a copy of
    /// the struct, but the additional_hexes list is shared by reference.
    /// </summary>
    public void GetCorps()
    {
        ShipBody corpBody = new ShipBody();

        List<ShipBody> corpBodies = new List<ShipBody>();

        List<DB> bodies = ContainerGenerator.buildings.FindAll(objects => objects.type == DBType.corps);
        foreach (DB obj in bodies)
        {
            corpBody.descID = DontDestroy.modules.Find(corpID => corpID.desc_id == obj.desc_id && corpID.type == obj.type).desc_id;
            corpBody.type = DontDestroy.modules.Find(corpType => corpType.desc_id == obj.desc_id && corpType.type == obj.type).type;
            corpBody.mure = obj.mure;
            corpBody.mass = obj.mass;
            corpBody.max_crew = obj.max_crew;
            if(obj.additional_hexes != null)
            {
                corpBody.additional_hexes = obj.additional_hexes;
            }
            else
            {
                corpBody.additional_hexes = null;
            }
            corpBodies.Add(corpBody);
        }
        corps = corpBodies;
    }

    #region Check
    /// <summary>
    /// Returns whether the grid may be assembled, and press decides whether a warning is shown for
    /// the first rule that fails. With assembly true it checks the hangar ship limit, which check =
    /// true skips, then that the grid is not empty and holds at least one reactor, engine and
    /// bridge, tested in that order. With assembly false it first counts differences from nowShip
    /// and rejects an unchanged ship, then reruns the assembly rules with check = true, so a
    /// reassembly is never blocked by the limit.
    /// </summary>
    public bool CheckAssembleButton(bool press, bool assembly, bool check = false)
    {
        bool IsCorrected = check;
        int errorsCount = 0;

        if (grid != null)
        {
            if (assembly)
            {
                // Only ships with isEmpty false count toward the limit, which comes from the
                // hangar level.
                if (ships.FindAll(s => !s.isEmpty).Count >= GetMaxShipsCountInHangare() && !IsCorrected)
                {
                    if (press)
                    {
                        WindowController.ShowWarning(DBParser.lang == "ru" ? "Достигнут лимит количества кораблей!" : "Spaceships limit is reached!");
                    }
                    return false;
                }

                if (grid.FindAll(g => g.isEmpty).Count != grid.Count)
                {
                        if (grid.FindAll(m => !m.isEmpty && m.container.type == ContainerGenerator.BigModuleType.reactor).Count != 0)
                        {
                            if (grid.FindAll(m => !m.isEmpty && m.container.type == ContainerGenerator.BigModuleType.engine).Count != 0)
                            {
                                if (grid.FindAll(m => !m.isEmpty && m.container.type == ContainerGenerator.BigModuleType.bridge).Count == 0)
                                {
                                    if (press)
                                    {
                                        WindowController.ShowWarning(DBParser.lang == "ru" ? "Необходимо установить хотя бы 1 командирский мостик!" : "At least 1 captain's bridge must be installed!");
                                    }
                                    return false;
                                }
                            }
                            else
                            {
                                if (press)
                                {
                                    WindowController.ShowWarning(DBParser.lang == "ru" ? "Необходимо установить хотя бы 1 двигатель!" : "At least 1 engine must be installed!");
                                }
                                return false;
                            }
                        }
                        else
                        {
                            if (press)
                            {
                                WindowController.ShowWarning(DBParser.lang == "ru" ? "Необходимо установить хотя бы 1 реактор!" : "At least 1 reactor must be installed!");
                            }
                            return false;
                        }
                }
                else
                {
                    if (press)
                    {
                        WindowController.ShowWarning(DBParser.lang == "ru" ? "Вы не можете собрать/пересобрать пустой корабль!" : "You can not assemble / reassemble an empty ship!");
                    }
                    return false;
                }
                return true;
            }
            else
            {

                // Counts changes against the saved ship. For each occupied hex, one is added if
                // the grid and the saved ship hold different numbers of its desc_id, one for each
                // saved module of that desc_id whose hp differs from this hex's, and one if the
                // type was never saved. An empty hex adds one where the saved ship had a module. A
                // saved module at hp 80 still on the grid at 80 adds nothing.
                foreach (ShipHex g in grid)
                {
                    if (!g.isEmpty)
                    {
                        if ((nowShip.modules.FindAll(m => m.descID == g.container.info.desc_id).Count <
                            grid.FindAll(m => !m.isEmpty && m.container.info.desc_id == g.container.info.desc_id).Count)
                            || (nowShip.modules.FindAll(m => m.descID == g.container.info.desc_id).Count >
                            grid.FindAll(m => !m.isEmpty && m.container.info.desc_id == g.container.info.desc_id).Count))
                        {
                            errorsCount++;
                        }
                        if (nowShip.modules.FindAll(m => m.descID == g.container.info.desc_id).Count > 1)
                        {


                            foreach (hex h in nowShip.modules.FindAll(m => m.descID == g.container.info.desc_id))
                            {
                                if (h.current_hp == g.currentHP)
                                    continue;
                                errorsCount++;
                            }


                        }
                        else if (nowShip.modules.FindAll(m => m.descID == g.container.info.desc_id).Count > 0)
                        {
                            if (nowShip.modules.Find(m => m.descID == g.container.info.desc_id).current_hp == g.currentHP)
                                continue;
                            errorsCount++;
                        }
                        else if (nowShip.modules.FindAll(m => m.descID == g.container.info.desc_id).Count == 0)
                        {
                            errorsCount++;
                        }
                    }
                    else
                    {
                        if (nowShip.modules.FindAll(m => m.index == g.index).Count > 0)
                        {
                            errorsCount++;
                        }
                    }
                }
                // A plate whose desc_id differs from the saved armor adds one; an empty slot adds
                // nothing.
                if (!platePanelPrefab.IsEmpty())
                {
                    if (platePanelPrefab.GetContainer.info.desc_id != nowShip.armor.desc_id)
                    {
                        errorsCount++;
                    }
                }
                if (errorsCount < 1)
                {
                    if (press)
                    {
                        WindowController.ShowWarning(DBParser.lang == "ru" ? "В корабле не было произведено никаких изменений!" : "No changes were applied to the ship!");
                    }
                    return false;
                }
                // The recursive call with check true applies the makeup rules without the ship
                // limit.
                if (!CheckAssembleButton(press, true, true))
                    return false;

                return true;
            }
        }
        else
        {
            if (press)
            {
                WindowController.ShowWarning(DBParser.lang == "ru" ? "Отсутствует корпус корабля!" : "There’s no hull!");
            }
            return false;
        }
    }
    #endregion
    #region Get Hangare Level
    /// <summary>
    /// Ship limit by hangar building level: levels 1 to 5 allow 3, 5, 10, 15 and 20 ships, and any
    /// other level gives 0, so the limit test fails for every new assembly.
    /// </summary>
    private int GetMaxShipsCountInHangare()
    {
        ResponseRequestClass.Building hangar = ResponseRequestClass.buildings.Find(b => b.type == GridBuilder.WindowType.Hangare);

        switch (hangar.level)
        {
            case 1: return 3;
            case 2: return 5;
            case 3: return 10;
            case 4: return 15;
            case 5: return 20;
        }
        return 0;
    }
    #endregion
}
