/*
 * Runs the battle scene on the client side. Start shows a loading window, starts the network host,
 * sounds and chat, and enters the waiting state. ClientInitialize then takes the server's
 * parameters, sizes the hex grid and builds every body from a DataStorage stream, creating
 * buttons, weapon views and crew views for the ships. Player taps for move, shoot, biochip,
 * energy, evacuation and exit record per-ship ActionsStruct entries in _allActions, keyed by ship
 * id, and most of these taps are refused with a red flash outside planning or for a deactivated
 * ship. EndTurn adds an end-turn action for each of our ships and sends everything through
 * Client.Current, while the state setter keeps the status text, the grid highlights and the cancel
 * button in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Battlefield.Scripts.Actions;
using Assets.Battlefield.Scripts.Actions.Models;
using Assets.Battlefield.Scripts.Bodies;
using Assets.Battlefield.Scripts.Crew;
using Assets.Battlefield.Scripts.Grid;
using Assets.Battlefield.Scripts.Manager.Effects;
using Assets.Battlefield.Scripts.Manager.GameResults;
using Assets.Battlefield.Scripts.Manager.UIManager;
using Assets.Battlefield.Scripts.Results;
using Assets.Battlefield.Scripts.ShipGrid;
using Assets.Battlefield.Scripts.Structs;
using Assets.Battlefield.Scripts.ViewContainers;
using BattleGrid;
using BattleScene.Bodies;
using ZENRIVIAChatClient;
using GServer.Containers;
using newMainMenu;
using stationGrid;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Assets.Battlefield.Scripts.Manager {
    public class BattleManager : AutoSingletonBehaviour<BattleManager> {
        [SerializeField]
        private CameraZoomSwipe gridCameraZoomSwipe;
        [SerializeField]
        private CameraZoomSwipe uiCameraZoomSwipe;
        [SerializeField]
        private HexGrid _hexGrid;
        [SerializeField]
        private EnergyDistribution uiEnergyDistribution;
        [SerializeField]
        private GameObject energyDistributionDarker;
        [SerializeField]
        private GameObject endWindow;
        [SerializeField]
        private GameObject battleResultPanel;
        [SerializeField]
        private Image evacuationButton;
        [SerializeField]
        private Image flashing;
        [SerializeField]
        private GameObject downloadWindow;
        [SerializeField]
        private Slider activePointsSlider;
        [Header("Texts")]
        [SerializeField]
        private Text stateInfo;
        [SerializeField]
        private Text activePoints;
        [SerializeField]
        private Text battleEnd;
        [SerializeField]
        private List<Text> percents;
        [SerializeField]
        private Text evacuationTurn;
        [SerializeField]
        private Text tips;
        [SerializeField]
        private List<Text> weaponInfoTexts;
        [SerializeField]
        private Text battleFieldIsChangedText;
        [SerializeField]
        private Text soundStateText;
        [SerializeField]
        private Text musicStateText;
        [Header("Buttons")]
        [SerializeField]
        private GameObject cancelAllButton;
        [SerializeField]
        private Button leaveBattleButton;
        [SerializeField]
        private Button confirmButton;
        [Header("Containers")]
        [SerializeField]
        private GameObject shipsContainer;
        [SerializeField]
        private GameObject playersButtonContainer;
        [SerializeField]
        private GameObject enemiesButtonContainer;
        [Header("Prefabs")]
        [SerializeField]
        private List<PrefabsStruct> objPrefabs;
        [SerializeField]
        private PlayerShipView shipButtonPrefab;
        [SerializeField]
        private WeaponContainer weaponContainerPrefab;
        [SerializeField]
        private PlayerCrewView crewViewPrefab;
        [SerializeField]
        private Material creatableObjectsMaterial;
        public BiochipView biochipViewPrefab;
        [Header("Contents")]
        [SerializeField]
        private Transform crewContent;
        [SerializeField]
        private Transform weaponContainerContent;
        [Header("Managers")]
        public ChatManager chat;
        public SoundController timerSound;
        public BattleShipGrid shipModulesGrid;
        public SoundController shipDeploymentSounds2;
        [HideInInspector]
        public SoundController shipDeploymentSounds;
        [HideInInspector]
        public SoundController wrongTapSound;
        /// <summary>
        /// Units moved per frame by each camera pan and zoom step, and also the distance at which a
        /// step snaps to its target.
        /// </summary>
        [SerializeField]
        private int camMoveSpeed = 5;

        /// <summary>
        /// Id of the biochip chosen in GetBiochipArea. The state setter resets it to -1 whenever
        /// planing or waiting is entered.
        /// </summary>
        private int _activeBiochipID = 0;
        private Dictionary<int, Material> _shipMaterials = new Dictionary<int, Material>();
        /// <summary>
        /// Pending orders of each ship for the current turn, keyed by ship id. The CreateAndSave
        /// and Delete methods index it directly, so an entry must already exist (CheckAllActions or
        /// EndTurn creates one), or the indexer throws KeyNotFoundException.
        /// </summary>
        private Dictionary<int, ActionsStruct> _allActions = new Dictionary<int, ActionsStruct>();
        /// <summary>
        /// Every body received from the server, keyed by body id. ReCreateShips adds unknown ids
        /// and re-initialises known ones.
        /// </summary>
        private Dictionary<int, PhysicalBody> _allObjects = new Dictionary<int, PhysicalBody>();
        /// <summary>
        /// Ids of the ships whose token equals Globals.token, filled in by GenerateUIElements.
        /// EndTurn adds an end-turn action for each of them.
        /// </summary>
        private List<int> _ourShipsId = new List<int>();
        
        private Camera mainCamera;
        private int _turnTime;
        private GameState _state;
        private GameParameters _response;
        private PlayerCrewView _activeCrew;
        private Ship _activeShip;
        /// <summary>
        /// Non-null while a flash is running. FlashingForAction checks it to drop new requests, and
        /// the coroutine sets it back to null when it finishes.
        /// </summary>
        private Coroutine _flashingCoroutine = null;
        /// <summary>
        /// Tips coroutine that runs while the loading window is shown. InitObjects stops it once
        /// the scene is built.
        /// </summary>
        private Coroutine _downloadCoroutine;
        public bool canCameraMove = true;
        private BiochipView _activeBiochip;
        /// <summary>
        /// Time the application was paused, compared on resume against the 240-second limit in
        /// OnApplicationPause.
        /// </summary>
        private DateTime pauseDate;
        public ChatClient client;

        private Coroutine flashingCoroutine { get { return _flashingCoroutine; } }
        /// <summary>
        /// The setter ignores assignments unless the state is changeBiochip, which is why
        /// GetBiochipArea switches the state before it assigns.
        /// </summary>
        public BiochipView activeBiochip {
            get {
                return _activeBiochip;
            }
            set {
                if (state == GameState.changeBiochip)
                    _activeBiochip = value;
            }
        }
        public int turnTime { get { return _turnTime; } }
        public HexGrid hexGrid {
            get {
                return _hexGrid;
            }
        }
        public int activeBiochipID {
            get {
                return _activeBiochipID;
            }
        }
        public GameState state {
            get
            {
                return _state;
            }
            // Each assignment rebuilds the status line from a fixed localised prefix plus a
            // per-state localised string. descID stays 0 for a state with no case here.
            set
            {
                _state = value;
                int descID = 0;

                switch (value)
                {
                    case GameState.changeMove:
                        cancelAllButton.SetActive(false);
                        descID = 207;
                        break;
                    case GameState.changeShot:
                        cancelAllButton.SetActive(false);
                        descID = 208;
                        break;
                    case GameState.changeBiochip:
                        cancelAllButton.SetActive(false);
                        descID = 209;
                        break;

                    case GameState.planing:
                        cancelAllButton.SetActive(false);
                        descID = 210;

                        // Errors from a missing module grid are swallowed, so the rest of the
                        // state change still runs.
                        try
                        {
                            shipModulesGrid.gameObject.SetActive(false);
                        }
                        catch (Exception)
                        {
                        }

                        HexMapEditor.Current.ClearAllColoredCells();
                        // -1 marks that no biochip is selected.
                        _activeBiochipID = -1;

                        // On the first planing entry there may be no previous setup, so a missing
                        // active ship is tolerated here.
                        try
                        {
                            activeShip.activeWeaponContainer = null;
                        }
                        catch (NullReferenceException)
                        {
                    }
                    break;

                    // Only Cancel reaches this case, after it has already read activeShip, so an
                    // active ship is present. This is the only state that shows the cancel-all
                    // button.
                    case GameState.cancelActions:
                        activeShip.activeWeaponContainer = null;
                        descID = 211;
                        HexMapEditor.Current.ClearAllColoredCells();
                        cancelAllButton.SetActive(true);
                        break;

                    case GameState.actions:
                        cancelAllButton.SetActive(false);
                        descID = 212;
                        break;

                    // Same cleanup as planing. Start enters this state before any ship exists, and
                    // the guarded weapon reset below covers that case.
                    case GameState.waiting:
                        cancelAllButton.SetActive(false);
                        descID = 345;

                        try
                        {
                            shipModulesGrid.gameObject.SetActive(false);
                        }
                        catch (Exception)
                        {
                        }

                        HexMapEditor.Current.ClearAllColoredCells();
                        _activeBiochipID = -1;

                        try
                        {
                            activeShip.activeWeaponContainer = null;
                        }
                        catch (NullReferenceException)
                        {
                        }
                        break;
                }
                // Runs for every state, so even a state without a case shows the prefix followed
                // by the string for id 0.
                stateInfo.text = DontDestroy.GetLoc(206) + " " + DontDestroy.GetLoc(descID);
            }
        }
        public PlayerCrewView activeCrew {
            get {
                return _activeCrew;
            }
            set {
                // If the current view reports isOpen, its Open coroutine runs again before the
                // switch. Assigning null, as SelectActiveShip does, therefore only affects the old
                // view.
                if (_activeCrew != null && _activeCrew.isOpen)
                {
                    StartCoroutine(activeCrew.Open());
                }
                _activeCrew = value;
                if (_activeCrew != null)
                {
                    StartCoroutine(_activeCrew.Open());
                }
            }
        }
        public Ship activeShip {
            get {
                return _activeShip;
            }
            set {
                // On the first assignment there is no previous ship, and the caught exception
                // skips resetting its colour. The new value must be non-null, because it is
                // dereferenced straight away.
                try {
                    _activeShip.shipIlluminationColor = LogManager.greenColor;
                } catch (NullReferenceException) {
                }
                _activeShip = value;
                _activeShip.shipIlluminationColor = LogManager.whiteColor;

                if (activeShip.isDeactivated)
                {
                    evacuationButton.color = Color.yellow;
                }
                else
                {
                    evacuationButton.color = Color.white;
                }

                // Shows the evacuation countdown only while it is positive; zero or below gives
                // empty text.
                if (activeShip.evacuatedTurns > 0)
                {
                    evacuationTurn.text = "" + activeShip.evacuatedTurns;
                }
                else
                {
                    evacuationTurn.text = string.Empty;
                }
                // portalGun makes the button green, possible makes it white, and impossible makes
                // it grey and disabled. Any other status leaves the button unchanged.
                switch (_activeShip.leaveBattleStatus) {
                    case LeaveBattleStatus.portalGun:
                        leaveBattleButton.GetComponent<Image>().color = Color.green;
                        leaveBattleButton.interactable = true;
                        break;
                    case LeaveBattleStatus.possible:
                        leaveBattleButton.GetComponent<Image>().color = Color.white;
                        leaveBattleButton.interactable = true;
                        break;
                        case LeaveBattleStatus.impossible:
                        leaveBattleButton.GetComponent<Image>().color = Color.gray;
                        leaveBattleButton.interactable = false;
                        break;
                }

                // ToList copies the values first, so _allObjects is not enumerated live while
                // SetScanStatus runs on each ship.
                foreach (Ship s in _allObjects.Values.OfType<Ship>().ToList()) {
                    s.SetScanStatus();
                }
            }
        }

        /// <summary>
        /// Builds a new list on every call. Callers can change it without touching _allObjects, but
        /// every access inside a loop allocates again.
        /// </summary>
        public List<PhysicalBody> allObjectsList {
            get {
                return _allObjects.Values.ToList();
            }
        }

        public List<ActionsStruct> allActions {
            get {
                return _allActions.Values.ToList();
            }
        }
        
        /// <summary>
        /// Until the server answers, the leave button only returns to the meta scene.
        /// ClientInitialize later swaps it for the exit confirmation.
        /// </summary>
        void Start () {
            mainCamera = gridCameraZoomSwipe.GetComponent<Camera>();

            downloadWindow.SetActive(true);
            _downloadCoroutine = StartCoroutine(StationManager.ShowTips(tips));
            leaveBattleButton.onClick.AddListener(() => LoadMetaScene());
            Client.Current.StartHost();
            // Must be assigned before the state assignment below, because the waiting case calls
            // HexMapEditor.Current.ClearAllColoredCells.
            HexMapEditor.Current = transform.GetComponent<HexMapEditor>();
            InitSounds();
            StartChat();
            SetSoundState();
            SetMusicState();
            state = GameState.waiting;
        }

        /// <summary>
        /// Tracks are later played by name: interfaceWrong for refused taps and Tap for button
        /// presses, both through wrongTapSound. The ship deployment controllers each get one
        /// broken-module track.
        /// </summary>
        private void InitSounds()
        {
            wrongTapSound = GetComponent<SoundController>();
            wrongTapSound.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.interfaceWrong));
            wrongTapSound.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.Tap));

            timerSound.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.timer10Sec));

            shipDeploymentSounds = shipModulesGrid.GetComponent<SoundController>();
            shipDeploymentSounds.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.brokenModule1));            
            shipDeploymentSounds2.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.brokenModule2));
        }
        
        /// <summary>
        /// Creates the chat client from the hashed token and connects to the first address resolved
        /// for the chat host. Any failure is only logged, including an empty resolution that makes
        /// the [0] index throw, so the battle continues without chat.
        /// </summary>
        private void StartChat() {
            client = new ChatClient(Tokenizer.GetMd5Hash());
            try {
                System.Net.IPAddress ipAddress = System.Net.Dns.GetHostAddresses(StationManager.CHAT_URL)[0];
                client.Connect(ipAddress, StationManager.CHAT_PORT);
                // The chat room name is a fixed prefix plus the port, e.g. port 7001 gives
                // "Battle#7001".
                ChatManager.onChatConnect.Invoke("Battle#" + Globals.port);
                LogManager.SendMessage("Connect to port: "+ Globals.port);
            } catch (Exception e) {
                Debug.Log(e.ToString());
            }
        }
        
        /// <summary>
        /// The order matters: the grid is sized from the response before InitObjects places bodies
        /// on its cells.
        /// </summary>
        public void ClientInitialize(GameParameters response) {
            leaveBattleButton.onClick.RemoveAllListeners();
            leaveBattleButton.onClick.AddListener(() => PreExitShip());
            _response = response;
            LogManager.SendMessage("Server version: " + _response.ver);
            InitBattleGround();
            _turnTime = response.turnTime;
            InitObjects(response.ds);
        }

        private void InitBattleGround() {
            hexGrid.Init(_response.battleSizeX, _response.battleSizeZ);
        }

        /// <summary>
        /// Builds all bodies, selects one of our ships, prepares the scrollers and both camera
        /// input handlers, then hides the loading window. It stops the tips coroutine that Start or
        /// LoadMetaScene began.
        /// </summary>
        public void InitObjects(DataStorage ds) {
            ReCreateShips(ds, true);
            ActivateOurShip();
            UIScroller.Current.DeactivateContainersForStartGame();
            WeaponScroller.Current.StartGame();

            // A missing crew scroller is tolerated, so the rest of the start-up still runs.
            try {
                CrewScroller.Current.StartGame();
            } catch (NullReferenceException) {
            }

            gridCameraZoomSwipe.Init(false, gridCameraZoomSwipe.CallInputFieldForBattleGrid);
            uiCameraZoomSwipe.Init(true, uiCameraZoomSwipe.ClickModuleHex);

            downloadWindow.SetActive(false);
            StopCoroutine(_downloadCoroutine);
        }

        /// <summary>
        /// Instantiates the prefab registered for body.type under the ships container and copies
        /// body's id onto it. The new instance then reads its own data from ds, continuing from
        /// where the caller's read of body stopped, and registers itself in _allObjects.
        /// </summary>
        public void CreateObject(DataStorage ds, PhysicalBody body, bool firstTime) {
            PhysicalBody newObj = new PhysicalBody();

            if (objPrefabs.Find(s => s.type == body.type).obj != null) {
                newObj = Instantiate(objPrefabs.Find(s => s.type == body.type).obj, shipsContainer.transform);
                newObj.id = body.id;
                newObj.Init(ds, firstTime);
                // Dictionary.Add throws on a duplicate id. ReCreateShips calls this method only
                // for ids that are not yet present.
                _allObjects.Add(newObj.id, newObj);
                newObj.SetStartRotation();

                if (body.type == ECreatableObjects.ship) {
                    GenerateUIElements((Ship)newObj);
                }
            } else {
                Debug.Log(body.type + "не инициализирован");
            }
        }

        /// <summary>
        /// Marks the ship as ours when its token equals Globals.token, as a friend when the
        /// server's team list holds its id, and as an enemy otherwise. It then adds a ship button
        /// to the enemy or player container. Our ships also get one weapon view per weapon module
        /// and one crew view per crewmember, and their ids are recorded for EndTurn.
        /// </summary>
        private void GenerateUIElements(Ship s) {
            PlayerShipView newShipView = null;

            if (s.token.Equals(Globals.token)) {
                s.SetAllyState(AllyState.our);
            }
            else if (_response.team.Contains(s.id)) {
                s.SetAllyState(AllyState.friend);
            }
            else {
                s.SetAllyState(AllyState.enemy);
            }

            switch (s.allyState) {
                case AllyState.enemy:
                    newShipView = Instantiate(shipButtonPrefab, enemiesButtonContainer.transform, false);
                    break;
                case AllyState.friend:
                    newShipView = Instantiate(shipButtonPrefab, playersButtonContainer.transform, false);
                    break;
                case AllyState.our:
                    if (s.token.Equals(Globals.token)) {
                        newShipView = Instantiate(shipButtonPrefab, playersButtonContainer.transform, false);
                        List<Module> weapList = s.GetWeapons();
                        foreach (Module w in weapList) {
                            WeaponContainer newWeaponView = Instantiate(weaponContainerPrefab, weaponContainerContent, false);
                            newWeaponView.SetParameters(w, s.id);
                            UIScroller.Current.weaponContainers.Add(newWeaponView);
                        }

                        List<Crewmember> crewList = s.crews;
                        foreach (Crewmember crewmember in crewList) {
                            PlayerCrewView newCrewView = Instantiate(crewViewPrefab, crewContent, false);
                            newCrewView.Init(crewmember);
                            UIScroller.Current.crewContainers.Add(newCrewView);
                        }
                        _ourShipsId.Add(s.id);
                    }
                    break;
            }
            // If no case created a view, or no corp has a matching desc_id, the
            // NullReferenceException is caught and only logged. Creation of the other bodies then
            // continues.
            try {
                newShipView.icon.sprite = DontDestroy.corps.Find(c => c.desc_id == s.corp.desc).icon;
                newShipView.Init(s.id);
                UIScroller.Current.playerShipContainers.Add(newShipView);
            } catch (NullReferenceException) {
                Debug.Log("Ship not created");
            }
        }

        /// <summary>
        /// Selects the first ship marked ours in allObjectsList order. isFirst skips the state
        /// gate, since the state is still waiting at this point.
        /// </summary>
        private void ActivateOurShip() {
            foreach (PhysicalBody p in allObjectsList) {
                if (p is Ship && ((Ship)p).allyState == AllyState.our) {
                    SelectActiveShip(p.id, true);
                    return;
                }
            }
        }

        /// <summary>
        /// A sound level of exactly 1 shows one localised label, and any other level shows the
        /// other. SetMusicState below follows the same rule.
        /// </summary>
        private void SetSoundState()
        {
            soundStateText.text = (SoundManager.instance.GetSoundsLevel() == 1 ?
                DontDestroy.GetLoc(288) :
                DontDestroy.GetLoc(289));
        }

        private void SetMusicState()
        {
            musicStateText.text = (SoundManager.instance.GetMusicLevel() == 1 ?
                DontDestroy.GetLoc(315) :
                DontDestroy.GetLoc(316));
        }

        /// <summary>
        /// Shows the loading window with tips and leaves the room through StationManager.mmClient.
        /// It then disconnects chat if it exists, deletes the saved room token, and loads scene
        /// index 1 asynchronously.
        /// </summary>
        public void LoadMetaScene() {
            WinLose.gameOver = false;

            //show window
            downloadWindow.SetActive(true);
            _downloadCoroutine = StartCoroutine(StationManager.ShowTips(tips));

            // Failure to leave the room is ignored, so the scene change still happens.
            try {
                StationManager.mmClient.Leave(Globals.room_token);
            } catch (Exception e) {
            }

            if (client != null) {
                client.Disconnect();
            }

            PlayerPrefs.DeleteKey("room_token");

            //загрузка сцены
            SceneManager.LoadSceneAsync(1); //загружаем метасцену асинхронно
        }

        public void ChangeSoundState()
        {
            SoundManager.instance.SetSoundsLevel();
            SetSoundState();
        }

        public void ChangeMusicState()
        {
            SoundManager.instance.SetMusicLevel();
            SetMusicState();
        }

        /// <summary>
        /// скрытие панели выбора модулей для замены
        /// </summary>
        public void CloseShip() {
            shipModulesGrid.gameObject.SetActive(false);
        }

        /// <summary>
        /// Works only before the actions phase and for a ship that is not deactivated. The state
        /// becomes changeBiochip first so the activeBiochip setter accepts the view. Then the
        /// highlight depends on the effect type: cells within the longest weapon range for
        /// discharge, enemy ships' cells for injury and mf_enemy_captain, and scanned ships' cells
        /// for blackmark.
        /// </summary>
        public void GetBiochipArea(int biochipID, EffectType type, BiochipView biochipView) {

            if (state < GameState.actions && !activeShip.isDeactivated) {
                state = GameState.changeBiochip;
                activeBiochip = biochipView;
                _activeBiochipID = biochipID;

                switch (type) {
                    case EffectType.discharge:
                        List<Module> weapList = activeShip.GetWeapons();
                        int max_fire_range = 0;

                        foreach (var currentWeapon in weapList) {
                            // Keeps the largest fire range, e.g. weapons with ranges 3, 7 and 5
                            // give 7. With no weapons the range stays 0.
                            max_fire_range = currentWeapon.fire_range > max_fire_range ? currentWeapon.fire_range : max_fire_range;
                        }
                        // A range of 100 or more colours every cell instead of a radius around the
                        // ship. GetShootArea applies the same limit.
                        if (max_fire_range < 100) {
                            HexMapEditor.Current.EditCells(activeShip.cell, max_fire_range, EColors.biochipRange);

                        }
                        else {
                            HexMapEditor.Current.EditAllCells(activeShip.cell, EColors.biochipRange);
                        }
                        break;
                    case EffectType.mf_enemy_captain:
                    case EffectType.injury:
                        // Highlights every enemy ship's cell, whatever its distance.
                        List<Ship> enemies = allObjectsList.OfType<Ship>().ToList().FindAll(s => s.allyState == AllyState.enemy);
                        HexMapEditor.Current.SelectColor(EColors.biochipRange);
                        foreach (Ship ship in enemies) {
                            HexMapEditor.Current.EditCell(ship.cell);
                        }
                        break;

                    case EffectType.blackmark:
                        // Targets are the ships whose ids are in the active ship's scannedObjects,
                        // whatever their ally state.
                        enemies = allObjectsList.OfType<Ship>().ToList().FindAll(s => activeShip.scannedObjects.Contains(s.id));
                        HexMapEditor.Current.SelectColor(EColors.biochipRange);
                        foreach (Ship ship in enemies) {
                            HexMapEditor.Current.EditCell(ship.cell);
                        }
                        break;

                    default:
                        // Effect types without a target are saved at once for the ship's own cell.
                        // This path reads activeCrew.id, so a crew view must be selected, and
                        // _allActions must already hold an entry for the ship.
                        biochipView.SetBiochipInCrewView();
                        CreateAndSaveBiochipAction(activeShip.id, activeBiochipID, activeCrew.id, activeShip.cell);
                        state = GameState.planing;
                        break;
                }
            } else {
                FlashingForAction(Color.red);
            }
        }

        /// <summary>
        /// Tapping a weapon other than the selected one selects it, enters changeShot and colours
        /// its fire range around the ship. Tapping the selected weapon again returns to planing,
        /// and the state setter then clears the selection and the highlights.
        /// </summary>
        public void GetShootArea(WeaponContainer weaponContainer) {
            //если корабль не деактивирован и ход до окончания еще есть
            if (state < GameState.actions && !activeShip.isDeactivated) {
                //если клнут по кнопке не выделенного оружия
                if (activeShip.activeWeaponContainer == null || activeShip.activeWeaponContainer.weaponIndex != weaponContainer.weaponIndex) {
                    activeShip.activeWeaponContainer = weaponContainer;

                    state = GameState.changeShot;
                    Module w = activeShip.GetModule(weaponContainer.weaponIndex);

                    int fireRange = w.fire_range;
                    if (fireRange < 100) {
                        HexMapEditor.Current.EditCells(activeShip.cell, fireRange, EColors.shootRange);                        
                    }
                    else {
                        HexMapEditor.Current.EditAllCells(activeShip.cell, EColors.shootRange);
                    }
                } else if (activeShip.activeWeaponContainer != null) {
                    state = GameState.planing;
                }
            } else {
                FlashingForAction(Color.red);
            }
        }

        /// <summary>
        /// Each tap toggles between changeMove and planing. The move radius is flightRange scaled
        /// by the engine energy percentage and truncated, e.g. flightRange 10 with engines at 35
        /// gives (int)3.5 = 3 cells.
        /// </summary>
        public void GetMoveArea() {
            wrongTapSound.PlayTrack(SoundsContainer.TrackNames.Tap.ToString(), 0);

            if (state < GameState.actions && !activeShip.isDeactivated) {
                if (state != GameState.changeMove) {
                    state = GameState.changeMove;
                    // A stored destination that differs from the current cell is dropped when move
                    // selection opens again.
                    if (!activeShip.changedMoveCell.Equals(activeShip.cell)) {
                        activeShip.changedMoveCell = null;
                    }
                    int mRange = (int)(activeShip.generalParameters.flightRange * activeShip.energyDistribution.engines / 100f);
                    HexMapEditor.Current.EditCells(activeShip.cell, mRange, EColors.moveRange);                    
                } else {
                    state = GameState.planing;
                }
            } else {
                FlashingForAction(Color.red);
            }
        }

        /// <summary>
        /// Disables camera panning and shows the darkening overlay behind the energy distribution
        /// panel.
        /// </summary>
        public void OpenEnergyDistribution() {
            wrongTapSound.PlayTrack(SoundsContainer.TrackNames.Tap.ToString(), 0);

            if (state < GameState.actions && !activeShip.isDeactivated) {
                canCameraMove = false;
                energyDistributionDarker.SetActive(true);
                uiEnergyDistribution.Open();
            } else {
                FlashingForAction(Color.red);
            }
        }

        /// <summary>
        /// Clears the highlights, moves to waiting and tries to stop the phase timer. For each of
        /// our ships it creates an ActionsStruct if needed and stores an end-turn action that
        /// carries the ship's current energy distribution. All stored actions are then sent.
        /// </summary>
        public void EndTurn() {
            wrongTapSound.PlayTrack(SoundsContainer.TrackNames.Tap.ToString(), 0);

            if (state < GameState.actions) {
                Current.ClearBattleGrid();
                UIScroller.Current.ChangeState(UIEvent.endTurn);
                state = GameState.waiting;

                try {
                    // Any exception while stopping the timer is ignored, so the actions are still
                    // sent.
                    PhaseManager.Current.StopCoroutine(PhaseManager.Current.timer);
                }
                catch(Exception) {
                }

                foreach (int id in _ourShipsId) {
                    EndTurnAction end = new EndTurnAction(id);
                    end.energyDistribution = ((Ship)_allObjects[id]).energyDistribution;
                    if (!_allActions.Keys.Contains(id))
                        _allActions.Add(id, new ActionsStruct());
                    _allActions[id].endTurn = end;
                }
                //отправка данных
                Client.Current.SendActions();
                
            } else {
                FlashingForAction(Color.red);
            }
        }

        /// <summary>
        /// isFirst skips both the state gate and the key check. Only ships marked ours become
        /// active. The camera still moves to the body in every path, so shipId must be in
        /// _allObjects even when the selection is refused.
        /// </summary>
        public void SelectActiveShip(int shipId, bool isFirst = false) {
            if(isFirst || (state < GameState.actions && _allObjects.ContainsKey(shipId))) {
                if (((Ship)_allObjects[shipId]).allyState == AllyState.our) {
                    state = GameState.planing;
                    Ship ship = (Ship)GetObject(shipId);
                    ship.isActive = true;

                    Ship oldShip = activeShip;
                    activeShip = ship;

                    // The UI is told about a ship change only on a later selection that actually
                    // switches ships.
                    if (!isFirst && oldShip != activeShip)
                        UIScroller.Current.ChangeState(UIEvent.changeShip);

                    ClearBattleGrid();
                    activeCrew = null;
                    uiEnergyDistribution.SetDistribution(activeShip);
                    SetEnergyPercents();
                    ChangeActivePoints();

                    activeShip.SetHexColors();
                }
            } else {
                FlashingForAction(Color.red);
            }

            StartCoroutine(MoveAndZoomCam(_allObjects[shipId].transform.position));
        }

        /// <summary>
        /// Each tap toggles between cancelActions, which shows the cancel-all button, and planing.
        /// </summary>
        public void Cancel() {
            wrongTapSound.PlayTrack(SoundsContainer.TrackNames.Tap.ToString(), 0);

            if (state < GameState.actions && !activeShip.isDeactivated)
            {
                if (state == GameState.cancelActions)
                {
                    cancelAllButton.SetActive(false);   
                    state = GameState.planing;
                }
                else
                {
                    state = GameState.cancelActions;
                }
            }
            else
            {
                FlashingForAction(Color.red);
            }
        }

        /// <summary>
        /// Removes the active ship's whole ActionsStruct, takes back the biochips shown on that
        /// ship's crew views, and cancels the ship's own pending orders and UI. Points are
        /// refreshed and planing resumes. There is no state gate, so it runs in any phase.
        /// </summary>
        public void CancelAll() {
            wrongTapSound.PlayTrack(SoundsContainer.TrackNames.Tap.ToString(), 0);

            ClearBattleGrid();
            if (_allActions.ContainsKey(activeShip.id)) {
                _allActions.Remove(activeShip.id);
            }

            List<PlayerCrewView> crewList = UIScroller.Current.crewContainers.FindAll(s => s.shipID == activeShip.id);

            foreach (PlayerCrewView p in crewList) {
                p.DeactivateOldBiochip();
            }

            activeShip.CancelActions();
            ChangeActivePoints();            
            UIScroller.Current.CancelActions();
            cancelAllButton.SetActive(false);
            state = GameState.planing;
        }
        
        /// <summary>
        /// Opens the confirmation window. Old listeners are removed first, so confirming runs only
        /// the ship exit and then hides the window. PreEvacuation and PreReturnToStationWithoutShip
        /// follow the same pattern with their own action.
        /// </summary>
        public void PreExitShip() {
            wrongTapSound.PlayTrack(SoundsContainer.TrackNames.Tap.ToString(), 0);

            if (state < GameState.actions && !activeShip.isDeactivated) {
                endWindow.SetActive(true);
                battleEnd.text = DontDestroy.GetLoc(224);
                confirmButton.onClick.RemoveAllListeners();
                confirmButton.onClick.AddListener(() => ExitShip());
                confirmButton.onClick.AddListener(() => endWindow.SetActive(false));
            } else {
                FlashingForAction(Color.red);
            }
        }
        
        public void PreEvacuation()
        {
            wrongTapSound.PlayTrack(SoundsContainer.TrackNames.Tap.ToString(), 0);

            if (state < GameState.actions && !activeShip.isDeactivated)
            {                
                endWindow.SetActive(true);
                battleEnd.text = DontDestroy.GetLoc(344);
                confirmButton.onClick.RemoveAllListeners();
                confirmButton.onClick.AddListener(() => CreateAndSaveEvacuationAction(activeShip.id));
                confirmButton.onClick.AddListener(() => endWindow.SetActive(false));
            }
            else
            {
                FlashingForAction(Color.red);
            }
        }

        /// <summary>
        /// Has no state or ship gate, so it works even when no ship is available to exit.
        /// </summary>
        public void PreReturnToStationWithoutShip()
        {
            endWindow.SetActive(true);
            battleEnd.text = DontDestroy.GetLoc(515);
            confirmButton.onClick.RemoveAllListeners();
            confirmButton.onClick.AddListener(() => LoadMetaScene());
            confirmButton.onClick.AddListener(() => endWindow.SetActive(false));
        }

        public void ExitShip() {
            wrongTapSound.PlayTrack(SoundsContainer.TrackNames.Tap.ToString(), 0);

            Client.Current.ShipLeave();
        }

        /// <summary>
        /// Stores the destination coordinates, or clears the stored move when cell is null. The
        /// entry for id must already exist.
        /// </summary>
        public void CreateAndSaveMoveAction(int id, HexCell cell) {
            MoveAction m = new MoveAction(id);

            if (cell != null) {               
                m.changedMoveCell = cell.coordinates;
                _allActions[id].moveAction = m;
            } else {
                _allActions[id].moveAction = null;
            }
        }

        /// <summary>
        /// The weapon comes from the active ship's selected container, so one must be selected. The
        /// weapon index is cast to byte, so only 0–255 are kept unchanged. -1 is stored where no
        /// target module is given, while the overload below stores the chosen module index.
        /// </summary>
        public void CreateAndSaveShotAction(int id, HexCell shotToCell) {
            ShootAction shot = new ShootAction(id);
            shot.shotToModuleIndex = -1;
            shot.weaponToShot = (byte)activeShip.activeWeaponContainer.weaponIndex;
            shot.shotToCell = shotToCell.coordinates;
            _allActions[id].AddNewShot(shot);
        }

        public void CreateAndSaveShotAction(int id, HexCell shotToCell, int shotToModuleIndex) {
            ShootAction shot = new ShootAction(id);
            shot.weaponToShot = (byte)activeShip.activeWeaponContainer.weaponIndex;
            shot.shotToCell = shotToCell.coordinates;
            shot.shotToModuleIndex = shotToModuleIndex;
            _allActions[id].AddNewShot(shot);
        }
        
        /// <summary>
        /// Replaces any earlier biochip action for the ship. The magenta flash plays no wrong-tap
        /// sound, because the sound is played only for red.
        /// </summary>
        public void CreateAndSaveBiochipAction(int id, int biochipID, int crewmemberID, HexCell biochipCell) {
            UseBiochipAction bio = new UseBiochipAction(id);
            bio.cell = biochipCell;
            bio.crewmemberID = crewmemberID;
            bio.biochipDescriptionID = biochipID;
            _allActions[id].bioAction = bio;

            FlashingForAction(new Color(1, 0, 1, 1));
        }

        /// <summary>
        /// First wipes the active ship's orders with CancelAll. It then sets a three-turn
        /// evacuation countdown and marks the ship deactivated, so later planning taps on it are
        /// refused.
        /// </summary>
        public void CreateAndSaveEvacuationAction(int id)
        {
            CancelAll();
            EscapingAction e = new EscapingAction(id);
            _allActions[id].escapingAction = e;
            evacuationButton.color = Color.yellow;
            evacuationTurn.text = "" + 3;
            activeShip.evacuatedTurns = 3;
            activeShip.isDeactivated = true;

            UIScroller.Current.ChangeState(UIEvent.changeShip);
        }

        public void CheckAllActions(int id) {
            if (!_allActions.Keys.Contains(id))
                _allActions.Add(id, new ActionsStruct());
        }

        /// <summary>
        /// Removes the active ship's shots into this cell and always drops its biochip action,
        /// whether or not the biochip targeted this cell.
        /// </summary>
        public void DeleteActionsForActiveShipInCell(HexCell cell) {
            int shipId = activeShip.id;
            _allActions[shipId].DeleteShotsInCell(cell);
            _allActions[shipId].bioAction = null;
        }

        public void DeleteActionsForActiveShipInShip(int shipId, int indexModule) {
            int activeShipId = activeShip.id;
            Ship enemyShip = (Ship)GetObject(shipId);
            _allActions[activeShipId].DeleteShotsInModuleInShip(enemyShip, indexModule);
        }

        /// <summary>
        /// The text colour follows the share of energy left: above 66% is green, above 33% is
        /// yellow, and anything else is red. For example, 5 of 10 is above 3.3 but not above 6.6,
        /// so it shows yellow. With no active ship the slider goes to 0 and the text is emptied.
        /// </summary>
        public void ChangeActivePoints() {
            if (activeShip != null) {
                activePoints.text = activeShip.generalParameters.currentEnergy + " / " + activeShip.generalParameters.energy;
                activePointsSlider.maxValue = activeShip.generalParameters.energy;
                activePointsSlider.value = activeShip.generalParameters.currentEnergy;
                if (activeShip.generalParameters.currentEnergy > activeShip.generalParameters.energy * 0.66f) {
                    activePoints.color = Color.green;
                }
                else if (activeShip.generalParameters.currentEnergy > activeShip.generalParameters.energy * 0.33f) {
                    activePoints.color = Color.yellow;
                }
                else {
                    activePoints.color = Color.red;
                }
            } else {
                activePointsSlider.value = 0;
                activePoints.text = string.Empty;
            }
        }

        /// <summary>
        /// Cancels the pending orders of every ship, ours or not.
        /// </summary>
        public void CancelAllActionsForReconnect() {
            foreach (Ship s in _allObjects.Values.OfType<Ship>()) {
                s.CancelActions();
            }
        }

        /// <summary>
        /// Besides the general coloured cells, the move-path, shot-target and biochip-target
        /// colours are cleared one by one.
        /// </summary>
        internal void ClearBattleGrid() {
            HexMapEditor.Current.ClearAllColoredCells();
            HexMapEditor.Current.ClearSpecificCells(EColors.movePath);
            HexMapEditor.Current.ClearSpecificCells(EColors.shootTarget);
            HexMapEditor.Current.ClearSpecificCells(EColors.biochipTarget);
        }

        /// <summary>
        /// A request made while a flash is running is dropped, not queued.
        /// </summary>
        public void FlashingForAction(Color color) {
            if (_flashingCoroutine == null)
            {
                _flashingCoroutine = StartCoroutine(FlashingForActionCoroutine(color));
            }
        }

        /// <summary>
        /// Shows one localised message with the count when it is positive, and another otherwise.
        /// The alpha drops by 0.05 every 0.1 seconds from fully opaque, so the fade takes about two
        /// seconds.
        /// </summary>
        public IEnumerator TellWhatBattleFieldIsChanged(int count)
        {
            battleFieldIsChangedText.text = (count > 0 ? DontDestroy.GetLoc(481) + count : DontDestroy.GetLoc(482));
            battleFieldIsChangedText.color = Color.white;
            float alpha = battleFieldIsChangedText.color.a;

            while (alpha > 0f)
            {
                alpha -= 0.05f;
                battleFieldIsChangedText.color = new Color(1f, 1f, 1f, alpha);
                yield return new WaitForSeconds(0.1f);
            }

            yield return null;
        }

        private IEnumerator FlashingForActionCoroutine(Color color)
        {
            // Only red flashes play the wrong-tap sound.
            if (color == Color.red)
            {
                wrongTapSound.PlayTrack(SoundsContainer.TrackNames.interfaceWrong.ToString(), 0);
            }

            flashing.color = new Color(color.r, color.g, color.b, 0);
            // Two pulses. Each raises the alpha by 0.02 per frame until it passes 0.3, about 16
            // frames, clamps it to 0.3, then lowers it until it drops below 0 and clamps it to 0.
            for (int i = 0; i <= 1; i++)
            {
                while (flashing.color.a <= 0.3f)
                {
                    flashing.color = new Color(color.r, color.g, color.b, flashing.color.a + 0.02f);
                    yield return new WaitForEndOfFrame();
                }
                flashing.color = new Color(color.r, color.g, color.b, 0.3f);
                while (flashing.color.a >= 0)
                {
                    flashing.color = new Color(color.r, color.g, color.b, flashing.color.a - 0.02f);
                    yield return new WaitForEndOfFrame();
                }
                flashing.color = new Color(color.r, color.g, color.b, 0);
            }
            // Clearing the handle lets FlashingForAction start the next flash.
            _flashingCoroutine = null;
        }
        
        /// <summary>
        /// Returns null when no weapon view matches both the ship id and the module index.
        /// </summary>
        public WeaponContainer GetWeaponContainer(int shipID, int moduleIndex) {
            return UIScroller.Current.weaponContainers.Find(w => w.shipID == shipID && w.weaponIndex == moduleIndex);
        }

        public List<Text> GetWeaponInfoTexts() {
            return weaponInfoTexts;
        }

        /// <summary>
        /// Index 0 shows engines, 1 shields and 2 weapons. Values are truncated, e.g. 33.9 shows
        /// "33%".
        /// </summary>
        public void SetEnergyPercents() {
            percents[0].text = (int)activeShip.energyDistribution.engines + "%";
            percents[1].text = (int)activeShip.energyDistribution.shields + "%";
            percents[2].text = (int)activeShip.energyDistribution.weapons + "%";
        }

        /// <summary>
        /// Groups results by owner id in PhaseManager, creating the list the first time an owner
        /// appears.
        /// </summary>
        public void AddIterationResult(ResultSaver s) {
            if (!PhaseManager.Current.resultSave.ContainsKey(s.ownerID))
                PhaseManager.Current.resultSave.Add(s.ownerID, new List<ResultSaver>());

            PhaseManager.Current.resultSave[s.ownerID].Add(s);
        }

        public PhysicalBody GetObject(int i) {
            if (_allObjects.ContainsKey(i)) {
                return _allObjects[i];
            }
            return null;
        }

        /// <summary>
        /// Returns the first body whose cell equals the given cell. It returns null when none
        /// matches or when the search throws NullReferenceException.
        /// </summary>
        public PhysicalBody GetObjectInCell(HexCell cell) {
            try {
                return allObjectsList.Find(s => s.cell.Equals(cell));
            }
            catch (NullReferenceException) {
                return null;
            }
        }

        /// <summary>
        /// Reads bodies until ds is empty. Each header is first read into a temporary PhysicalBody
        /// only to learn its id, then the body is either created or updated from the rest of the
        /// stream. Known bodies missing from this message start their fade-out if visible, but they
        /// stay in _allObjects.
        /// </summary>
        public void ReCreateShips(DataStorage ds, bool firstTime) {
            List<int> recievedObjects = new List<int>();

            while (!ds.Empty) {
                PhysicalBody newObj = new PhysicalBody();
                newObj.Init(ds, true);

                if (!_allObjects.ContainsKey(newObj.id)) {
                    CreateObject(ds, newObj, firstTime);
                } else {
                    _allObjects[newObj.id].Init(ds);
                }
                recievedObjects.Add(newObj.id);
            }

            // The missing-body check runs only when the received count differs from the known
            // count.
            if (recievedObjects.Count != allObjectsList.Count) {
                List<PhysicalBody> diff = new List<PhysicalBody>();
                diff.AddRange(allObjectsList.FindAll(s => !recievedObjects.Contains(s.id)));
                foreach (PhysicalBody s in diff) {
                    //эффект  распыления
                    if (s.visible) {
                        StartCoroutine(s.Attenuation());
                    }
                }
            }
        }

        /// <summary>
        /// Only stops the body's coroutines. The object stays in _allObjects and in the scene.
        /// </summary>
        public void DestroyObject(PhysicalBody s) {
            s.StopAllCoroutines();
        }

        public void EndGame(bool tutorial) {
            battleResultPanel.SetActive(true);
            Client.Current.GameEnd();
            BattleResults.Current.Init(tutorial);
        }

        /// <summary>
        /// An empty list is replaced by the fully deserialized list. Otherwise only incoming items
        /// equal to an existing entry replace it in place, and items with no match are not added.
        /// What counts as a match is up to TData.Equals.
        /// </summary>
        public static void RefreshList<TData>(ref List<TData> list, DataStorage ds) where TData : IDeepDeserializable, new()
        {
            if (list.Count == 0)
            {
                list = new List<TData>();
                list.DeserializeFrom(ds);
                return;
            }
            var temp = new List<TData>();
            temp.DeserializeFrom(ds);
            foreach (var item in temp)
            {
                var index = list.FindIndex(s => s.Equals(item));
                if (index != -1)
                {
                    list[index] = item;
                }
            }
        }

        private void OnApplicationPause(bool pause)
        {
            // Pauses are ignored while the loading window is up, for example during start-up or
            // while leaving.
            if (downloadWindow.activeInHierarchy)
                return;

            if (pause)
            {
                pauseDate = DateTime.Now;
            }
            else
            {
                // On resume after more than 240 seconds away, the loading window is shown and the
                // named scene loads. A 300-second pause reloads, while 180 seconds does not.
                if ((DateTime.Now - pauseDate).TotalSeconds > 240)
                {
                    downloadWindow.SetActive(true);
                    SceneManager.LoadSceneAsync("new_scene");
                }
            }
        }

        /// <summary>
        /// Pads single characters to two, e.g. 7 gives "07" and 12 stays "12". -5 is already two
        /// characters and stays unchanged.
        /// </summary>
        private static string IntToDoubleString(int number)
        {
            string result = "" + number;

            if (result.Length < 2)
            {
                result = "0" + result;
            }

            return result;
        }

        /// <summary>
        /// Truncates to whole seconds, so 125.9 becomes 125 and gives "02:05". Minutes are not
        /// capped, e.g. 6000 seconds gives "100:00".
        /// </summary>
        public static string FormatFloatToTime(float timeInSeconds)
        {
            int time = (int)timeInSeconds;
            var minutes = time / 60;
            var seconds = time % 60;
            return IntToDoubleString(minutes) + ":" + IntToDoubleString(seconds);
        }

        /// <summary>
        /// Fixes the direction of each axis once, then starts three independent coroutines that
        /// step x, z and orthographic size by camMoveSpeed per frame. The zoom target is always
        /// size 100, and the y position is never changed.
        /// </summary>
        public IEnumerator MoveAndZoomCam(Vector3 vector) {
            float orthographicSize = 100;
            float deltaX;
            if (gridCameraZoomSwipe.transform.position.x > vector.x) {
                deltaX = -camMoveSpeed;
            } else {
                deltaX = camMoveSpeed;
            }
            float deltaZ;
            if (gridCameraZoomSwipe.transform.position.z > vector.z) {
                deltaZ = -camMoveSpeed;
            } else {
                deltaZ = camMoveSpeed;
            }

            float deltaSize;
            if (mainCamera.orthographicSize > orthographicSize) {
                deltaSize = -camMoveSpeed;
            } else {
                deltaSize = camMoveSpeed;
            }

            StartCoroutine(MoveX(vector.x, deltaX));
            StartCoroutine(MoveZ(vector.z, deltaZ));
            StartCoroutine(MoveSize(orthographicSize, deltaSize));
            yield return null;
        }

        private IEnumerator MoveX(float x, float deltaX) {
            // Steps until within camMoveSpeed of the target, then snaps exactly. For example, from
            // 0 toward 23 with speed 5 it stops at 20 and snaps to 23. MoveZ and MoveSize below
            // use the same step-and-snap rule.
            while (Mathf.Abs(gridCameraZoomSwipe.transform.position.x - x) > camMoveSpeed) {
                gridCameraZoomSwipe.transform.position += new Vector3(deltaX, 0);
                yield return null;
            }
            gridCameraZoomSwipe.transform.position = new Vector3(x, gridCameraZoomSwipe.transform.position.y, gridCameraZoomSwipe.transform.position.z);
            yield return null;
        }

        private IEnumerator MoveZ(float z, float deltaZ) {
            while (Mathf.Abs(gridCameraZoomSwipe.transform.position.z - z) > camMoveSpeed) {
                gridCameraZoomSwipe.transform.position += new Vector3(0, 0, deltaZ);
                yield return null;
            }
            gridCameraZoomSwipe.transform.position = new Vector3(gridCameraZoomSwipe.transform.position.x, gridCameraZoomSwipe.transform.position.y, z);
            yield return null;
        }

        private IEnumerator MoveSize(float orthographicSize, float deltaSize) {
            while (Mathf.Abs(mainCamera.orthographicSize - orthographicSize) > camMoveSpeed) {
                mainCamera.orthographicSize += deltaSize;
                yield return null;
            }
            mainCamera.orthographicSize = orthographicSize;
            yield return null;
        }
    }
}
