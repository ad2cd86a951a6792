/*
 * Shows the player's profile, statistics, leaderboard and achievement list, and holds the
 * achievement definitions for the whole game. GetStatistic opens the window, then runs two
 * token-only POST requests in turn: statistics first, then the top list. After each request
 * finishes, the matching Parce method reads the parsed nodes from ResponseRequestClass.
 * LoadAchieves builds the static achieves list from the local localization and database JSON over
 * many frames. FillAchievements pairs that list with the server's per-player progress, so it needs
 * LoadAchieves to have run first.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;

using JsonParcer;
using MedCenter;
using SimpleJSON;

public class ProfileAndAchievements : MonoBehaviour {
	#region Achievements
	/// <summary>
	/// Static and shared by every instance: LoadAchieves fills it, FillAchievements reads it and
	/// SetGettedAchieve marks entries done.
	/// </summary>
	public static List<Achievement> achieves = new List<Achievement>();
	/// <summary>
	/// Set to true only at the end of FillAchievements; nothing here resets it.
	/// </summary>
	public static bool achievesLoaded = false;
	#endregion

	#region Fields
	public Text nameText;
	public Text corporationText;
	public Text rankText;
	public Slider rankInd;
	public Text levelText;
	public Slider levelInd;
	public Image rankIcon;

	public Text wins, winsPirates, winsStations,
				meetsPirates, recrootsCount, battlesWithLoaders;

	/// <summary>
	/// Row pools handed to MedCenterManager.Refresh, which sizes the enabled list to the requested
	/// count using the given prefab and container.
	/// </summary>
	public List<GameObject> enabledAchieves = new List<GameObject>();
	public List<GameObject> disabledAchieves = new List<GameObject>();
	public List<GameObject> enabledTop = new List<GameObject>();
	public List<GameObject> disabledTop = new List<GameObject>();
	public GameObject achieve;
	public GameObject topPlace;
	public Transform achieveContainer;
	public Transform topContainer;
	#endregion

	#region Methods
	public void GetStatistic(Window window){
		StartCoroutine(LoadStatisticAndTop(window));
	}

	/// <summary>
	/// The statistics parse must wait for its own response, because both requests leave their
	/// results in shared ResponseRequestClass fields.
	/// </summary>
	private IEnumerator LoadStatisticAndTop(Window window){
		Dictionary<string, string> request = new Dictionary<string, string>();
		request.Add("token", Tokenizer.GetMd5Hash());

		string json = JsonParcer.JsonParcer.ToJson(request);

		WindowController.instance.OpenWindowWithAnimation(window);
		yield return ResponseRequestClass.SendResponce(StationManager.POST_GET_STATISTIC, json);
		ParceStatistic();

		yield return ResponseRequestClass.SendResponce(StationManager.POST_GET_TOP, json);
		ParceTop();
	}

	private void ParceTop(){
		// The top list shows five places, so a position above 5 adds one extra row for the player.
		// Example: five top entries and the player at position 12 give 6 rows.
		var userOutsideTop = ResponseRequestClass.user_place["position"].AsInt <= 5 ? false : true;
		MedCenterManager.instance.Refresh(enabledTop, disabledTop, ResponseRequestClass.top.AsArray.Count + (userOutsideTop ? 1 : 0), topPlace, topContainer);
		// Rows 0 to 4 take the top entries in order, and any later row shows user_place.
		for(int i = 0; i < enabledTop.Count; i++){
			TopPlace t = enabledTop[i].GetComponent<TopPlace>();
			if(i < 5)
				t.Init(ResponseRequestClass.top.AsArray[i]);
			else
				t.Init(ResponseRequestClass.user_place);
		}
	}

	public void ParceStatistic(){
		try{
			JSONNode stats = ResponseRequestClass.stats;
			JSONNode user = ResponseRequestClass.user;

			// Rank is stored in DontDestroy so other screens can reuse it after this parse.
			DontDestroy.rank = user["rank"].AsInt;

			// Ranks above 10 are clamped to 10 for both the localization key and the icon path.
			// Example: rank 13 uses key 502 + 10 = 512.
			nameText.text = user["name"] + " - " + DontDestroy.GetLoc(502 + (user["rank"].AsInt <= 10 ? user["rank"].AsInt : 10));
			DontDestroy.rankName = DontDestroy.GetLoc(502 + (user["rank"].AsInt <= 10 ? user["rank"].AsInt : 10));
			rankText.text = user["rank"];

			// 1 / (req / raiting) equals raiting / req. Example: raiting 300 with a requirement of
			// 1200 gives a bar value of 0.25. A raiting of zero shows an empty bar.
			if(user["raiting"].AsInt != 0)
				rankInd.value = 1 / ((float)DontDestroy.GetRankById(true, user["rank"].AsInt).req / user["raiting"].AsInt);
			else
				rankInd.value = 0;

			rankInd.gameObject.GetComponentInChildren<Text>().text = user["raiting"] + "/" + DontDestroy.GetRankById(true, user["rank"].AsInt).req;

			rankIcon.sprite = Resources.Load<Sprite>("Graphics/interface/combat_rank_icon/" + (user["rank"].AsInt <= 10 ? user["rank"].AsInt : 10));
			DontDestroy.rankIcon = rankIcon.sprite;

			levelText.text = user["level_id"];

			// Same ratio as the rank bar, using exp against the level requirement, where the first
			// GetRankById argument is false.
			if(user["exp"].AsInt != 0)
				levelInd.value = 1 / ((float)DontDestroy.GetRankById(false, user["level_id"].AsInt).req / user["exp"].AsInt);
			else
				levelInd.value = 0;
			levelInd.gameObject.GetComponentInChildren<Text>().text = user["exp"] + "/" + DontDestroy.GetRankById(false, user["level_id"].AsInt).req;

			// A corp_id that serializes to "null" shows localization entry 314 with its
			// surrounding quotes trimmed and disables the corporation button.
			corporationText.text = user["corp_id"].ToString() == "null" ? DontDestroy.localization["314"][DBParser.lang].ToString().Trim(new[]{'"'}) : user["corp_id"].ToString();
			corporationText.GetComponent<Button>().interactable = user["corp_id"].ToString() == "null" ? false : true;

			// Integer percentages are rounded down. Example: 7 PvP wins out of 9 gives 700 / 9 =
			// 77, shown as "77%". A zero count shows "0%" rather than dividing.
			wins.text = stats["PvP"].AsInt > 0 ? (stats["winPvP"].AsInt * 100 / stats["PvP"].AsInt).ToString() + "%" : "0%";
			winsPirates.text = stats["PvE"].AsInt > 0 ? (stats["winPvE"].AsInt * 100 / stats["PvE"].AsInt).ToString() + "%" : "0%";
			winsStations.text = stats["stations"].AsInt > 0 ? (stats["winStations"].AsInt * 100 / stats["stations"].AsInt).ToString() + "%" : "0%";
			meetsPirates.text = stats["PvE"] + "";
			battlesWithLoaders.text = stats["space_porter_battles"];
			recrootsCount.text = stats["hired"];
		}
		catch(System.Exception e){
			// Any exception is only logged, so the fields assigned before the failing line keep
			// their new values and the rest keep their old ones.
			Debug.Log(e.ToString());
		}
	}

	public void GetAchievements(){
		StartCoroutine(GetAchievementsCor());
	}

	public IEnumerator GetAchievementsCor(){
		Dictionary<string, string> request = new Dictionary<string, string>();
		request.Add("token", Tokenizer.GetMd5Hash());

		string json = JsonParcer.JsonParcer.ToJson(request);
		yield return ResponseRequestClass.SendResponce(StationManager.POST_GET_ACHIEVEMENTS, json);

		FillAchievements();
	}

	/// <summary>
	/// Rows are created for every local achievement, and each row i is filled from the server's
	/// i-th entry.
	/// </summary>
	public void FillAchievements(){
		Debug.Log("Loading achieves from server info");

		JSONNode ach;

		MedCenterManager.instance.Refresh(enabledAchieves, disabledAchieves, achieves.Count, achieve, achieveContainer);
		for(int i = 0; i < enabledAchieves.Count; i++){
			ach = ResponseRequestClass.achievements[i];
			// Matching uses the server id, not the row position, so the server order decides the
			// display order.
			Achievement achievement = achieves.Find(x => x.id == ach["id"].AsInt);
			if(achievement == null){
				Debug.Log("Cant find achieve " + ach["id"]);
				// An unknown id leaves that row as the pool left it.
				continue;
			}

			enabledAchieves[i].GetComponent<AchieveItem>().
				Init(achievement, ach["cur"].AsInt, ach["max"].AsInt, ach["get"].AsBool);
		}
		achievesLoaded = true;
	}

	/// <summary>
	/// Загружает ачивки, для того, чтобы их отобразить в экране Profile and achievements.
	/// </summary>
	public static IEnumerator LoadAchieves(){
		// Clearing first makes repeated calls rebuild the list instead of appending to it.
		achieves.Clear();
		#region Localization creation

		List<Achievement.AchieveLoc> localization = new List<Achievement.AchieveLoc>();
		for(int i = 0; i < DBParser.locJson["achievements"].Count; i++){
			Achievement.AchieveLoc loc = new Achievement.AchieveLoc();
			loc.desc_id = DBParser.locJson["achievements"][i]["id"].AsInt;
			loc.eng_info = DBParser.locJson["achievements"][i]["desc"]["en"];
			loc.ru_info = DBParser.locJson["achievements"][i]["desc"]["ru"];
			loc.eng_title = DBParser.locJson["achievements"][i]["name"]["en"];
			loc.ru_title = DBParser.locJson["achievements"][i]["name"]["ru"];
			loc.icon = DBParser.locJson["achievements"][i]["icon"];
			localization.Add(loc);
			// Yielding once per entry spreads the parsing over frames.
			yield return null;
		}

		#endregion

		#region Achievements creation

		for(int i = 0; i < DBParser.dbJson["achievements"].Count; i++){
			achieves.Add(new Achievement());
			// Find returns null when no localization has this desc_id, and that null is passed to
			// Init.
			Achievement.AchieveLoc loc = localization.Find(lc => lc.desc_id == DBParser.dbJson["achievements"][i]["desc_id"].AsInt);
			achieves[i].Init(i, loc);
			// Each achievement is created and initialized one at a time, waiting until its
			// isInited flag turns true.
			while(!achieves[i].isInited)
				yield return null;

			yield return null;
		}

		yield return null;

		#endregion
	}

	public static void SetGettedAchieve(int id){
		// Find returns null for an unknown id, so setting isCompleted then throws a
		// NullReferenceException.
		achieves.Find(ach => ach.id == id).isCompleted = true;
	}

	#endregion
}
