/*
 * Drives the daily bonus window. currentDay clamps the server's days_count. Init opens the window,
 * labels the slots, reveals bonuses already collected and highlights today's slot. CollectBonus
 * posts a token to the collect endpoint and then reveals today's reward in the slot passed in.
 * TypeIdentify turns a bonus JSON node into a sprite and writes a localized "Received" line to
 * bonusText. Awake publishes the component through the static instance.
 */
#define PLATFORM_ANDROID
using System;
using System.Collections;
using System.Collections.Generic;
using JsonParcer;
using SimpleJSON;
using stationGrid;
using UnityEngine;
using UnityEngine.UI;

public class DailyDonusManager : MonoBehaviour
{
	/// <summary>
	/// IdentifyBonus parses a type string into this enum by name and uses the numeric value as an
	/// index into bonusImages. The image list must therefore follow this order, and the strings
	/// must match the member names exactly.
	/// </summary>
	public enum BonusType
	{
		credits = 0,
		energy = 1,
		technology = 2,
		hard = 3,
		blueprint = 4,
		pilot = 5,
		gunner = 6,
		radioman = 7,
		mechanic = 8,
		tactic = 9,
		rookie = 10,
		module = 11,
		ship_corp = 12
	}

	public List<DailyBonusSlot> slots;

	public Button openDailyWindowButton;

	public GameObject dailyWindow;

	private DailyBonusSlot _todaySlot;

	public List<Sprite> bonusImages;

	public static DailyDonusManager instance;

	public Text bonusText;

	private bool started;

	/// <summary>
	/// Keyed by the same type strings as the enum. A type missing from the dictionary makes the
	/// indexer throw KeyNotFoundException in TypeIdentify.
	/// </summary>
	private Dictionary<string, string> ru_bonus_desc = new Dictionary<string, string>
	{
		{ "credits", "Кредиты" },
		{ "energy", "Энергия" },
		{ "technology", "Технологии" },
		{ "hard", "Артефакты" },
		{ "pilot", "Пилот" },
		{ "gunner", "Стрелок" },
		{ "radioman", "Радист" },
		{ "mechanic", "Механик" },
		{ "tactic", "Наводчик" },
		{ "blueprint", "Фрагмент чертежа" },
		{ "module", "Модуль" },
		{ "ship_corp", "Корпус корабля" }
	};

	private Dictionary<string, string> en_bonus_desc = new Dictionary<string, string>
	{
		{ "credits", "Credits" },
		{ "energy", "Energy" },
		{ "technology", "Technologies" },
		{ "hard", "Artifacts" },
		{ "pilot", "Pilot" },
		{ "gunner", "Gunner" },
		{ "radioman", "Signalman" },
		{ "mechanic", "Mechanic" },
		{ "tactic", "Tactician" },
		{ "blueprint", "Fragment of blueprint" },
		{ "module", "Module" },
		{ "ship_corp", "Ship corps" }
	};

	/// <summary>
	/// Clamped to the range 0 to slots.Count - 2. With 7 slots, a days_count of 9 gives 5 and -1
	/// gives 0.
	/// </summary>
	public int currentDay
	{
		get
		{
			int day = ResponseRequestClass.user["days_count"].AsInt;
			if (day > slots.Count - 2)
			{
				return slots.Count - 2;
			}
			if (day < 0)
			{
				return 0;
			}
			return day;
		}
	}

	private void Awake()
	{
		instance = this;
	}

	private void Start()
	{
	}

	public void Init()
	{
		WindowAnimation.instance.OpenWindow(dailyWindow);
		int bonusCount = ResponseRequestClass.bonuses.AsArray.Count;
		// When there are more bonuses than slots.Count - 2, the day labels are shifted. With 7
		// slots and 8 bonuses, firstDay is 3, so the slots read Day 4 through Day 10.
		int firstDay = ((bonusCount <= slots.Count - 2) ? 0 : (bonusCount - 5));
		for (int i = 0; i < slots.Count; i++)
		{
			slots[i].dayCount.text = ((DBParser.lang != "ru") ? "Day " : "День ") + (firstDay + i + 1);
			// Slots after today keep their doors visible, but the buttons are disabled, so they
			// cannot be opened.
			if (i > currentDay)
			{
				foreach (Button door in slots[i].doors)
				{
					door.enabled = false;
				}
			}
		}
		// Only days before today are revealed here. Their doors are hidden and each shows the
		// bonus at the same offset firstDay used for the labels. Today's slot is filled later by
		// CollectCor.
		for (int j = 0; j < currentDay; j++)
		{
			foreach (Button door in slots[j].doors)
			{
				door.gameObject.SetActive(false);
			}
			slots[j].Init(TypeIdentify(ResponseRequestClass.bonuses[j + firstDay]), false);
		}
		slots[currentDay].lightning.enabled = true;
		slots[currentDay].anim.SetTrigger("lightOn");
	}

	public Sprite TypeIdentify(JSONNode node)
	{
		string description = ((DBParser.lang != "ru") ? "Received " : "Получено ");
		string bonusType = node["type"];
		Sprite result = null;
		// For rookie, node["class"] supplies the key, such as pilot or gunner, for both the image
		// and the text. Module and ship_corp take the icon and name from ContainerGenerator. Other
		// types fall through to the block below.
		switch ((string)node["type"])
		{
		case "rookie":
			bonusType = node["class"];
			result = IdentifyBonus(bonusType);
			description = description + " " + ((DBParser.lang == "ru") ? ru_bonus_desc[bonusType] : en_bonus_desc[bonusType]) + " x1";
			break;
		case "module":
		{
			ModuleContainer module = AutoSingletonBehaviour<ContainerGenerator>.Current.GetModuleByIdAndDBType(node["id"].AsInt, DBType.modules);
			result = module.info.icon;
			description = description + " " + ((DBParser.lang == "ru") ? ru_bonus_desc["module"] : en_bonus_desc["module"]) + " " + module.info.name + " x1";
			break;
		}
		case "ship_corp":
		{
			ModuleContainer module = AutoSingletonBehaviour<ContainerGenerator>.Current.GetModuleByIdAndDBType(node["id"].AsInt, DBType.corps);
			result = module.info.icon;
			description = description + " " + ((DBParser.lang == "ru") ? ru_bonus_desc["ship_corp"] : en_bonus_desc["ship_corp"]) + " " + module.info.name + " x1";
			break;
		}
		}
		if (result == null)
		{
			result = IdentifyBonus(bonusType);
			// The fallback appends the amount when present. {"type":"credits","amount":500} in
			// English yields Credits x500, and a node without amount yields x1.
			description = description + " " + ((DBParser.lang == "ru") ? ru_bonus_desc[bonusType] : en_bonus_desc[bonusType]) + ((node["amount"] != null) ? (" x" + (string)node["amount"]) : " x1");
		}
		bonusText.text = description;
		return result;
	}

	public Sprite IdentifyBonus(string type)
	{
		int index = (int)Enum.Parse(typeof(BonusType), type);
		return bonusImages[index];
	}

	public void SetActiveBonus()
	{
		// The open button is shown only while the user's collect_bonus flag is false.
		openDailyWindowButton.gameObject.SetActive(!ResponseRequestClass.user["collect_bonus"].AsBool);
		if (!started)
		{
			started = true;
		}
	}

	public void CollectBonus(DailyBonusSlot slot)
	{
		_todaySlot = slot;
		StartCoroutine(CollectCor());
	}

	private IEnumerator CollectCor()
	{
		Dictionary<string, string> request = new Dictionary<string, string>();
		request.Add("token", Tokenizer.GetMd5Hash());
		string json = JsonParcer.JsonParcer.ToJson(request);
		// Waits for the request coroutine to finish, so ResponseRequestClass.bonus is read only
		// after the server reply is handled.
		yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_COLLECT_BONUS, json));
		if (ResponseRequestClass.bonus != null)
		{
			_todaySlot.Init(TypeIdentify(ResponseRequestClass.bonus), true);
		}
		// The open animation runs and the text is shown even when no bonus came back. In that case
		// the slot keeps its previous content.
		_todaySlot.anim.SetTrigger("Open");
		_todaySlot.lightning.enabled = false;
		bonusText.gameObject.SetActive(true);
	}
}
