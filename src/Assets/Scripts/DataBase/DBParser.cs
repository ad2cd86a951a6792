/*
 * Loads two JSON documents from the game's data folder: a localization file with per-language
 * names and descriptions, and a data file with stats and prices. Both are cached as static
 * SimpleJSON trees. Parse asks DBFactory for an empty DB object and passes it, by DBType, to a
 * category filler that copies fields from the data tree's entry at the given array position. The
 * Parse_Loc_* methods walk one category of the localization tree and pick text for the current
 * lang; most also load a sprite from the static path tables, keyed by description id or ship name.
 * Every reader calls ReadJson first when its cached tree is null, so the first call of any of them
 * reads and parses both files.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SimpleJSON;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using stationGrid;

/// <summary>
/// SimpleJSON
/// </summary>
public class DBParser
{
    /// <summary>
    /// Built once, when the class's static fields are initialized, from StationManager.DataPath.
    /// ReadJson gets these paths as arguments whenever a reader finds its cached tree empty.
    /// </summary>
    private static string filePathLoc  = StationManager.DataPath + "/loc.db";
    /// <summary>
    /// Data file path, read together with the localization file by ReadJson.
    /// </summary>
    private static string filePathDB = StationManager.DataPath + "/db.db";
    
    /// <summary>
    /// Maps a building's description id (1 to 23) to a Resources path for its sprite.
    /// Parse_Loc_Build_ForHex and Parse_Loc_Build_ForModule index it directly, so a localization
    /// entry whose id is missing here makes the indexer throw KeyNotFoundException.
    /// </summary>
    private static Dictionary<int, string> buildIcon = new Dictionary<int, string>(){
        {1, "Graphics/compartment_station/comannd_center_icon/comannd_center_icon"},
        {2, "Graphics/compartment_station/shipyard_icon/shipyard_icon"},
        {3, "Graphics/compartment_station/arsenal_icon/arsenal_icon"},
        {4, "Graphics/compartment_station/workshop_icon/workshop_icon"},
        {5, "Graphics/compartment_station/hangar_icon/hangar_icon"},
        {6, "Graphics/compartment_station/armored_plates_icon/armored_plates_icon"},
        {7, "Graphics/compartment_station/special_dev_center_icon/special_dev_center_icon"},
        {8, "Graphics/compartment_station/trade_icon/trade_icon"},
        {9, "Graphics/compartment_station/bank_icon/bank_icon"},
        {10, "Graphics/compartment_station/solar_icon/solar_icon"},
        {11, "Graphics/compartment_station/power_storage_icon/power_storage_icon"},
        {12, "Graphics/compartment_station/research_icon/research_icon"},
        {13, "Graphics/compartment_station/tech_rep_icon/tech_rep_icon"},
        {14, "Graphics/compartment_station/lab_icon/lab_icon"},
        {15, "Graphics/compartment_station/medicine_icon/medicine_icon"},
        {16, "Graphics/compartment_station/academy_icon/academy_icon"},
        {17, "Graphics/compartment_station/office_icon/office_icon"},
        {18, "Graphics/compartment_station/turbolaser_icon/turbolaser_icon"},
        {19, "Graphics/compartment_station/quadplasmogun_icon/quadplasmogun_icon"},
        {20, "Graphics/compartment_station/hitpoint_icon/hitpoint_icon"},
        {21, "Graphics/compartment_station/deadhand_icon/deadhand_icon"},
        {22, "Graphics/compartment_station/dron_icon/dron_station_icon"},
        {23, "Graphics/compartment_station/shield_icon/shield_icon"}
    };

    /// <summary>
    /// Maps a module's description id to a sprite path under Resources. Ids 1 to 45 point at
    /// ship-module art, 46 to 69 at weapon art, and 70 and 71 at two more module images.
    /// Parse_Loc_Module throws KeyNotFoundException for any id not listed.
    /// </summary>
    private static Dictionary<int, string> moduleIcon = new Dictionary<int, string>(){
        {1, @"Graphics/modules_ship/nuclear_reactor_mk_1"},
        {2, @"Graphics/modules_ship/nuclear_reactor_mk_2"},
        {3, @"Graphics/modules_ship/nuclear_reactor_mk_3"},
        {4, @"Graphics/modules_ship/nuclear_reactor_controlled_collapse"},
        {5, @"Graphics/modules_ship/nuclear_reactor_singular"},
        {6, @"Graphics/modules_ship/hyperdrive_mk_1"},
        {7, @"Graphics/modules_ship/hyperdrive_mk_2"},
        {8, @"Graphics/modules_ship/hyperdrive_mk_3"},
        {9, @"Graphics/modules_ship/hyperdrive_pulse_fusion"},
        {10, @"Graphics/modules_ship/hyperdrive_singular"},
        {11, @"Graphics/modules_ship/locator_eagle_eye_mk1"},
        {12, @"Graphics/modules_ship/locator_eagle_eye_mk2"},
        {13, @"Graphics/modules_ship/locator_pxys_mk1"},
        {14, @"Graphics/modules_ship/locator_pxys_mk2"},
        {15, @"Graphics/modules_ship/locator_space"},
        {16, @"Graphics/modules_ship/skan_privacy_mk_1"},
        {17, @"Graphics/modules_ship/skan_privacy_mk_2"},
        {18, @"Graphics/modules_ship/skan_blacklight_mk_1"},
        {19, @"Graphics/modules_ship/skan_blacklight_mk_2"},
        {20, @"Graphics/modules_ship/skan_sense"},
        {21, @"Graphics/modules_ship/masker_spy_mk_1"},
        {22, @"Graphics/modules_ship/masker_spy_mk_2"},
        {23, @"Graphics/modules_ship/masker_spy_mk_3"},
        {24, @"Graphics/modules_ship/masker_occultnes"},
        {25, @"Graphics/modules_ship/masker_dark_shroud_generator"},
        {26, @"Graphics/modules_ship/shield_defender_mk_1"},
        {27, @"Graphics/modules_ship/shield_defender_mk_2"},
        {28, @"Graphics/modules_ship/shield_paladin_mk1"},
        {29, @"Graphics/modules_ship/shield_paladin_mk2"},
        {30, @"Graphics/modules_ship/shield_sential"},
        {31, @"Graphics/modules_ship/combat_computer_hunter_mk1"},
        {32, @"Graphics/modules_ship/combat_computer_hunter_mk2"},
        {33, @"Graphics/modules_ship/combat_computer_assasin_mk1"},
        {34, @"Graphics/modules_ship/combat_computer_assasin_mk2"},
        {35, @"Graphics/modules_ship/combat_computer_torturer"},
        {36, @"Graphics/modules_ship/conning_tower_mk1"},
        {37, @"Graphics/modules_ship/conning_tower_mk2"},
        {38, @"Graphics/modules_ship/conning_tower_mk3"},
        {39, @"Graphics/modules_ship/conning_tower_mk4"},
        {40, @"Graphics/modules_ship/conning_tower_mk5"},
        {41, @"Graphics/modules_ship/container_standart_mk_1"},
        {42, @"Graphics/modules_ship/container_standart_mk_2"},
        {43, @"Graphics/modules_ship/container_multi_mk_1"},
        {44, @"Graphics/modules_ship/container_multi_mk_2"},
        {45, @"Graphics/modules_ship/container_ship_storage"},
        {70, @"Graphics/modules_ship/nuclear_reactor_experimental"},
        {71, @"Graphics/modules_ship/combat_computer_assasin_ecio"},

		{46, @"Graphics/weapons/lazer_turret/lazer_turret"},
		{47, @"Graphics/weapons/lazer_turret/lazer_turret2"},
        {48, @"Graphics/weapons/lazer_turret/lazer_turret3"},

        {49, @"Graphics/weapons/plasma_gun/1_stage"},
        {50, @"Graphics/weapons/plasma_gun/2_stage"},
        {51, @"Graphics/weapons/plasma_gun/3_stage"},

        {52, @"Graphics/weapons/tachyon_radiator/stage_1"},
        {53, @"Graphics/weapons/tachyon_radiator/stage_2"},
        {54, @"Graphics/weapons/tachyon_radiator/stage_3"},

		{55, @"Graphics/weapons/mortor/1_stage"},
		{56, @"Graphics/weapons/mortor/2_stage"},
        {57, @"Graphics/weapons/mortor/3_stage"},

        {58, @"Graphics/weapons/collapse/1_stage"},
        {59, @"Graphics/weapons/collapse/2_stage"},
        {60, @"Graphics/weapons/collapse/3_stage"},

        {61, @"Graphics/weapons/railgun/1__stage"},
        {62, @"Graphics/weapons/railgun/2_stage"},
        {63, @"Graphics/weapons/railgun/3_stage"},

        {64, @"Graphics/weapons/emi/stage_1"},
        {65, @"Graphics/weapons/emi/stage_2"},
        {66, @"Graphics/weapons/emi/stage_3"},
        
        {67, @"Graphics/weapons/inferno/inferno"},
        {68, @"Graphics/weapons/eve/eve"},
        {69, @"Graphics/weapons/inferno/inferno_prototipe"}      
    };

    /// <summary>
    /// Keyed by the untranslated ship name from the localization file, not by id. Parse_Loc_Corp
    /// looks up the exact name, guillemets and spacing included, so a name that differs by one
    /// character falls into that method's catch block.
    /// </summary>
    private static Dictionary<string, string> corpIcon = new Dictionary<string, string>(){
        {"Scout MkI", "Graphics/ships/scout/scout_os_01"},
        {"Scout MkII", "Graphics/ships/scout/scout_os_02"},
        {"Scout MkIII", "Graphics/ships/scout/scout_os_03"},
        {"Fighter MkI", "Graphics/ships/fighter/fighter_os_01"},
        {"Fighter MkII", "Graphics/ships/fighter/fighter_os_02"},
        {"Fighter MkIII", "Graphics/ships/fighter/fighter_os_03"},
        {"Destroyer MkI", "Graphics/ships/destroyer/destroyer_os_01"},
        {"Destroyer MkII", "Graphics/ships/destroyer/destroyer_os_02"},
        {"Destroyer MkIII", "Graphics/ships/destroyer/destroyer_os_03"},
        {"Devastator MkI", "Graphics/ships/devastator/devastator_os_01"},
        {"Devastator MkII", "Graphics/ships/devastator/devastator_os_02"},
        {"Annihilator MkI", "Graphics/ships/annihilator/annihilator_os_01"},
        {"Annihilator MkII", "Graphics/ships/annihilator/annihilator_os_02"},
        {"Fighter ver. «Stalker»", "Graphics/ships/blueprints_ships/fighter_stalker"},
        {"Destroyer ver.«Airy»", "Graphics/ships/blueprints_ships/destroyer_airy"},
        {"Scout ver. «Raider»", "Graphics/ships/blueprints_ships/scout_raider"},
        {"Annihilator ver. «Storm»", "Graphics/ships/blueprints_ships/annihilator_storm"}
    };

    /// <summary>
    /// Same keys as corpIcon, each pointing at the matching texture whose path ends in _Normal.
    /// Parse_Loc_Corp loads it into the entry's texture field.
    /// </summary>
    private static Dictionary<string, string> corpTexture = new Dictionary<string, string>(){
        {"Scout MkI", "Graphics/ships/scout/scout_os_01_Normal"},
        {"Scout MkII", "Graphics/ships/scout/scout_os_02_Normal"},
        {"Scout MkIII", "Graphics/ships/scout/scout_os_03_Normal"},
        {"Fighter MkI", "Graphics/ships/fighter/fighter_os_01_Normal"},
        {"Fighter MkII", "Graphics/ships/fighter/fighter_os_02_Normal"},
        {"Fighter MkIII", "Graphics/ships/fighter/fighter_os_03_Normal"},
        {"Destroyer MkI", "Graphics/ships/destroyer/destroyer_os_01_Normal"},
        {"Destroyer MkII", "Graphics/ships/destroyer/destroyer_os_02_Normal"},
        {"Destroyer MkIII", "Graphics/ships/destroyer/destroyer_os_03_Normal"},
        {"Devastator MkI", "Graphics/ships/devastator/devastator_os_01_Normal"},
        {"Devastator MkII", "Graphics/ships/devastator/devastator_os_02_Normal"},
        {"Annihilator MkI", "Graphics/ships/annihilator/annihilator_os_01_Normal"},
        {"Annihilator MkII", "Graphics/ships/annihilator/annihilator_os_02_Normal"},
        {"Fighter ver. «Stalker»", "Graphics/ships/blueprints_ships/fighter_stalker_Normal"},
        {"Destroyer ver.«Airy»", "Graphics/ships/blueprints_ships/destroyer_airy_Normal"},
        {"Scout ver. «Raider»", "Graphics/ships/blueprints_ships/scout_raider_Normal"},
        {"Annihilator ver. «Storm»", "Graphics/ships/blueprints_ships/annihilator_storm_Normal"}
    };

    /// <summary>
    /// Has no entries, so no perk description id has a sprite path; Parse_Loc_Perks loads no icon.
    /// </summary>
    private static Dictionary<int, string> perkIcon = new Dictionary<int, string>(){
        
    };

    /// <summary>
    /// Several ids share one path, for example 1 to 4 all map to the training sprite. Key -1 serves
    /// the extra trailing entry that Parse_Loc_Biochips appends after its loop.
    /// </summary>
    private static Dictionary<int, string> biochipIcon = new Dictionary<int, string>(){
        {-1, "Graphics/biochip/mechanic"},
        {1, "Graphics/biochip/training"},
        {2, "Graphics/biochip/training"},
        {3, "Graphics/biochip/training"},
        {4, "Graphics/biochip/training"},
        {5, "Graphics/biochip/modfire"},
        {6, "Graphics/biochip/modfire"},
        {7, "Graphics/biochip/modfire"},
        {8, "Graphics/biochip/terminator"},
        {9, "Graphics/biochip/terminator"},
        {10, "Graphics/biochip/terminator"},
        {11, "Graphics/biochip/extermination"},
        {12, "Graphics/biochip/inspiration"},
        {13, "Graphics/biochip/inspiration"},
        {14, "Graphics/biochip/inspiration"},
        {15, "Graphics/biochip/devation"},
        {16, "Graphics/biochip/devation"},
        {17, "Graphics/biochip/devation"},
        {18, "Graphics/biochip/varp"},
        {19, "Graphics/biochip/forsage"},
        {20, "Graphics/biochip/forsage"},
        {21, "Graphics/biochip/forsage"},
        {22, "Graphics/biochip/grepl"},
        {23, "Graphics/biochip/grepl"},
        {24, "Graphics/biochip/grepl"},
        {25, "Graphics/biochip/vengeance"},
        {26, "Graphics/biochip/overshoot"},
        {27, "Graphics/biochip/overshoot"},
        {28, "Graphics/biochip/overshoot"},
        {29, "Graphics/biochip/sniper"},
        {30, "Graphics/biochip/sniper"},
        {31, "Graphics/biochip/sniper"},
        {32, "Graphics/biochip/etalysis"},
        {33, "Graphics/biochip/divi"},
        {34, "Graphics/biochip/divi"},
        {35, "Graphics/biochip/divi"},
        {36, "Graphics/biochip/veist"},
        {37, "Graphics/biochip/veist"},
        {38, "Graphics/biochip/veist"},
        {39, "Graphics/biochip/psi_attack"},
        {40, "Graphics/biochip/blackmark"},
        {41, "Graphics/biochip/blackmark"},
        {42, "Graphics/biochip/blackmark"},
        {43, "Graphics/biochip/hitman"},
        {44, "Graphics/biochip/hitman"},
        {45, "Graphics/biochip/hitman"},
        {46, "Graphics/biochip/phantom"},
        {47, "Graphics/biochip/mist"},
        {48, "Graphics/biochip/mist"},
        {49, "Graphics/biochip/mist"},
        {50, "Graphics/biochip/vis"},
        {51, "Graphics/biochip/vis"},
        {52, "Graphics/biochip/vis"}
    };

    /// <summary>
    /// Steel plate description ids 1 to 5 mapped to sprite paths. Parse_Loc_Steelplates throws
    /// KeyNotFoundException for any other id.
    /// </summary>
    private static Dictionary<int, string> steelplatesIcon = new Dictionary<int, string>(){
        {1, "Graphics/steelplates/steel_plate"},
        {2, "Graphics/steelplates/titan_plate"},
        {3, "Graphics/steelplates/multi_plate"},
        {4, "Graphics/steelplates/melta_plate"},
        {5, "Graphics/steelplates/virbus_plate"}
    };

    /// <summary>
    /// Holds the same Dictionary object as GridBuilder.build_type, not a copy, so entries added
    /// there are visible here. ParseBuild uses it to pick a building's window type from its
    /// description id.
    /// </summary>
    public static Dictionary<int, GridBuilder.WindowType> wType = GridBuilder.build_type;

    /// <summary>
    /// Cached localization tree. It stays null until ReadJson runs, either from one of the readers
    /// below or through DontDestroy.
    /// </summary>
    private static JSONNode _locJson = null;
    /// <summary>
    /// Cached data tree, filled by ReadJson together with _locJson.
    /// </summary>
    private static JSONNode _dbJson = null;
    /// <summary>
    /// An empty string here means no language has been cached yet; the lang getter fills it on
    /// first read.
    /// </summary>
    private static string _lang = string.Empty;
    public static int index = 0;

    /// <summary>
    /// Lazy accessor that, unlike the readers in this class, does not call ReadJson itself. On a
    /// null cache it hands loading to DontDestroy.instance.WorkWithDataBase and then returns
    /// whatever _locJson holds after that call.
    /// </summary>
    public static JSONNode locJson
    {
        get
        {
            if (_locJson != null)
            {
                return _locJson;
            }

            // The return below reads the field again, so the value depends on WorkWithDataBase
            // having filled _locJson.
            DontDestroy.instance.WorkWithDataBase();
            return _locJson;
        }
    }

    /// <summary>
    /// Same pattern as locJson for the data tree: when the cache is null, loading goes through
    /// DontDestroy.instance.WorkWithDataBase, and the field is returned as it stands afterwards.
    /// </summary>
    public static JSONNode dbJson
    {
        get
        {
            if (_dbJson != null)
            {
                return _dbJson;
            }

            DontDestroy.instance.WorkWithDataBase();
            return _dbJson;
        }
    }

    /// <summary>
    /// Language code used as the key into every localized name, desc and effect node.
    /// </summary>
    public static string lang {
        get {
            // The first read takes the stored PlayerPrefs value "lang". When none is stored, it
            // falls back to "ru" on a Russian system and "en" on any other, then caches the
            // result.
            if (_lang == string.Empty)
            {
                _lang = PlayerPrefs.GetString("lang", Application.systemLanguage == SystemLanguage.Russian ? "ru" : "en");
            }
            return _lang;
        }
        // Updates the cache and persists the value, so later lookups and later sessions use the
        // new language. Lists already built by the Parse_Loc_* methods keep the text they were
        // built with.
        set {
            _lang = value;
            PlayerPrefs.SetString("lang", value);
        }
    }

    #region compliensive functions

    #region parse function

    /// <summary>
    /// парсинг конкретных объектов
    /// </summary>
    /// <param name="type">тип объекта</param>
    /// <param name="itemID">id объекта</param>
    /// <returns>экземпляр класса DB</returns>
    public static DB Parse(DBType type, int itemID)
    {
        // An empty DontDestroy.modules list triggers DontDestroy.AddLoc before any parsing. That
        // call runs on every Parse until the list has entries.
        if (DontDestroy.modules.Count == 0)
        {
            DontDestroy.AddLoc();
        }
        // The factory decides the concrete DB instance. A DBType with no case below is returned
        // exactly as the factory built it, with no fields read.
        DB obj = DBFactory.Build(type);

        switch (type)
        {
            case DBType.buildings:
                obj = ParseBuild(obj, type, itemID);
                break;
            case DBType.modules:
                obj = ParseModule(obj, type, itemID);
                break;
            case DBType.corps:
                obj = ParseCorps(obj, type, itemID);
                break;
            case DBType.perks:
                obj = ParsePerks(obj, type, itemID);
                break;
            case DBType.biochips:
                obj = ParseBiochips(obj, type, itemID);
                break;
            case DBType.steelplates:
                obj = ParseSteelplates(obj, type, itemID);
                break;
        }

        return obj;
    }

    //парчинг здания
    private static DB ParseBuild(DB obj, DBType type, int id)
    {
        // Here itemID is the position in the "buildings" array of the data tree, not the entry's
        // "id" field. The two differ whenever the array is not ordered by id from zero.
        if (_dbJson == null)
        {
            ReadJson(filePathLoc, filePathDB);
        }

        obj.id = _dbJson[type.ToString()][id]["id"].AsInt;
        obj.desc_id = _dbJson[type.ToString()][id]["description_id"].AsInt;
        obj.type = type;
        // Searches DontDestroy.builds_m for the localization entry with the same desc_id and type.
        // Its desc_id, equal to obj.desc_id, then keys the window-type table. This relies on
        // builds_m already holding a matching entry and on that id being a key of
        // GridBuilder.build_type.
        obj.wType = wType[DontDestroy.builds_m.Find(objectName => objectName.desc_id == obj.desc_id && objectName.type == obj.type).desc_id];
        obj.station_req = _dbJson[type.ToString()][id]["station_req"].AsInt;
        // Every numeric field is read with AsInt, so a missing key or non-numeric text yields 0
        // rather than an exception.
        obj.build_hp = _dbJson[type.ToString()][id]["hp"].AsInt;
        obj.price_credits = _dbJson[type.ToString()][id]["price"]["credits"].AsInt;
        obj.price_energy = _dbJson[type.ToString()][id]["price"]["energy"].AsInt;
        obj.price_technology = _dbJson[type.ToString()][id]["price"]["technology"].AsInt;
        obj.price_hard_credits = _dbJson[type.ToString()][id]["price"]["hard"].AsInt;
        obj.prod_credits = _dbJson[type.ToString()][id]["prod"]["credits"].AsInt;
        obj.prod_energy = _dbJson[type.ToString()][id]["prod"]["energy"].AsInt;
        obj.prod_technology = _dbJson[type.ToString()][id]["prod"]["technology"].AsInt;
        obj.prod_hard_credits = _dbJson[type.ToString()][id]["prod"]["hard"].AsInt;
        obj.store_credits = _dbJson[type.ToString()][id]["store"]["credits"].AsInt;
        obj.store_energy = _dbJson[type.ToString()][id]["store"]["energy"].AsInt;
        obj.store_technology = _dbJson[type.ToString()][id]["store"]["technology"].AsInt;
        obj.store_hard_credits = _dbJson[type.ToString()][id]["store"]["hard"].AsInt;
        obj.build_time = _dbJson[type.ToString()][id]["build_time"].AsInt;
        obj.max_count = _dbJson[type.ToString()][id]["max_count"].AsInt;
        obj.lvl = _dbJson[type.ToString()][id]["lvl"].AsInt;
        obj.radius = _dbJson[type.ToString()][id]["radius"].AsInt;
        obj.build_damage = _dbJson[type.ToString()][id]["damage"].AsInt;
        // The "special" node's string value is parsed again as JSON, and the number of members of
        // the result sets the array length. An empty or absent special therefore gives a
        // zero-length array.
        obj.special = new string[JSON.Parse(_dbJson[type.ToString()][id]["special"]).Count];
        
        // When present, slot 0 takes the parsed object's "type" and slot 1 its "value". Filling
        // both slots needs the parsed special to have at least two members.
        if (obj.special.Length > 0)
        {
            obj.special[0] = JSON.Parse(_dbJson[type.ToString()][id]["special"])["type"];
            obj.special[1] = JSON.Parse(_dbJson[type.ToString()][id]["special"])["value"];
        }

        return obj;
    }

    /// <summary>
    /// Builds one Gex_Info per entry of the localization tree's "buildings" array. Name and desc
    /// are taken in the current lang, and the icon is loaded from buildIcon by the entry's id.
    /// </summary>
    public static List<Gex_Info> Parse_Loc_Build_ForHex()
    {
        DBType type = DBType.buildings;
        // A single Gex_Info variable is filled and added on each pass of the loop below.
        var gexT = new Gex_Info();
        List<Gex_Info> res = new List<Gex_Info>();

        if (_locJson == null)
        {
            ReadJson(filePathLoc, filePathDB);
        }

        for (int i = 0; i < _locJson[type.ToString()].Count; i++)
        {
            gexT.desc_id = _locJson[type.ToString()][i]["id"].AsInt;
            gexT.type = type;
            gexT.name = _locJson[type.ToString()][i]["name"][lang];
            gexT.desc = _locJson[type.ToString()][i]["desc"][lang];
            // Resources.Load returns null when no asset exists at the path. A desc_id missing from
            // buildIcon throws instead, before the entry is added.
            gexT.icon = Resources.Load<Sprite>(buildIcon[gexT.desc_id]);
            res.Add(gexT);
        }
        return res;
    }

    /// <summary>
    /// Walks the same "buildings" localization array as Parse_Loc_Build_ForHex, with the same
    /// fields and icon lookup, but fills Module_Info entries instead of Gex_Info.
    /// </summary>
    public static List<Module_Info> Parse_Loc_Build_ForModule()
    {
        DBType type = DBType.buildings;
        var moduleT = new Module_Info();
        List<Module_Info> res = new List<Module_Info>();

        if (_locJson == null)
        {
            ReadJson(filePathLoc, filePathDB);
        }

        for (int i = 0; i < _locJson[type.ToString()].Count; i++)
        {
            moduleT.desc_id = _locJson[type.ToString()][i]["id"].AsInt;
            moduleT.type = type;
            moduleT.name = _locJson[type.ToString()][i]["name"][lang];
            moduleT.desc = _locJson[type.ToString()][i]["desc"][lang];
            moduleT.icon = Resources.Load<Sprite>(buildIcon[moduleT.desc_id]);
            res.Add(moduleT);
        }
        return res;
    }

    //парчинг модулей
    private static DB ParseModule(DB obj, DBType type, int id)
    {
        // The id argument is the array position in the "modules" section of the data tree.
        if (_dbJson == null)
        {
            ReadJson(filePathLoc, filePathDB);
        }

        obj.id = _dbJson[type.ToString()][id]["id"].AsInt; ;
        obj.type = type;
        // Kept as the raw string of the "type" field. A missing field gives whatever SimpleJSON
        // returns for an absent node, not 0.
        obj.module_type = _dbJson[type.ToString()][id]["type"];
        obj.desc_id = _dbJson[type.ToString()][id]["description_id"].AsInt;
        obj.produced_energy = _dbJson[type.ToString()][id]["produced_energy"].AsInt;
        obj.cons_energy = _dbJson[type.ToString()][id]["consume_energy"].AsInt;
        obj.module_hp = _dbJson[type.ToString()][id]["hp"].AsInt;        
        obj.flight_range = _dbJson[type.ToString()][id]["flight_range"].AsInt;
        obj.detect_range = _dbJson[type.ToString()][id]["detecting_range"].AsInt;
        obj.flight_speed = _dbJson[type.ToString()][id]["flight_speed"].AsInt;
        obj.make_noise = _dbJson[type.ToString()][id]["make_noise"].AsInt;
        obj.shield_power = _dbJson[type.ToString()][id]["shield_power"].AsInt;
        obj.accuracy = _dbJson[type.ToString()][id]["accuracy"].AsInt;
        obj.extraction = _dbJson[type.ToString()][id]["extraction"].AsInt;
        obj.module_damage = _dbJson[type.ToString()][id]["damage"].AsInt;
        obj.overheat = _dbJson[type.ToString()][id]["overheat"].AsInt;
        obj.fire_range = _dbJson[type.ToString()][id]["fire_range"].AsInt;
        obj.action_time = _dbJson[type.ToString()][id]["action_time"].AsInt;
        obj.req_level = _dbJson[type.ToString()][id]["req_lvl"].AsInt;
        // Window type comes from fire_range. For example, fire_range 0 leaves Workroom, while
        // fire_range 5 switches to Arsenal, so only a positive range marks the module as a weapon.
        obj.wType = GridBuilder.WindowType.Workroom;

        if (obj.fire_range > 0)
        {
            obj.wType = GridBuilder.WindowType.Arsenal;
        }

        obj.price_credits = _dbJson[type.ToString()][id]["price"]["credits"].AsInt;
        obj.price_energy = _dbJson[type.ToString()][id]["price"]["energy"].AsInt;
        obj.price_technology = _dbJson[type.ToString()][id]["price"]["technology"].AsInt;
        obj.price_hard_credits = _dbJson[type.ToString()][id]["price"]["hard"].AsInt;
        obj.build_time = _dbJson[type.ToString()][id]["build_time"].AsInt;
        // current_hp and index come straight from the data file, so every freshly parsed module
        // starts with the values stored there.
        obj.current_hp = _dbJson[type.ToString()][id]["current_hp"].AsInt;
        obj.index = _dbJson[type.ToString()][id]["index"].AsInt;
        return obj;
    }

    /// <summary>
    /// Builds one Module_Info per entry of the "modules" localization array, with text in the
    /// current lang and an icon looked up in moduleIcon by id.
    /// </summary>
    public static List<Module_Info> Parse_Loc_Module()
    {
        DBType type = DBType.modules;
        var moduleT = new Module_Info();
        List<Module_Info> res = new List<Module_Info>();

        if (_locJson == null)
        {
            ReadJson(filePathLoc, filePathDB);
        }

        for (int i = 0; i < _locJson[type.ToString()].Count; i++)
        {
            moduleT.desc_id = _locJson[type.ToString()][i]["id"].AsInt;
            moduleT.type = type;
            moduleT.name = _locJson[type.ToString()][i]["name"][lang];
            moduleT.desc = _locJson[type.ToString()][i]["desc"][lang];
            moduleT.icon = Resources.Load<Sprite>(moduleIcon[moduleT.desc_id]);
            res.Add(moduleT);
        }
        return res;
    }

    //парчинг кораблей
    private static DB ParseCorps(DB obj, DBType type, int id)
    {
        // Ship hulls are read from the "corps" section at array position id. The window type is
        // always Shipyard.
        if (_dbJson == null)
        {
            ReadJson(filePathLoc, filePathDB);
        }

        obj.id = _dbJson[type.ToString()][id]["id"].AsInt;
        obj.type = type;
        obj.desc_id = _dbJson[type.ToString()][id]["description_id"].AsInt;
        obj.build_time = _dbJson[type.ToString()][id]["build_time"].AsInt;
        obj.wType = GridBuilder.WindowType.Shipyard;
        obj.price_credits = _dbJson[type.ToString()][id]["price"]["credits"].AsInt;
        obj.price_energy = _dbJson[type.ToString()][id]["price"]["energy"].AsInt;
        obj.price_technology = _dbJson[type.ToString()][id]["price"]["technology"].AsInt;
        obj.price_hard_credits = _dbJson[type.ToString()][id]["price"]["hard"].AsInt;
        obj.mass = _dbJson[type.ToString()][id]["mass"].AsInt;
        obj.mure = _dbJson[type.ToString()][id]["mure"].AsInt;
        obj.req_level = _dbJson[type.ToString()][id]["req_lvl"].AsInt;
        obj.max_crew = _dbJson[type.ToString()][id]["max_crew"].AsInt;

        // Collects the integer entries of "additional_hexes" in order.
        var additionalHexes = new List<int>();
        // An empty or missing array leaves additional_hexes null rather than an empty list, so
        // callers must test for null before iterating.
        if (_dbJson[type.ToString()][id]["additional_hexes"].Count != 0)
        {
            for (int i = 0; i < _dbJson[type.ToString()][id]["additional_hexes"].Count; i++)
            {
                additionalHexes.Add(_dbJson[type.ToString()][id]["additional_hexes"][i].AsInt);
            }
            obj.additional_hexes = additionalHexes;
        }
        else
        {
            obj.additional_hexes = null;
        }

        return obj;
    }

    /// <summary>
    /// Unlike the other localization readers, the ship name is taken as a single string, not per
    /// language. That name is the key for both corpIcon and corpTexture, while desc still follows
    /// lang.
    /// </summary>
    public static List<Module_Info> Parse_Loc_Corp()
    {
        DBType type = DBType.corps;

        if (_locJson == null)
        {
            ReadJson(filePathLoc, filePathDB);
        }

        Module_Info corpT = new Module_Info();
        List<Module_Info> res = new List<Module_Info>();

        for (int i = 0; i < _locJson[type.ToString()].Count; i++)
        {
            // The try covers each entry on its own. A name absent from corpIcon or corpTexture
            // throws KeyNotFoundException before res.Add, so that ship is logged and left out
            // while the loop goes on.
            try
            {
                corpT.desc_id = _locJson[type.ToString()][i]["id"].AsInt;
                corpT.type = type;
                corpT.name = _locJson[type.ToString()][i]["name"];
                corpT.desc = _locJson[type.ToString()][i]["desc"][lang];
                corpT.icon = Resources.Load<Sprite>(corpIcon[corpT.name]);
                corpT.texture = Resources.Load<Texture>(corpTexture[corpT.name]);
                res.Add(corpT);
            }
            catch (Exception e)
            {
                Debug.Log(e.ToString());
            }
        }

        return res;
    }

    //парчинг перков
    private static DB ParsePerks(DB obj, DBType type, int id)
    {
        // Perks take their window type, Medicine, from the code, not from the data file.
        if (_dbJson == null)
        {
            ReadJson(filePathLoc, filePathDB);
        }

        obj.id = _dbJson[type.ToString()][id]["id"].AsInt;
        obj.type = type;
        obj.desc_id = _dbJson[type.ToString()][id]["description_id"].AsInt;
        obj.curable = _dbJson[type.ToString()][id]["curable"].AsBool;
        // The modifier and value are stored as the raw strings of their fields, with no numeric
        // conversion.
        obj.perk_modificator = _dbJson[type.ToString()][id]["modificator"];
        obj.value = _dbJson[type.ToString()][id]["value"];
        obj.wType = GridBuilder.WindowType.Medicine;
        return obj;
    }

    /// <summary>
    /// Builds one Module_Info per "perks" localization entry, with name and desc in the current
    /// lang. No icon is set, matching the empty perkIcon table.
    /// </summary>
    public static List<Module_Info> Parse_Loc_Perks()
    {
        DBType type = DBType.perks;
        var perkT = new Module_Info();
        List<Module_Info> res = new List<Module_Info>();

        if (_locJson == null)
        {
            ReadJson(filePathLoc, filePathDB);
        }

        for (int i = 0; i < _locJson[type.ToString()].Count; i++)
        {
            perkT.desc_id = _locJson[type.ToString()][i]["id"].AsInt;
            perkT.type = type;
            perkT.name = _locJson[type.ToString()][i]["name"][lang];
            perkT.desc = _locJson[type.ToString()][i]["desc"][lang];
            res.Add(perkT);
        }
        return res;
    }

    //парчинг чипов
    private static DB ParseBiochips(DB obj, DBType type, int id)
    {
        // Biochips open in the Laboratory window. Build time, price and effects come from the
        // entry at array position id.
        if (_dbJson == null)
        {
            ReadJson(filePathLoc, filePathDB);
        }

        obj.id = _dbJson[type.ToString()][id]["id"].AsInt;
        obj.type = type;
        obj.build_time = _dbJson[type.ToString()][id]["build_time"].AsInt;
        obj.wType = GridBuilder.WindowType.Laboratory;

        obj.desc_id = _dbJson[type.ToString()][id]["description_id"].AsInt;
        // The literal "biochips" key here and type.ToString() on the lines around it name the same
        // section, because Parse only sends DBType.biochips to this method.
        obj.price_credits = _dbJson["biochips"][id]["price"]["credits"].AsInt;
        obj.price_energy = _dbJson["biochips"][id]["price"]["energy"].AsInt;
        obj.price_technology = _dbJson["biochips"][id]["price"]["technology"].AsInt;
        obj.price_hard_credits = _dbJson["biochips"][id]["price"]["hard"].AsInt;
        // effect and post_effect are strings, and their durations are integers from the same
        // "modificator" object. A missing duration reads as 0.
        obj.effect = _dbJson[type.ToString()][id]["modificator"]["effect"];
        obj.effect_duration = _dbJson[type.ToString()][id]["modificator"]["effect_duration"].AsInt;
        obj.post_effect = _dbJson[type.ToString()][id]["modificator"]["post_effect"];
        obj.post_effect_duration = _dbJson[type.ToString()][id]["modificator"]["post_effect_duration"].AsInt;
        obj.is_passive = _dbJson[type.ToString()][id]["is_passive"].AsBool;
        obj.crew_type = _dbJson[type.ToString()][id]["crew_type"];
        obj.req_level = _dbJson[type.ToString()][id]["req_lvl"].AsInt;
        return obj;
    }

    /// <summary>
    /// Besides name and desc, each biochip entry carries a localized effect text, and its icon
    /// comes from biochipIcon by id.
    /// </summary>
    public static List<Module_Info> Parse_Loc_Biochips()
    {
        DBType type = DBType.biochips;
        var biochipT = new Module_Info();
        List<Module_Info> res = new List<Module_Info>();

        if (_locJson == null)
        {
            ReadJson(filePathLoc, filePathDB);
        }

        for (int i = 0; i < _locJson[type.ToString()].Count; i++)
        {
            biochipT.desc_id = _locJson[type.ToString()][i]["id"].AsInt;
            biochipT.type = type;
            biochipT.name = _locJson[type.ToString()][i]["name"][lang];
            biochipT.desc = _locJson[type.ToString()][i]["desc"][lang];
            biochipT.effect = _locJson[type.ToString()][i]["effect"][lang];
            biochipT.icon = Resources.Load<Sprite>(biochipIcon[biochipT.desc_id]);
            res.Add(biochipT);
        }

        // After the loop, one more entry with desc_id -1, empty texts and the mechanic sprite is
        // added. An empty localization array still yields a list with this single entry.
        biochipT.desc_id = -1;
        biochipT.type = type;
        biochipT.name = string.Empty;
        biochipT.desc = string.Empty;
        biochipT.effect = string.Empty;
        biochipT.icon = Resources.Load<Sprite>(biochipIcon[biochipT.desc_id]);
        res.Add(biochipT);

        return res;
    }

    //парчинг бронепластин
    private static DB ParseSteelplates(DB obj, DBType type, int id)
    {
        // The data file's "time" field, not "build_time", supplies this category's build time. The
        // plate's hp goes into module_hp.
        if (_dbJson == null)
        {
            ReadJson(filePathLoc, filePathDB);
        }

        obj.id = _dbJson[type.ToString()][id]["id"].AsInt;
        obj.desc_id = _dbJson[type.ToString()][id]["description_id"].AsInt;
        obj.type = type;
        obj.build_time = _dbJson[type.ToString()][id]["time"].AsInt;
        obj.wType = GridBuilder.WindowType.ArmorPlates;
        obj.price_credits = _dbJson[type.ToString()][id]["price"]["credits"].AsInt;
        obj.price_energy = _dbJson[type.ToString()][id]["price"]["energy"].AsInt;
        obj.price_technology = _dbJson[type.ToString()][id]["price"]["technology"].AsInt;
        obj.price_hard_credits = _dbJson[type.ToString()][id]["price"]["hard"].AsInt;
        // mod is the raw string name of the modifier; mod_value is read as an integer, so
        // non-numeric text becomes 0.
        obj.mod = _dbJson[type.ToString()][id]["modificator"]["mod"];
        obj.mod_value = _dbJson[type.ToString()][id]["modificator"]["value"].AsInt;
        obj.req_level = _dbJson[type.ToString()][id]["req_lvl"].AsInt;
        obj.module_hp = _dbJson[type.ToString()][id]["hp"].AsInt;
        return obj;
    }

    /// <summary>
    /// Builds one Module_Info per "steelplates" localization entry, with the name in the current
    /// lang and an icon from steelplatesIcon. Plates get no desc.
    /// </summary>
    public static List<Module_Info> Parse_Loc_Steelplates()
    {
        DBType type = DBType.steelplates;
        var plateT = new Module_Info();
        List<Module_Info> res = new List<Module_Info>();

        if (_locJson == null)
        {
            ReadJson(filePathLoc, filePathDB);
        }

        for (int i = 0; i < _locJson[type.ToString()].Count; i++)
        {
            plateT.desc_id = _locJson[type.ToString()][i]["id"].AsInt;
            plateT.type = type;
            plateT.name = _locJson[type.ToString()][i]["name"][lang];
            plateT.icon = Resources.Load<Sprite>(steelplatesIcon[plateT.desc_id]);
            res.Add(plateT);
        }
        return res;
    }

    /// <summary>
    /// Reads the "user_levels" array of the data tree into Rank values, in file order, each with id
    /// and req as integers.
    /// </summary>
    public static List<DontDestroy.Rank> Get_User_Levels()
    {
        var lvlT = new DontDestroy.Rank();
        List<DontDestroy.Rank> res = new List<DontDestroy.Rank>();

        if (_dbJson == null)
        {
            ReadJson(filePathLoc, filePathDB);
        }

        for (int i = 0; i < _dbJson["user_levels"].Count; i++)
        {
            lvlT.id = _dbJson["user_levels"][i]["id"].AsInt;
            lvlT.req = _dbJson["user_levels"][i]["req"].AsInt;
            res.Add(lvlT);
        }

        return res;
    }

    /// <summary>
    /// Reads the "ranks" array in the same way as Get_User_Levels.
    /// </summary>
    public static List<DontDestroy.Rank> Get_User_Ranks()
    {
        var rankT = new DontDestroy.Rank();
        List<DontDestroy.Rank> res = new List<DontDestroy.Rank>();

        if (_dbJson == null)
        {
            ReadJson(filePathLoc, filePathDB);
        }

        for (int i = 0; i < _dbJson["ranks"].Count; i++)
        {
            rankT.id = _dbJson["ranks"][i]["id"].AsInt;
            // Unlike the AsInt reads elsewhere, int.Parse throws FormatException when req is
            // missing or not integer text, instead of yielding 0.
            rankT.req = int.Parse(_dbJson["ranks"][i]["req"]);
            res.Add(rankT);
        }

        return res;
    }

    /// <summary>
    /// парсинг уровневой системы для экипажа
    /// </summary>
    /// <returns>список уровней</returns>
    public static List<DontDestroy.Level> Get_Crew_Levels()
    {
        // Each element of "crew_levels" becomes a Level with id, number of fights and lvl.
        var lvlT = new DontDestroy.Level();
        List<DontDestroy.Level> res = new List<DontDestroy.Level>();

        if (_dbJson == null)
        {
            ReadJson(filePathLoc, filePathDB);
        }

        for (int i = 0; i < _dbJson["crew_levels"].Count; i++)
        {
            lvlT.id = _dbJson["crew_levels"][i]["id"].AsInt;
            // This reads through the dbJson property, while the line above reads the field. The
            // check above has already filled _dbJson, so the property returns it directly without
            // calling DontDestroy.
            lvlT.fights = dbJson["crew_levels"][i]["fights"].AsInt;
            lvlT.lvl = dbJson["crew_levels"][i]["lvl"].AsInt;
            res.Add(lvlT);
        }

        return res;
    }

    /// <summary>
    /// парсинг уровневой системы для тажела
    /// </summary>
    /// <returns>список уровней</returns>
    public static List<DontDestroy.Level> Get_Ship_Levels()
    {
        // Same shape as Get_Crew_Levels, read from the "ship_levels" array.
        var lvlT = new DontDestroy.Level();
        List<DontDestroy.Level> res = new List<DontDestroy.Level>();

        if (_dbJson == null)
        {
            ReadJson(filePathLoc, filePathDB);
        }

        for (int i = 0; i < _dbJson["ship_levels"].Count; i++)
        {
            lvlT.id = _dbJson["ship_levels"][i]["id"].AsInt;
            lvlT.fights = dbJson["ship_levels"][i]["fights"].AsInt;
            lvlT.lvl = dbJson["ship_levels"][i]["lvl"].AsInt;
            res.Add(lvlT);
        }

        return res;
    }

    #endregion

    //чтение json файлов локализации и данных
    public static bool ReadJson(string filePathLoc, string filePathDB)
    {
        // The parameters hide the static path fields of the same names, so whatever paths the
        // caller passes are the files read. The localization file is read and parsed first, then
        // the data file.
        string jsonLoc = string.Empty;
        // File.OpenText throws when the file is missing. The exception leaves this method, and in
        // that case neither cache is replaced by this call.
        using (StreamReader stream = File.OpenText(filePathLoc))
        {
            while (!stream.EndOfStream)
            {
                // Lines are joined without separators. JSON treats line breaks only as whitespace
                // between tokens, so parsing still works, but each ReadLine drops its newline.
                jsonLoc += stream.ReadLine();
            }
        }
        _locJson = JSON.Parse(jsonLoc);

        string jsonDB = string.Empty;
        using (StreamReader stream = File.OpenText(filePathDB))
        {
            while (!stream.EndOfStream)
            {
                jsonDB += stream.ReadLine();
            }
        }
        // Both caches are replaced on every call, so a repeated call reloads the files from disk.
        _dbJson = JSON.Parse(jsonDB);

        // Returns true whenever it gets here. A failure surfaces only as an exception from the
        // file or parsing calls.
        return true;
    }

    public static string GetFilePath_DB()
    {
        return filePathDB;
    }

    public static string GetFilePath_Loc()
    {
        return filePathLoc;
    }

    /// <summary>
    /// Returns the cached tree without loading, so it is null until ReadJson or DontDestroy has
    /// filled it. The dbJson property is the variant that triggers a load.
    /// </summary>
    public static JSONNode GetDBJson()
    {
        return _dbJson;
    }

    /// <summary>
    /// Same as GetDBJson for the localization tree: no load is attempted, and null is possible
    /// before the first read.
    /// </summary>
    public static JSONNode GetLocJson()
    {
        return _locJson;
    }
    #endregion
}
