/*
 * Keeps a single persistent object that owns the parsed game data. Awake sets up the singleton,
 * creates the data and save folders if they are missing, and loads the localization JSON from
 * Resources. WorkWithDataBase runs either from the FileVersion.onFilesChecked callback or straight
 * from Start when needAwake is set. It reads the JSON through DBParser, then AddLoc fills the
 * static lists. The static getters then answer lookups on ranks, levels, icons and localized
 * strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SimpleJSON;
using stationGrid;
using UnityEngine;

public class DontDestroy : MonoBehaviour
{
	/// <summary>
	/// WaitParce invokes this once, after localization becomes non-null. Any exception it throws is
	/// swallowed, including the NullReferenceException thrown when nothing is assigned.
	/// </summary>
	public static DontDestroy.ParceLoc onLocParced;

	/// <summary>
	/// The data is indexed first by a numeric string key, then by DBParser.lang.
	/// </summary>
	[Obsolete("Use GetLoc")] public static JSONNode localization;

	/// <summary>
	/// AddLoc fills this list in a set order: modules, then corps, perks, biochips and steelplates.
	/// </summary>
	public static List<Module_Info> modules = new List<Module_Info>();

	public static List<Module_Info> builds_m = new List<Module_Info>();

	public static List<Gex_Info> build_h = new List<Gex_Info>();

	/// <summary>
	/// The four tables below are replaced together by AddLoc, and only when the DB JSON text is
	/// non-empty.
	/// </summary>
	private static List<DontDestroy.Rank> userRanks = new List<DontDestroy.Rank>();

	private static List<DontDestroy.Rank> userLevels = new List<DontDestroy.Rank>();

	private static List<DontDestroy.Level> crewLevels = new List<DontDestroy.Level>();

	private static List<DontDestroy.Level> shipLevels = new List<DontDestroy.Level>();

	public static int rank;

	public static string rankName;

	public static Sprite rankIcon;

	/// <summary>
	/// Each crew type maps to a Resources path. GetCrewIconPath throws KeyNotFoundException for any
	/// type missing from this map.
	/// </summary>
	private static Dictionary<Assets.Battlefield.Scripts.Crew.CrewType,string> crewIcon = new Dictionary<Assets.Battlefield.Scripts.Crew.CrewType, string>
	{
		{
			Assets.Battlefield.Scripts.Crew.CrewType.captain,
			"Graphics/interface/wnd_academy/char_01"
		}, 
		{
			Assets.Battlefield.Scripts.Crew.CrewType.pilot,
			"Graphics/interface/wnd_academy/char_02"
		},




		{
			Assets.Battlefield.Scripts.Crew.CrewType.gunner,
			"Graphics/interface/wnd_academy/char_03"
		},



		{
			Assets.Battlefield.Scripts.Crew.CrewType.mechanic,
			"Graphics/interface/wnd_academy/char_04"
		},



		{
			Assets.Battlefield.Scripts.Crew.CrewType.tactician,
			"Graphics/interface/wnd_academy/char_05"
		},




		{
			Assets.Battlefield.Scripts.Crew.CrewType.signalman,
			"Graphics/interface/wnd_academy/char_06"
		}


	};

	public static DontDestroy instance;
	/// <summary>
	/// When set, Start parses the database itself instead of waiting for the FileVersion callback.
	/// </summary>
	[SerializeField] private bool needAwake;
	
	/// <summary>
	/// Each access to these properties calls the DBParser method again, so AddLoc reads each one
	/// only once into a local.
	/// </summary>
	public static List<Module_Info> buildings_module
	{
		get
		{
			return DBParser.Parse_Loc_Build_ForModule();
		}
	}

	public static List<Gex_Info> buildings_hex
	{
		get
		{
			return DBParser.Parse_Loc_Build_ForHex();
		}
	}

	public static List<Module_Info> module
	{
		get
		{
			return DBParser.Parse_Loc_Module();
		}
	}

	public static List<Module_Info> corps
	{
		get
		{
			return DBParser.Parse_Loc_Corp();
		}
	}

	public static List<Module_Info> perks
	{
		get
		{
			return DBParser.Parse_Loc_Perks();
		}
	}

	public static List<Module_Info> biochips
	{
		get
		{
			return DBParser.Parse_Loc_Biochips();
		}
	}

	public static List<Module_Info> steelplates
	{
		get
		{
			return DBParser.Parse_Loc_Steelplates();
		}
	}

	public void Awake()
	{
		// Only the first instance is kept. It hooks WorkWithDataBase to the file check, and later
		// copies are destroyed, but the rest of Awake still runs for them.
		if (instance == null)
		{
			instance = this;
			FileVersion.onFilesChecked = WorkWithDataBase;
		}
		else if (instance != this)
		{
			Destroy(gameObject);
		}

		try
		{
			// GetDirectories throws when the folder is missing, and the catch then creates it.
			Directory.GetDirectories(StationManager.DataPath);
		}
		catch (Exception)
		{
			Directory.CreateDirectory(StationManager.DataPath);
		}

		try
		{
			Directory.GetDirectories(StationManager.SavePath);
		}
		catch (Exception)
		{
			Directory.CreateDirectory(StationManager.SavePath);
		}

		try
		{
			// If the load or parse fails, the error is only logged and localization stays null, so
			// WaitParce keeps waiting.
			localization = JSON.Parse(Resources.Load("localization").ToString());
		}
		catch (Exception message)
		{
			Debug.Log(message.ToString());
		}
	}

	public void WorkWithDataBase()
	{
		// ReadJson has to run before AddLoc, because AddLoc reads the JSON that DBParser has just
		// parsed.
		DBParser.ReadJson(DBParser.GetFilePath_Loc(), DBParser.GetFilePath_DB());
		AddLoc();
	}

	private void Start()
	{
		DontDestroyOnLoad(transform);
		if (needAwake)
		{
			WorkWithDataBase();
		}
		StartCoroutine(WaitParce());
	}

	private IEnumerator WaitParce()
	{
		// The loop polls once per frame until Awake or other code has set localization.
		while (localization == null)
		{
			yield return null;
		}
		try
		{
			onLocParced();
		}
		catch (Exception){}
		yield return null;
	}

	public static void AddLoc()
	{
		// Clearing the lists first makes repeated calls rebuild them instead of appending
		// duplicates. It also means the modules.Count == 0 check below is always true.
		modules.Clear();
		build_h.Clear();
		builds_m.Clear();
		
		if (DBParser.GetLocJson().ToString().Length != 0 && modules.Count == 0)
		{
			List<Module_Info> list = new List<Module_Info>();
			
			list = buildings_module;
			for (int i = 0; i < list.Count; i++)
			{
				builds_m.Add(list[i]);
			}
			
			List<Gex_Info> hexList = buildings_hex;
			for (int i = 0; i < hexList.Count; i++)
			{
				build_h.Add(hexList[i]);
			}

			list = module;
			for (int i = 0; i < list.Count; i++)
			{
				modules.Add(list[i]);
			}

			list = corps;
			for (int i = 0; i < list.Count; i++)
			{
				modules.Add(list[i]);
			}

			list = perks;
			for (int i = 0; i < list.Count; i++)
			{
				modules.Add(list[i]);
			}

			list = biochips;
			for (int i = 0; i < list.Count; i++)
			{
				modules.Add(list[i]);
			}
			
			list = steelplates;
			for (int i = 0; i < list.Count; i++)
			{
				modules.Add(list[i]);
			}
		}

		// If the DB JSON is empty, the rank and level tables keep their earlier contents.
		if(DBParser.GetDBJson().ToString().Length != 0)
		{
			userLevels = DBParser.Get_User_Levels();
			userRanks = DBParser.Get_User_Ranks();
			crewLevels = DBParser.Get_Crew_Levels();
			shipLevels = DBParser.Get_Ship_Levels();
		}
	}
	
	public static string GetCrewIconPath(Assets.Battlefield.Scripts.Crew.CrewType type)
	{
		return crewIcon[type];
	}

	public static string GetLoc(int indexInJson)
	{
		// The index is turned into a string key. For example, 42 reads localization["42"][lang].
		return localization[indexInJson.ToString()][DBParser.lang];
	}

	public static Sprite GetRankSprite(int rank)
	{
		// Ranks outside 1 to 10 use icon 10. For example, 0 loads ".../10" and 7 loads ".../7".
		return Resources.Load<Sprite>("Graphics/interface/combat_rank_icon/" + ((rank <= 10 && rank >= 1) ? rank : 10));
	}

	/// <summary>
	/// First throws when no entry matches, and the catch then returns the last entry. If the list
	/// is empty, the catch itself throws ArgumentOutOfRangeException.
	/// </summary>
	public static DontDestroy.Rank GetRankById(bool isRank, int id)
	{
		try
		{
			if (isRank)
				return userRanks.First((r) => r.id == id);
			else
				return userLevels.First((l) => l.id == id);

		}
		catch
		{
			if (isRank)
				return userRanks[userRanks.Count - 1];
			else
				return userLevels[userLevels.Count - 1];
		}
	}

	/// <summary>
	/// The match on req is exact, not a threshold. A req that falls between two entries gets the
	/// last entry.
	/// </summary>
	public static DontDestroy.Rank GetRankByReq(bool isRank, int req)
	{
		try
		{
			if (isRank)
				return userRanks.First((r) => r.req == req);
			else
				return userLevels.First((l) => l.req == req);

		}
		catch
		{
			if (isRank)
				return userRanks[userRanks.Count - 1];
			else
				return userLevels[userLevels.Count - 1];
		}
	}

	public static DontDestroy.Level GetLevelById(bool isShip, int id)
	{
		try
		{
			if (isShip)
				return shipLevels.First((s) => s.id == id);
			else
				return crewLevels.First((c) => c.id == id);

		}
		catch
		{
			if (isShip)
				return shipLevels[shipLevels.Count - 1];
			else              
				return crewLevels[crewLevels.Count - 1];
		}
	}

	/// <summary>
	/// The match on fights is also exact, so any value that is not in the table returns the last
	/// level.
	/// </summary>
	public static DontDestroy.Level GetLevelByFights(bool isShip, int fights)
	{
		try
		{
			if (isShip)
				return shipLevels.First((s) => s.fights == fights);
			else
				return crewLevels.First((c) => c.fights == fights);

		}
		catch
		{
			if (isShip)
				return shipLevels[shipLevels.Count - 1];
			else
				return crewLevels[crewLevels.Count - 1];
		}
	}

	public static DontDestroy.Level GetNextLevelByLvl(bool isShip, int nowLvl)
	{
		// The lookup is for the level after nowLvl. For example, 3 looks for lvl 4. When no such
		// level exists, for instance past the top, the last entry is returned.
		nowLvl++;
		try
		{
			if (isShip)
				return shipLevels.First((s) => s.lvl == nowLvl);
			else
				return crewLevels.First((c) => c.lvl == nowLvl);

		}
		catch
		{
			if (isShip)
				return shipLevels[shipLevels.Count - 1];
			else
				return crewLevels[crewLevels.Count - 1];

		}
	}

	public struct Rank
	{
		public int id;
		public int req;
	}
	public struct Level
	{
		public int id;
		public int fights;
		public int lvl;
	}
	public delegate void ParceLoc();
}
