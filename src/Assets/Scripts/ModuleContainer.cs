/*
 * Holds the data for a station building, ship module or ship hull, and the UI component that shows
 * one such item. ModuleContainer is a serializable record of prices, build time, hp and
 * requirements, and its getters return those fields as they are. ModuleContainerHolder wraps one
 * record. Initialize fills in a required level from StationManager.objects and sets role flags and
 * a stack count. ReInit then sets up buttons, texts and colours for a hangar or ship item, a shop
 * entry, or a top build slot. Shop entries charge Globals.resources through Build or FastBuilding.
 * BuildingTimer counts a slot down and then calls ModuleDelete.BuildingComplete. Hangar items are
 * sold through a confirmation dialog that posts to the server.
 */
using JsonParcer;
using MedCenter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace stationGrid {
	[Serializable]
	public class ModuleContainer {
		public ContainerGenerator.BigModuleType type;
		public ContainerGenerator.ContainerType subType;
		public int id;
		public Module_Info info;
		public Module_Properties properties;
		public int build_time;
		public int price_credits;
		public int price_energy;
		public int price_hard;
		public int price_tech;
		public GridBuilder.WindowType parentType;
		public GridBuilder.WindowType buildingType;
		public string moduleType;
		/// <summary>
		/// Filled by Initialize from req_level for every type except buildings, and compared with
		/// the parent building level or the command center level.
		/// </summary>
		public int needParentLevel;
		/// <summary>
		/// Stack size for hangar items; the holder treats 0 as 1.
		/// </summary>
		public int amount;
		public int current_hp;
		public int hp;
		public string mod;
		/// <summary>
		/// Filled by Initialize from station_req for buildings only.
		/// </summary>
		public int station_req_lvl;
		public int mod_value;
		public int max_crew;
		public int max_count;
		public int mass;
		public string[] special;
		[HideInInspector]
		public int level;

		public int GetCurrentPrice_Credits() {
			return price_credits;
		}
		public int GetCurrentPrice_Energy() {
			return price_energy;
		}
		public int GetCurrentPrice_Hard_Credits() {
			return price_hard;
		}
		public float GetCurrentTime() {
			return build_time;
		}
		public int GetCurrentHp() {
			return current_hp;
		}
		public int Get_HP() {
			return hp;
		}
		public int Get_Max_Crew() {
			return max_crew;
		}
	}

	public class ModuleContainerHolder : MonoBehaviour {
		private ModuleContainer _container;
		private ModuleContainerHolder _containerHolder;
		StationManager stationManager;
		public Image darker;
		public Image border;
		public Image image;
		public GameObject buttonInfo;
		public GameObject buttonSell;
		public GameObject textPrice;
		public Text name;
		public Text time;
		public Slider slider;
		public Button button;
		public Image textBg;
		public ModuleInfo info;
		public bool isTop;
		public bool isHangareContainer;
		public bool isShip;
		public bool isSector;
		public bool isPlate;
		public bool isEmpty;
		public int current_hp;
		public int GetAmountHangareContainers { get { return amountHangareContainers; } }
		/// <summary>
		/// Count of identical items in this hangar stack. It sets the label text, hides the object
		/// at 0 and limits selling.
		/// </summary>
		private int amountHangareContainers = 1;
		/// <summary>
		/// Holds the last computed sell price, so types other than modules and hulls get the
		/// previous value, which starts at 0.
		/// </summary>
		private int sellPrice;
		private int id;
		public Animator flashAnim;
		[HideInInspector]
		public float totalTime;
		/// <summary>
		/// Assigned only in the top-slot branch of ReInit, so Delete and HexDelete depend on that
		/// branch having run.
		/// </summary>
		ModuleDelete deleter;
		Coroutine coroutine;

		public ModuleContainerHolder containerHolder {
			get {
				return _containerHolder;
			}
			set {
				_containerHolder = value;
			}
		}

		public ModuleContainer container {
			get {
				return _container;
			}
		}

		public float CurrentTime {
			get {
				return _container.GetCurrentTime();
			}
		}

		public int price {
			get {
				return _container.GetCurrentPrice_Credits();
			}
		}

		public int hard_price {
			get {
				return _container.GetCurrentPrice_Hard_Credits();
			}
		}

		public ContainerGenerator.ContainerType subType {
			get {
				return _container.subType;
			}
		}

		public GridBuilder.WindowType parentType {
			get {
				return _container.parentType;
			}
		}
		public GridBuilder.WindowType buildingType {
			get {
				return _container.buildingType;
			}
		}
		public int lvl {
			get {
				return _container.level;
			}
		}
		public int CurrentHp {
			get {
				return current_hp;
			}
		}

		public GameObject error;
		public Text errorText;

		public void Initialize(ModuleContainer container, bool top, bool hangare, bool ship, bool empty, bool plate) {
			_container = container;
			// Find returns null when StationManager.objects has no entry with this id and type,
			// and the member access then throws. A matching entry is therefore required.
			if (container.info.type == DBType.buildings) {
				_container.station_req_lvl = StationManager.objects.Find(obj => obj.id == _container.id && obj.type == _container.info.type).station_req;
			}
			else {
				_container.needParentLevel = StationManager.objects.Find(obj => obj.id == _container.id && obj.type == _container.info.type).req_level;
			}
			// An amount of 0 counts as 1, so a freshly shown stack reads 1.
			if(container.amount!=0) {
				amountHangareContainers = container.amount;
			} else {
				amountHangareContainers = 1;
			}
			isTop = top;
			isHangareContainer = hangare;
			isPlate = plate;
			isShip = ship;
			isEmpty = empty;
			current_hp = container.current_hp;
			// Falls back to the inspector-assigned info panel when no BuildModuleWindow instance
			// exists.
			if(BuildModuleWindow.instance != null) {
				info = BuildModuleWindow.instance.info;
			}
			ReInit();
			if(isHangareContainer) {
				SellIsAvailable();
			}
		}

		/// <summary>
		/// Listeners are added, not replaced, on every call, and only the tutorial block at the end
		/// removes them. stationManager is set here, and Building and FastBuilding use it for their
		/// error messages.
		/// </summary>
		public void ReInit() {
			stationManager = AutoSingletonBehaviour<StationManager>.Current;
			image.sprite = _container.info.icon;
			// Hides the dark overlay once an icon sprite is present; any exception in this check
			// is ignored.
			try {
				if(darker.gameObject != null && darker.gameObject.activeInHierarchy && image.sprite != null)
					darker.gameObject.SetActive(false);
			} catch {
			}
			// For buildings, the main button hands this object to the shop button and the info
			// button opens BuildInfo with this record.
			if(_container.info.type == DBType.buildings) {
				button.onClick.AddListener(() => {
					AutoSingletonBehaviour<StationManager>.Current.windowModule.shopButtonObj.SetObj(gameObject);
				});
				buttonInfo.GetComponent<Button>().onClick.AddListener(() => {
					BuildInfo.instance.Init(_container,true);
				});
			}
			// Three roles follow: hangar or ship items, shop entries that are not top slots, and
			// top build slots.
			if(isHangareContainer || isShip) {
				if(isHangareContainer) {
					if(buttonInfo != null) {
						{
							buttonInfo.SetActive(true);
							buttonInfo.GetComponent<Button>().onClick.AddListener(() => {
								Debug.Log("Click");
								info.gameObject.SetActive(true);
								info.Init(_container.parentType,_container.info.desc_id,_container.info.type,current_hp);
							});
							buttonSell.GetComponent<Button>().onClick.AddListener(() => {
								WindowController.ConfirmCall(SellModule,DBParser.lang == "ru" ? "Вы хотите продать модуль/корпус за " + GetSellPrice().ToString() + " кредитов" : "Do you want to sell the module / hull for " + GetSellPrice().ToString() + " credits?");
							});
						}
					}
					// For hangar items the price label shows the stack count instead of a price.
					textPrice.GetComponent<Text>().text = "" + amountHangareContainers;

				}
				if(isShip && name != null) {
					name.GetComponent<Text>().text = "" + _container.info.name;
					try {
						// Non-empty ships hide the sell button, and they also hide the info button
						// unless isSector is set. Empty hulls get the same info and sell handlers
						// as hangar items.
						if(!isEmpty) {
							if(!isSector) buttonInfo.SetActive(false);
							buttonSell.SetActive(false);
						} else {
							buttonInfo.GetComponent<Button>().onClick.AddListener(() => {
								Debug.Log("Click");
								info.gameObject.SetActive(true);
								info.Init(_container.parentType,_container.info.desc_id,_container.info.type,current_hp);
							});
							buttonSell.GetComponent<Button>().onClick.AddListener(() => {
								WindowController.ConfirmCall(SellModule,DBParser.lang == "ru" ? "Вы хотите продать модуль/корпус за " + GetSellPrice().ToString() + " кредитов" : "Do you want to sell the module / hull for " + GetSellPrice().ToString() + " credits?");
							});
						}
					} catch(Exception e) {
						Debug.Log(e.ToString());
					}
				}

			} else if(!isTop) {
				if(buttonInfo != null) {
					buttonInfo.SetActive(true);
				}
				if(textPrice != null) {
					textPrice.SetActive(true);
					// Non-buildings show their credit price, in red when it exceeds current
					// credits. They are locked with a translucent red tint when needParentLevel is
					// above the highest level of the parentType building on the grid; for example,
					// needing 3 with a best level of 2 locks them.
					if(_container.info.type != DBType.buildings) {
						textPrice.GetComponent<Text>().text = "" + _container.GetCurrentPrice_Credits();
						if(_container.GetCurrentPrice_Credits() > Globals.resources[(int)Globals.General.credits]) {
							textPrice.GetComponent<Text>().color = Color.red;
						} else {
							textPrice.GetComponent<Text>().color = Color.white;
						}
						int parentLevel = GridBuilder.Current.GetMaxBuildingTypeLevel(_container.parentType);
						if(_container.needParentLevel > parentLevel) {
							button.interactable = false;
							image.color = new Color32(255,0,0,100);
							textBg.color = new Color32(255,0,0,100);
						} else {
							button.interactable = true;
							textBg.color = Color.white;
							image.color = Color.white;
						}
					} else {
						// Buildings show built and allowed counts as amounts[0]/amounts[1]. When
						// the command center level is too low only the icon turns red. Otherwise
						// the entry is disabled and red at the limit, for example 2/2, and enabled
						// and white below it.
						int[] amounts = GridBuilder.Current.GetBuildingAmounts(_container.buildingType);
						textPrice.GetComponent<Text>().text = amounts[0] + "/" + amounts[1];
						if(!isAboveCommandCenterLevel()) {
							image.color = Color.red;
						} else {
							if(amounts[0] == amounts[1]) {
								button.interactable = false;
								image.color = Color.red;
								textBg.color = Color.red;
							} else {
								button.interactable = true;
								image.color = Color.white;
								textBg.color = Color.white;
							}
						}
					}
				}
				if(name != null) {
					name.text = _container.info.name;
				}
			} else {
				deleter = transform.GetComponent<ModuleDelete>();
				totalTime = _container.GetCurrentTime();
				string returnedString = StationManager.FormatFloatToTime(totalTime);
				// The slider starts full with a ratio of 1, and the label shows the whole build
				// time.
				slider.value = totalTime / totalTime;
				time.text = returnedString;
			}
			// During the tutorial every listener on the info and sell buttons is removed,
			// including any added earlier in this method.
			if (StationManager._tutorial)
			{
				if (buttonInfo != null && buttonSell != null)
				{
					buttonInfo.GetComponent<Button>().onClick.RemoveAllListeners();
					buttonSell.GetComponent<Button>().onClick.RemoveAllListeners();
				}
			}
		}

		/// <summary>
		/// For modules the price is half the credit price scaled by the remaining hp share: price
		/// 200 at 60 of 100 hp gives 200 * 0.6 * 0.5 = 60. For hulls it is half the price, so 200
		/// gives 100.
		/// </summary>
		private int GetSellPrice() {
			if(_container.info.type == DBType.modules) {
				sellPrice = Mathf.RoundToInt((_container.price_credits * ((float)current_hp / (float)_container.hp)) * 0.5f);
			} else if(_container.info.type == DBType.corps) {
				sellPrice = Mathf.RoundToInt(0.5f * _container.price_credits);
			}

			Debug.Log(_container.price_credits);
			return sellPrice;
		}

		public void SellModule() {
			StartCoroutine(Sell());
		}

		/// <summary>
		/// Sends the token, item type, id and current hp for modules and hulls.
		/// </summary>
		IEnumerator Sell() {
			Dictionary<string,string> request = new Dictionary<string,string>();
			switch(_container.info.type){
				case DBType.modules: {
					request.Add("token",Tokenizer.GetMd5Hash());
					request.Add("type","module");
					request.Add("id",_container.id.ToString());
					request.Add("hp",current_hp.ToString());
				}break;
				case DBType.corps: {
					request.Add("token",Tokenizer.GetMd5Hash());
					request.Add("type","corp");
					request.Add("id",_container.id.ToString());
					request.Add("hp",current_hp.ToString());
				}break;
			}
			string json = JsonParcer.JsonParcer.ToJson(request);
			Debug.Log(json);
			yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_MODULE_SELL,json));
			// The sale counts as successful when the response text does not contain "error".
			if(!ResponseRequestClass.request.Contains("error")) {
				if(_container.info.type == DBType.modules) {
					DecAmountContainers();
				} else if(_container.info.type == DBType.corps) {
					// For a hull, removes the first empty ship with the same description id, drops
					// this holder from the generator's ship list and lowers the amount. It then
					// destroys this object and reopens the first remaining ship, if there is one.
					AutoSingletonBehaviour<ShipGridCreator>.Current.ships.Remove(AutoSingletonBehaviour<ShipGridCreator>.Current.ships.Find(s => s.descID == _container.info.desc_id && s.isEmpty));
					AutoSingletonBehaviour<ContainerGenerator>.Current.GetShipContainer().Remove(this);
					_container.amount--;
					Destroy(gameObject);
					if(AutoSingletonBehaviour<ShipGridCreator>.Current.ships.Count > 0) {
						AutoSingletonBehaviour<ShipGridCreator>.Current.OpenShip(0,false);
					}
				}
			}
			yield return null;
		}

		/// <summary>
		/// The first loop polls every 0.1 s and ends only once at least one building of parentType
		/// exists, because the loop body clears go only when amount is above 0. The countdown then
		/// removes 0.1 per 0.1 s wait, so a totalTime of 5 takes about 50 ticks. The this != null
		/// checks stop the countdown if the holder has been destroyed.
		/// </summary>
		public IEnumerator BuildingTimer() {
			float nowTime = totalTime;
			int amount = GridBuilder.Current.GetAmountOfBuildingsType(_container.parentType);
			bool go = true;
			while(go) {
				amount = GridBuilder.Current.GetAmountOfBuildingsType(_container.parentType);
				for(int a = 0; a < amount;a++) {
					go = false;
				}
				yield return new WaitForSeconds(0.1f);
			}
			while(nowTime > 0 && this != null) {
				nowTime -= 0.1f;
				string returnedString = StationManager.FormatFloatToTime(nowTime);
				slider.value = nowTime / totalTime;
				time.text = returnedString;
				yield return new WaitForSeconds(0.1f);
			}
			if(this != null)
				transform.GetComponent<ModuleDelete>().BuildingComplete(_container);
		}
        
		public void Build() {
			StartCoroutine(Building());
		}
		public int GetID() {
			return id;
		}
		public void SetID(int value) {
			id = value;
		}
		public IEnumerator Building() {
			// Waits one frame before the top container is created, and only then deducts the
			// credits.
			if(Globals.resources[(int)Globals.General.credits] >= _container.GetCurrentPrice_Credits()) {
				yield return null;
				AutoSingletonBehaviour<ContainerGenerator>.Current.GenerateTopContainer(_container);
				Globals.resources[(int)Globals.General.credits] -= _container.GetCurrentPrice_Credits();
			} else {
				stationManager.windowModule.GetComponent<ModulePanelOpener>().error.SetActive(true);
				stationManager.windowModule.GetComponent<ModulePanelOpener>().errorText.text = DBParser.lang == "ru" ? "Недостаточно денег" : "Not enough credits";
			}
			
		}
		/// <summary>
		/// Compares needParentLevel, not station_req_lvl, with the command center level reported by
		/// the server.
		/// </summary>
		public bool isAboveCommandCenterLevel() {
			return _container.needParentLevel <= ResponseRequestClass.command_center_level;
		}
		public int GetRequiredCommandCenter() {
			return _container.needParentLevel;
		}

		/// <summary>
		/// Pays in crystals instead of credits and completes at once through BuildingComplete,
		/// without a timer.
		/// </summary>
		public void FastBuilding() {
			if(Globals.resources[(int)Globals.General.crystals] >= _container.GetCurrentPrice_Hard_Credits()) {
				AutoSingletonBehaviour<ContainerGenerator>.Current.GenerateTopContainer(_container);
				Globals.resources[(int)Globals.General.crystals] -= _container.GetCurrentPrice_Hard_Credits();
				transform.GetComponent<ModuleDelete>().BuildingComplete(_container);
			} else {
				stationManager.windowModule.GetComponent<ModulePanelOpener>().error.SetActive(true);
				stationManager.windowModule.GetComponent<ModulePanelOpener>().errorText.text = DBParser.lang == "ru" ? "Недостаточно кристалов" : "Not enough crystals";
			}
		}
		public void Delete() {
			deleter.Delete(_container.parentType);
			// Removes the item, then rebuilds the module window for the parent building type;
			// HexDelete only removes.
			AutoSingletonBehaviour<StationManager>.Current.windowModule.WindowBuilder(_container.parentType,true);
		}
		public void HexDelete() {
			deleter.Delete(_container.parentType);
		}
		public void IncAmountContainers() {
			container.info.name = container.info.name;
			try {
				amountHangareContainers++;
				// The object is shown again when the stack goes from 0 to 1.
				if(amountHangareContainers == 1) {
					gameObject.SetActive(true);
				}
				textPrice.GetComponent<Text>().text = "" + amountHangareContainers;
				SellIsAvailable();
			} catch(Exception e) {
				Debug.Log(e.ToString());
			}
		}
		public void DecAmountContainers() {
			container.info.name = container.info.name;
			try {
				amountHangareContainers--;
				if(amountHangareContainers == 0) {
					gameObject.SetActive(false);
				}
				textPrice.GetComponent<Text>().text = "" + amountHangareContainers;
				SellIsAvailable();
			} catch(Exception e) {
				Debug.Log(e.ToString());
			}
		}
		public bool IsEmpty() {
			return isEmpty;
		}
		public void ActivateBorder() {
			try {
				if(border!=null && flashAnim!=null)
				{
					border.gameObject.SetActive(true);
					// Forces the border to full opacity before the flash animation starts.
					border.color = new Color(border.color.r,border.color.g,border.color.b,1);
					flashAnim.enabled = true;
				}
			} catch {
				Debug.Log("Objects is null!");
			}
		}
		public void DeactivateBorder() {
			try {
				if(border!=null && flashAnim!=null)
				{
					flashAnim.enabled = false;
					border.color = new Color(border.color.r,border.color.g,border.color.b,1);
					border.gameObject.SetActive(false);
				}
			} catch {
				Debug.Log("Objects is null!");
			}
		}
		/// <summary>
		/// Replaces any info listeners with one that opens ShipInfo for the ship whose id matches
		/// GetID. The ship is looked up in the sector ship list when isSector is true and in
		/// ShipGridCreator's ships otherwise.
		/// </summary>
		public void Assembly(bool isSector) {
			buttonInfo.SetActive(true);
			buttonInfo.GetComponent<Button>().onClick.RemoveAllListeners();
			if(!isSector) {
				buttonInfo.GetComponent<Button>().onClick.AddListener(() => {
					AutoSingletonBehaviour<ShipInfo>.Current.OpenShip(AutoSingletonBehaviour<ShipGridCreator>.Current.ships.Find(s => s.id == GetID()),gameObject);
				});
			} else {
				buttonInfo.GetComponent<Button>().onClick.AddListener(() => {
					AutoSingletonBehaviour<ShipInfo>.Current.OpenShip(ShipsOnSector.Current.GetShipList.Find(s => s.id == GetID()),gameObject);
				});
			}
		}
		public void InnactiveButton() {
			buttonInfo.SetActive(false);
		}

		/// <summary>
		/// Nothing changes unless a grid exists and the open ship's id is not 0. The button is
		/// hidden when the open ship lists this module and fewer copies are placed on the grid than
		/// it lists, unless the stack is larger than that listed count. For example, 3 listed and 2
		/// placed hides it for a stack of 3 but shows it for a stack of 4. Every other case shows
		/// the button.
		/// </summary>
		public void SellIsAvailable() {
			ShipGridCreator creator = AutoSingletonBehaviour<ShipGridCreator>.Current;
			if(creator.GetGrid != null) {
				if(creator.GetOpenShip.id != 0) {
					if(creator.GetOpenShip.modules.FindAll(m => m.descID == _container.info.desc_id).Count > 0) {
						if(creator.GetGrid.FindAll(g => g.descID == _container.info.desc_id).Count < creator.GetOpenShip.modules.FindAll(m => m.descID == _container.info.desc_id).Count){
							buttonSell.SetActive(false);
							if(amountHangareContainers > creator.GetOpenShip.modules.FindAll(m => m.descID == _container.info.desc_id).Count) {
								buttonSell.SetActive(true);
							}
							return;
						}
					}
					buttonSell.SetActive(true);
				}
			}
		}
	}
}
