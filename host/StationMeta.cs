// Scene 1's meta parts: the daily bonus, the profile with its achievements and rating, mail, the premium shop, the
// artifact shop (Unity IAP's buttons) and the corporation's storage. Managers whose instance is looked up stay active.
using System;
using System.Collections.Generic;
using System.Linq;
using MedCenter;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void StationMeta(Transform c)
    {
        One<WindowAnimation>("windowAnimation", c);
        One<MedCenterManager>("medCenterManager", c);
        DailyBonus(c);
        Profile(c);
        MailBox(c);
        Shops(c);
        CorporationStorage(c);
        StandIn.ApiMeta.Paid = IAPButton.WasPaid;
    }

    /// <summary>The scene's one object with T, made if no area made it.</summary>
    static void One<T>(string name, Transform c) where T : Component
    {
        if (!EngineLoop.AllObjects.Any(o => o.GetComponent<T>() != null)) Make<T>(name, c);
    }

    /// <summary>A window with its close button, and the station's button that opens it and calls open.</summary>
    static GameObject Panel(string name, Transform c, string label, Action open = null)
    {
        var w = Make(name, c);
        NewButton(name + "Button", c, label, () => { w.SetActive(true); open?.Invoke(); });
        NewButton(name + "Close", w.transform, "Close", () => w.SetActive(false));
        return w;
    }

    /// <summary>The daily bonus: the station's rewards button opens the week's doors; today's door collects.</summary>
    static void DailyBonus(Transform c)
    {
        var d = Make<DailyDonusManager>("dailyBonus", c);
        var w = d.dailyWindow = Make("dailyWindow", c);
        d.slots = Enumerable.Range(1, 7).Select(i =>
        {
            var slot = Make<DailyBonusSlot>("day" + i, w.transform);
            slot.doors = new List<Button> { NewButton("door" + i, slot.transform, "Open") };
            Fill(slot).lightning.enabled = false;
            slot.bonusIcon.gameObject.SetActive(false);
            return slot;
        }).ToList();
        d.bonusImages = Enum.GetNames(typeof(DailyDonusManager.BonusType)).Select(n => new Sprite { name = n }).ToList();
        d.openDailyWindowButton = Label(Wire(Manager.rewardsButton, d.Init), "Daily bonus");
        NewButton("dailyClose", w.transform, "Close", () => w.SetActive(false));
        Fill(d).bonusText.transform.parent = w.transform;
        d.bonusText.gameObject.SetActive(false);
        w.SetActive(false);
    }

    /// <summary>The profile window: statistics, rank and level bars, the achievements and the rating table.</summary>
    static void Profile(Transform c)
    {
        var p = Fill(Make<ProfileAndAchievements>("profileManager", c));
        Window win = null;
        var w = Panel("profile", c, "Profile", () => p.GetStatistic(win));
        win = w.AddComponent<Window>();
        foreach (Transform child in p.transform) child.parent = w.transform;
        NewButton("achievementsTab", w.transform, "Achievements", p.GetAchievements);
        p.corporationText.gameObject.AddComponent<Button>();
        Make<Text>("value", p.rankInd.transform);
        Make<Text>("value", p.levelInd.transform);
        var a = Fill(Make<AchieveItem>("achieve"));
        a.completed.AddComponent<Text>().text = "Completed";
        p.achieve = EngineLoop.MakePrefab(a.gameObject);
        var t = Fill(Make<TopPlace>("place"));
        t.placeSprites.AddRange(Enumerable.Range(1, 3).Select(i => new Sprite { name = "place" + i }));
        p.topPlace = EngineLoop.MakePrefab(t.gameObject);
        w.SetActive(false);
    }

    /// <summary>Mail: the unread count on the station, the window with its message rows, the letter and delete.</summary>
    static void MailBox(Transform c)
    {
        var m = Make<MailManager>("mailManager", c);
        var w = Panel("mail", c, "Mail", m.Open);
        m.mailList = Enumerable.Range(1, 5).Select(i =>
        {
            var row = Make<Mail>("message" + i, w.transform);
            var b = NewButton("mail", row.transform, "", row.Open);
            row.mailObj = row.gameObject;
            row.bg = b.GetComponent<Image>();
            row.title = b.GetComponentInChildren<Text>();
            Fill(row).mailObj.SetActive(false);
            return row;
        }).ToList();
        var empty = Make<Text>("empty", w.transform);
        empty.text = "Choose a message";
        m.empty = empty.gameObject;
        m.letter = Make("letter", w.transform);
        Make<Text>("text", m.letter.transform);
        NewButton("deleteMail", w.transform, "Delete all", m.ClearAllMessages);
        Fill(m).unReadCount.text = "0";
        m.indicator.AddComponent<Text>().text = "New mail";
        w.SetActive(false);
    }

    /// <summary>The premium shop (items for artifacts) and the artifact shop (packs bought through Unity IAP).</summary>
    static void Shops(Transform c)
    {
        var w = Panel("premiumShop", c, "Premium shop");
        var load = w.AddComponent<LoadDonate>();
        load.content = Make("content", w.transform).transform;
        var item = Fill(Make<DonateItem>("premiumItem"));
        item.item = item.gameObject;
        NewButton("buy", item.transform, "Buy", item.Confirm);
        load.itemPrefab = EngineLoop.MakePrefab(item);
        w.SetActive(false);

        var a = Panel("artifactShop", c, "Buy artifacts");
        var shop = a.AddComponent<DonateShopManager>();
        shop.content = Make("content", a.transform).transform;
        shop.donateButtons = new[] { (100, "$0.99"), (550, "$4.99") }.Select((pack, i) =>
        {
            var b = NewButton("pack" + (i + 1), shop.content, "");
            var cur = b.gameObject.AddComponent<DonateItemCurrency>();
            cur.id = i + 1;
            cur.priceValue = pack.Item1;
            cur.title = b.GetComponentInChildren<Text>();
            cur.icon = b.GetComponent<Image>();
            cur.price = Make<Text>("price", b.transform);
            cur.price.text = pack.Item2;
            Wire(b, () => shop.SetItem(cur));
            var iap = b.gameObject.AddComponent<IAPButton>();
            iap.onPurchaseComplete = shop.OnPurchasingSuccess;
            iap.onPurchaseFailed = shop.OnPurchasingFailed;
            return b.gameObject;
        }).ToList();
        a.SetActive(false);
    }

    /// <summary>The corporation office's storage window: the storage's and the player's items, one click moves one.</summary>
    static void CorporationStorage(Transform c)
    {
        var corp = Make<CorporationManager>("corporation", c);
        var w = Make("corpWindow", c);
        corp.window = w.AddComponent<Window>();
        Make<Text>("storageTitle", w.transform).text = "Corporation storage";
        corp.corpInventoryList = Make("storage", w.transform).transform;
        Make<Text>("ownTitle", w.transform).text = "Your items";
        corp.inventoryList = Make("own", w.transform).transform;
        NewButton("corpClose", w.transform, "Close", () => w.SetActive(false));
        var slot = Make<InventorySlot>("slot");
        slot.clickButton = NewButton("item", slot.transform, "");
        slot.label = slot.clickButton.GetComponentInChildren<Text>();
        Fill(slot);
        corp.slotPrefab = EngineLoop.MakePrefab(slot);
        w.SetActive(false);
    }
}
