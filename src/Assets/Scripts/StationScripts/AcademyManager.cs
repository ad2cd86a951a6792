/*
 * Shows the academy's rookie list from the server on a pool of Recroot objects. Each time the
 * object is enabled it loads the list; after confirmation Refresh loads a new one. Load reuses,
 * grows and hides pooled rows to match the reply.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class AcademyManager : MonoBehaviour
{
    public static AcademyManager instance;

    public Recroot recrootPrefab;
    public Transform recrootList;
    public List<Recroot> recroots = new List<Recroot>();

    private void Awake()
    {
        instance = this;
    }

    private void OnEnable()
    {
        StartCoroutine(Load(StationManager.POST_GET_ACADEMY_LIST));
    }

    public void ConfirmRefresh()
    {
        // Refresh runs only if the player confirms the dialog.
        WindowController.ConfirmCall(Refresh, DBParser.lang == "ru" ? "Обновить список новобранцев за 15 артефактов?" : "Refresh the list of rookies for 15 artifacts?");
    }

    private void Refresh()
    {
        StartCoroutine(Load(StationManager.POST_REFRESH_ACADEMY));
    }

    private IEnumerator Load(string url)
    {
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        yield return StartCoroutine(ResponseRequestClass.SendResponce(url, JsonParcer.JsonParcer.ToJson(request)));

        JSONNode rookies = ResponseRequestClass.academy;
        for (int i = 0; i < rookies.Count; i++)
        {
            // Grows the pool one row at a time when the reply is longer than the pool.
            if (i == recroots.Count)
                recroots.Add(Instantiate(recrootPrefab, recrootList, false));
            recroots[i].gameObject.SetActive(true);
            recroots[i].AcademyInit(rookies[i]["name"], rookies[i]["lvl"].AsInt, rookies[i]["id"].AsInt, rookies[i]["class"], rookies[i]["gender"].AsBool, i);
        }
        // For example, 5 pooled rows and 3 rookies re-init rows 0 to 2 and hide rows 3 and 4.
        for (int i = rookies.Count; i < recroots.Count; i++)
            recroots[i].gameObject.SetActive(false);
    }
}
