using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Mail : MonoBehaviour {

    public GameObject mailObj;
    public Image bg;
    public Text title;
    public Text date;
    public Image letterIcon;
    readonly Color32 readColor = new Color32(150, 150, 150, 255);
    public int id;
    bool isRead;
    string message;
    int importance;

    /// <summary>
    /// DateTime.Parse throws on a date it cannot read. The age shown is measured against UTC now.
    /// </summary>
    public void Init(int id, string date, string message, int importance, bool isRead = false)
    {
        this.id = id;
        this.date.text = TimeInterval(DateTime.Parse(date));
        this.message = message;
        this.importance = importance;
        // Importance 1 gets text 471. Any other value, 0 included, gets 472.
        if (importance == 1)
        {
            title.text = DontDestroy.GetLoc(471);
        }
        else
        {
            title.text = DontDestroy.GetLoc(472);
        }
        this.isRead = isRead;
        if (isRead)
        {
            letterIcon.color = readColor;
        }
        else
        {
            letterIcon.color = new Color32(255, 255, 255, 255);
        }
    }
    /// <summary>
    /// An id of 0 marks the slot as free.
    /// </summary>
    public void NowIsEmpty()
    {
        id = 0;
        date.text = null;
        message = null;
        importance = 0;
        title.text = null;
        isRead = false;
        mailObj.SetActive(false);
    }

    /// <summary>
    /// Every slot's highlight is cleared first, so only this one stays marked.
    /// </summary>
    public void Open()
    {
        foreach(var mail in MailManager.Current.mailList)
        {
            mail.bg.color = new Color(255, 255, 255, 255);
        }
        bg.color = new Color(255, 255, 255, 100);
        // Unread mail opens only after the server accepts the read mark. On an error reply it
        // stays unread and unopened.
        if(!isRead)
        {
            StartCoroutine(MarkAsRead());
        }
        else
        {
            MailManager.Current.OpenMessage(message);
        }
    }

    public IEnumerator MarkAsRead()
    {
        MailsRequest request;
        request.token = Tokenizer.GetMd5Hash();
        request.message_ids = new int[] { id };
        string json = JsonUtility.ToJson(request);
        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_MAIL_IS_READ, json));
        if (!ResponseRequestClass.request.Contains("error"))
        {
            isRead = true;
            letterIcon.color = readColor;
            // The shared unread count lives only as text, so it is parsed, lowered by one and
            // written back.
            MailManager.Current.unReadCount.text = (int.Parse(MailManager.Current.unReadCount.text) - 1).ToString();
            MailManager.Current.OpenMessage(message);
        }
    }

    /// <summary>
    /// Only the largest whole unit is shown: 1 day 5 h reads "1 days ago", and 2 h 59 min reads "2
    /// hours ago".
    /// </summary>
    private string TimeInterval(DateTime date)
    {
        TimeSpan difference = DateTime.UtcNow.Subtract(date);
        // The cast truncates toward zero, so anything under one second either way reads "Just
        // now".
        if ((int)difference.TotalSeconds == 0)
        {
            return DBParser.lang == "ru" ? "Только что" : "Just now";
        }
        else if (difference.Days > 0)
        {
            return difference.Days + (DBParser.lang == "ru" ? " дней назад" : " days ago");
        }
        else if (difference.Hours > 0)
        {
            return difference.Hours + (DBParser.lang == "ru" ? " часов назад" : " hours ago");
        }
        else if (difference.Minutes > 0)
        {
            return difference.Minutes + (DBParser.lang == "ru" ? " минут назад" : " minutes ago");
        }
        else
        {
            return difference.Seconds + (DBParser.lang == "ru" ? " секунд назад" : " seconds ago");
        }
    }

    [Serializable]
    struct MailsRequest
    {
        public string token;
        public int[] message_ids;
    }
}
