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

	public int currentDay
	{
		get
		{
			int num = ResponseRequestClass.user["days_count"].AsInt;
			if (num > slots.Count - 2)
			{
				return slots.Count - 2;
			}
			if (num < 0)
			{
				return 0;
			}
			return num;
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
		int num = ResponseRequestClass.bonuses.AsArray.Count;
		int num2 = ((num <= slots.Count - 2) ? 0 : (num - 5));
		for (int i = 0; i < slots.Count; i++)
		{
			slots[i].dayCount.text = ((!(DBParser.lang == "ru")) ? "Day " : "День ") + (num2 + i + 1);
			if (i > currentDay)
			{
				foreach (Button door in slots[i].doors)
				{
					door.enabled = false;
				}
			}
		}
		for (int j = 0; j < currentDay; j++)
		{
			foreach (Button door2 in slots[j].doors)
			{
				door2.gameObject.SetActive(false);
			}
			slots[j].Init(TypeIdentify(ResponseRequestClass.bonuses[j + num2]), false);
		}
		slots[currentDay].lightning.enabled = true;
		slots[currentDay].anim.SetTrigger("lightOn");
	}

	public Sprite TypeIdentify(JSONNode node)
	{
		string text = ((!(DBParser.lang == "ru")) ? "Received " : "Получено ");
		string text2 = node["type"];
		Sprite result = null;
		switch ((string)node["type"])
		{
		case "rookie":
			text2 = node["class"];
			result = IdentifyBonus(text2);
			text = text + " " + ((DBParser.lang == "ru") ? ru_bonus_desc[text2] : en_bonus_desc[text2]) + " x1";
			break;
		case "module":
		{
			ModuleContainer moduleByIdAndDBType2 = AutoSingletonBehaviour<ContainerGenerator>.Current.GetModuleByIdAndDBType(node["id"].AsInt, DBType.modules);
			result = moduleByIdAndDBType2.info.icon;
			text = text + " " + ((DBParser.lang == "ru") ? ru_bonus_desc["module"] : en_bonus_desc["module"]) + " " + moduleByIdAndDBType2.info.name + " x1";
			break;
		}
		case "ship_corp":
		{
			ModuleContainer moduleByIdAndDBType = AutoSingletonBehaviour<ContainerGenerator>.Current.GetModuleByIdAndDBType(node["id"].AsInt, DBType.corps);
			result = moduleByIdAndDBType.info.icon;
			text = text + " " + ((DBParser.lang == "ru") ? ru_bonus_desc["ship_corp"] : en_bonus_desc["ship_corp"]) + " " + moduleByIdAndDBType.info.name + " x1";
			break;
		}
		}
		if (result == null)
		{
			result = IdentifyBonus(text2);
			text = text + " " + ((DBParser.lang == "ru") ? ru_bonus_desc[text2] : en_bonus_desc[text2]) + ((node["amount"] != null) ? (" x" + (string)node["amount"]) : " x1");
		}
		bonusText.text = text;
		return result;
	}

	public Sprite IdentifyBonus(string type)
	{
		int num = (int)Enum.Parse(typeof(BonusType), type);
		return bonusImages[num];
	}

	public void SetActiveBonus()
	{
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
		yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_COLLECT_BONUS, json));
		if (ResponseRequestClass.bonus != null)
		{
			_todaySlot.Init(TypeIdentify(ResponseRequestClass.bonus), true);
		}
		_todaySlot.anim.SetTrigger("Open");
		_todaySlot.lightning.enabled = false;
		bonusText.gameObject.SetActive(true);
	}
}
