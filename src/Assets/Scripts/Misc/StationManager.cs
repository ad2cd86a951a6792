/*
 * Runs the game's loading screen and keeps shared station state for the rest of the scene. Start
 * launches the StartGame coroutine, which runs these steps in order: check the two local data
 * files against the server, load every database object and sector, authorise the player, wait for
 * station and user data in ResponseRequestClass, handle the tutorial, build the station view,
 * connect to chat and mail, then hide the download window. Static flags such as isEntered,
 * isFilesLoaded and _tutorial, and the static objects list, survive scene reloads, so later loads
 * skip the downloading and parsing. It also holds every server endpoint, the loading-screen tips,
 * and helpers for time formatting, resource labels and name registration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ZalteNix.SpaceStationMVC;
using COSHChatClient;
using COSHMMClient;
using E7.Introloop;
using I2.Loc;
using JsonParcer;
using Newtonsoft.Json;
using OneSignalPush.MiniJSON;
using SimpleJSON;
using stationGrid;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class StationManager : AutoSingletonBehaviour<StationManager>
{
    #region URLs

    /// <summary>
    /// Base server address. The GAME_API_URL environment variable overrides it when the class is
    /// first initialised. Every endpoint below is joined to this value once at type initialisation,
    /// so changing the variable later has no effect.
    /// </summary>
    public static readonly string URL = Environment.GetEnvironmentVariable("GAME_API_URL") ?? "http://api.game.example";

    /// <summary>
    /// Chat host and TCP port. ConnectToChat and PingHost both use them, so a change here affects
    /// the connect attempt and the reachability check alike.
    /// </summary>
    public static readonly string CHAT_URL = Environment.GetEnvironmentVariable("GAME_CHAT_HOST") ?? "services.game.example";
    public static readonly int CHAT_PORT = 3001;

    /// <summary>
    /// Each POST_* constant is the base URL plus a fixed path. Callers send a JSON body, usually
    /// holding at least the player's token, through ResponseRequestClass.SendResponce.
    /// </summary>
    public static readonly string POST_GET_NOW_TIME = URL + "/api/time/get";

    public static readonly string POST_ADD_USER_URL = URL + "/api/authguest";

    public static readonly string POST_CHECK_DB_JSON = URL + "/api/update/info";

    public static readonly string POST_GET_STATION = URL + "/api/station/get";

    public static readonly string POST_BUILD = URL + "/api/building/buy";

    public static readonly string POST_FAST_BUILD = URL + "/api/building/boost";

    public static readonly string POST_CONFIRM_BUILD = URL + "/api/building/confirm";
    public static readonly string POST_CANCEL_BUILD = URL + "/api/building/delete";

    public static readonly string POST_CHECK_MODULES = URL + "/api/item/check";

    public static readonly string POST_BUILD_MODULES = URL + "/api/item/buy";

    public static readonly string POST_DELETE_MODULE = URL + "/api/production/delete";

    public static readonly string POST_COLLECT_PROD = URL + "/api/building/production";

    public static readonly string POST_GET_ACADEMY_LIST = URL + "/api/academy/get/list";

    public static readonly string POST_BUY_RECROOT = URL + "/api/crew/buy";

    public static readonly string POST_REFRESH_ACADEMY = URL + "/api/academy/update";

    public static readonly string POST_ASSEMBLY_SHIP = URL + "/api/assembly";

    public static readonly string POST_MOVE_ON_SECTOR = URL + "/api/ship/move";

    public static readonly string POST_REASSEMBLY_SHIP = URL + "/api/reassembly";

    public static readonly string POST_GET_SHIPS = URL + "/api/ship/get";

    public static readonly string POST_GET_SECTORS = URL + "/api/sectors/get";

    public static readonly string POST_GET_TEMPLATES = URL + "/api/template/get";

    public static readonly string POST_SAVE_TEMPLATES = URL + "/api/template/add";

    public static readonly string POST_DELETE_TEMPLATES = URL + "/api/template/delete";

    public static readonly string POST_EQUIP_RECROOTS = URL + "/api/ship/combine";

    public static readonly string POST_DELETE_RECROOT = URL + "/api/crew/dismiss";

    public static readonly string POST_GET_MEDICAL_CREW = URL + "/api/medical/get/crew";

    public static readonly string POST_CHECK_HEAL_TIME = URL + "/api/medical/toheal";

    public static readonly string POST_HEAL_RECROOT = URL + "/api/medical/heal";

    public static readonly string POST_COLLECT_BONUS = URL + "/api/bonus/collect";

    public static readonly string POST_GET_DEAD_CREW = URL + "/api/medical/get/dead";

    public static readonly string POST_CLONE_DEAD_CREW = URL + "/api/medical/clone";

    public static readonly string POST_SET_BIOCHIP = URL + "/api/medical/set/biochip";

    public static readonly string POST_DELETE_BIOCHIP = URL + "/api/medical/delete/biochip";

    public static readonly string POST_HEAL_CONFIRM = URL + "/api/medical/confirm";

    public static readonly string POST_BOOST_PROD = URL + "/api/item/boost";

    public static readonly string POST_CHECK_NAME = URL + "/api/checkname";

    public static readonly string POST_END_ASSEMBLY = URL + "/api/endassembly";

    public static readonly string POST_SPEED_ASSEMBLY = URL + "/api/ship/assembly/speedup";

    public static readonly string POST_SEND_ONESIGNAL_TOKEN = URL + "/api/fetchos";

    public static readonly string POST_RESET_STATION = URL + "/api/tutorial/regenerate";
    public static readonly string POST_COMPLETE_TUTORIAL = URL + "/api/tutorial/complete";

    public static readonly string POST_GET_STATISTIC = URL + "/api/statistics/get";

    public static readonly string POST_GET_USER = URL + "/api/get/user";

    public static readonly string POST_SHIP_MOVE_STATUS = URL + "/api/ship/travel/status";

    public static readonly string POST_SHIP_MOVE_FAST = URL + "/api/ship/travel/boost";

    public static readonly string POST_GET_CORP_INVENTORY = URL + "/api/corporation/storage/show";
    public static readonly string POST_GET_CORP_MEMBERS = URL + "/api/corporation/getmembers";
    public static readonly string POST_GET_CORP_INFO = URL + "/api/corporation/getinfo";
    public static readonly string POST_GET_MEMBER_REQUESTS = URL + "/api/corporation/administration/getjoinrequests";
    public static readonly string POST_GET_CORP_ACCEPT_MEMBER_REQUEST = URL + "/api/corporation/administration/accept";
    public static readonly string POST_GET_CORP_REJECT_MEMBER_REQUEST = URL + "/api/corporation/administration/decline";
    public static readonly string POST_GET_CORPS_LIST = URL + "/api/corporation/all";
    public static readonly string POST_GET_CORP_ENTER = URL + "/api/corporation/enter";
    public static readonly string POST_GET_CORP_LEAVE = URL + "/api/corporation/quit";
    public static readonly string POST_CREATE_CORP = URL + "/api/corporation/establish";
    public static readonly string POST_CORP_SET_RANK = URL + "/api/corporation/administration/setrank";
    public static readonly string POST_CORP_REMOVE_MEMBER = URL + "/api/corporation/administration/kick";

    public static readonly string POST_CORP_PUT_ITEM = URL + "/api/corporation/storage/put";
    public static readonly string POST_CORP_TAKE_ITEM = URL + "/api/corporation/storage/take";

    public static readonly string POST_CORP_UPDATE = URL + "/api/corporation/update";

    public static readonly string POST_MODULE_SELL = URL + "/api/item/sell";
    public static readonly string POST_BUILD_MOVE = URL + "/api/building/move";

    public static readonly string POST_GET_SECTOR_TIME = URL + "/api/ship/arrival/get";

    public static readonly string POST_GET_DONATE_ITEMS = URL + "/api/premium/get";
    public static readonly string POST_BUY_DONATE_ITEM = URL + "/api/premium/buy";

    public static readonly string POST_CLEAR_CREWS = URL + "/api/ship/dismiss";
    public static readonly string POST_CHEAT = URL + "/api/cheat";

    public static readonly string POST_SEND_DIGGER = URL + "/api/asteroid/sendengineer";

    public static readonly string POST_CHECK_ASTEROID = URL + "/api/asteroid/condition";
    
    public static readonly string POST_COMPLETE_PHASE = URL + "/api/tutorial/nextphase";
    public static readonly string POST_RESTART_PHASE = URL + "/api/tutorial/restart/phase";

    public static readonly string POST_BIND = URL + "/api/link";
    public static readonly string POST_LOGIN = URL + "/api/auth";
    public static readonly string POST_LOAD_MAIL = URL + "/api/mail/inbox";
    public static readonly string POST_MAIL_IS_READ = URL + "/api/mail/markasread";
    public static readonly string POST_MAIL_DELETE = URL + "/api/mail/delete";

    public static readonly string POST_PASSWORD_RECOVER = URL + "/api/recover";

    public static readonly string POST_GET_ACHIEVEMENTS = URL + "/api/get/achievements";

    public static readonly string POST_GET_TOP = URL + "/api/rating/get";
    
    #endregion

    /// <summary>
    /// Serializable container for a string-keyed field map.
    /// </summary>
    [Serializable]
    public struct Request
    {
        public Dictionary<string, string> fields;
    }

    public UnityEngine.UI.Text versionTextField;
    public string version;

    [SerializeField] private List<BigModule> allBigModules = new List<BigModule>();

    /// <summary>
    /// Handles of the running fade coroutines started by ShowAdded. ShowAdded stops them all before
    /// starting a new one, so only one gain label fades at a time.
    /// </summary>
    private List<Coroutine> addCors = new List<Coroutine>();

    public int count = 0;

    /// <summary>
    /// Holds the raw station JSON copied in StartGame before the resources are parsed from it.
    /// </summary>
    private string json = string.Empty;

    /// <summary>
    /// The single running name-check coroutine. CheckName stops the previous one before starting
    /// another, so only the latest typed name is checked.
    /// </summary>
    private Coroutine requestCor = null;

    /// <summary>
    /// Indexes into the fileBase array of DownloadFiles, naming which local data files must be
    /// deleted and downloaded again. Awake clears it so that each scene load starts with an empty
    /// list.
    /// </summary>
    public List<int> filesToReload = new List<int>();

    /// <summary>
    /// Name the player typed in the registration window. ValidateName sets it, and CheckName and
    /// TimeoutChecker read it. Autorization resets it to empty.
    /// </summary>
    private string _reg_name;

    [SerializeField] public UnityEngine.UI.Text rankText;
    [SerializeField] public UnityEngine.UI.Slider rankSlider;
    /// <summary>
    /// Resource labels indexed like Globals.resources. RepeatResources writes entries 0 to 4, so
    /// the array needs at least five entries.
    /// </summary>
    [SerializeField] private UnityEngine.UI.Text[] tResourcesAmount;
    /// <summary>
    /// Floating "+N" labels, one per resource index, that ShowAdded and ShowCor fade out.
    /// </summary>
    public UnityEngine.UI.Text[] added;
    public GameObject getRegWindow
    {
        get { return regWindow; }
    }

    public UnityEngine.UI.Text getRegName
    {
        get { return regName; }
    }

    /// <summary>
    /// Write-only access to needReg. Autorization uses it to mark that no stored name exists and
    /// registration is required.
    /// </summary>
    public bool setNeedReg
    {
        set { needReg = value; }
    }

    public UnityEngine.UI.Text debug = null;

    /// <summary>
    /// Folder under the persistent data path where the loc.db and db.db files used by DownloadFiles
    /// and DBParser live.
    /// </summary>
    public static string DataPath
    {
        get { return Application.persistentDataPath + "/DataBase"; }
    }

    public static string SavePath
    {
        get { return Application.persistentDataPath + "/Save"; }
    }

    public stationGrid.ModulePanelOpener windowModule;

    public GameObject stationPanel;

    public stationGrid.GridBuilder stationGrid;

    public Text tipField;

    public ShieldTimer protect;

    [SerializeField] private SystemRotator solarRotator;

    public UnityEngine.UI.Image progressBar;

    /// <summary>
    /// Russian loading-screen tips. SetRandomTip picks from this list when DBParser.lang is "ru"
    /// and from enTips otherwise, using the chosen list's own count for the random range.
    /// </summary>
    public static List<string> ruTips = new List<string>()
    {
        "Чем дальше перелет, тем больше награда.",
        "Члены экипажа, выполняющие одну и ту же функцию, могут поссориться, если находятся на одном корабле, что, разумеется, снижает эффективность в бою.",
        "В ходе разработки ни один космический грузчик не пострадал.",
        "Главный недостаток дальних перелетов - большая вероятность наткнуться на пиратов.",
        "При перераспределении энергии помните: лишив энергии какой-то элемент корабля, Вы его отключаете.",
        "Нападение на чужую станцию понижает Ваш рейтинг, зато приносит большую награду.",
        "Улучшите Командный центр до 3-го уровня, чтобы получить еще одного Инженера.",
        "Улучшите Ангар до 3-го уровня, чтобы получить еще одного Капитана.",
        "Эффекты биочипов активируются в начале хода.",
        "Очередность действий в бою относится только к нанесению урона, т.е. к выстрелам из орудий.",
        "Вступайте в Корпорацию, чтобы обмениваться модулями, корпусами, кораблями и командами с другими игроками.",
        "Эвакуация занимает время, при этом все элементы корабля отключаются, поэтому старайтесь как можно выгоднее подгадать время для эвакуации.",
        "Чем дальше летит корабль в бою, тем больше вероятность уворота от атаки противника. Но не стоит забывать, что там можно улететь за радиус действий большинства орудий.",
        "В случае дисконекта Вашего устройства во время боя, Ваш корабль начнет бегство с поля боя.",
        "В зоне действия сканера можно вести прицельный огонь по модулям противника.",
        "За пределами зоны действия радара противник становится невидим.",
        "В боях типа Хаос можно получить много очков рейтинга, впрочем, можно и много потерять.",
        "При хорошей команде и правильной тактике, можно выйти победителем из любого боя.",
        "Если разрушен модуль, в котором сидит член команды, то он получит ранение и излечимую травму после боя.",
        "После боя есть небольшая вероятность, что члены команды получат неизлечимую травму.",
        "Улучшайте станцию, чтобы увеличить ее выживаемость против атак других игроков.",
        "Победы над пиратами приносят фрагменты чертежей.",
        "Каждый член команды может нести в себе лишь три биочипа. Удаление ненужного биочипа может травмировать.",
        "Награду после боя Вы получите лишь после того, как Ваш корабль(или спасательная капсула) вернется обратно на станцию.",
        "Если чувствуете, что проигрываете бой, то лучше спасайте корабль(или команду).",
        "Постройка отсеков станций занимает время. Наличие нескольких инженеров позволит строить одновременно несколько отсеков.",
        "Корабль не может летать без капитана!",
        "Вы можете устанавливать любые модули на корпуса, однако Реактор, Двигатель и Капитанский мостик должны быть обязательно!",
        "Реактор определяет энергию(очки действия), которую вы можете использовать в бою.",
        "Есть пассивные и активные модули. Пассивные уменьшают энергию реактора в бою, а активные используют энергию во время хода(если им назначили действия).",
        "Если во время боя не хватает энергии, то самые энергозатратные модули скорее всего отключатся.",
        "Без реактора, корабль лишь куча металлолома.",
        "Это просто загрузка.",
        "Капитан воодушевляет команду и улучшает ее эффективность.",
        "Хороший Пилот позволяет кораблю увернуться от вражеского выстрела, даже если корабль стоит на месте.",
        "Стрелок уменьшает шанс на уворот противника.",
        "Механик может починить любой модуль, правда, может и не починить.",
        "Тактик дает шанс для нанесения двукратного урона.",
        "Радиотехник увеличивает радиус действия радаров и сканеров.",
        "Без радаров и сканеров радиус видимости ограничен радиусом 2.",
        "Зарабатывайте ранги, чтобы получить возможность улететь как можно дальше, а также чтобы нанимать команду более высокого уровня.",
        "Остерегайтесь астероидов во время битвы, они могут уничтожить Ваш корабль.",
        "Уборка мусора(астероидов) возле станции занимает время, но приносит награду.",
        "Бронепластины увеличивают прочность модулей.",
        "Модули корабля могут быть неуязвимы, если есть модули, которые их прикрывают(т.е. имеет модули по соседству).",
        "Отсеки станции могут быть неуязвимы, если есть отсеки, которые их прикрывают(т.е. имеет отсеки по соседству).",
        "if (Captain == Rick) if (Rick == Boozer) if (have.Morty) if (Morty == stupid)",
        "Все найденные Вами баги на самом деле фичи. Наверное.",
        "Коллапсирующая пушка стреляет гравитационной нестабильностью, которая как липучка прилепляется к кораблю, затем наращивает свой потенциал массы, тем самым тормозя корабль, в конце набирает критическую массу и разрушается, нанося урон",
        "Если в гравитационную нестабильность попадает снаряд другого орудия, то нестабильность поглощает снаряд, при этом увеличивая свой опасный потенциал."
    };

    public static List<string> enTips = new List<string>()
    {
        "The further the flight, the greater the reward.",
        "Crew members performing the same function may argue, if they are on the same ship. It reduces effectiveness in battle.",
        "During the development no space loader was harmed.",
        "The main flaw of long-distance flights is a high probability to run into pirates.",
        "When redistributing energy, remember: if you take away energy from some element of the ship, you turn it off.",
        "Attacking someone else's station lowers your rating, but brings a great reward.",
        "Upgrade the Command Center to level 3 to get one more Engineer.",
        "Upgrade the Hangar to level 3 to get one more Captain.",
        "Effects of biochips are activated at the beginning of the move.",
        "The sequence of actions in combat refers only to damage from gunshots.",
        "Join the Corporation to exchange modules, cases, ships and crews with other players.",
        "Evacuation takes time, plus all the elements of the ship turn off, so try to predict the best time for evacuation.",
        "The further the ship goes in a battle, the greater the probability of dodging the enemy attack. But don't forget that you can go there beyond the radius of action of most guns.",
        "If the device disconnects during combat, your ship will escape from the battlefield.",
        "You can target enemy ship modules in the scaner area of effect.",
        "Enemy becomes invisible outside the range of the radar.",
        "You can get a lot of rating points In Chaos type battles, but you can lose a lot though.",
        "You can be a winner in any battle if you have a good team and right tactics.",
        "If a module with a crew member in it is destroyed, crew member will receive injury and curable trauma after the battle.",
        "After the battle, there is a small chance that the crew member will receive incurable trauma.",
        "Upgrade the station to increase its survivability against other players' attacks.",
        "Victories over pirates bring fragments of blueprints.",
        "Each member of the crew can carry only three biochips. Removing a useless biochip can be traumatic.",
        "You will receive a reward after the battle only after your ship (or rescue capsule) will return to the station.",
        "If you feel that you are losing the fight, then you better save the ship (or crew).",
        "The construction of the station compartments takes time. If you have several engineers, they will build some compartments simultaneously.",
        "A ship can't fly without a captain!",
        "You can install any modules on your hulls, however Reactor, Engine and Captain bridge should be on their places!",
        "The reactor determines the energy (action points) that you can use in battle.",
        "There are passive and active modules. Passive ones reduce energy of reactor in battle, and the active ones use energy during your turn (if they have been assigned actions).",
        "If there's not enough energy during a battle, the most energy consuming modules will probably be disabled.",
        "Without a reactor, the ship is just a pile of scrap metal.",
        "It's just loading.",
        "The captain inspires the crew and improves its effectiveness.",
        "A good pilot allows the ship to dodge an enemy shot, even if the ship doesn't move.",
        "A gunner reduces the chance to dodge an enemy.",
        "The mechanic can repair any module, or he can fail.",
        "Tactician gives the chance to deal double damage.",
        "Radioman increases the radius of radar and scanners action.",
        "Without radars and scanners, the radius of visibility is limited by a radius 2.",
        "Earn ranks to get the opportunity to fly away as far as possible, and also to hire a higher level crew.",
        "Beware of asteroids during a battle, they can destroy your ship.",
        "Garbage collection (asteroids) near the station takes time, but brings reward.",
        "Armor plates increase durability of the modules.",
        "Modules of a ship can be invulnerable if there are modules that have them covered (i.e. there are modules nearby).",
        "Station compartments can be invulnerable if there are compartments that have them covered (i.e. there are compartments nearby).",
        "if (Captain == Rick) if (Rick == Boozer) if (have.Morty) if (Morty == stupid)",
        "All the bugs you found are actually features. Probably.",
        "The collapsing gun shoots gravitational instability, which like a velcro sticks to the ship. Then it increases its mass potential slowing down the ship. In the end it accumulates a critical mass and collapses dealing damage.",
        "If the shell of another gun gets into the gravitational instability it absorbs the shell, while increasing its dangerous potential."
    };

    [HideInInspector] public int[] modulesLevel;

    public GameObject downloadWindow;

    /// <summary>
    /// Every parsed database object, filled once by TipInit. Because it is static, a later
    /// StartGame in the same session finds it non-empty and skips parsing.
    /// </summary>
    public static List<DB> objects = new List<DB>();

    [SerializeField] private Transform downloadIcon;

    [SerializeField] private Transform smallShips;

    [SerializeField] private SmallShipsMoving smallShipPrefab;

    /// <summary>
    /// Decorative small ships around the station. ReInit destroys and rebuilds this list on every
    /// call.
    /// </summary>
    private List<SmallShipsMoving> smallShipsList;

    [SerializeField] private GameObject regWindow;

    public Button regConfButton;

    public Button settingsButton;

    public Button rewardsButton;

    public Button spaceMapButton;

    [SerializeField] private Text regName;

    [SerializeField] private Text number;

    private bool needReg = false;

    private static string locJson = null;
    private static string dbJson = null;

    /// <summary>
    /// Whether the e-mail binding warning may appear after loading. RejectBind clears it, and being
    /// static it stays cleared for the rest of the session.
    /// </summary>
    public static bool showBindTip = true;

    /// <summary>
    /// Set at the end of DownloadFiles once both data files are checked and any marked for reload
    /// are fetched again.
    /// </summary>
    public static bool isFilesLoaded = false;

    public static MMClient mmClient;

    /// <summary>
    /// Returns installed Onesignal Player Id
    /// </summary>
    private string _onesignal_player_id;

    private string _onesignal_push_token;

    /// <summary>
    /// Result of PingHost in Start. When it is false, ConnectToChat hides the chat button instead
    /// of connecting.
    /// </summary>
    private bool _chatEnable;

    /// <summary>
    /// Tip rotation coroutine. StartGame stops it after setting isEntered.
    /// </summary>
    private Coroutine tipCor;

    /// <summary>
    /// Marks that the tutorial is running in this session. StartGame uses it to start the tutorial
    /// directly instead of restarting the phase and asking, and to suppress the bind warning.
    /// </summary>
    public static bool _tutorial;

    public static bool skipTutorial;

    /// <summary>
    /// Becomes true at the end of the first StartGame. Later loads then skip DownloadFiles, and
    /// ShowTips shows a single tip instead of looping.
    /// </summary>
    public static bool isEntered;

    public static ChatClient client;

    /// <summary>
    /// Cleared when joining the common or corporate chat channel throws.
    /// </summary>
    public static bool isConnected;

    /// <summary>
    /// First StationManager to wake. Awake assigns it only while it is null, so a later instance
    /// does not replace it.
    /// </summary>
    public static StationManager instance;

    /// <summary>
    /// Callback field that Awake subscribes onGetOneSignalPlayerID to. IdsAvailable is given the
    /// method directly.
    /// </summary>
    private OneSignal.IdsAvailableCallback getOneSignalPlayerID;
    
    [ContextMenu("GetItemsCount")]
    private void GetItemsCount()
    {
        // Editor context-menu helper that logs how many loaded database objects have the
        // SolarBattery window type.
        Debug.Log(objects.FindAll(o => o.wType == GridBuilder.WindowType.SolarBattery).Count);
    }

    /// <summary>
    /// Установка случайной отображающейсь подсказки на сцене
    /// </summary>
    /// <param name="tipField">Текстовое поле для установки подсказки</param>
    public static void SetRandomTip(Text tipField)
    {
        // Draws an index in the range of the list for the current language, then reads the same
        // language's list, so the index always fits the list it is used with.
        int rnd = Random.Range(0, DBParser.lang == "ru" ? ruTips.Count: enTips.Count);
        tipField.text = DBParser.lang == "ru"? ruTips[rnd] : enTips[rnd];
    }

    /// <summary>
    /// Шаблонный метод системной библиотеки UnityEngine, автоматический вызывается перед стартом.
    /// </summary>
    private void Awake()
    {
        // Frees unused assets and clears the grid state stack and the reload list, so nothing from
        // a previous scene load carries into this one.
        Resources.UnloadUnusedAssets();
        GridStateInfo.ClearStack();
        filesToReload.Clear();
        if(instance == null)
        {
            instance = this;
        }
        // OneSignal is set up in Awake so the player and push IDs can arrive before StartGame
        // needs them in SendOnesignalToken. Received notifications go to an empty handler, and no
        // in-focus notification display is shown.
        getOneSignalPlayerID += onGetOneSignalPlayerID;
        OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID")
            .HandleNotificationReceived(OnNotificationReceived)
            .EndInit();
        OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.None;
        OneSignal.IdsAvailable(onGetOneSignalPlayerID);
    }

    private void OnNotificationReceived(OSNotification notification)
    {
    }

    /// <summary>
    /// Шаблонный метод системной библиотеки UnityEngine
    /// Вызывается перед первым вызовом Update.
    /// </summary>
    private void Start()
    {
        Debug.Log("System language: " + Application.systemLanguage);
        // The tip rotation starts before loading so the player sees tips during every step. It
        // runs until isEntered is set.
        tipCor = StartCoroutine(ShowTips(tipField));
        versionTextField.text = "Ver. " + version;
        progressBar.fillAmount = 0;
        number.text = "0";
        // The chat host reachability test runs synchronously here, before StartGame begins, and
        // decides whether ConnectToChat will try to connect.
        _chatEnable = PingHost();

        StartCoroutine(StartGame());
    }

    public void CloseGame()
    {
        Application.Quit();
    }

    /// <summary>
    /// Stores the IDs that OneSignal reports. If they have not arrived when SendOnesignalToken
    /// runs, that coroutine sends nothing.
    /// </summary>
    private void onGetOneSignalPlayerID(string playerId, string pushToken)
    {
        _onesignal_player_id = playerId;
        _onesignal_push_token = pushToken;
    }

    private IEnumerator StartGame()
    {
        // The server time check runs alongside loading and is not awaited. NowDateToFloat later
        // measures against TimeChecker.timeNow.
        StartCoroutine(TimeChecker.CheckTime(POST_GET_NOW_TIME, "{ }"));

        downloadWindow.SetActive(true);

        // The data files are checked only on the first entry in a session. Later scene loads reuse
        // what is already on disk and in memory.
        if (!isEntered)
        {
            yield return StartCoroutine(DownloadFiles());
        }

        // Database parsing must finish before authorisation, because later steps such as
        // CheckAcademy and ReInit rely on the parsed objects.
        yield return StartCoroutine(TipInit());
        yield return StartCoroutine(Autorization());

        // Waits frame by frame until authorisation or registration has filled the station JSON.
        // While the registration window is open, this loop holds the loading screen.
        while (ResponseRequestClass.station == string.Empty)
        {
            yield return null;
        }

        try
        {
            json = ResponseRequestClass.station;
            // A non-null immortalityEnd means the station is under protection, so the shield timer
            // is prepared. Parse errors are only logged, so loading continues with whatever
            // resources were set.
            if (JSON.Parse(ResponseRequestClass.station)["immortalityEnd"].ToString() != "null")
            {
                protect.PrepareTime();
            }

            JsonParser.SetResources(json);
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }

        // Waits until the user record holds a tutorial field, which signals that the user data has
        // arrived.
        while (ResponseRequestClass.user["tutorial"] == null)
        {
            yield return null;
        }

        // The OneSignal ID is sent only when the server has none stored, whether the value is
        // empty or the text "null".
        if (string.IsNullOrEmpty(ResponseRequestClass.user["os_id"].Value) ||
            ResponseRequestClass.user["os_id"].Value == "null")
        {
            yield return StartCoroutine(SendOnesignalToken());
        }

        // A false tutorial flag means the tutorial is unfinished. The server's phase number is
        // converted to the TutorialPhase enum before either branch runs.
        if (!ResponseRequestClass.user["tutorial"].AsBool)
        {
            Globals.currentPhase = (Globals.TutorialPhase) Enum.ToObject(typeof(Globals.TutorialPhase),
                ResponseRequestClass.user["phase"].AsInt);
            // Outside a running tutorial, the server restarts the current phase and the station is
            // fetched again, so the view matches the restarted phase. The player then chooses
            // between StartTutorial and Tutorial.Complete.
            if (!_tutorial)
            {
                Dictionary<string, string> request = new Dictionary<string, string>();
                request.Add("token", Tokenizer.GetMd5Hash());

                string json = request.ToJson();

                yield return StartCoroutine(ResponseRequestClass.SendResponce(POST_RESTART_PHASE, json));
                yield return StartCoroutine(GetStation());
                WindowController.chooseCalled.Invoke(StartTutorial, Tutorial.Complete,
                    DontDestroy.localization["298"][DBParser.lang]);
            }
            else
            {
                StartTutorial();
            }
        }


        // The module queue is always checked. The academy list is requested only when the station
        // owns an Academy building.
        yield return StartCoroutine(CheckQueue());

        if (ResponseRequestClass.buildings.Exists(bld => bld.type == GridBuilder.WindowType.Academy))
        {
            yield return StartCoroutine(CheckAcademy());
        }

        // The space scene must be started before ReInit builds the station grid and small ships.
        yield return StartCoroutine(solarRotator.StartSpace());

        ReInit();
        yield return StartCoroutine(ConnectToChat());

        yield return StartCoroutine(MailManager.Current.CheckMail());

        // Setting isEntered ends the ShowTips loop after its current wait. Two frames pass before
        // the tip coroutine is stopped outright.
        isEntered = true;
        yield return null;
        yield return null;
        StopCoroutine(tipCor);

        // Rank is capped at 10 for both the localisation key and the icon. For example, rank 12
        // uses key 512 and icon "10", and rank 3 uses key 505 and icon "3".
        if (!string.IsNullOrEmpty(ResponseRequestClass.user))
        {
            DontDestroy.rank = ResponseRequestClass.user["rank"].AsInt;
            DontDestroy.rankName = DontDestroy.GetLoc(502 + (ResponseRequestClass.user["rank"].AsInt <= 10 ? ResponseRequestClass.user["rank"].AsInt : 10) );
            DontDestroy.rankIcon =
                Resources.Load<Sprite>("Graphics/interface/combat_rank_icon/" +
                                       (ResponseRequestClass.user["rank"].AsInt <= 10
                                           ? ResponseRequestClass.user["rank"].AsInt
                                           : 10));
        }
        else
        {
            // With no user data, rank 1 is assumed, which gives localisation key 503 and icon "1".
            DontDestroy.rank = 1;
            DontDestroy.rankName = DontDestroy.GetLoc(502 + DontDestroy.rank);
            DontDestroy.rankIcon =
                Resources.Load<Sprite>("Graphics/interface/combat_rank_icon/" + DontDestroy.rank);
        }

        // Input is enabled only now, after loading, and the download window is hidden.
        GetComponentInParent<GraphicRaycaster>().enabled = true;
        downloadWindow.SetActive(false);
        // Waits until any confirm dialog, such as the tutorial choice, is closed before spawning
        // asteroids or showing the reconnect or bind prompts.
        while (WindowController.instance.confirmWindow.activeInHierarchy)
        {
            yield return null;
        }

        // An asteroid is spawned only when the server sent asteroid data, using its size, start
        // time and duration.
        if (ResponseRequestClass.asteroid.Count > 0)
        {
            AsteroidsManager.instance.SpawnAsteroid(ResponseRequestClass.asteroid["size"].AsInt,
                ResponseRequestClass.asteroid["start_time"].Value,
                ResponseRequestClass.asteroid["time"].Value);
        }

        // A stored room token means a battle was in progress, so reconnection takes priority over
        // the e-mail binding warning. The warning appears only when the e-mail is "null", the tip
        // is still allowed and no tutorial is running.
        if (PlayerPrefs.HasKey("room_token"))
        {
            StartCoroutine(Reconnect());
        }
        else if (ResponseRequestClass.user["email"].Value == "null" && showBindTip && !_tutorial)
        {
            WindowController.ShowWarning(DBParser.lang == "ru"
                ? "Привяжите аккаунт к почте, чтобы не потерять данные"
                : "Bind account to your e-mail address in order to avoid losing data");
            // Opens the rewards panel after the warning, but only when its button is currently
            // shown.
            if (rewardsButton.gameObject.activeInHierarchy)
            {
                rewardsButton.onClick.Invoke();
            }
        }
    }
    
    /// <summary>
    /// Stops the e-mail binding warning from appearing again this session.
    /// </summary>
    public void RejectBind()
    {
        showBindTip = false;
    }

    /// <summary>
    /// Marks the tutorial as running before starting its coroutine, so the _tutorial checks in
    /// StartGame see it.
    /// </summary>
    public void StartTutorial()
    {
        _tutorial = true;
        StartCoroutine(Tutorial.instance.TutorialCor());
    }

    /// <summary>
    /// Marks the tutorial as running, asks the server to reset the station for it, then loads the
    /// TutorialBattle scene.
    /// </summary>
    private IEnumerator RunTutorial()
    {
        _tutorial = true;

        yield return StartCoroutine(ResetStation());
        yield return SceneManager.LoadSceneAsync("TutorialBattle");
        yield return null;
    }

    /// <summary>
    /// При переподключении с боя
    /// </summary>
    /// <returns></returns>
    private IEnumerator Reconnect()
    {
        // Opens the space map first and waits half a second for it to appear, then offers the
        // player a choice between reconnecting to the battle and leaving the match.
        spaceMapButton.onClick.Invoke();
        yield return new WaitForSeconds(0.5f);
        BattleSceneChange.Connecting();
        WindowController.chooseCalled.Invoke(BattleSceneChange.Reconnecting, BattleSceneChange.LeaveMatch,
            DontDestroy.localization["299"][DBParser.lang]);
    }

    private void Connecting()
    {
    }

    /// <summary>
    /// Button-friendly wrapper that refreshes the station from the server.
    /// </summary>
    public void CheckStation()
    {
        StartCoroutine(GetStation());
    }

    private IEnumerator ConnectToChat()
    {
        if (_chatEnable)
        {
            try
            {
                // The chat client is identified by the player's token hash. A host without "http"
                // is resolved through DNS, and its first address is used.
                client = new ChatClient(Tokenizer.GetMd5Hash());

                IPAddress ip;
                if (!CHAT_URL.Contains("http"))
                {
                    ip = Dns.GetHostAddresses(CHAT_URL)[0];
                }
                else
                {
                    ip = IPAddress.Parse(CHAT_URL);
                }

                client.Connect(ip, CHAT_PORT);
                Debug.Log("Connected to chat server");
            }
            catch
            {
                // Any failure to create, resolve or connect hides the chat button and ends the
                // coroutine, so no channel joins are tried.
                GetComponent<ChatManager>().openChatButton.gameObject.SetActive(false);
                Debug.Log("Connect to chat server failed, aborting");
                yield break;
            }

            try
            {
                // Joins the common channel first. Failures here or in the corporate join only log
                // and clear isConnected, so the rest of loading continues.
                ChatManager.onChatConnect.Invoke("Common");
            }
            catch (Exception e)
            {
                Debug.Log("Connect failed");
                Debug.Log(e);
                isConnected = false;
            }

            // Waits one second after the common join before joining the corporate channel.
            yield return new WaitForSeconds(1f);
            try
            {
                // A player in a corporation joins a channel named "Corporate#" plus the
                // corporation id. The name is kept in ChatManager.corpChatName.
                if (ResponseRequestClass.user["corp_id"].Value != "null")
                {
                    ChatManager.corpChatName = "Corporate#" + ResponseRequestClass.user["corp_id"].Value;
                    ChatManager.onChannelConnect.Invoke(ChatManager.corpChatName);
                }
            }
            catch (Exception e)
            {
                Debug.Log("Connect failed");
                Debug.Log(e);
                isConnected = false;
            }

            yield return null;
        }
        else
        {
            // When PingHost failed in Start, the chat button is hidden and no connection is tried.
            GetComponent<ChatManager>().openChatButton.gameObject.SetActive(false);
        }

        yield return null;
    }

    private IEnumerator SendOnesignalToken()
    {
        // Sends nothing until OneSignal has supplied a player ID.
        if (string.IsNullOrEmpty(_onesignal_player_id))
            yield break;

        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        request.Add("os_id", _onesignal_player_id);

        string json = request.ToJson();

        yield return StartCoroutine(ResponseRequestClass.SendResponce(POST_SEND_ONESIGNAL_TOKEN, json));
    }

    /// <summary>
    /// Posts only the token to the module-queue endpoint. ResponseRequestClass handles the reply.
    /// </summary>
    public IEnumerator CheckQueue()
    {
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());

        string json = request.ToJson();

        yield return StartCoroutine(ResponseRequestClass.SendResponce(POST_CHECK_MODULES, json));
    }

    /// <summary>
    /// Posts the token to the academy-list endpoint. StartGame calls this only when an Academy
    /// building exists.
    /// </summary>
    public IEnumerator CheckAcademy()
    {
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());

        string json = request.ToJson();

        yield return StartCoroutine(ResponseRequestClass.SendResponce(POST_GET_ACADEMY_LIST, json));
    }

    /// <summary>
    /// Shows a tip at once, then rotates tips until isEntered is set. Each tip stays up for its
    /// character count divided by 15 seconds, so a 45-character tip stays 3 seconds. When isEntered
    /// is already true, only one tip is set.
    /// </summary>
    public static IEnumerator ShowTips(Text tipField)
    {
        SetRandomTip(tipField);
        while (!isEntered)
        {
            float wait_time = tipField.text.Length / 15f;
            yield return new WaitForSeconds(wait_time);
            SetRandomTip(tipField);
        }

        yield return null;
    }

    private IEnumerator TipInit()
    {
        // Runs only while the static objects list is empty, so the database is parsed once per
        // session.
        if (objects.Count < 1)
        {
            // Retries reading the localisation and database files every frame until DBParser
            // reports success.
            while (!DBParser.ReadJson(DBParser.GetFilePath_Loc(), DBParser.GetFilePath_DB()))
            {
                yield return null;
            }

            JSONNode data_base = DBParser.GetDBJson();

            var step = 1f / data_base.Count;

            // Parses six categories in this fixed order: buildings, modules, corps, perks,
            // biochips and steel plates. Each object is registered with AddInManager and added to
            // objects. One object is parsed per frame so the progress bar can redraw.
            for (int i = 0; i <= 5; i++)
            {
                // The bar restarts for each category and gains 1/N per object. For example, 40
                // modules add 0.025 each and fill the bar once.
                progressBar.fillAmount = 0;
                Debug.Log("Loading progress " + (i + 1) + "/" + 6);
                // Resets DBParser.index before each category.
                DBParser.index = 0;
                var type = new[] { DBType.buildings, DBType.modules, DBType.corps, DBType.perks, DBType.biochips, DBType.steelplates }[i];
                int all_type_data = data_base[type.ToString()].Count;
                for (int j = 0; j < all_type_data; j++)
                {
                    DB obj = DBParser.Parse(type, j);
                    obj.AddInManager();
                    objects.Add(obj);
                    progressBar.fillAmount += ((float) 1 / (float) all_type_data);

                    yield return null;
                }
                yield return null;
            }

            Debug.Log("Loading objects to database is done...");

            progressBar.fillAmount = 0;
            // Each sector asset from Resources/Sectors is initialised in turn. Init is retried
            // every frame until it returns true, and the bar gains one step per sector.
            Sector[] allSectors = Resources.LoadAll<Sector>("Sectors");
            step = 1f / allSectors.Length;
            for (int i = 0; i < allSectors.Length; i++)
            {
                while (!allSectors[i].Init())
                {
                    yield return null;
                }

                progressBar.fillAmount += step;
                yield return null;
            }
        }

        // The bar is forced full even when parsing was skipped. Achievements load on every call.
        progressBar.fillAmount = 1;
        yield return StartCoroutine(ProfileAndAchievements.LoadAchieves());
        yield return null;
    }

    private IEnumerator Download()
    {
        downloadWindow.SetActive(true);

        var nowTime = 60f;

        while (true)
        {
            nowTime -= 0.1f;
            yield return new WaitForSeconds(0.01f);
        }
    }

    private IEnumerator DownloadFiles()
    {
        // Index 0 is loc.db and index 1 is db.db. These indexes are what FileVersion and
        // filesToReload use.
        Dictionary<int, string> filesVersion = new Dictionary<int, string>();
        string[] fileBase = new[]
        {
            DataPath + "/loc.db",
            DataPath + "/db.db"
        };
        for (var i = 0; i < fileBase.Length; i++)
        {
            filesVersion.Add(i, fileBase[i]);
        }

        // Each local file is read against the version endpoint before versions are compared.
        yield return StartCoroutine(FileVersion.instance.ReadLocalFile(POST_CHECK_DB_JSON, fileBase[0], 0));
        yield return StartCoroutine(FileVersion.instance.ReadLocalFile(POST_CHECK_DB_JSON, fileBase[1], 1));

        {
            string jsonStr;
            try
            {
                // If building or serialising the version data throws, both local files are deleted
                // and no version request is sent.
                Version version = new Version(filesVersion);
                jsonStr = JsonUtility.ToJson(version);
            }
            catch
            {
                jsonStr = null;
                File.Delete(fileBase[0]);
                File.Delete(fileBase[1]);
            }

            if (!string.IsNullOrEmpty(jsonStr))
                yield return StartCoroutine(ResponseRequestClass.SendResponce(POST_CHECK_DB_JSON, jsonStr));
        }

        // Each file is compared and rewritten as needed. Every index left in filesToReload is then
        // deleted and downloaded again, so those entries must be 0 or 1.
        for (int i = 0; i < fileBase.Length; i++)
        {
            yield return StartCoroutine(FileVersion.CheckAndRewrite(fileBase[i], i));
        }

        for (int i = 0; i < filesToReload.Count; i++)
        {
            File.Delete(fileBase[filesToReload[i]]);
            yield return StartCoroutine(
                FileVersion.instance.ReadLocalFile(POST_CHECK_DB_JSON, fileBase[filesToReload[i]],
                    filesToReload[i]));
        }

        isFilesLoaded = true;
        yield return null;
    }

    private IEnumerator Autorization()
    {
        progressBar.fillAmount = 0;
        // Registration name is cleared each time. With a stored name, the token and name are
        // posted to the guest auth endpoint.
        _reg_name = String.Empty;
        TokenFromJson request = new TokenFromJson();
        if (Tokenizer.GetName() != null)
        {
            request.token = Tokenizer.GetMd5Hash();
            request.name = Tokenizer.GetName();
            yield return null;
            Debug.Log($"Logging as {request.name}");
            string jsonStr = JsonUtility.ToJson(request);
            yield return null;

            yield return StartCoroutine(ResponseRequestClass.SendResponce(POST_ADD_USER_URL, jsonStr));
            // An error reply removes the stored name and starts authorisation again, so that run
            // takes the registration path when no name is found.
            if (ResponseRequestClass.request.Contains("error"))
            {
                PlayerPrefs.DeleteKey("player_name");
                StartCoroutine(Autorization());
                yield break;
            }

            needReg = false;
        }
        else
        {
            Debug.Log("Auth required...");
            // With no stored name, the registration window opens. StartGame then waits on the
            // station JSON until SettingName restarts authorisation.
            getRegWindow.SetActive(true);
            setNeedReg = true;
            yield return null;
        }

        yield return null;
    }

    /// <summary>
    /// Проверка имени на игровом поле
    /// </summary>
    /// <param name="input">Текстовое поле для заполнения имени</param>
    public void SetName(InputField input)
    {
    }

    /// <summary>
    /// Проверка имени при вводе
    /// </summary>
    public void CheckName()
    {
        // Only names of three or more characters are checked. Any check still running is stopped
        // first, so replies to older names are dropped.
        if (_reg_name.Length > 2)
        {
            if (requestCor != null)
            {
                StopCoroutine(requestCor);
            }

            requestCor = StartCoroutine(CheckProgress(_reg_name));
        }
    }

    /// <summary>
    /// Запрос на проверку имени
    /// </summary>
    /// <param name="playerName">Имя игрока</param>
    /// <returns></returns>
    private IEnumerator CheckProgress(string playerName, bool repeat = false)
    {
        // Holds the check until a name is present. An empty name keeps this coroutine waiting.
        while (string.IsNullOrEmpty(playerName))
        {
            yield return null;
        }

        Debug.Log(playerName);
        var request = new Dictionary<string, string>();
        request.Add("name", playerName);
        var json = request.ToJson();
        Debug.Log(json);
        yield return StartCoroutine(ResponseRequestClass.SendResponce(POST_CHECK_NAME, json));
        var error = false;
        // A reply containing "error" means the name is taken, so the confirm button stays disabled
        // and a warning appears. An empty reply is treated the same way.
        if (!string.IsNullOrEmpty(ResponseRequestClass.request))
        {
            error = ResponseRequestClass.request.Contains("error");
            if (error)
            {
                WindowController.ShowWarning(DBParser.lang == "ru" ? "Имя занято" : "Name already in use");
            }

            regConfButton.interactable = !error;
        }
        else
        {
            regConfButton.interactable = false;
            WindowController.ShowWarning(DBParser.lang == "ru" ? "Имя занято" : "Name already in use");
        }

        yield return null;
    }

    /// <summary>
    /// Таймер на проверку имени
    /// </summary>
    /// <returns></returns>
    public IEnumerator TimeoutChecker()
    {
        // After five seconds, stops the current check and runs the name check again for the
        // current _reg_name.
        yield return new WaitForSeconds(5f);
        if (requestCor != null)
        {
            StopCoroutine(requestCor);
        }

        StartCoroutine(CheckProgress(_reg_name, true));
        yield return null;
    }

    public IEnumerator GetStation()
    {
        var request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        var json = request.ToJson();
        yield return StartCoroutine(ResponseRequestClass.SendResponce(POST_GET_STATION, json));
        // Only an error-free reply is parsed. The && stops the station JSON from being read after
        // an error, and a non-null immortalityEnd starts the shield timer.
        if (!ResponseRequestClass.request.Contains("error") &&
            JSON.Parse(ResponseRequestClass.station)["immortalityEnd"].ToString() != "null")
        {
            protect.PrepareTime();
        }
        yield return null;
    }

    public void Cheat()
    {
        StartCoroutine(UseCheat());
    }

    /// <summary>
    /// Posts the cheat request, then fetches the user again with the same token body so the client
    /// sees the changed data.
    /// </summary>
    private IEnumerator UseCheat()
    {
        var request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        var json = request.ToJson();
        yield return StartCoroutine(ResponseRequestClass.SendResponce(POST_CHEAT, json));
        yield return StartCoroutine(ResponseRequestClass.SendResponce(POST_GET_USER, json));
    }

    /// <summary>
    /// Posts the token to the tutorial regenerate endpoint. RunTutorial waits for this before
    /// loading the battle scene.
    /// </summary>
    private IEnumerator ResetStation()
    {
        var request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        var json = request.ToJson();
        yield return StartCoroutine(ResponseRequestClass.SendResponce(POST_RESET_STATION, json));
    }

    public void UpdateRank()
    {
        rankText.text = ResponseRequestClass.user["rank"];
        // The slider shows rating divided by the rank requirement, written as 1/(req/rating). For
        // example, req 200 and rating 50 gives 0.25. A rating of 0 sets 0 directly.
        if (ResponseRequestClass.user["raiting"].AsInt != 0)
        {
            rankSlider.value = 1 /
                                        ((float)DontDestroy.GetRankById(true, ResponseRequestClass.user["rank"].AsInt).req /
                                         ResponseRequestClass.user["raiting"].AsInt);
        }
        else
        {
            rankSlider.value = 0;
        }
    }

    /// <summary>
    /// Обновление графических объектов и закупка утилит для станции
    /// </summary>
    public void ReInit()
    {
        // The station panel is switched on only while the grid initialises, then hidden again.
        AutoSingletonBehaviour<UIManager>.Current.Build();
        stationPanel.SetActive(true);
        stationGrid.Init();
        stationPanel.SetActive(false);

        // Ship count is 2 × (command center level + 1). For example, level 2 gives 6 ships. Old
        // ships are destroyed first so repeated calls do not pile up.
        int smallShipsLength = 2 * (stationGrid.GetComandCenterLvl() + 1);
        if (smallShipsList != null)
            for (var i = smallShipsList.Count - 1; i >= 0; i--)
            {
                Destroy(smallShipsList[i].gameObject);
            }

        smallShipsList = new List<SmallShipsMoving>();
        for (var i = 0; i < smallShipsLength; i++)
        {
            var smallShipInst = Instantiate(smallShipPrefab, smallShips, false);
            smallShipsList.Add(smallShipInst);
        }
    }

    /// <summary>
    /// Отображение ресурсов станции
    /// </summary>
    public void RepeatResources()
    {
        // Indexes 0 to 3 show the amount, red once it reaches or exceeds the maximum. For example,
        // 500 of a 500 maximum shows red. Index 4 shows "amount/max". Higher indexes are left
        // untouched.
        for (int i = 0; i < Globals.resources.Length; i++)
        {
            if (i < 4)
            {
                tResourcesAmount[i].color = (Globals.resources[i] < Globals.maxResources[i])
                    ? Color.white
                    : Color.red;
                tResourcesAmount[i].text = Globals.resources[i].ToString();
            }
            else if (i == 4)
            {
                tResourcesAmount[i].text = Globals.resources[i] + "/" + Globals.maxResources[i];
            }
        }
        
        // Down containers are rebuilt after every label refresh.
        AutoSingletonBehaviour<ContainerGenerator>.Current.RebuildAllDownContainers();
    }

    /// <summary>
    /// Перевод строчного значения времени в односекундное значение
    /// </summary>
    /// <param name="date">Время</param>
    /// <returns></returns>
    public static float NowDateToFloat(DateTime date)
    {
        // Seconds from the synced server time to the given date. The value is positive when the
        // date lies ahead and negative once it has passed.
        return (float) (date - TimeChecker.timeNow).TotalSeconds;
    }

    /// <summary>
    /// Seconds from the start date to the end date. The value is negative when the end date comes
    /// first.
    /// </summary>
    public static float DateToFloat(DateTime startDate, DateTime endDate)
    {
        return (float) (endDate - startDate).TotalSeconds;
    }

    /// <summary>
    /// Конвертация одесекундного значения в форматное время
    /// </summary>
    /// <param name="timeInSeconds">Время</param>
    /// <returns></returns>
    public static string FormatFloatToTime(float timeInSeconds)
    {
        // Works on whole seconds. For example, 3725.9 truncates to 3725, which gives 1 hour, (3725
        // − 3600)/60 = 2 minutes and 3725 % 60 = 5 seconds, shown as "01:02:05". Zero or negative
        // input gives "00:00:00", and 100 hours or more print three hour digits.
        int timeInInt = (int) timeInSeconds;
        int hours = timeInInt / 3600;
        int min = ((timeInInt - hours * 3600) / 60);
        int sec = (timeInInt % 60);
        return (timeInSeconds > 0) ? IntToDoubleString(hours) + ":" + IntToDoubleString(min) + ":" + IntToDoubleString(sec) : "00:00:00";
    }

    /// <summary>
    /// Конвертация целочисленного значения в строчное, с ведущим нулем
    /// </summary>
    /// <param name="number">Целочисленное значение</param>
    /// <returns></returns>
    private static string IntToDoubleString(int number)
    {
        // Pads only single-digit values, so 7 becomes "07" while 12 and 123 stay unchanged.
        string ret = (string.Empty) + number;
        if (ret.Length < 2)
            ret = "0" + ret;
        return ret;
    }

    /// <summary>
    /// Установка имени игрока
    /// </summary>
    /// <param name="input">Имя</param>
    public void ValidateName(InputField input)
    {
        // Each edit disables the confirm button until a new name check passes.
        regConfButton.interactable = false;
        _reg_name = input.text;
    }

    /// <summary>
    /// Установка имени игрока
    /// </summary>
    public void SetName()
    {
        StartCoroutine(SettingName());
    }

    public void ShowAdded(int add, int id)
    {
        // Stops every running fade and hides all gain labels, then shows "+add" on the label at
        // index id and starts its fade.
        for (int i = 0; i < addCors.Count; i++)
        {
            StopCoroutine(addCors[i]);
        }

        foreach (Text t in added)
        {
            t.color = new Color(t.color.r, t.color.g, t.color.b, 0);
        }

        addCors.Clear();
        added[id].text = "+" + add.ToString();
        addCors.Add(this.StartCoroutine(ShowCor(id)));
    }

    /// <summary>
    /// Показ увеличения прироста
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public IEnumerator ShowCor(int id)
    {
        // Starts fully opaque and lowers alpha by the frame time on each wait, so the fade lasts
        // about one second. The final assignment ensures it ends at exactly zero.
        added[id].color = new Color(added[id].color.r, added[id].color.g, added[id].color.b, 1);
        while (added[id].color.a > 0)
        {
            added[id].color -= new Color(0, 0, 0, Time.deltaTime);
            yield return new WaitForSeconds(Time.deltaTime);
        }

        added[id].color = new Color(added[id].color.r, added[id].color.g, added[id].color.b, 0);
    }

    /// <summary>
    /// Установка имени
    /// </summary>
    /// <returns></returns>
    private IEnumerator SettingName()
    {
        // Stores the chosen name and the token hash in PlayerPrefs, then reruns authorisation,
        // which now finds a stored name.
        PlayerPrefs.SetString("player_name", regName.text);
        PlayerPrefs.SetString("token", Tokenizer.GetMd5Hash());
        yield return null;
        StartCoroutine(Autorization());
        yield return null;
    }

    /// <summary>
    /// Перезагрузка игры
    /// </summary>
    public static void ReloadGame()
    {
        // Reloads the first scene in the build. Static flags such as isEntered keep their values
        // across the reload.
        SceneManager.LoadSceneAsync(0);
    }

    /// <summary>
    /// Получение информации о ресурсах
    /// </summary>
    /// <param name="resource">Тип ресурса</param>
    public void GetResourceInfo(string resource)
    {
        // Credit, energy and tech show localised text with amount/max from indexes 0, 1 and 2. The
        // credit text has its surrounding quotes trimmed. Unknown keys show nothing.
        switch (resource)
        {
            case "credit":
                WindowController.ShowWarning((DontDestroy.localization["347"][DBParser.lang]).ToString().Trim('"') +
                                             ": " + Globals.resources[0] + "/" + Globals.maxResources[0]);
                break;
            case "energy":
                WindowController.ShowWarning(DontDestroy.localization["348"][DBParser.lang] + ": " +
                                             Globals.resources[1] + "/" + Globals.maxResources[1]);
                break;
            case "tech":
                WindowController.ShowWarning(DontDestroy.localization["349"][DBParser.lang] + ": " +
                                             Globals.resources[2] + "/" + Globals.maxResources[2]);
                break;
            case "engineer":
                WindowController.ShowWarning(DBParser.lang == "ru" ? "Это инженеры!" : "These are engineers!");
                break;
            case "artifact":
                WindowController.ShowWarning(DBParser.lang == "ru" ? "Это артефакты Протос!"
                    : "These are Protos artifacts!");
                break;
        }
    }

    private void OnApplicationPause(bool pause)
    {
        // Restores normal time scale on both pause and resume.
        Time.timeScale = 1;
        Debug.Log(pause);
    }

    /// <summary>
    /// Сервер стоит?
    /// </summary>
    /// <returns>Да / Нет</returns>
    public static bool PingHost()
    {
        try
        {
            // Returns true only if the host resolves and a TCP connection to the chat port opens.
            // The connection is closed at once, and any exception returns false.
            IPAddress address = Dns.GetHostAddresses(CHAT_URL)[0];
            TcpClient tc = new TcpClient(CHAT_URL, CHAT_PORT);
            tc.Close();
            return true;
        }
        catch
        {
            Debug.Log("Server is shut down");
            return false;
        }
    }

    /// <summary>
    /// Completes after one frame without doing anything else.
    /// </summary>
    public static IEnumerator FillAchievements()
    {
        yield return null;
    }

    [ContextMenu("Reload scene")]
    private void Reload()
    {
        // ниже сгенирированна ошибка
        try
        {
            // Editor context-menu action that reads past the end of a one-element array to raise
            // an exception.
            int[] k = new int[1];
            Debug.Log(k[3]);
        }
        catch (Exception e)
        {
            // Spaces in the exception message become plus signs to form a search query, which
            // opens in the browser.
            string query = e.Message.Replace(" ", "+");
            Application.OpenURL("http://stackoverflow.com/search?q=" + query);
        }
    }
}
