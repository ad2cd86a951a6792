/*
 * Keeps the client's cached copy of the server's most recent answers as static fields, and fills
 * them from the SendResponce coroutine, which posts a JSON body, parses the reply and splits it
 * into sections. Each section is read in its own try block, so one bad section does not stop the
 * rest. The coroutine yields between groups of sections, which spreads the work over several
 * frames. Building entries are kept across responses and merged with the new building list, and
 * ParceQueue then attaches production queue items to them by hex. ClearAll resets the cache, and
 * TryGetValues overwrites a field only when the response contains that key.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using System;

public class ResponseRequestClass
{

    /// <summary>
    /// Set at the start of SendResponce and cleared near its end; the parse-failure path exits
    /// early, so after a failed parse they still hold that request.
    /// </summary>
    public static string last_request_url;
    public static string last_request_json;

    [System.Serializable]
    public class Building
    {
        public int id;
        public int hex;
        public int level;
        public List<QueueItem> queue = new List<QueueItem>();
        public float buildTime;
        public stationGrid.GridBuilder.WindowType type;
        public Building(int id, int hex, int level, stationGrid.GridBuilder.WindowType type)
        {
            this.id = id;
            this.hex = hex;
            this.level = level;
            this.type = type;
        }
        /// <summary>
        /// True while the building has queued items; SendResponce keeps buildings for which this is
        /// true when it rebuilds the list.
        /// </summary>
        public bool prodStatus
        {
            get {
                return queue.Count > 0;
            }
        }
    }
    [System.Serializable]
    public class QueueItem
    {
        public int id;
        public int hex;
        public DateTime endTime;
        public float buildTime;
        public bool wait;
        public Building building;
        public QueueItem(int id, int hex, DateTime endTime, Building building)
        {
            this.id = id;
            this.hex = hex;
            this.endTime = endTime;
            // Computed once from endTime by StationManager.NowDateToFloat and never refreshed
            // afterwards.
            buildTime = StationManager.NowDateToFloat(endTime);
            wait = true;
            this.building = building;
        }
    }

    private static string _request = string.Empty;
	public static string request
    {
        get
        {
            return _request;
        }
    }
    /// <summary>
    /// Cached nodes start as a node made from an empty string, so code can test a section for
    /// emptiness with string.IsNullOrEmpty, as SendResponce does with _queue.
    /// </summary>
    private static JSONNode _parcedRequest = string.Empty;
    public static JSONNode parcedRequest
    {
        get { return _parcedRequest; }
    }

    private static JSONNode _queue = string.Empty;
    public static JSONNode queue
    {
        get
        {
            return _queue;
        }
    }


    private static string _station = string.Empty;
    public static string station
    {
        get
        {
            return _station;
        }
    }

    private static string _inventory = string.Empty;
	public static string inventory
    {
        get
        {
            return _inventory;
        }
    }

    private static JSONNode _crew = string.Empty;
    public static JSONNode crew
    {
        get
        {
            return _crew;
        }
    }

    private static JSONNode _deadCrew = string.Empty;
    public static JSONNode deadCrew
    {
        get
        {
            return _deadCrew;
        }
    }
	
	private static JSONNode _academy = string.Empty;
	public static JSONNode academy
	{
		get
		{
			return _academy;
		}
	}
	
	private static string _academyDate = string.Empty;
	public static string academyDate
	{
		get
		{
			return _academyDate;
		}
	}
    
    /// <summary>
    /// Persists across responses; SendResponce replaces it with a newly sorted list, so a reference
    /// held elsewhere stops seeing later updates.
    /// </summary>
    private static List<Building> _buildings = new List<Building>();
    public static List<Building> buildings
    {
        get
        {
            return _buildings;
        }
    }

    private static JSONNode _onbuild = string.Empty;
    public static JSONNode onbuild
    {
        get
        {
            return _onbuild;
        }
    }

    private static JSONNode _blueprints = string.Empty;
    public static JSONNode blueprints
    {
        get
        {
            return _blueprints;
        }
    }

    private static JSONNode _bonus = string.Empty;
    public static JSONNode bonus
    {
        get
        {
            return _bonus;
        }
    }

    private static JSONNode _bonuses = string.Empty;
    public static JSONNode bonuses
    {
        get
        {
            return _bonuses;
        }
    }

    private static JSONNode _user = string.Empty;
    public static JSONNode user
    {
        get
        {
            return _user;
        }
    }

    private static JSONNode _achievements = string.Empty;
    public static JSONNode achievements
    {
        get
        {
            return _achievements;
        }
    }

    private static JSONNode _asteroid = string.Empty;
	public static JSONNode asteroid
    {
        get
        {
            return _asteroid;
        }
    }

    private static JSONNode _stats = string.Empty;
	public static JSONNode stats
    {
        get
        {
            return _stats;
        }
    }

    private static JSONNode _corpInventory = string.Empty;
    public static JSONNode corpInventory
    {
        get
        {
            return _corpInventory;
        }
    }

    private static JSONNode _corpMembers = string.Empty;
    public static JSONNode corpMembers
    {
        get
        {
            return _corpMembers;
        }
    }

    private static JSONNode _corpRequests = string.Empty;
    public static JSONNode corpRequests
    {
        get
        {
            return _corpRequests;
        }
    }

    private static JSONNode _corporationsSearchResult = string.Empty;
    public static JSONNode corporationsSearchResult
    {
        get
        {
            return _corporationsSearchResult;
        }
    }

    private static JSONNode _corporationInfo = string.Empty;
    public static JSONNode corporationInfo
    {
        get
        {
            return _corporationInfo;
        }
    }


    private static JSONNode _flyingShips = string.Empty;
    public static JSONNode flyingShips
    {
        get
        {
            return _flyingShips;
        }
    }

    private static JSONNode _sectors = string.Empty;
    public static JSONNode sectors
    {
        get
        {
            return _sectors;
        }
    }

    private static JSONNode _top = string.Empty;
    public static JSONNode top
    {
        get
        {
            return _top;
        }
    }

    private static JSONNode _user_place = string.Empty;
    public static JSONNode user_place
    {
        get
        {
            return _user_place;
        }
    }

    /// <summary>
    /// Server ids read from the response's "requests" array; the list is rebuilt only when a
    /// response contains that key.
    /// </summary>
    public static List<int> outRequests = new List<int>();

    /// <summary>
    /// Re-parses the cached station JSON on every read; the key is spelled "comand_center_lvl" as
    /// the server sends it.
    /// </summary>
    public static int command_center_level
    {
        get
        {
            return JSON.Parse(_station)["comand_center_lvl"].AsInt;
        }
    }
    /// <summary>
    /// Called at the start of SendResponce, so request stays empty while a call is in flight.
    /// </summary>
    public static void ClearRequest()
    {
        _request = string.Empty;
    }

    /// <summary>
    /// Leaves _top, _user_place, outRequests and last_request_* as they are.
    /// </summary>
    public static void ClearAll()
    {
        _request = string.Empty;
        _parcedRequest = string.Empty;

        _queue = string.Empty;

        _station = string.Empty;
        _inventory = string.Empty;
        _crew = string.Empty;
        _deadCrew = string.Empty;
        _academy = string.Empty;
        _academyDate = string.Empty;
        _buildings.Clear();
        _onbuild = string.Empty;
        _blueprints = string.Empty;
        _bonus = string.Empty;
        _bonuses = string.Empty;
        _user = string.Empty;
        _achievements = string.Empty;

        _asteroid = string.Empty;
        _stats = string.Empty;
        _corpInventory = string.Empty;
        _corpMembers = string.Empty;
        _corporationInfo = string.Empty;
        _corporationsSearchResult = string.Empty;
        _corpRequests = string.Empty;
        _flyingShips = string.Empty;
        _sectors = string.Empty;
    }

    private static List<string> _requestsQueue = new List<string>();
    /// <summary>
    /// Must be run as a coroutine, for example through StartCoroutine. Read the cached sections
    /// only after it finishes, because they are filled frame by frame.
    /// </summary>
    public static IEnumerator SendResponce(string url, string json)
    {
        last_request_url = url;
        last_request_json = json;
        JSONNode node = string.Empty;
        JSONNode temp = string.Empty;
        if (WindowController.instance.waitWindow != null)
        {
            WindowController.instance.waitWindow.ActivateWindow(true);
        }
        ClearRequest();
        // The body is sent as UTF-8 JSON, with headers that ask for a JSON reply.
        byte[] formData = System.Text.Encoding.UTF8.GetBytes(json);
        Dictionary<string, string> postHeader = new Dictionary<string, string>();
        postHeader.Add("Content-Type", "application/json");
        postHeader.Add("Accept", "application/json");
        WWW www = new WWW(url, formData, postHeader);
        UnityEngine.Debug.Log(www.url);
        yield return www;
        while (!www.isDone)
        {
            yield return null;
        }
        // Very large bodies are not logged.
        if (www.text.Length < 10000)
        {
            Debug.Log(www.text);
        }
        // An empty body or the literal text "null" counts as a failed call and goes to the else
        // branch.
        if (!String.IsNullOrEmpty(www.text) && www.text != "null")
        {
            _request = www.text;            
            try
            {
                node = JSON.Parse(_request);
                _parcedRequest = node;
            }
            catch
            {
                // If the failed call was the planet-angles request, only a warning is shown; any
                // other failure offers to reload the game. In both cases the coroutine stops
                // before any section is read.
                if (!www.url.Contains(SystemRotator.POST_GET_ANGLES))
                {
                    WindowController.confirmCalled(StationManager.ReloadGame, DBParser.lang == "ru"? "Упс, что то пошло не так, перезайти в игру?" : "Oops! Something went wrong. Do you want to restart the game?", false);
                    WindowController.instance.waitWindow.ActivateWindow(false);
                }
                else
                {
                    Debug.Log("Angles error");
                    WindowController.ShowWarning(DBParser.lang == "ru"? "Не удалось получить углы планет" : "Couldn't get the angles of the planets");
                    WindowController.instance.waitWindow.ActivateWindow(false);
                }
                yield break;
                
            }

            int id = 0;
            
            // Yields so the section parsing starts on a later frame.
            yield return null;



            try
            {
                // If a status is present and is not "ok", the server's error text is shown. Error
                // text that contains "engineer" is replaced by localized string 490.
                if (!string.IsNullOrEmpty(node["status"]) && node["status"].Value != "ok")
                {
                    WindowController.ShowWarning(node["errortext"].Value.Contains("engineer") ? DontDestroy.GetLoc(490) : node["errortext"].Value);
                }
            }
            catch
            {
                Debug.Log("PARSE REQUEST STATUS FAIL");
            }

            //station

            id = 0;
            
            try
            {
                // The station is stored only when its id is positive. An absent station reads as
                // id 0, so the earlier cached station is kept. Resources are refreshed from the
                // new station right after it is stored.
                id = node["station"]["id"].AsInt;
                if (id > 0)
                {
                    _station = node["station"].ToString();
                    JsonParser.SetResources(_station);
                    StationManager.Current.RepeatResources();
                }
            }
            catch (Exception ex)
            {
                Debug.Log("Can't parce station");
            }

            yield return null;
            //inventory
            
            id = 0;
            try
            {
                // The blueprints are taken from the same inventory node, and CyberneticManager is
                // initialized only after both are stored.
                id = node["inventory"]["id"].AsInt;
                if (id > 0)
                {
                    _inventory = node["inventory"].ToString();
                    _blueprints = node["inventory"]["blueprints"];
                    CyberneticManager.instance.Init();
                }
            }
            catch (Exception ex)
            {
                Debug.Log("Can't parce inventory");
            }

            yield return null;
            //buildings
            try
            {
                if (node["station"]["buildings_id"] != null)
                {
                    // Buildings without queued items are dropped, and those still producing are
                    // kept, so their objects survive the merge.
                    _buildings.RemoveAll(o => !o.prodStatus);
                    JSONArray blds = node["station"]["buildings_id"].AsArray;
                    
                    for (int i = 0; i < blds.Count; i++)
                    {
                        Building build = null;
                        // A building already in the list with the same id and hex is skipped.
                        // Otherwise its level and window type come from the module database record
                        // for that id.
                        build = _buildings.Find(b => b.id == blds[i]["id"].AsInt && b.hex == blds[i]["hex"].AsInt);
                        if (build != null)
                        {
                            continue;
                        }
                        DB buildingRecord = stationGrid.ContainerGenerator.Current.GetModuleByIdAndType(blds[i]["id"].AsInt, DBType.buildings);

                        _buildings.Add(new Building(blds[i]["id"].AsInt, blds[i]["hex"].AsInt, buildingRecord.lvl, buildingRecord.wType));
                    }
                    // Sorts by window type descending, then level ascending; for example, two
                    // buildings of the same type at levels 3 and 1 end up ordered 1, 3.
                    _buildings = _buildings.OrderByDescending(o => o.type).ThenBy(o => o.level).ToList();

                    // Replays the last cached queue so that newly created building objects get
                    // their items again.
                    if (!String.IsNullOrEmpty(_queue))
                    {
                        ParceQueue(queue);
                    }
                }
                try
                {
                    // A new production queue in this response replaces the replayed one. This
                    // inner try runs even when the response has no building list.
                    id = node["item_production"]["id"].AsInt;
                    if (id > 0)
                    {
                        ParceQueue(node["item_production"]);
                    }
                }
                catch
                {

                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex.ToString());
            }

            yield return null;
            //on build
            try
            {
                if (node["station"]["on_build"] != null)
                {
                    _onbuild = node["station"]["on_build"];
                }
            }
            catch
            {

            }

            //crew
            
            try
            {
                
                if (node["station"]["crew_id"] != null)
                {
                    string t = node["station"]["crew_id"].ToString();
                    _crew = node["station"]["crew_id"];
                }
            }
            catch (Exception ex)
            {
                Debug.Log("Can't parce crew");
            }
            

            //dead crew
            
            try
            {
                // The station's dead_crew is used first, and the top-level dead_crew only when the
                // station lacks it.
                if(node["station"]["dead_crew"] != null)
                {
                    _deadCrew = node["station"]["dead_crew"];
                }
                else if(node["dead_crew"] != null)
                {
                    _deadCrew = node["dead_crew"];
                }
            }
            catch (Exception ex)
            {
                Debug.Log("Can't parce crew");
            }
            
            //user
            try
            {
                if (node["user"] != null)
                {
                    // This must run before _user is overwritten. It compares the old cached
                    // corp_id with the new one, and leaving a corporation disconnects the
                    // corporate chat channel.
                    if (!string.IsNullOrEmpty(user) && user["corp_id"].Value != "null" && node["user"]["corp_id"].Value == "null")
                    {
                        ChatManager.onChannelDisconnect(ChatManager.corpChatName);
                    }

                    _user = string.Empty;
                    _user = node["user"];

                    // Reads the new user, which was just stored; the chat channel name is
                    // "Corporate#" followed by the corp id.
                    if (user["corp_id"].Value != "null")
                    {
                        ChatManager.corpChatName = "Corporate#" + node["user"]["corp_id"].Value;
                    }

                    // Both calls come after _user is replaced, so they see the new user data.
                    DailyDonusManager.instance.SetActiveBonus();
                    StationManager.Current.UpdateRank();
                }
            }
            catch (Exception ex)
            {
                Debug.Log("Can't parce user");
            }
            
            //achivements
            TryGetValues(ref _achievements, node, "achievements");

            yield return null;

            //rookies
            
            try
            {
                // Unlike most sections, this one is assigned without first checking that the key
                // is present.
                _academy = node["academy"]["rookies"];
                _academyDate = node["academy"]["date"];
            }
            catch(Exception ex)
            {
                Debug.Log("Can't parce academy");
            }

            //bonus
            
            try
            {
                if (node["bonus"] != null)
                {
                    _bonus = node["bonus"];

                    Debug.Log("Collected bonus " + _bonus["type"]);
                }
            }
            catch (Exception ex)
            {
                Debug.Log("Can't parce bonus");
            }
            

            //bonuses
            
            try
            {
                // Daily bonuses are read from inside the user node, not from the top level.
                if (node["user"]["bonuses"] != null)
                {
                    _bonuses = node["user"]["bonuses"];

                    Debug.Log("Bonus days count = " + _bonuses.AsArray.Count);
                }
            }
            catch (Exception ex)
            {
                Debug.Log("Can't parce bonuses");
            }

            //asteroid
            
            try
            {
                if (node["station"]["asteroid"] != null)
                {
                    _asteroid = node["station"]["asteroid"];
                }

            }
            catch (Exception ex)
            {
                Debug.Log("Can't parce bonuses");
            }
            //stats
            
            try
            {
                if (node["statistics"] != null)
                {
                    _stats = node["statistics"];
                }

            }
            catch (Exception ex)
            {
                Debug.Log("Can't parce statistic");
            }
            
            
            //corporation
            
            try
            {
                if (node["corporation_inventory"] != null)
                {
                    _corpInventory = node["corporation_inventory"];
                }
                
            }
            catch (Exception ex)
            {
                Debug.Log("Can't parce statistic");
            }
            //corporation_info->members
            
            try
            {
                // Members inside corporation_info are used first, and a top-level members key only
                // when those are absent.
                if (node["corporation_info"]["members"] != null)
                {
                    _corpMembers = node["corporation_info"]["members"];
                }
                else if (node["members"] != null)
                {
                    _corpMembers = node["members"];
                }
            }
            catch (Exception ex)
            {
                Debug.Log("Can't parce members");
            }
            //requests
            
            try
            {
                if (node["requests"] != null)
                {
                    outRequests.Clear();
                    // Each element is stored as an int, so the ids can be searched without further
                    // parsing.
                    for (int i = 0; i < node["requests"].AsArray.Count;i++)
                    {
                        outRequests.Add(node["requests"][i].AsInt);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Log("Can't parce members");
            }


            

            if (node["new_achievment"] != null && node["new_achievment"].AsInt != 0)
            {
                // Marks the matching achievement as completed before its popup is shown.
                ProfileAndAchievements.achieves.Find(o => o.id == node["new_achievment"].AsInt).isCompleted = true;
                WindowController.instance.ShowNewSchievement(node["new_achievment"].AsInt);
            }

            // Each TryGetValues call keeps the previous cached value when its key is absent from
            // this response.
            TryGetValues(ref _corpRequests, node, "requests");
            TryGetValues(ref _corporationsSearchResult, node, "corporations");
            TryGetValues(ref _corpInventory, node, "corporation_inventory");
            TryGetValues(ref _corporationInfo, node, "corporation_info");

            TryGetValues(ref _flyingShips, node, "ships");
            TryGetValues(ref _sectors, node, "sectors");

            TryGetValues(ref _top, node, "top");
            TryGetValues(ref _user_place, node, "user_place");


            // Hides the wait window on success; the failure branch below hides it too.
            if (WindowController.instance.waitWindow != null)
            {
                WindowController.instance.waitWindow.ActivateWindow(false);
            }
        }
        else
        {
            if (!www.url.Contains(SystemRotator.POST_GET_ANGLES))
            {
                UnityEngine.Debug.Log("Answer is empty");
                UnityEngine.Debug.Log(www.error);
                UnityEngine.Debug.Log(www.text);
                UnityEngine.Debug.Log(www.url);
                WindowController.confirmCalled(StationManager.ReloadGame, DBParser.lang == "ru"? "Упс, что то пошло не так, перезайти в игру?" : "Oops! Something went wrong. Do you want to restart the game?", false);
            }
            else
            {
                Debug.Log("Angles error");
                WindowController.ShowWarning(DBParser.lang == "ru"? "Не удалось получить углы планет" : "Couldn't get the angles of the planets");
            }
            
            if (WindowController.instance.waitWindow != null)
            {
                WindowController.instance.waitWindow.ActivateWindow(false);
            }
            yield return null;
        }

        last_request_json = string.Empty;
        last_request_url = string.Empty;

        yield return null;
        // Runs one frame after the rest, so request ends up holding the raw body, including an
        // empty or "null" body on failure.
        _request = www.text;
    }

    /// <summary>
    /// Reads the user section again from the last raw body, without going through SendResponce.
    /// </summary>
    public static void ParceUser()
    {
        _user = JSON.Parse(request)["user"];
    }

    /// <summary>
    /// Writes through ref only when Parce returns a node; absent keys and exceptions leave the
    /// caller's field unchanged.
    /// </summary>
    public static void TryGetValues(ref JSONNode field, JSONNode node, string field_name)
    {
        JSONNode value = Parce(node, field_name);
        if (value != null)
        {
            field = value;
        }
    }

    /// <summary>
    /// Stores node as _queue and passes the raw body to BuildModuleWindow. It then clears every
    /// building's queue and refills the queues from four arrays: corp, modules, biochips and
    /// steelplates. A malformed time makes DateTime.Parse throw out of this method.
    /// </summary>
    public static void ParceQueue(JSONNode node)
    {
        BuildModuleWindow.parcedJson = _request;
        _queue = node;
        JSONArray queue = node["corp"].AsArray;

        Building building;
        
        foreach(Building b in buildings)
        {
            b.queue.Clear();
        }
        
        for (int i = 0; i < queue.Count; i++)
        {
            // Matches by hex alone, taking the first building at that hex. An item whose hex
            // matches no building is dropped.
            building = _buildings.Find(bld => bld.hex == queue[i]["hex"].AsInt);
            building?.queue.Add(new QueueItem(queue[i]["item_id"].AsInt, queue[i]["hex"].AsInt, DateTime.Parse(queue[i]["time"]), building));
        }

        queue = node["modules"].AsArray;

        for (int i = 0; i < queue.Count; i++)
        {
            building = _buildings.Find(bld => bld.hex == queue[i]["hex"].AsInt);
            building?.queue.Add(new QueueItem(queue[i]["item_id"].AsInt, queue[i]["hex"].AsInt, DateTime.Parse(queue[i]["time"]), building));
        }

        queue = node["biochips"].AsArray;

        for (int i = 0; i < queue.Count; i++)
        {
            building = _buildings.Find(bld => bld.hex == queue[i]["hex"].AsInt);
            building?.queue.Add(new QueueItem(queue[i]["item_id"].AsInt, queue[i]["hex"].AsInt, DateTime.Parse(queue[i]["time"]), building));
        }

        queue = node["steelplates"].AsArray;

        for (int i = 0; i < queue.Count; i++)
        {
            building = _buildings.Find(bld => bld.hex == queue[i]["hex"].AsInt);
            building?.queue.Add(new QueueItem(queue[i]["item_id"].AsInt, queue[i]["hex"].AsInt, DateTime.Parse(queue[i]["time"]), building));
        }

        float buildtime = 0;
        foreach (Building build in buildings)
        {
            if (build.queue.Count > 0)
            {
                buildtime = 0;
                // Orders items by their NowDateToFloat value, earliest first, and marks only the
                // first as not waiting. buildTime is the sum of those values: for example, items
                // at 30 and 90 give the order 30, 90 and a buildTime of 120.
                build.queue = build.queue.OrderBy(o => StationManager.NowDateToFloat(o.endTime)).ToList();
                build.queue[0].wait = false;
                for (int i = 0; i < build.queue.Count; i++)
                {
                    buildtime += StationManager.NowDateToFloat(build.queue[i].endTime);
                }
                build.buildTime = buildtime;
            }
            else
            {
                build.buildTime = 0;
            }
        }
    }

    /// <summary>
    /// Returns the child node, or null when the key is missing or reading it throws; the exception
    /// is logged.
    /// </summary>
    private static JSONNode Parce(JSONNode data, string fieldName)
    {
        try
        {
            if (data[fieldName] != null)
            {
                return data[fieldName];
            }
            return null;
        }
        catch (Exception ex)
        {
            Debug.Log("Can't parce " + fieldName);
            return null;
        }      
    }
}
