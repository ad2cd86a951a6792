/*
 * Fetches the donation offers when the scene starts and makes one DonateItem per entry under
 * content. It keeps every item in a list that getItems returns. Start returns IEnumerator, so
 * Unity runs it as a coroutine that waits for the server reply before building the items.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoadDonate : MonoBehaviour
{
    public static LoadDonate instance;

    public DonateItem itemPrefab;
    public Transform content;

    private List<DonateItem> items = new List<DonateItem>();
    public List<DonateItem> getItems { get { return items; } }

    private void Awake()
    {
        instance = this;
    }

    private IEnumerator Start()
    {
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_GET_DONATE_ITEMS, JsonParcer.JsonParcer.ToJson(request)));
        JSONNode node = JSON.Parse(ResponseRequestClass.request);
        for (int i = 0; i < node.Count; i++)
        {
            DonateItem item = Instantiate(itemPrefab, content, false);
            // The icon comes from Resources at "Donate/" plus the id. Enum.Parse throws if the
            // type string is not a DonateType name.
            item.Init(node[i]["title"], Resources.Load<Sprite>("Donate/" + node[i]["id"].AsInt), node[i]["price"].AsInt,
                (DonateType)Enum.Parse(typeof(DonateType), node[i]["type"]), node[i]["id"].AsInt, node[i]["value"].AsInt, node[i]["effects"]);
            // the second engineer is offered once the first is bought
            item.item.SetActive(!(item.id == 33 && items.Exists(x => x.id == 32)));
            // Added after the visibility check, so Exists sees only earlier entries: item 33 is
            // hidden only when item 32 came before it in the reply.
            items.Add(item);
        }
    }
}
