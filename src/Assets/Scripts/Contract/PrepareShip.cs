/*
 * Drives a ship's crew-preparation panel, filling crew slots and a list of available recruits from
 * server data, then dismissing or equipping crew and sending the ship off with a move request. The
 * parameterless GetRecrootsList sets inStation to false and starts GetCrews. The overload that
 * takes a ship stores it with its container, sets inStation to true and starts SendShip directly.
 * EquipCrew posts the slotted crew ids, records them on Clicker.clicker.OpenShip.crews and then
 * chains into SendShip. On success SendShip updates the shared lists in ShipsOnSector,
 * ShipPointers and SectorList, then clears the panel. The methods share openShip, currentSector,
 * stationSector, allCrew and inStation, and each request counts as failed when the response text
 * contains "error".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using System;

/// <summary>
/// Slots under slotList hold this ship's crew, and recruit entries under recrootsList are the ones
/// free to assign.
/// </summary>
public class PrepareShip : MonoBehaviour
{
	public Button clear;
	public Image buttonImage;
	[SerializeField]
	Sprite inactive;
	[SerializeField]
	Sprite active;
	[SerializeField]
	GameObject darker;

	[Header("Crews")]
	[SerializeField]
	GameObject crewWindow;
	[SerializeField]
	GameObject recrootPrefab;
	[SerializeField]
	GameObject recrootsList;
	[SerializeField]
	Text shipName;
	[SerializeField]
	Image shipIcon;

	[Header("Moved")]
	[SerializeField]
	GameObject movedHex;

	[Header("Ship")]
	[SerializeField]
	GameObject shipSlot;
	[SerializeField]
	GameObject slotList;
	[SerializeField]
	GameObject shipMoveList;
	[SerializeField]
	GameObject shipMovePrefab;
	public Button openShipsButton;

	string stationSector;
	ShipsOnSector.sector currentSector;
	/// <summary>
	/// Grows with every GetCrews and Dismiss pass and is not emptied by ClearShip; IsEmbarkation
	/// and Equip look up perks and classes here by crew id.
	/// </summary>
	List<ShipsOnSector.crew> allCrew = new List<ShipsOnSector.crew>();
	/// <summary>
	/// Set only in Awake and only while still null, so the first instance to wake stays the shared
	/// one.
	/// </summary>
	public static PrepareShip Current;
	ShipsOnSector.ship openShip;
	stationGrid.ModuleContainerHolder shipCont;
	/// <summary>
	/// Chooses SendShip's start and finish fields and which ship-button list it removes an entry
	/// from.
	/// </summary>
	bool inStation;

	void Awake()
	{
		if (Current == null)
			Current = this;
	}

	/// <summary>
	/// Any exception while reading the station sector or the current sector is swallowed, leaving
	/// both fields with their previous values.
	/// </summary>
	void OnEnable()
	{
		try {
			stationSector = JSON.Parse(ResponseRequestClass.station)["sector"];
			currentSector = ShipsOnSector.Current.GetCurrentSector;
		}
		catch {}
	}

	/// <summary>
	/// With false the clear button is always disabled; with true it is enabled only when openShip
	/// sits in "station", and otherwise its state is left as it was.
	/// </summary>
	public void Activate(bool station)
	{
		if (!station) {
			buttonImage.sprite = inactive;
			clear.interactable = false;
		} else {
			if (openShip.currentSector.Equals("station")) {
				buttonImage.sprite = active;
				clear.interactable = true;
			}
		}
	}

	public void GetRecrootsList()
	{
		// Same reads as OnEnable but without the try, so a parse failure here propagates to the
		// caller.
		stationSector = JSON.Parse(ResponseRequestClass.station)["sector"];
		currentSector = ShipsOnSector.Current.GetCurrentSector;
		inStation = false;
		StartCoroutine(GetCrews(true));
	}

	public void GetRecrootsList(ShipsOnSector.ship shipInSector, stationGrid.ModuleContainerHolder shipCont)
	{
		stationSector = JSON.Parse(ResponseRequestClass.station)["sector"];
		currentSector = ShipsOnSector.Current.GetCurrentSector;
		openShip = shipInSector;
		Clicker.clicker.OpenShip = openShip;
		this.shipCont = shipCont;
		inStation = true;
		StartCoroutine(SendShip());
	}
		
	/// <summary>
	/// The station flag picks where the header and max crew come from: Clicker.clicker.Ship when
	/// true, openShip and shipCont when false. Slots are created only while the list holds fewer
	/// children than the max crew count.
	/// </summary>
	IEnumerator GetCrews(bool station)
	{
		GameObject recroot;
		if (station) {
			shipName.text = Clicker.clicker.Ship.name.text;
			shipIcon.sprite = Clicker.clicker.Ship.container.info.icon;
			openShip = Clicker.clicker.OpenShip;
			if (slotList.transform.childCount < Clicker.clicker.Ship.container.Get_Max_Crew()) {
				for (int i = 0; i < Clicker.clicker.Ship.container.Get_Max_Crew(); i++) {
					GameObject slot = Instantiate(shipSlot, slotList.transform, false);
				}
			}
			if (!openShip.currentSector.Equals("station")) {
				buttonImage.sprite = inactive;
				clear.interactable = false;
			}
		} else {
			shipName.text = openShip.shipName;
			shipIcon.sprite = shipCont.container.info.icon;
			Clicker.clicker.OpenShip = openShip;
			if (slotList.transform.childCount < shipCont.container.Get_Max_Crew()) {
				for (int j = 0; j < shipCont.container.Get_Max_Crew(); j++) {
					GameObject slot = Instantiate(shipSlot, slotList.transform, false);
				}
			}
			if (!openShip.currentSector.Equals("station")) {
				buttonImage.sprite = inactive;
				clear.interactable = false;
			}
		}

		Dictionary<string,string> request = new Dictionary<string, string>();
		request.Add("token", Tokenizer.GetMd5Hash());

		string json = JsonParcer.JsonParcer.ToJson(request);

		// Must finish before the response fields are read; the crew array is then taken from
		// ResponseRequestClass.crew.
		yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_GET_MEDICAL_CREW, json));

		if (!ResponseRequestClass.request.Contains("error")) {
			JSONNode recroots = ResponseRequestClass.crew;
			// rec.index is the entry's position in the response array, and it is passed to
			// AcademyInit as well.
			for ( int i = 0; i < recroots.Count; i++) {
				ShipsOnSector.crew rec = new ShipsOnSector.crew();
				rec.id = recroots[i]["id"].AsInt;
				rec.name = recroots[i]["name"];
				rec.recClass = recroots[i]["class"];
				rec.level = recroots[i]["lvl"].AsInt;
				rec.gender = recroots[i]["gender"].AsBool;
				rec.index = i;
				rec.perks = new List<int>();
				for (int j = 0; j < recroots[i]["perks_id"].Count; j++) {
					rec.perks.Add(recroots[i]["perks_id"][j].AsInt);
				}
				rec.inShip = false;

				// The first else below belongs to the inner FindAll check and the second to this
				// null check. So with a crew list there are two outcomes: free crew (status 0,
				// ship in a "station" sector) become recruit entries, and crew already aboard go
				// into slots. With no crew list, every status-0 entry becomes a recruit.
				if (openShip.crews != null)
					if (openShip.crews.FindAll(c => c.id == recroots[i]["id"].AsInt).Count == 0) {
						if (openShip.currentSector.Contains("station") && recroots[i]["status"].AsInt == 0) {
							allCrew.Add(rec);
							recroot = Instantiate(recrootPrefab, recrootsList.transform, false);
							recroot.GetComponent<Recroot>().AcademyInit(rec.name, rec.level, rec.id, rec.recClass, rec.gender, i);
							recroot.GetComponent<DragAndDropModule>().id = recroots[i]["id"].AsInt;
							recroot.GetComponent<DragAndDropModule>().isCrew = true;
						}
					} else {
						rec.inShip = true;
						allCrew.Add(rec);
						// Aboard crew go into the first empty slot; if none is empty they are
						// still added to allCrew but not shown. Dragging is disabled when the
						// viewed sector is not the station's sector.
						foreach (Transform child in slotList.transform) {
							if (child.GetComponent<Recroot>().isEmpty) {
								child.GetComponent<Recroot>().AcademyInit(rec.name, rec.level, rec.id, rec.recClass, rec.gender, i);
								if (!currentSector.name.Equals(stationSector)) {
									child.GetComponent<RecrootDrag>().enabled = false;
								}
								break;
							}
						}
					}
				else
				if (recroots[i]["status"].AsInt == 0) {
					allCrew.Add(rec);
					recroot = Instantiate(recrootPrefab, recrootsList.transform, false);
					recroot.GetComponent<Recroot>().AcademyInit(rec.name, rec.level, rec.id, rec.recClass, rec.gender, i);
					recroot.GetComponent<DragAndDropModule>().id = recroots[i]["id"].AsInt;
					recroot.GetComponent<DragAndDropModule>().isCrew = true;
				}
			}
		}

		yield return null;
	}

	public void DismissCrews()
	{
		StartCoroutine (Dismiss ());
	}

	/// <summary>
	/// Posts the ship id to clear its crew. On success every slot is emptied and openShip gets a
	/// new empty crew list.
	/// </summary>
	IEnumerator Dismiss()
	{
		bool alreadyListed = false;

		Dictionary<string, string> request = new Dictionary<string, string>();
		request.Add("token", Tokenizer.GetMd5Hash());
		request.Add("ship_id", openShip.id.ToString());

		string json = JsonParcer.JsonParcer.ToJson(request);

		yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_CLEAR_CREWS, json));

		if (!ResponseRequestClass.request.Contains("error")) {
			JSONNode info = JSON.Parse(ResponseRequestClass.request);
			foreach (Transform slot in slotList.transform) {
				slot.GetComponent<Recroot>().NowIsEmpty();
			}

			openShip.crews = new List<ShipsOnSector.crew>();

			// Moves the ship's entry to the end of the shared list. The ship must be present,
			// since FindIndex returns -1 and RemoveAt(-1) throws ArgumentOutOfRangeException.
			ShipsOnSector.Current.GetShipList.RemoveAt(ShipsOnSector.Current.GetShipList.FindIndex(s => s.id == openShip.id));
			ShipsOnSector.Current.GetShipList.Add(openShip);

			// Only entries whose status text contains "ready" are handled. A recruit entry that
			// already exists with the same id is reactivated instead of duplicated, and the rest
			// get a new record and a new list entry.
			for (int i = 0; i < info["crew"].Count; i++) {
				if (info["crew"][i]["status"].ToString().Contains("ready")) {
					alreadyListed = false;
					ShipsOnSector.crew recroot = new ShipsOnSector.crew();
					foreach (Transform child in recrootsList.transform) {
						if (child.GetComponent<DragAndDropModule>().id == info["crew"][i]["id"].AsInt) {
							alreadyListed = true;
							if (!child.gameObject.activeInHierarchy)
								child.gameObject.SetActive(true);
							break;
						}
					}
					if (alreadyListed)
						continue;

					recroot.id = info["crew"][i]["id"].AsInt;
					recroot.name = info["crew"][i]["name"];
					recroot.recClass = info["crew"][i]["class"];
					recroot.level = info["crew"][i]["lvl"].AsInt;
					recroot.gender = info["crew"][i]["gender"].AsBool;
					recroot.index = i;
					recroot.perks = new List<int>();
					for (int j = 0; j < info["crew"][i]["perks_id"].Count; j++) {
						recroot.perks.Add(info["crew"][i]["perks_id"][j].AsInt);
					}
					recroot.inShip = false;
					allCrew.Add(recroot);

					GameObject newRecroot =	Instantiate(recrootPrefab, recrootsList.transform, false);
					newRecroot.GetComponent<Recroot>().AcademyInit(recroot.name, recroot.level, recroot.id, recroot.recClass, recroot.gender, i);
					newRecroot.GetComponent<DragAndDropModule>().id = recroot.id;
					newRecroot.GetComponent<DragAndDropModule>().isCrew = true;
				}
			}
		}

		yield return null;
	}

	public void EquipCrew()
	{
		StartCoroutine(Equip());
	}

	/// <summary>
	/// Every slot's Recroot id is checked against allCrew for a class containing "captain", not
	/// only the filled slots. Without a captain a localized warning is shown and nothing is sent.
	/// </summary>
	IEnumerator Equip()
	{
		ShipsOnSector.crew recroot;
		List<int> crewsId = new List<int>();

		bool haveCaptain = false;

		PrepareShipRequest request;
		request.token = Tokenizer.GetMd5Hash();
		request.ship_id = Clicker.clicker.OpenShip.id.ToString();
		foreach (Transform rec in slotList.transform) {
			if (!rec.GetComponent<Recroot>().isEmpty) {
				crewsId.Add(rec.GetComponent<Recroot>().id);
			}

			if (allCrew.FindAll(c => c.id == rec.GetComponent<Recroot>().id && c.recClass.Contains("captain")).Count != 0) {
				haveCaptain = true;
			}
		}
		request.crew = crewsId;
		if (!haveCaptain) {
			WindowController.ShowWarning(DontDestroy.localization["187"][DBParser.lang]);
			yield break;
		}

		// JsonUtility is used here because PrepareShipRequest is a Serializable struct, so its
		// List<int> crew field is written as a JSON array.
		string json = JsonUtility.ToJson(request);

		yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_EQUIP_RECROOTS, json));

		if (!ResponseRequestClass.request.Contains("error")) {
			foreach (int id in crewsId) {
				if (Clicker.clicker.OpenShip.crews.FindAll(c => c.id == id).Count == 0) {
					Clicker.clicker.OpenShip.crews.RemoveAll(c => c.id == id);
				}
			}
			// Each filled slot is turned into a crew record and appended to OpenShip.crews unless
			// that id is already present, so repeated equips do not duplicate members.
			foreach (Transform rec in slotList.transform) {
				if (!rec.GetComponent<Recroot>().isEmpty) {
					recroot = new ShipsOnSector.crew();
					recroot.id = rec.GetComponent<Recroot>().id;
					recroot.name = rec.GetComponent<Recroot>().recrootName;
					recroot.level = rec.GetComponent<Recroot>().lvl;
					recroot.recClass = rec.GetComponent<Recroot>().recClass;
					recroot.gender = rec.GetComponent<Recroot>().gender;
					recroot.index = rec.GetComponent<Recroot>().index;

					if (Clicker.clicker.OpenShip.crews.FindAll(c => c.id == recroot.id).Count != 0)
						continue;
					
					Clicker.clicker.OpenShip.crews.Add(recroot);
				}
			}
			// A successful equip always goes on to dispatch the ship, and Equip finishes only
			// after SendShip does.
			yield return StartCoroutine(SendShip());
		}

		yield return null;
	}

	/// <summary>
	/// The status is set to "move" on ShipPointers and Clicker before the request and put back to
	/// "ready" if the response has an error.
	/// </summary>
	IEnumerator SendShip()
	{
		AutoSingletonBehaviour<ShipPointers>.Current.ChangeStatus(Clicker.clicker.OpenShip.id, "move");
		Clicker.clicker.ChangeShipStatus("move");

		Dictionary<string,string> request = new Dictionary<string, string>();
		request.Add("token", Tokenizer.GetMd5Hash());
		request.Add("ship_id", Clicker.clicker.OpenShip.id.ToString());
		// When inStation is false: a ship at "station" sends start null, and finish is the viewed
		// sector's name. For example, a ship at "station" sent to a sector named A posts start
		// null and finish A. When inStation is true, start is the ship's sector and finish is
		// null.
		if (!inStation) {
			if (Clicker.clicker.OpenShip.currentSector == "station")
				request.Add("start", null);
			else
				request.Add("start", Clicker.clicker.OpenShip.currentSector);
			request.Add("finish", currentSector.name);
		} else {
			request.Add("start", Clicker.clicker.OpenShip.currentSector);
			request.Add("finish", null);
		}

		string json = JsonParcer.JsonParcer.ToJson(request);

		yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_MOVE_ON_SECTOR, json));

		if (!ResponseRequestClass.request.Contains("error")) {
			// The ship is looked up in the shared list by OpenShip's id, gets its new sectors and
			// the "move" status, and is then removed and re-added so it sits at the end.
			ShipsOnSector.ship change = ShipsOnSector.Current.GetShipList.Find(s => s.id == Clicker.clicker.OpenShip.id);
			if (!inStation) {
				if (Clicker.clicker.OpenShip.currentSector == "station")
					change.currentSector = null;
				change.targetSector = currentSector.name;
			} else {
				change.currentSector = currentSector.name;
				change.targetSector = null;
			}

			change.status = "move";

			ShipsOnSector.Current.GetShipList.Remove(ShipsOnSector.Current.GetShipList.Find(s => s.id == Clicker.clicker.OpenShip.id));
			ShipsOnSector.Current.GetShipList.Add(change);

			GameObject move = Instantiate(shipMovePrefab, shipMoveList.transform, false);
			move.GetComponent<ShipWay>().Init(change.id, change.shipName, change.descID, change.currentSector, change.targetSector);

			// Replaces the ShipPointers entry for this id with a fresh status carrying the same
			// sectors and status.
			ShipPointers.shipsStatus status = new ShipPointers.shipsStatus();
			status.id = change.id;
			status.status = change.status;
			status.current_sector = change.currentSector;
			status.target_sector = change.targetSector;
			AutoSingletonBehaviour<ShipPointers>.Current.getShips.Remove(AutoSingletonBehaviour<ShipPointers>.Current.getShips.Find(s => s.id == change.id));
			AutoSingletonBehaviour<ShipPointers>.Current.getShips.Add(status);

			// A null target marks the inStation path: travel is flagged for the station's sector
			// and the viewed sector is rechecked. Otherwise travel is flagged for the target, and
			// the origin is rechecked when there is one.
			if (change.targetSector == null) {
				AutoSingletonBehaviour<SectorList>.Current.ShipIsTravel(stationSector);
				AutoSingletonBehaviour<SectorList>.Current.CheckShipsInSector(currentSector.name);
			} else {
				AutoSingletonBehaviour<SectorList>.Current.ShipIsTravel(change.targetSector);
				if (change.currentSector != null)
					AutoSingletonBehaviour<SectorList>.Current.CheckShipsInSector(change.currentSector);
			}

			// Removes the ship's button from whichever list it was dragged from: the station list
			// when inStation is false, the in-sector list when it is true.
			if (!inStation) {
				foreach (Transform shipButton in ShipsOnSector.Current.list.transform) {
					if (shipButton.GetComponent<DragAndDropModule>().id == Clicker.clicker.OpenShip.id) {
						Destroy(shipButton.gameObject);
						break;
					}
				}
			} else {
				foreach (Transform shipButton in ShipsOnSector.Current.shipInSectorList.transform) {
					if (shipButton.GetComponent<DragAndDropModule>().id == Clicker.clicker.OpenShip.id) {
						Destroy(shipButton.gameObject);
						break;
					}
				}
			}
			// After the panel is emptied, openShipsButton's click handlers run and the darker
			// overlay is hidden.
			ClearShip();
			openShipsButton.onClick.Invoke();
			darker.SetActive(false);
		} else {
			AutoSingletonBehaviour<ShipPointers>.Current.ChangeStatus(Clicker.clicker.OpenShip.id, "ready");
			Clicker.clicker.ChangeShipStatus("ready");
		}

		yield return null;
	}

	/// <summary>
	/// Children named "Content" are kept. Unity's Destroy runs at the end of the frame, so removing
	/// children while looping over the transform does not disturb the loop.
	/// </summary>
	public void ClearShip()
	{
		foreach (Transform slot in slotList.transform) {
			if (slot.name != "Content")
				Destroy(slot.gameObject);
		}
		foreach (Transform rec in recrootsList.transform) {
			if (rec.name != "Content")
				Destroy(rec.gameObject);
		}
	}
		
	/// <summary>
	/// Captains always qualify. Tactic, radioman, pilot and mechanic each need one matching module
	/// type, gunner needs any of seven weapon types, and perk 0 qualifies any of these classes. Any
	/// other class returns false, so a gunner on a ship with a mortarWeapon module returns true.
	/// </summary>
	public bool IsEmbarkation(string recClass, int shipId, int crewId)
	{
		List<ShipsOnSector.hex> modules = new List<ShipsOnSector.hex>();
		List<int> perks = new List<int>();

		modules = ShipsOnSector.Current.GetShipList.Find(s => s.id == shipId).modules;
		// Perks come from the first allCrew entry with this id that is not aboard, and the ship
		// must be in the shared list. Both lookups run before the class switch, including for
		// captains.
		perks = allCrew.Find(c => c.id == crewId && !c.inShip).perks;

		switch (recClass) {
		case "captain":
			return true;

		case "tactic":
			foreach (ShipsOnSector.hex module in modules) {
				if (AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetModuleType(module.descID) == stationGrid.ContainerGenerator.BigModuleType.combat_computer) {
					return true;
				}
			}
			if (perks.Contains(0)) {
				return true;
			}

			break;

		case "radioman":
			foreach (ShipsOnSector.hex module in modules) {
				if (AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetModuleType(module.descID) == stationGrid.ContainerGenerator.BigModuleType.scanner) {
					return true;
				}
			}
			if (perks.Contains(0)) {
				return true;
			}
			break;

		case "pilot":
			foreach (ShipsOnSector.hex module in modules) {
				if (AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetModuleType(module.descID) == stationGrid.ContainerGenerator.BigModuleType.bridge) {
					return true;
				}
			}
			if (perks.Contains(0)) {
				return true;
			}

			break;

		case "mechanic":
			foreach (ShipsOnSector.hex module in modules) {
				if (AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetModuleType(module.descID) == stationGrid.ContainerGenerator.BigModuleType.reactor) {
					return true;
				}
			}
			if (perks.Contains(0)) {
				return true;
			}

			break;

		case "gunner":
			foreach (ShipsOnSector.hex module in modules) {
				if (AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetModuleType(module.descID) == stationGrid.ContainerGenerator.BigModuleType.simpleShotWeapon 
					|| AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetModuleType(module.descID) == stationGrid.ContainerGenerator.BigModuleType.mortarWeapon
					|| AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetModuleType(module.descID) == stationGrid.ContainerGenerator.BigModuleType.moveImpactWeapon
					|| AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetModuleType(module.descID) == stationGrid.ContainerGenerator.BigModuleType.massDestructionWeapon
					|| AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetModuleType(module.descID) == stationGrid.ContainerGenerator.BigModuleType.shieldImpactWeapon
					|| AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetModuleType(module.descID) == stationGrid.ContainerGenerator.BigModuleType.atomizationShotWeapon
					|| AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetModuleType(module.descID) == stationGrid.ContainerGenerator.BigModuleType.throughShotWeapon) {
					return true;
				}
			}
			if (perks.Contains(0)) {
				return true;
			}

			break;
		}

		return false;
	}

	/// <summary>
	/// Exposes the serialized recruit prefab and containers to other components; the panel keeps
	/// its own references.
	/// </summary>
	public GameObject GetCrewPrefab()
	{
		return recrootPrefab;
	}

	public GameObject GetCrewList()
	{
		return recrootsList;
	}

	public GameObject GetCrewMoved()
	{
		return movedHex;
	}

	/// <summary>
	/// Field names become the JSON keys token, crew and ship_id in the equip request.
	/// </summary>
	[Serializable]
	struct PrepareShipRequest {
		public string token;
		public List<int> crew;
		public string ship_id;
	}
}
