/*
 * Represents one crew-member slot and its display, used both by the medical-center crew list and
 * by the academy hire list. Init fills a slot from med-center data, parses its status, and for
 * healing or biochip removal starts the Healing countdown. When the countdown ends, Healing sends
 * a heal confirmation and refreshes the crew through MedCenterManager. AcademyInit fills a slot
 * for hiring, and CallConfirm, BuyRecroot and Buy then run the purchase and reload the academy
 * list. NowIsEmpty resets a slot so it can be reused.
 */
using UnityEngine;
using SimpleJSON;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using JsonParcer;
using System;
using MedCenter;

public class Recroot : MonoBehaviour {
    #region Fields

    public Text level;
    public Text recClassText;
    public Text recName;
    public Image icon;
    public Image healProgress;
    public Image cross;

    //если состояние отдыха
    private float _healTime;
    //биочипы
    private int[] _biochips;
    /// <summary>
    /// Healing counts down to this moment; it is set only when Init receives a date other than
    /// "null".
    /// </summary>
    private System.DateTime _healEndDate;

    public Sprite emptyIcon;

    //для передвижения
    GameObject movedHex;

    /// <summary>
    /// Set only by Init; AcademyInit and NowIsEmpty leave it unchanged.
    /// </summary>
    private RecrootStatus _status;

    /// <summary>
    /// Member names must match the server's status strings exactly, because Init converts them with
    /// Enum.Parse.
    /// </summary>
    public enum RecrootStatus {
        ready,
        healing,
        battle,
        dead,
        del_biochip
    }

    private string _recName;
    private int _level;
    private bool _needHeal;
    private bool _isAccess;

    private List<MedCenterManager.Perk> _curableDiseases = new List<MedCenterManager.Perk>();
    private List<MedCenterManager.Perk> _incurableDiseases = new List<MedCenterManager.Perk>();

    private Sprite _face;
    private bool _gender;
    private string _recClass;
    private int _id;
    public float healTime { get { return _healTime; } }

    public int[] biochips { get { return _biochips; } }

    public System.DateTime healEndDate { get { return _healEndDate; } }

    public RecrootStatus status { get { return _status; } }

    public string recrootName { get { return _recName; } }

    public int lvl { get { return _level; } }

    public bool needHeal { get { return _needHeal; } }

    public bool isAccess { get { return _isAccess; } }

    public List<MedCenterManager.Perk> curableDiseases { get { return _curableDiseases; } }
    public List<MedCenterManager.Perk> incurableDiseases { get { return _incurableDiseases; } }

    public Sprite face { get { return _face; } }
    public bool gender { get { return _gender; } }
    public string recClass { get { return _recClass; } }

    /// <summary>
    /// Set only by AcademyInit; med-center slots keep the default 0.
    /// </summary>
    private int _index;
    /// <summary>
    /// A slot counts as empty until Init or AcademyInit fills it, and NowIsEmpty makes it empty
    /// again.
    /// </summary>
    private bool _isEmpty = true;
    public int id { get { return _id; } }
    public int index { get { return _index; } }
    public bool isEmpty { get { return _isEmpty; } }

    #endregion

    #region Methods

    /// <summary>
    /// A random flavor line chosen anew on each Init.
    /// </summary>
    public string textStatus;

    /// <summary>
    /// Both lists hold 20 lines in matching order, one per language.
    /// </summary>
    private List<string> ru_statuses = new List<string>{
        "Продает гараж", "Дерется с грузчиками", "Прячется под кроватью", "Слоняется без дела",
            "Общается с кактусом", "Видит реактивный баклажан", "Убирается на станции", "Ищет смысл жизни",
            "Заперся в комнате", "Падает на пол", "Ругается с поваром", "Хочет обнимашек",
            "Ест", "Занимается спортом", "Заряжает лопату", "Поет в душе",
            "Полирует гравипушку", "Выясняет, жив ли кот в ящике", "Латает раны от бластера", "Настраивает гравитацию на корабле"
    };

    private List<string> en_statuses = new List<string>(){"Sells a garage", "Fights with loaders", "Hides under the bed", "Hangs around",
		"Speaks with a cactus", "Sees a jet eggplant", "Gets out of the station", "Looks for the meaning of life",
		"Locked in the room", "Falls on the floor", "Argues with a cook", "Wants hugs",
		"Eats", "Plays sports", "Charges the shovel", "Sings in the shower",
		"Polishes a gravity gun", "Finds out whether the cat in the box is alive", "Heals wounds from the blaster", "Adjusts gravity on the ship"};
    private Recroot lastRec;

    private Assets.Battlefield.Scripts.Crew.CrewType _crewType;
    public Assets.Battlefield.Scripts.Crew.CrewType crewType {
        get { return _crewType; }
    }

    /// <summary>
    /// Random.Range with integer arguments excludes the upper bound, so any index from 0 to Count -
    /// 1 can be picked.
    /// </summary>
    private string GenerateStatus() {
        return DBParser.lang == "ru" ? ru_statuses[UnityEngine.Random.Range(0, ru_statuses.Count)] : en_statuses[UnityEngine.Random.Range(0, en_statuses.Count)];
    }

    /// <summary>
    /// Slots are reused, so every call resets the cross, the fill and the disease lists before
    /// applying the new data.
    /// </summary>
    public void Init(int id, string name, string rec_class, int level, bool needHeal, int[] curable,
                     int[] incurable, string status, int[] biochips, string healEndDate = "null", string healTime = "null") {

        cross.gameObject.SetActive(false);
        healProgress.fillAmount = 0;
        // Stops a Healing countdown left running from this slot's previous occupant.
        StopAllCoroutines();

        _recName = name;
        _level = level;
        _needHeal = needHeal;
        _isAccess = true;

        _curableDiseases.Clear();
        for (int i = 0; i < curable.Length; i++) {
            _curableDiseases.Add(new MedCenterManager.Perk(curable[i]));
        }
        _incurableDiseases.Clear();
        for (int i = 0; i < incurable.Length; i++) {
            _incurableDiseases.Add(new MedCenterManager.Perk(incurable[i]));
        }

        this.level.text = level.ToString();
        recName.text = name;
        _recClass = rec_class;
        ClassIdentify(_recClass);

        icon.sprite = Resources.Load<Sprite>(DontDestroy.GetCrewIconPath(_crewType));
        _face = icon.sprite;

        _id = id;
        {
            // A numeric status means the crew member is in a battle. Any other value goes through
            // the catch block and is parsed as an enum name.
            try {
                int.Parse(status);
                _status = RecrootStatus.battle;
            }
            catch {
                // A name that matches no RecrootStatus member throws here, outside any try block.
                _status = (RecrootStatus)Enum.Parse(typeof(RecrootStatus), status);
            }
        }
        _biochips = biochips;
        // The literal string "null" means no value, and the previous _healTime or _healEndDate is
        // kept.
        if (healTime != "null")
            _healTime = int.Parse(healTime);
        if (healEndDate != "null") {
            _healEndDate = System.DateTime.Parse(healEndDate);
        }
        if (_status == RecrootStatus.healing) {
            // Unity cannot start a coroutine on an inactive GameObject, so the slot is shown
            // first.
            if (!gameObject.activeInHierarchy) {
                gameObject.SetActive(true);
            }
            healProgress.color = new Color32(0, 255, 0, 100);
            StartCoroutine(Healing());
            cross.gameObject.SetActive(true);
        }
        else if (_status == RecrootStatus.del_biochip) {
            if (!gameObject.activeInHierarchy) {
                gameObject.SetActive(true);
            }
            healProgress.color = new Color32(255, 0, 0, 100);
            // Biochip removal always uses a fixed 3600 as the fill denominator, and no cross icon
            // is shown for it.
            _healTime = 3600;
            StartCoroutine(Healing());
        }

        textStatus = GenerateStatus();
        _isEmpty = false;
    }

    /// <summary>
    /// Maps the server class string to a display label and a crewType. Any other string leaves both
    /// as they were. The label is written only when the slot has a class text, because some slot
    /// prefabs have none.
    /// </summary>
    private void ClassIdentify(string recClass) {
        switch (recClass) {
            case "captain":
                if (recClassText != null) {
                    recClassText.text = DBParser.lang == "ru" ? "Капитан" : "Captain";
                }
                _crewType = Assets.Battlefield.Scripts.Crew.CrewType.captain;
                break;
            case "gunner":
                if (recClassText != null) {
                    recClassText.text = DBParser.lang == "ru" ? "Стрелок" : "Gunner";
                }
                _crewType = Assets.Battlefield.Scripts.Crew.CrewType.gunner;
                break;
            case "radioman":
                if (recClassText != null) {
                    recClassText.text = DBParser.lang == "ru" ? "Радист" : "Signalman";
                }
                _crewType = Assets.Battlefield.Scripts.Crew.CrewType.signalman;
                break;
            case "pilot":
                if (recClassText != null) {
                    recClassText.text = DBParser.lang == "ru" ? "Пилот" : "pilot";
                }
                _crewType = Assets.Battlefield.Scripts.Crew.CrewType.pilot;
                break;
            case "mechanic":
                if (recClassText != null) {
                    recClassText.text = DBParser.lang == "ru" ? "Механик" : "Mechanic";
                }
                _crewType = Assets.Battlefield.Scripts.Crew.CrewType.mechanic;
                break;
            case "tactic":
                if (recClassText != null) {
                    recClassText.text = DBParser.lang == "ru" ? "Тактик" : "Tactician";
                }
                _crewType = Assets.Battlefield.Scripts.Crew.CrewType.tactician;
                break;
            default:
                return;
        }
    }

    /// <summary>
    /// Counts down by one each second from the remaining time until _healEndDate. It then asks the
    /// server to confirm the end of healing and refreshes the crew list. If the end date has
    /// already passed, the loop is skipped and the confirmation is sent at once.
    /// </summary>
    IEnumerator Healing() {
        float time = StationManager.NowDateToFloat(_healEndDate);
        string healText = DBParser.lang == "ru" ? "На лечении еще" : "for healing";
        string bioText = DBParser.lang == "ru" ? "На удалении биочипа еще" : "for biochip removal";

        while (time > 0) {
            time -= 1;
            // Example: a biochip removal with 1800 seconds left fills 1800 / 3600 = 0.5 of the
            // bar.
            healProgress.fillAmount = (time / _healTime);
            // Only the selected slot updates the info panel, which gets whole hours rounded down
            // and total minutes rounded up, both recomputed from the end date. Example: 5400
            // seconds left gives 1 hour and 90 minutes.
            if(MedCenterManager.instance.selectedRecroot == this)
             MedCenterManager.instance.SetTimeAndStatus(Mathf.FloorToInt(StationManager.NowDateToFloat(healEndDate) / 3600),
                                                        Mathf.CeilToInt(StationManager.NowDateToFloat(healEndDate) / 60),
                                                        status == RecrootStatus.healing ? healText : bioText);
            yield return new WaitForSeconds(1);
        }
        healProgress.fillAmount = 0;

        yield return null;

        // The confirmation carries the token and this slot's id. RefreshCrew runs as the response
        // callback before the heal info panel is hidden.
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        request.Add("id", id.ToString());
        string json = JsonParcer.JsonParcer.ToJson(request);
        yield return StartCoroutine(MedCenterManager.instance.SendRequest(StationManager.POST_HEAL_CONFIRM, json,
                                                                          MedCenterManager.instance.RefreshCrew, null));
        MedCenterManager.instance.healInfo.gameObject.SetActive(false);
    }

    /// <summary>
    /// Инициализация информации об экипаже
    /// </summary>
    /// <param name="name">Имя</param>
    /// <param name="lvl">Уровень</param>
    /// <param name="id">ид в базе данных</param>
    /// <param name="recClass">класс</param>
    /// <param name="gender">пол</param>
    public void AcademyInit(string name, int lvl, int id, string recClass, bool gender, int index) {
        // Fills only the fields the hire list needs. Status, diseases, biochips and face stay as
        // they were.
        _isEmpty = false;
        _recName = name;
        _level = lvl;
        _id = id;
        _recClass = recClass;
        _gender = gender;
        _isAccess = true;

        level.text = lvl.ToString();
        recName.text = name;

        _index = index;

        ClassIdentify(_recClass);
        icon.sprite = Resources.Load<Sprite>(DontDestroy.GetCrewIconPath(_crewType));
    }

    /// <summary>
    /// BuyRecroot is passed as the callback, so the purchase starts only when the player confirms.
    /// </summary>
    public void CallConfirm() {
        WindowController.ConfirmCall(BuyRecroot, DBParser.lang == "ru" ?
                                         "Вы точно хотите нанять " + recrootName + " за 5000 кредитов?" :
                                         "Are you sure you want to hire " + recrootName + " for 5000 credits?");
    }

    public void BuyRecroot() {
        StartCoroutine(Buy());
    }

    private IEnumerator Buy() {
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        request.Add("id", id.ToString());
        string json = JsonParcer.JsonParcer.ToJson(request);

        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_BUY_RECROOT, json));
        // The academy list is reloaded and the slot hidden only when the raw response text
        // contains no "error".
        if (!ResponseRequestClass.request.Contains("error")) {
            // The same dictionary is reused, and the list request sends only the token.
            request.Remove("id");
            json = JsonParcer.JsonParcer.ToJson(request);
            yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_GET_ACADEMY_LIST, json));
            gameObject.SetActive(false);
        }
    }

    public void Show() {
        MedCenterManager.instance.ShowRecrootInfo(this);
    }

    public void NotAccess()
    {
    }

    public bool IsEmpty() {
        return isEmpty;
    }

    /// <summary>
    /// Clears the display and identity fields so the slot can be filled again later.
    /// </summary>
    public void NowIsEmpty() {
        level.text = null;
        recClassText.text = null;
        recName.text = null;
        icon.sprite = emptyIcon;
        if(healProgress != null)
            healProgress.sprite = null;
        if(cross != null)
            cross.gameObject.SetActive(false);
        // This renames the Unity object itself, which is separate from _recName.
        name = null;
        _recName = null;
        _level = 0;
        _id = 0;
        _recClass = null;
        _gender = false;
        _isAccess = false;
        _isEmpty = true;
    }

    #endregion
}
