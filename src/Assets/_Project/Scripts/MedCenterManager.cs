/*
 * Runs the medical center screen for the station crew. RefreshCrew turns the server's crew JSON
 * into pooled Recroot rows, and ShowRecrootInfo fills the detail panel and disease lists for the
 * selected row, which it keeps in _selectedRecroot. Button handlers ask for confirmation through
 * WindowController. Coroutines then post a token-bearing JSON request through ResponseRequestClass
 * and rebuild the views. Firing, healing, biochip install and biochip removal all act on the
 * selected crew member, so a selection must exist before they run.
 */
using System.Collections;
using System.Collections.Generic;
using stationGrid;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

namespace MedCenter
{
    public class MedCenterManager : MonoBehaviour
    {
        public HelpWindow helpWindow;
        
        public int testCount;

        public GameObject recrootPrefab;
        public Transform recrootList;


        public Image icon;
        
        public Text level;
        public Text infoLevel;

        public Text[] recName;
        public Image[] recIcon;
        public GameObject info;

        public Transform curableList;
        public Transform incurableList;

        public GameObject diseasePrefab;

        /// <summary>
        /// Pooled crew rows: active row i is initialized from crew entry i, and _disabledRecroots
        /// holds hidden rows that Refresh reuses before it instantiates new ones.
        /// </summary>
        public List<GameObject> _recroots = new List<GameObject>();
        public List<GameObject> _disabledRecroots = new List<GameObject>();

        /// <summary>
        /// The curable and incurable disease labels of the selected member use the same enabled and
        /// disabled pooling.
        /// </summary>
        public List<GameObject> _curableDiseases = new List<GameObject>();

        public List<GameObject> _disabledCurableDiseases = new List<GameObject>();

        public List<GameObject> _incurableDiseases = new List<GameObject>();

        public List<GameObject> _disabledIncurableDiseases = new List<GameObject>();

        public Button biochipsButton;

        public GameObject biochipWindow;
        public GameObject biochipPrefab;

        /// <summary>
        /// A pool of inventory biochip entries that grows but never shrinks. Entry i stands for
        /// inventory biochip i, and entries past the inventory size stay hidden.
        /// </summary>
        public List<Station.Biochip> biochipList;
        /// <summary>
        /// Slot views indexed by position in the selected member's biochip array. RefreshBiochips
        /// needs at least as many slots as that array has entries.
        /// </summary>
        public List<Station.Biochip> biochipPlace;

        public Transform biochipScroll;

        /// <summary>
        /// The biochip that the install and remove requests send. RemoveTry sets it before asking
        /// for confirmation.
        /// </summary>
        public Station.Biochip selectedBiochip;

        public GameObject deadCrewWindow;

        public List<Dead_crew> dead_crews;

        /// <summary>
        /// Set in Awake, so this static points to the last MedCenterManager to wake.
        /// </summary>
        public static MedCenterManager instance;

        /// <summary>
        /// The row the detail panel currently shows. When it is null, RefreshCrew falls back to the
        /// first row.
        /// </summary>
        private Recroot _selectedRecroot;

        public Recroot selectedRecroot => _selectedRecroot;

        public Button refireButton, healButton;

        public Text healInfo;


        /// <summary>
        /// Holds the name and description of a perk, looked up by desc_id in DontDestroy.perks when
        /// the Perk is constructed.
        /// </summary>
        public class Perk
        {
            public string perkName;
            public int desc_id;
            public string desc;

            public Perk(int desc_id)
            {
                Module_Info info = DontDestroy.perks.Find(p => p.desc_id == desc_id);
                perkName = info.name;
                this.desc_id = desc_id;
                desc = info.desc;
            }
        }

        private void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Resizes the row pool to the number of crew entries, then re-initializes row i from entry
        /// i, so a pooled row may now show a different member than before. The three id lists are
        /// cleared for each member instead of being reallocated.
        /// </summary>
        public void RefreshCrew()
        {
            List<int> curable = new List<int>();
            List<int> incurable = new List<int>();
            List<int> biochip = new List<int>();

            Refresh(_recroots, _disabledRecroots, ResponseRequestClass.crew.AsArray.Count, recrootPrefab, recrootList);

            for (int i = 0; i < _recroots.Count; i++)
            {
                curable.Clear();
                incurable.Clear();
                biochip.Clear();

                JSONNode rec = ResponseRequestClass.crew[i];
                JSONArray perkArray = ResponseRequestClass.crew[i]["perks_id"].AsArray;
                JSONArray biochipsArray = ResponseRequestClass.crew[i]["biochips_id"].AsArray;

                // When AsArray gives null, that member gets empty perk or biochip arrays.
                if (perkArray != null)
                {
                    for (int k = 0; k < perkArray.Count; k++)
                    {
                        // Takes the first DB entry of type perks with this id. Its curable flag
                        // picks the list, and Recroot receives the entry's desc_id, not its id.
                        DB perk = StationManager.objects.Find(prk => prk.type == DBType.perks && prk.id == perkArray[k].AsInt);
                        if (perk.curable)
                            curable.Add(perk.desc_id);
                        else
                            incurable.Add(perk.desc_id);
                    }
                }

                if (biochipsArray != null)
                {
                    for (int j = 0; j < ResponseRequestClass.crew[i]["biochips_id"].AsArray.Count; j++)
                    {
                        biochip.Add(biochipsArray[j].AsInt);
                    }
                }
                
                _recroots[i].SetActive(true);
                _recroots[i].GetComponent<Recroot>().Init
                (rec["id"].AsInt, rec["name"], rec["class"],
                    rec["lvl"].AsInt,
                    false,
                    curable.ToArray(), incurable.ToArray(), rec["status"], biochip.ToArray(),
                    rec["time"],rec["heal_time"]
                );
            }
            
            // Re-shows the previously selected row if there is one, otherwise the first row. With
            // no crew, the detail panel is hidden instead.
            if (_recroots.Count > 0)
            {
                if(_selectedRecroot)
                    ShowRecrootInfo(_selectedRecroot);
                else 
                    ShowRecrootInfo(_recroots[0].GetComponent<Recroot>());
            }
            else
            {
                info.SetActive(false);
            }
        }

        /// <summary>
        /// Sizes both disease pools to the given lists and labels entry i with perk i's name and
        /// description. Listeners are removed before one is added because pooled entries are reused
        /// on every call, and AddListener alone would stack handlers. A click only opens the help
        /// window.
        /// </summary>
        public void RefreshDisease(List<Perk> curable, List<Perk> incurable)
        {
            Refresh(_curableDiseases, _disabledCurableDiseases, curable.Count, diseasePrefab, curableList);
            for (int i = 0; i < curable.Count; i++)
            {
                _curableDiseases[i].GetComponent<Text>().text = curable[i].perkName;
                _curableDiseases[i].GetComponent<Disease>().desc = curable[i].desc;
                _curableDiseases[i].GetComponent<Disease>().help = helpWindow;


                _curableDiseases[i].GetComponent<Button>().onClick.RemoveAllListeners();
                _curableDiseases[i].GetComponent<Button>().onClick.AddListener(() => helpWindow.gameObject.SetActive(true));
            }

            Refresh(_incurableDiseases, _disabledIncurableDiseases, incurable.Count, diseasePrefab, incurableList);
            
            for (int i = 0; i < incurable.Count; i++)
            {
                _incurableDiseases[i].GetComponent<Text>().text = incurable[i].perkName;
                _incurableDiseases[i].GetComponent<Disease>().desc = incurable[i].desc;
                _incurableDiseases[i].GetComponent<Disease>().help = helpWindow;

                _incurableDiseases[i].GetComponent<Button>().onClick.RemoveAllListeners();

                _incurableDiseases[i].GetComponent<Button>().onClick
                    .AddListener(() => helpWindow.gameObject.SetActive(true));
            }
        }

        public void SetNewDesc(Perk perk)
        {
        }

        /// <summary>
        /// Makes enabledList hold exactly newCount objects. Shrinking moves the tail entries to
        /// disabledList and deactivates them. Growing first reactivates objects from the front of
        /// disabledList, then instantiates prefab under parent for the rest. Example: 2 enabled, 1
        /// disabled and newCount 5 give dif -3; one reuse brings dif to -2, so two new instances
        /// are made. Reused objects keep their old sibling position under parent.
        /// </summary>
        public void Refresh(List<GameObject> enabledList, List<GameObject> disabledList, int newCount, GameObject prefab, Transform parent)
        {
            GameObject obj;
            int disabledCount = disabledList.Count;
            int dif = enabledList.Count - newCount;
            if (dif < 0)
            { 
                while (disabledCount > 0 && dif < 0)
                {
                    obj = disabledList[0];
                    enabledList.Add(obj);
                    obj.SetActive(true);
                    disabledList.RemoveAt(0);
                    dif = enabledList.Count - newCount;
                    disabledCount = disabledList.Count;
                }
                
                // dif is still negative here, and -dif is the number of objects the disabled pool
                // could not supply.
                for (int i = 0; i < -dif; i++)
                {
                    var crew = Instantiate(prefab, parent);
                    // Scale is reset to 1 after the object is parented under the UI transform.
                    crew.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                    enabledList.Add(crew);
                }
            }
            else
            {
                // Example: 5 enabled and newCount 3 give dif 2 and firstEqualIndex 3. Removing at
                // index 3 twice disables the entries at 3 and 4, since each later entry shifts
                // down into that index.
                int firstEqualIndex = enabledList.Count - dif;
                for (int i = dif; i > 0; i--)
                {
                    obj = enabledList[firstEqualIndex];
                    disabledList.Add(obj);
                    enabledList.RemoveAt(firstEqualIndex);
                    obj.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Makes rec the selection and fills the panel from it. Its status picks the color and text
        /// of healInfo, status and disease counts set the buttons, and the disease lists are
        /// rebuilt from rec last.
        /// </summary>
        public void ShowRecrootInfo(Recroot rec)
        {
            _selectedRecroot = rec;
            if (rec.status == Recroot.RecrootStatus.healing)
            {
                healInfo.color = Color.green;
                // Hours are floored and minutes ceiled from the same value. 5400 gives hour 1 and
                // minutes 90, and SetTimeAndStatus then shows only the hour. 1500 gives hour 0 and
                // minutes 25, so the minutes are shown.
                SetTimeAndStatus(Mathf.FloorToInt(StationManager.NowDateToFloat(rec.healEndDate) / 3600),
                    Mathf.CeilToInt(StationManager.NowDateToFloat(rec.healEndDate) / 60), DBParser.lang == "ru" ? "На лечении еще" : "for healing");
            }
            else if (rec.status == Recroot.RecrootStatus.del_biochip)
            {
                healInfo.color = Color.red;
                SetTimeAndStatus(Mathf.FloorToInt(StationManager.NowDateToFloat(rec.healEndDate) / 3600),
                    Mathf.CeilToInt(StationManager.NowDateToFloat(rec.healEndDate) / 60),
                    DBParser.lang == "ru" ? "На удалении биочипа еще" : "for biochip removal");
            }
            else if (rec.status == Recroot.RecrootStatus.battle)
            {
                healInfo.color = Color.red;
                healInfo.text = string.Concat(DBParser.lang == "ru" ? "На корабле" : "On Ship");
            }
            else
            {
                healInfo.color = Color.grey;
                healInfo.text = rec.textStatus;
            }

            // This replaces the icon field with rec's Image reference. The panel images below
            // receive rec's sprite instead.
            icon = rec.icon;

            foreach (Text recNameText in recName)
            {
                recNameText.text = rec.recrootName;
            }

            foreach (Image image in recIcon)
            {
                image.sprite = rec.icon.sprite;
            }

            healButton.interactable = rec.curableDiseases.Count > 0;
            infoLevel.text = (DBParser.lang == "ru" ? "Уровень " : "Level ") + rec.level.text;

            level.text = (DBParser.lang == "ru" ? "Уровень " : "Level ") + rec.level.text;
            // This assignment decides the heal button's final state. No crew row may be healing,
            // so only one member heals at a time, and the selected member must be ready with at
            // least one curable disease.
            healButton.interactable = _recroots.TrueForAll(rc =>
                                                               rc.GetComponent<Recroot>().status !=
                                                               Recroot.RecrootStatus.healing) &&
                                      rec.curableDiseases.Count > 0 &&
                                      rec.status == Recroot.RecrootStatus.ready;

            // Only ready members can be fired, and a member of class captain never can.
            refireButton.interactable = rec.status == Recroot.RecrootStatus.ready && rec.recClass != "captain";
            healInfo.gameObject.SetActive(true);
            biochipsButton.interactable = rec.status == Recroot.RecrootStatus.ready;
            info.SetActive(true);
            RefreshDisease(rec.curableDiseases, rec.incurableDiseases);
        }

        /// <summary>
        /// Shows the hour count when it is nonzero, otherwise the minutes, each with its unit.
        /// Russian puts the status text before the number and English after it, so hour 0 and
        /// minutes 25 in English give 25 min. followed by the text. The inner language checks
        /// repeat the outer branch's choice.
        /// </summary>
        public void SetTimeAndStatus(int hour, int minutes, string text)
        {
            if (DBParser.lang == "ru")
                healInfo.text = string.Concat(text, " ",hour == 0 ? minutes : hour,
                      hour == 0 ? DBParser.lang == "ru" ? " мин." : " min. " : DBParser.lang == "ru" ? " ч." : " h.");
            else
                healInfo.text = string.Concat(hour == 0 ? minutes : hour,
                    hour == 0 ? DBParser.lang == "ru" ? " мин." : " min. " : DBParser.lang == "ru" ? " ч." : " h.",
                    " ", text);
        }

        /// <summary>
        /// Clearing the selection makes the next RefreshCrew show the first row.
        /// </summary>
        public void ResetInfo()
        {
            if (info.activeInHierarchy)
                info.SetActive(false);

            _selectedRecroot = null;
        }

        /// <summary>
        /// Passes TryRemove as the confirm action. selectedRecroot must be set, since its name and
        /// level are read to build the message.
        /// </summary>
        public void RemoveRecroot()
        {
            WindowController.ConfirmCall(TryRemove,
                DBParser.lang == "ru"
                    ? "Вы уверены что хотите уволить " + selectedRecroot.recName.text + " " + selectedRecroot.level.text +
                      " уровня?"
                    : "Are you sure you want to fire " + selectedRecroot.recName.text + " " + selectedRecroot.level.text +
                      " level?");
        }

        private void TryRemove()
        {
            StartCoroutine(Removing());
        }

        /// <summary>
        /// Posts the token and the selected id to the delete endpoint. The selection is cleared
        /// before RefreshCrew, so the panel moves to the first remaining row.
        /// </summary>
        private IEnumerator Removing()
        {
            Dictionary<string, string> request = new Dictionary<string, string>();
            request.Add("token", Tokenizer.GetMd5Hash());
            request.Add("id", _selectedRecroot.id.ToString());

            string json = JsonParcer.JsonParcer.ToJson(request);

            yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_DELETE_RECROOT, json));

            _selectedRecroot = null;
            RefreshCrew();
        }

        /// <summary>
        /// First step of healing: posts the selected id to the heal-time check, and on an ok status
        /// CallConfirm shows the duration and offers HealRecroot. HealRecroot then posts the heal
        /// and rebuilds the crew on ok.
        /// </summary>
        public void CheckHealTime()
        {
            Dictionary<string, string> request = new Dictionary<string, string>();
            request.Add("token", Tokenizer.GetMd5Hash());
            request.Add("id", _selectedRecroot.id.ToString());

            string json = JsonParcer.JsonParcer.ToJson(request);
            StartCoroutine(SendRequest(StationManager.POST_CHECK_HEAL_TIME, json, CallConfirm, null));
        }

        private void CallConfirm()
        {
            // Reads the response text of the check request from ResponseRequestClass.request and
            // passes its rookie field to FormatFloatToTime.
            JSONNode node = JSON.Parse(ResponseRequestClass.request);
            WindowController.ConfirmCall(HealRecroot,
                 DBParser.lang == "ru" ? $"Время лечения составляет {StationManager.FormatFloatToTime(node["rookie"].AsFloat)} , лечить данного члена экипажа?" : $"Treatment takes { StationManager.FormatFloatToTime(node["rookie"].AsFloat)} , do you want to heal this member of the crew?");
        }

        public void HealRecroot()
        {
            Dictionary<string, string> request = new Dictionary<string, string>();

            request.Add("token", Tokenizer.GetMd5Hash());
            request.Add("id", _selectedRecroot.id.ToString());

            string json = JsonParcer.JsonParcer.ToJson(request);

            StartCoroutine(SendRequest(StationManager.POST_HEAL_RECROOT, json, RefreshCrew, null));
        }

        /// <summary>
        /// Waits for the post, then parses ResponseRequestClass.request. It calls onSuccess only
        /// when the status field is ok and onFailure otherwise; either callback may be null. A
        /// parse exception is caught and shown as a warning, and the status check then runs on the
        /// string.Empty fallback node.
        /// </summary>
        public IEnumerator SendRequest(string url, string json, System.Action onSuccess, System.Action onFailure)
        {
            yield return StartCoroutine(ResponseRequestClass.SendResponce(url, json));

            Dictionary<string, string> answer = JsonParcer.JsonParcer.FromJson(ResponseRequestClass.request);
            JSONNode node = string.Empty;
            try
            {
                node = JSON.Parse(ResponseRequestClass.request);
            }
            catch
            {
                WindowController.instance.warning.ShowWarning("Critical error");
            }

            if (node["status"].Value == "ok")
                onSuccess?.Invoke();
            else
                onFailure?.Invoke();
        }

        /// <summary>
        /// Rebuilds the biochip window for the selected member. It resets the slot views, hides
        /// every entry, then parses ResponseRequestClass.inventory. Entry i is shown only when
        /// inventory biochip i passes the class check for the member's class and the type check
        /// against the member's current biochips.
        /// </summary>
        public void RefreshBiochips()
        {
            foreach (Station.Biochip bc in biochipPlace)
            {
                bc.ResetPlace();
            }

            foreach (Station.Biochip item in biochipList)
            {
                item.gameObject.SetActive(false);
            }

            biochipWindow.SetActive(true);


            JSONNode inventory = SimpleJSON.JSON.Parse(ResponseRequestClass.inventory);
            JSONArray bioArray = inventory["biochips"].AsArray;

            int dif = bioArray.Count - biochipList.Count;
            for (int k = 0; k < dif; k++)
            {
                GameObject bio = Instantiate(biochipPrefab, biochipScroll);
                bio.GetComponent<RectTransform>().localScale = Vector3.one;
                // bio is declared inside the loop, so each listener calls SetBiochip on its own
                // entry.
                bio.GetComponent<Station.Biochip>().button.onClick.AddListener(() =>
                {
                    bio.GetComponent<Station.Biochip>().SetBiochip();
                });
                biochipList.Add(bio.GetComponent<Station.Biochip>());
                bio.SetActive(false);
            }

            for (int i = 0; i < bioArray.Count; i++)
            {
                //Check class of biochip
                if (ContainerGenerator.Current.CheckBiochipClass(bioArray[i]["id"].AsInt, selectedRecroot.recClass) &&
                    ContainerGenerator.Current.GetModulesTypeEquals(bioArray[i]["id"].AsInt, selectedRecroot.biochips, DBType.biochips))
                {
                    biochipList[i].gameObject.SetActive(true);
                    biochipList[i].Init(bioArray[i]["id"].AsInt, true);
                }
            }

            // Slot i mirrors position i of the member's biochip array. An id of zero or less
            // leaves the slot as ResetPlace left it.
            for (int i = 0; i < selectedRecroot.biochips.Length; i++)
            {
                if (selectedRecroot.biochips[i] > 0)
                {
                    biochipPlace[i].Init(selectedRecroot.biochips[i], false);
                }
            }
        }
        /// <summary>
        /// Three or more entries in the member's biochip array count as all slots taken. In that
        /// case an information dialog with no action appears instead of the install confirmation.
        /// </summary>
        public void SetTry()
        {
            if (selectedRecroot.biochips.Length < 3)
                WindowController.ConfirmCall(SetBiochips, DBParser.lang == "ru"
                    ? $"Вы уверены что хотите установить {selectedBiochip.container.info.name}?"
                    : $"Are you sure you want to install {selectedBiochip.container.info.name}?");
            else
                WindowController.ConfirmCall(null, DBParser.lang == "ru"
                    ? $"Все места для биочипов заняты, удалите хотя бы один для установки данного биочипа"
                    : $"All the slots for biochips are occupied, delete at least one of them to proceed");
        }
        
        public void SetBiochips()
        {
            StartCoroutine(TrySetBiochip());
        }

        /// <summary>
        /// Posts the install and waits for UpdateInventory. It then rebuilds the crew so the
        /// member's biochip array changes, and one frame later rebuilds the biochip window from the
        /// new data.
        /// </summary>
        private IEnumerator TrySetBiochip()
        {
            Dictionary<string, string> request = new Dictionary<string, string>();
            request.Add("token", Tokenizer.GetMd5Hash());
            request.Add("rookie", selectedRecroot.id.ToString());
            request.Add("biochip", selectedBiochip.container.id.ToString());

            string json = JsonParcer.JsonParcer.ToJson(request);

            yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_SET_BIOCHIP, json));
            yield return StartCoroutine(UpdateInventory());
            RefreshCrew();
            yield return null;
            RefreshBiochips();
        }

        /// <summary>
        /// Stores the biochip first, so TryRemoveBiochip sends its id after confirmation.
        /// </summary>
        public void RemoveTry(Station.Biochip biochip)
        {
            selectedBiochip = biochip;
            WindowController.ConfirmCall(RemoveBiochips, DBParser.lang == "ru"
                ? $"Вы уверены что хотите удалить {selectedBiochip.container.info.name}?\r\n Биочип будет уничтожен, а член экипажа с вероятностью 5% получит травму"
                : $"Are you sure you want to delete {selectedBiochip.container.info.name}?\r\n Biochip will be destroyed and the member of the crew will be injured with a probability of 5%");
        }
        
        public void RemoveBiochips()
        {
            StartCoroutine(TryRemoveBiochip());
        }

        /// <summary>
        /// Posts the removal, rebuilds the crew, and closes the biochip window one frame later. The
        /// inventory is not re-requested here.
        /// </summary>
        private IEnumerator TryRemoveBiochip()
        {
            Dictionary<string, string> request = new Dictionary<string, string>();
            request.Add("token", Tokenizer.GetMd5Hash());
            request.Add("rookie", selectedRecroot.id.ToString());
            request.Add("biochip", selectedBiochip.container.id.ToString());

            string json = JsonParcer.JsonParcer.ToJson(request);

            yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_DELETE_BIOCHIP, json));
            RefreshCrew();
            yield return null;
            biochipWindow.SetActive(false);
        }

        public void ShowDeadCrews()
        {
            StartCoroutine(ShowDeadCor());
        }

        /// <summary>
        /// Posts only the token to the module check endpoint. TrySetBiochip waits on this before
        /// rebuilding the biochip window.
        /// </summary>
        public IEnumerator UpdateInventory()
        {
            Dictionary<string, string> request = new Dictionary<string, string>();
            request.Add("token", Tokenizer.GetMd5Hash());

            string json = JsonParcer.JsonParcer.ToJson(request);

            yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_CHECK_MODULES, json));
        }
        
        /// <summary>
        /// Fetches the dead crew list and resets every Dead_crew view, one per frame. It then opens
        /// the window and initializes view i from entry i, also one per frame. dead_crews must hold
        /// at least as many views as there are entries.
        /// </summary>
        private IEnumerator ShowDeadCor()
        {
            Dictionary<string, string> request = new Dictionary<string, string>();
            request.Add("token", Tokenizer.GetMd5Hash());

            string json = JsonParcer.JsonParcer.ToJson(request);

            yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_GET_DEAD_CREW, json));

            foreach (Dead_crew item in dead_crews)
            {
                item.ResetDeadCrew();
                yield return null;
            }
            
            deadCrewWindow.SetActive(true);

            for (int i = 0; i < ResponseRequestClass.deadCrew.Count; i++)
            {
                JSONArray answer = ResponseRequestClass.deadCrew.AsArray;
                // The cost is the entry's last child taken as JSON text through ToString, so a
                // string value keeps its quotes.
                string cost = ResponseRequestClass.deadCrew[i][ResponseRequestClass.deadCrew[i].Count - 1].ToString();

                dead_crews[i].Init(answer[i]["crew"].AsArray, cost, i);
                yield return null;
            }
        }
    }
}
