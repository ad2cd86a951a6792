/*
 * Drives the battle-entry screen. It wires sector buttons to an info window, takes the ships
 * chosen for battle, and talks to the matchmaking client through static entry points that rely on
 * the single instance set in Awake. Connecting creates the client once and binds its callbacks to
 * this instance. MatchWait polls the client each second while TextAnimation shows the status text.
 * The callbacks then update queue and lobby state, start a lobby countdown, show a retry prompt on
 * error, or load the battle scene once a match is found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using COSHMMClient;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BattleSceneChange : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. The static methods (LoadScene, Connecting, Reconnecting, LeaveMatch) reach
    /// fields and coroutines through it, so they need an active instance.
    /// </summary>
    public static BattleSceneChange instance = null;

    [SerializeField] private GameObject info;
    [SerializeField] private Image      infoSprite;
    [SerializeField] private Text       infoText;

    [Serializable]
    public struct StartInfo
    {
        public Text        title;
        public Image       icon;
        public int         sceneId;
        public Sector      sector;
        public Button      button;
        public Button      planetButton;
        public string      codeName;
        
        /// <summary>
        /// Fills the display title from the Russian or English sector info, depending on
        /// DBParser.lang, and copies the sector's name and scene id into this entry. Because
        /// StartInfo is a struct, this only sticks when called on the array element itself.
        /// </summary>
        public void Init()
        {
            title.text  = DBParser.lang == "ru" ? sector.ruInfo.title.ToUpper() : sector.enInfo.title.ToUpper();
            codeName = sector.name;
            sceneId  = sector.sceneId;
        }
    }

    [SerializeField] private List<battleModes> modes;

    [Serializable]
    public struct battleModes
    {
       public string mode;
       public GameObject modeButton;
       public GameObject blockWindow;
    }
    
    [SerializeField] private GameObject         search;
    [SerializeField] private Text               searchText;
    public List<Image>                          corpMembers;
    public GameObject                           members;
    
    public uint                                 incomeCount;
    public uint                                 savedCount;
    public Button                               leaveButton;
    public Text                                 countDownText;

    public StartInfo[] infos;

    public InfoWindow infoWindow;
    
    #region TEST_CONSTRUCTORS

    public struct TestModules
    {
        public int index;
        public int descID;
        public DBType type;
        public int current_hp;
    }

    public struct TestPlate
    {
        public int index;
        public DBType type;
        public int desc_id;
        public int hp;
        public string modificator;
        public int value;
    }

    public struct TestCrew
    {
        public int id;
        public string name;
        public int lvl;
        public string crew_class;
        public bool gender;
        public List<int> perks;
        public List<int> biochips;
    }

    public struct TestShip
    {
        public int id;
        public string shipName;
        public int lvl;
        public int descID;
        public DBType type;
        public List<TestModules> modules;
        public TestPlate armor;
        public int exp;
        public List<TestCrew> crews;
    }

    #endregion
    
    public ShipsOnSector windowShipsOnSector;

    #region SEARCH_ICON

    [SerializeField] private List<Sprite>   shipSearchIcons;
    [SerializeField] private Image          searchIcon;

    #endregion

    /// <summary>
    /// The last connect attempt (Load, CreateLobby or ReconnectLobby). ErrorGained offers it as the
    /// retry action in its confirm dialog.
    /// </summary>
    private Action _lastConnectAction;

    private string waitForServerText => DBParser.lang == "ru" ? "Ожидание сервера" : "Waiting for server";

    public List<Sprite> GetShipIcon()
    {
        return shipSearchIcons;
    }

    public void ChangeSprite(Sprite icon)
    {
        searchIcon.sprite = icon;
    }

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        StartCoroutine(FillSectors());
    }

    private void ActivateSectors()
    {
        // Indexing writes Init's changes back into the array; calling Init on the foreach copy
        // below would lose them.
        for (int i = 0; i < infos.Length; i++)
            infos[i].Init();
        // Each lambda captures its own copy of the entry for this iteration. The sector button and
        // the planet button do the same thing: open the info window with SetScene as its action,
        // and pass the sector to ShipsOnSector.
        foreach (StartInfo info in infos)
        {
            info.button.onClick.AddListener(
            () =>
            {
                WindowController.instance.OpenWithActionAndAnimation(infoWindow.GetComponent<Window>(), SetScene, info.sector);
                ShipsOnSector.Current.Sectors(info.sector);
            }
            );
            info.planetButton.onClick.AddListener(
            () =>
            {
                WindowController.instance.OpenWithActionAndAnimation(infoWindow.GetComponent<Window>(), SetScene, info.sector);
                ShipsOnSector.Current.Sectors(info.sector);
            }
            );
        }
    }

    /// <summary>
    /// Runs windowShipsOnSector.Init, then waits one frame at a time until ShipsOnSector.Current
    /// exists. The button listeners call ShipsOnSector.Current, so they are wired only after that.
    /// </summary>
    private IEnumerator FillSectors()
    {
        windowShipsOnSector.Init();

        while (ShipsOnSector.Current == null)
        {
            yield return null;
        }

        ActivateSectors();
        
        yield return null;
    }

    private bool test;
    public  void IsTest(bool menu)
    {
        test = menu;
    }
    
    private ShipsOnSector.ship      ship;
    private ShipsOnSector.ship[]    ships;

    /// <summary>
    /// Single-ship selection. It keeps a one-element id array and shows the "single" mode buttons,
    /// since duel and similar modes send only shipsID[0].
    /// </summary>
    public void CurrentShip(ShipsOnSector.ship ship)
    {
        this.ship   = ship;
        shipsID    = new int[1];
        shipsID[0] = ship.id;

        foreach (var mode in modes)
        {
            if(mode.mode == "single")
                mode.modeButton.SetActive(true);
        }
    }

    /// <summary>
    /// Multi-ship selection. It hides the "single" mode buttons; the lobby and group requests send
    /// the whole array.
    /// </summary>
    public void CurrentShip(int[] shipIds)
    {
        shipsID = new int[shipIds.Length];
        shipsID = shipIds;
        foreach (var mode in modes)
        {
            if(mode.mode == "single")
                mode.modeButton.SetActive(false);
        }
    }

    public void GetShipsOnWay()
    {
        ShipsOnSector.Current.Ships();
    }
    
    public void SetScene(Sector sector)
    {
        Globals.sectorId = sector.sceneId;
        infoWindow.gameObject.SetActive(true);
        
        infoWindow.Init(sector);
    }

    public Animator anim;
    /// <summary>
    /// Static and shared by every entry point. Mode sets it for LoadScene, CreateLobby and
    /// JoinLobby set "corp", and MatchFound resets it to empty after reading it.
    /// </summary>
    private static string mode = string.Empty;

    public void Mode(string choose)
    {
        mode = choose;
    }

    /// <summary>
    /// Needs an entry in infos whose sector id matches ShipsOnSector's current sector, and loads
    /// that entry's sector.
    /// </summary>
    public void Load()
    {
        _lastConnectAction = Load;
        
        var sectorInfo = infos[Array.FindIndex(infos, s => s.sector.id == ShipsOnSector.Current.GetCurrentSector.id)];
        
        LoadScene(sectorInfo.sector);
    }

    /// <summary>
    /// Sets the sector, shows the connecting state, restarts the polling coroutine in non-corp
    /// mode, then sends the request for the current mode. The sector id goes into PlayerPrefs so
    /// that MatchFound can restore Globals.sectorId from it.
    /// </summary>
    public static void LoadScene(Sector sector)
    {
        Debug.Log(sector.id);
        Connecting();
        
        Globals.sectorId = sector.sceneId;

        PlayerPrefs.SetInt("SECTOR_ID", Globals.sectorId);

        // The old MatchWait is stopped first so that only one loop calls Tick.
        if(matchWaitCor != null)
            instance.StopCoroutine(matchWaitCor);
        
        matchWaitCor = instance.StartCoroutine(instance.MatchWait(false));
        instance.ChooseMode(mode);
    }

    private int[] shipsID;
    
    public static Coroutine matchWaitCor;
    public static Coroutine countdownCor;

    public bool isLobbyCreator;

    /// <summary>
    /// Refuses with a warning when the user's corp_id is the string "null". Otherwise it marks this
    /// client as lobby creator, which later lets Countdown call ForceStart. The isVsStation flag is
    /// kept statically for SendInviteToChat and MembersCountControl.
    /// </summary>
    public void CreateLobby(bool isVsStation)
    {
        mode = "corp";
        _lastConnectAction = () => CreateLobby(isVsStation);
        
        if (ResponseRequestClass.user["corp_id"].Value == "null")
        {
            WindowController.ShowWarning("Вы не состоите в корпорации");
            return;
        }
        
        _isVsStation = isVsStation;
        
        isLobbyCreator = true;
        
        Connecting();

        PlayerPrefs.SetInt("SECTOR_ID", Globals.sectorId);

        if(matchWaitCor != null)
            instance.StopCoroutine(matchWaitCor);
        
        matchWaitCor = instance.StartCoroutine(instance.MatchWait(true));
        StationManager.mmClient.CreateCorporationVsStation(shipsID, isVsStation);
    }

    private void ReconnectLobby()
    {
        JoinLobby(null);
    }

    /// <summary>
    /// With no argument it reuses the stored shipsID, which is how ReconnectLobby retries. With an
    /// argument it replaces the stored ids. The room token is copied into queue_token before
    /// joining, so LeaveProcess has a token to leave with in corp mode.
    /// </summary>
    public void JoinLobby(int[] ships = null)
    {
        mode = "corp";
        isLobbyCreator = false;
        Globals.queue_token = Globals.room_token;
        
        _lastConnectAction = ReconnectLobby;

        if (ships == null)
        {
            ships = shipsID;
        }
        else
        {
            shipsID = ships;
        }
        
        Connecting();

        PlayerPrefs.SetInt("SECTOR_ID", Globals.sectorId);

        if(matchWaitCor != null)
            instance.StopCoroutine(matchWaitCor);
        
        matchWaitCor = instance.StartCoroutine(instance.MatchWait(true));
        StationManager.mmClient.JoinCorporationVsStation(ships, Globals.room_token);
    }

    /// <summary>
    /// Creates the matchmaking client only when none exists, connecting on port 4001. The callbacks
    /// are rebound on every call, so they always point at the current instance.
    /// </summary>
    public static void Connecting()
    {
        instance.searchText.text   = DBParser.lang == "ru" ? "Подключение..." : "Connecting...";
        instance.search.SetActive(true);

        if (StationManager.mmClient == null)
        {
            IPAddress ipv4;
            
            // A URL-like value is parsed as a URI and its host taken as a literal IP. Anything
            // else goes through DNS, and the first IPv4 or IPv6 address is used.
            if (StationManager.CHAT_URL.Contains("http"))
                ipv4 = IPAddress.Parse(new Uri(StationManager.CHAT_URL).Host);
            else
                ipv4 = Dns.GetHostAddresses(StationManager.CHAT_URL).ToList().Find(s => s.AddressFamily == 
                    System.Net.Sockets.AddressFamily.InterNetwork || s.AddressFamily ==
                    System.Net.Sockets.AddressFamily.InterNetworkV6);

            StationManager.mmClient    = new MMClient(Tokenizer.GetMd5Hash(), ipv4.AddressFamily);

            StationManager.mmClient.Connect(ipv4, 4001);
        }

        // Flow of callbacks: errors go to ErrorGained, found matches to MatchFound, the queue
        // token to MatchWait(string), a created lobby's token to the chat invite, and member
        // counts to MembersCountControl.
        StationManager.mmClient.OnErrorGain        = instance.ErrorGained;
        StationManager.mmClient.OnMatchFound       = instance.MatchFound;
        StationManager.mmClient.OnMatchQueued      = instance.MatchWait;
        StationManager.mmClient.OnCreatedLobby     = SendInviteToChat;
        StationManager.mmClient.OnJoinLobby        = instance.MembersCountControl;

        Debug.Log("Connected");
    }

    public static void SendInviteToChat(string room_token)
    {
        ChatManager.onCreateLobby(room_token, _isVsStation);
    }
    
    public static void LeaveMatch()
    {
        instance.SendLeave();
        
        PlayerPrefs.DeleteKey("room_token");
        PlayerPrefs.DeleteKey("SECTOR_ID");
    }

    public static void Reconnecting()
    {
        StationManager.mmClient.Reconnect();
        
        if(matchWaitCor != null)
            instance.StopCoroutine(matchWaitCor);
        
        matchWaitCor = instance.StartCoroutine(instance.MatchWait(false));
    }

    /// <summary>
    /// chaos, single and tutorial send only the first ship id; station, teamfight2, pirate and pve
    /// send the whole array. localPve, and any string not listed, sends no request.
    /// </summary>
    private void ChooseMode(string mode)
    {
        switch (mode)
        {
            case "chaos":
            {
                StationManager.mmClient.CreateScramble(shipsID[0]);
                break;
            }

            case "single":
            {
                StationManager.mmClient.CreateDuel(shipsID[0]);
                break;
            }

            case "teamfight2":
            {
                StationManager.mmClient.CreateGroupfight(shipsID);
                break;
            }

            case "station":

                StationManager.mmClient.CreateVsStation(shipsID);

                break;

            case "tutorial":

                StationManager.mmClient.CreateTutorial(shipsID[0], -1);
                break;

            case "pirate":

                StationManager.mmClient.CreateVsPirates(shipsID); //ПВП против пиратов

                break;

            case "pve":

                StationManager.mmClient.CreatePve(shipsID); //ПВЕ
                break;

            case "localPve":
                break;
        }
    }

    public void PlayerWait()
    {
        Debug.Log("In queue");
    }

    /// <summary>
    /// Never ends by itself. It calls Tick once per second until StopCoroutine or StopAllCoroutines
    /// ends it (LoadScene and the other connect methods, ErrorGained, MatchFound). Corp mode shows
    /// the member icons starting at one member; other modes show the search panel.
    /// </summary>
    public IEnumerator MatchWait(bool isCorp)
    {
        leaveButton.interactable = true;
        leaveButton.GetComponentInChildren<Text>().text = DBParser.lang == "ru" ? "Отмена" : "Cancel";
        
        members.SetActive(isCorp);
        
        if (!isCorp)
        {
            search.SetActive(true);

            waitText = DBParser.lang == "ru" ? "Идет поиск соперника" : "Search for an opponent";
        }
        else
        {
            MembersCountControl(1);
            waitText = DBParser.lang == "ru" ? "Ожидание игроков" : "Waiting for players";
        }

        // Shows "waiting for server" until MatchWait(string) receives a queue token and switches
        // to the mode-specific text held in waitText.
        currentWaitText = waitForServerText;

        if(textAnimCor != null)
            StopCoroutine(textAnimCor);
        
        textAnimCor       = StartCoroutine(TextAnimation(searchText));

        while (true)
        {
            if (StationManager.mmClient != null)
                StationManager.mmClient.Tick();
            
            yield return new WaitForSeconds(1f);
        }
    }

    private Coroutine textAnimCor;
    
    /// <summary>
    /// Starts at 31 and decrements before each display, so it shows 30 down to 0, one per second.
    /// After that the cancel button is locked and, only for the lobby creator, the client is told
    /// to force the start.
    /// </summary>
    public IEnumerator Countdown()
    {
        var countdownPrefix = DBParser.lang == "ru" ? "Старт через: " : "Launch in: ";
        countDownText.gameObject.SetActive(true);
        
        int time = 31;

        while (time > 0)
        {
            time--;
            countDownText.text = countdownPrefix + time;
            yield return new WaitForSeconds(1f);
        }
        
        leaveButton.interactable = false;
        countDownText.text       = DBParser.lang == "ru" ? "Запуск..." : "Launching...";

        if (StationManager.mmClient != null)
        {
            if (isLobbyCreator)
            {
                StationManager.mmClient.ForceStart(Globals.queue_token, Tokenizer.GetMd5Hash());
            }
        }
    }

    /// <summary>
    /// StopAllCoroutines ends polling, text animation and countdown. matchWaitCor is cleared so the
    /// next connect doesn't try to stop a dead coroutine. SendLeave comes after the stop so its own
    /// coroutine survives.
    /// </summary>
    public  void ErrorGained(string error)
    {
        Debug.Log(error);
        StopAllCoroutines();
        
        matchWaitCor = null;

        search.SetActive(false);

        WindowController.ConfirmCall(_lastConnectAction,
            DBParser.lang == "ru"
                ? "Не удалось найти игру. Хотите повторить попытку?"
                : "Couldn't find the game. Do you want to try again?");

        SendLeave();
    }

    private string waitText;
    private string currentWaitText;

    public void MatchFound(MMClient.MatchInfo info)
    {
        var address = info.Address.Split(':');
        Debug.Log(address[0] + " " + address[1]);
        
        Globals.room_token      = info.Token;
        Globals.ip              = address[0];
        Globals.port            = address[1];
        Globals.sectorId        = PlayerPrefs.GetInt("SECTOR_ID");

        if (!mode.Equals("localPve"))
        {
            Globals.ip   = address[0];
            Globals.port = address[1];
        }
        
        if (mode.Equals("pve"))
        {

        }
        else
        {
            Globals.token = Tokenizer.GetMd5Hash();

        }
        Debug.Log(Globals.token);
        // Stops polling and the status animations before the scene switch.
        StopAllCoroutines();

        Debug.Log("Mode is " + mode);

        // Only these three modes keep the room token in PlayerPrefs; LeaveMatch deletes it again.
        if (mode == "chaos" || mode == "single" || mode == "teamfight2")
        {
            PlayerPrefs.SetString("room_token", info.Token);
            Debug.Log("Save token");
        }

        mode =  string.Empty;

        // Build index 2 is loaded asynchronously.
        SceneManager.LoadSceneAsync(2);
    }

    public void SendLeave()
    {
        StartCoroutine(LeaveProcess());
    }

    /// <summary>
    /// In corp mode it waits frame by frame until a queue token exists, so the leave request can
    /// name the queue. With a token it leaves that queue and clears the token; without one it
    /// disconnects the client.
    /// </summary>
    private IEnumerator LeaveProcess()
    {
        leaveButton.interactable = false;
        leaveButton.GetComponentInChildren<Text>().text = DBParser.lang == "ru" ? "Отменяется" : "Canceling";
        
        while (string.IsNullOrEmpty(Globals.queue_token) && mode == "corp")
        {
            yield return null;    
        }
        
        if (StationManager.mmClient != null)
        {
            if (!string.IsNullOrEmpty(Globals.queue_token))
            {
                StationManager.mmClient.Leave(Globals.queue_token);
                Globals.queue_token = string.Empty;
            }
            else
            {
                StationManager.mmClient.Disconnect();
            }

            search.SetActive(false);
        }
    }

    /// <summary>
    /// Queue-confirmation callback. It stores the token that LeaveProcess and ForceStart use, and
    /// switches the animated text from the server wait to waitText.
    /// </summary>
    public void MatchWait(string queue_token)
    {
        Debug.Log("Wait match");
        Debug.Log("Queue token: " + queue_token);
        Globals.queue_token = queue_token;
        currentWaitText     = waitText;
    }

    /// <summary>
    /// On quit, the client leaves the queue if a token is held, and disconnects otherwise.
    /// </summary>
    private void OnApplicationQuit()
    {
        if (StationManager.mmClient != null)
        {
            if (!string.IsNullOrEmpty(Globals.queue_token))
            {
                StationManager.mmClient.Leave(Globals.queue_token);
                Globals.queue_token = string.Empty;
            }
            else
            {
                StationManager.mmClient.Disconnect();
            }

            search.SetActive(false);
        }
    }

    /// <summary>
    /// Appends zero to three dots to currentWaitText and steps once per second. Index 3 wraps to 0,
    /// so the text cycles "", ".", "..", "...".
    /// </summary>
    private IEnumerator TextAnimation(Text textField)
    {
        countDownText.gameObject.SetActive(false);
        
        string[] dots = new string[4]{string.Empty, ".", "..", "..."};
        int index = 0;
        while (true)
        {
            textField.text = currentWaitText + dots[index];
            index += 1;
            index = index > 3 ? 0 : index;
            yield return new WaitForSeconds(1f);
        }
    }

    private static bool _isVsStation;
    /// <summary>
    /// incomeCount is the received count capped at the number of icons. For vs-station lobbies,
    /// fewer than two members hides the countdown, and reaching exactly two from a lower saved
    /// count restarts it. For example, saved 1 and received 2 starts the countdown; a second report
    /// of 2 returns early without restarting it.
    /// </summary>
    public void MembersCountControl(int count)
    {
        uint receivedCount = (uint)count;
        
        incomeCount = receivedCount > corpMembers.Count ? (uint)corpMembers.Count : receivedCount;
        this.savedCount = this.savedCount > corpMembers.Count ? (uint)corpMembers.Count : this.savedCount;

        if (_isVsStation)
        {
            if (incomeCount < 2)
            {
                if(countdownCor != null)
                    StopCoroutine(countdownCor);
                
                countDownText.gameObject.SetActive(false);
            }
            else if (incomeCount == 2 && this.savedCount < incomeCount)
            {
                if (countdownCor != null)
                {
                    countDownText.gameObject.SetActive(true);
                    StopCoroutine(countdownCor);
                }
                
                countdownCor = StartCoroutine(Countdown());
            }
        }

        if (receivedCount == this.savedCount) return;
        
        // With 4 icons and a count of 3, icons 0 to 2 are enabled and icon 3 is disabled. The loop
        // bound keeps counts above the icon total in range.
        for (int i = 0; i < corpMembers.Count; i++)
        {
            corpMembers[i].enabled = i < receivedCount;
        }

        this.savedCount = receivedCount;
    }
}
