/*
 * Handles in-app currency purchases. Each shop button carries a DonateItemCurrency with its id,
 * label and prices, and SetItem records the chosen one. When Unity IAP reports a successful
 * purchase, BuyArt sends the transaction id and the chosen item's priceValue to the server. It
 * then either refreshes the station or offers to retry the same product.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class DonateItemCurrency : MonoBehaviour
{
    public int id;
    public GameObject item;
    public Text title;
    public Image icon;
    public Text price;
    public string desc;

    public float priceSteamValue;
    public int priceValue;
}

public class DonateShopManager : MonoBehaviour
{
    public static readonly string POST_BUY_ARTIFACTS = StationManager.URL + "/api/donation";
    public static readonly string POST_BUY_ARTIFACTS_STEAM = StationManager.URL + "/api/steam/buy";
    DonateItemCurrency item;
    Product prod;

    public List<GameObject> donateButtons;
    public List<Sprite> icons;

    public Transform content;

    void Awake()
    {
        // Placeholder until SetItem runs; a purchase that completes before that sends its default
        // priceValue of 0.
        item = new DonateItemCurrency();
        if(donateButtons == null)
        {
            donateButtons = new List<GameObject>();
            // When no list is assigned, every child of content is taken as a button.
            for(int i = 0; i < content.childCount; i++)
            {
                donateButtons.Add(content.GetChild(i).gameObject);
            }
        }
    }

    void Start()
    {
        Debug.Log("Not PC");
        foreach(var button in donateButtons)
        {
            // The title text is localization entry 495 plus the item id, so id 2 reads entry 497.
            button.GetComponent<DonateItemCurrency>().title.text = DontDestroy.GetLoc(495 + button.GetComponent<DonateItemCurrency>().id);
        }
    }

    public void OnPurchasingSuccess(Product product)
    {
        Debug.Log(product.receipt);
        Debug.Log(product.transactionID);
        StartCoroutine(BuyArt(product)); 
        
    }

    /// <summary>
    /// A failed purchase is only logged; nothing is sent to the server.
    /// </summary>
    public void OnPurchasingFailed(Product product, PurchaseFailureReason reason)
    {
        Debug.Log(product.receipt);
        Debug.Log(product.transactionID);
    }

    IEnumerator BuyArt(Product product)
    {
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        request.Add("transaction_token", product.transactionID.ToString());
        request.Add("value", item.priceValue.ToString());
        var json = JsonParcer.JsonParcer.ToJson(request);
        Debug.Log(json);
        yield return StartCoroutine(ResponseRequestClass.SendResponce(POST_BUY_ARTIFACTS, json));
        Debug.Log(ResponseRequestClass.request);

        // Any response containing "error" counts as a failure. The product is kept in prod so that
        // RepeatBuy, called from the retry dialog, resends the same transaction.
        if (!ResponseRequestClass.request.Contains("error"))
        {
            WindowController.ShowWarning((DBParser.lang == "ru") ? "Покупка прошла успешно!" : "Purchase was successful!");
            StationManager.Current.CheckStation();
        }
        else
        {
            prod = product;
            WindowController.ConfirmCall(RepeatBuy, (DBParser.lang == "ru") ? "Упс, что то пошло не так, хотите повторить попытку?" : "Oops! Something went wrong. Do you want to retry?");
            yield break;
        }
        yield return null;
    }

    public void SetItem(DonateItemCurrency item)
    {
        this.item = item;
    }

    void RepeatBuy()
    {
        StartCoroutine(BuyArt(prod));
    }
}
