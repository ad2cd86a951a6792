/*
 * Shows the corporation storage window. OpenCorp runs a coroutine that posts the player token,
 * waits for the server reply, rebuilds both slot lists and then opens the window with animation.
 * UpdateInventory reads the take limits and fills the corporate list from its argument and the
 * player's list from the stored inventory text. Fill clears a list and makes one slot for each
 * item of the modules, corps and steel plates arrays, and tells each slot which side it belongs
 * to.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class CorporationManager : MonoBehaviour
{
    public static CorporationManager instance;

    public Window window;
    public InventorySlot slotPrefab;
    public Transform corpInventoryList;
    public Transform inventoryList;

    public int take_count;
    public int max_take_count;

    private void Awake()
    {
        // Lets other code, such as the slots, reach this manager.
        instance = this;
    }

    public void OpenCorp()
    {
        StartCoroutine(Open());
    }

    private IEnumerator Open()
    {
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_GET_CORP_INVENTORY, JsonParcer.JsonParcer.ToJson(request)));
        // Runs only after the request coroutine has finished, so the reply data is already stored.
        UpdateInventory(ResponseRequestClass.corpInventory);
        WindowController.instance.OpenWindowWithAnimation(window);
    }

    // corporate storage from the answer, the player's own from the last inventory
    public void UpdateInventory(JSONNode inventory)
    {
        take_count = inventory["take_count"].AsInt;
        max_take_count = inventory["max_take_count"].AsInt;
        Fill(corpInventoryList, inventory, true);
        Fill(inventoryList, JSON.Parse(ResponseRequestClass.inventory), false);
    }

    private void Fill(Transform list, JSONNode inventory, bool isCorporate)
    {
        // Destroy takes effect at the end of the frame, so the old slots stay children until then.
        foreach (Transform slot in list)
            Destroy(slot.gameObject);
        foreach (DBType type in new[] { DBType.modules, DBType.corps, DBType.steelplates })
        {
            // Corps are stored under the key "corp"; the other two under their enum names.
            JSONNode items = inventory[type == DBType.corps ? "corp" : type.ToString()];
            for (int i = 0; i < items.Count; i++)
                Instantiate(slotPrefab, list, false).Init(items[i]["id"].AsInt, items[i]["current_hp"].AsInt, items[i]["amount"].AsInt, type, this, isCorporate);
        }
    }
}
