/*
 * Mail panel that loads messages from the server into a fixed set of Mail slots and counts the
 * unread ones. Open clears the view and starts LoadMail. CheckMail sends the same request but only
 * recounts unread messages. Both post a token to POST_LOAD_MAIL, read the reply from the static
 * ResponseRequestClass.request after SendResponce finishes, and skip any reply containing "error".
 * The unread total is kept as text in unReadCount, which CheckUnreadMessages parses to toggle the
 * indicator. ClearAll posts slot ids to POST_MAIL_DELETE and empties the slots when the call
 * succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MailManager : AutoSingletonBehaviour<MailManager> {

    public List<Mail> mailList;
    public GameObject empty;
    public GameObject letter;
    public GameObject mailPrefab;
    public GameObject mailField;
    public GameObject indicator;
    public Text unReadCount;

    /// <summary>
    /// Hides every slot; LoadMail shows one slot again for each message it receives.
    /// </summary>
    public void Open()
    {       
        StartCoroutine(LoadMail());
        empty.SetActive(true);
        letter.SetActive(false);
        unReadCount.text = "0";
        CheckUnreadMessages();
        foreach (Mail m in mailList)
        {
            m.mailObj.SetActive(false);
        }
    }

    IEnumerator LoadMail()
    {
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        string json = JsonParcer.JsonParcer.ToJson(request);
        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_LOAD_MAIL, json));
        if(!ResponseRequestClass.request.Contains("error"))
        {
            int unReadMessages = 0;
            SimpleJSON.JSONNode response = SimpleJSON.JSON.Parse(ResponseRequestClass.request);

            // Messages beyond mailList.Count get no slot but are still counted: 5 slots and 7
            // messages with the last 2 unread gives an unread count of 2.
            if(response["messages"].Count > 0)
            {
                for (int i = 0; i < response["messages"].Count; i++)
                {
                    if (i < mailList.Count)
                    {
                        mailList[i].mailObj.SetActive(true);
                        // The content is chosen by the key in DBParser.lang.
                        mailList[i].Init(response["messages"][i]["id"].AsInt,response["messages"][i]["date"], response["messages"][i]["content"][DBParser.lang], response["messages"][i]["importance"].AsInt, response["messages"][i]["is_read"].AsBool);
                    }
                    if (!response["messages"][i]["is_read"].AsBool)
                    {
                        unReadMessages++;
                        unReadCount.text = unReadMessages.ToString();
                    }
                }
            }
            CheckUnreadMessages();
        }
    }

    public IEnumerator CheckMail()
    {
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        string json = JsonParcer.JsonParcer.ToJson(request);
        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_LOAD_MAIL, json));
        if (!ResponseRequestClass.request.Contains("error"))
        {
            int unReadMessages = 0;
            unReadCount.text = "0";

            SimpleJSON.JSONNode response;
            // A parse failure is logged, not thrown. When the fallback node prints as empty, the
            // coroutine ends with unReadCount at "0" and the indicator left unchanged.
            try
            {
                response = SimpleJSON.JSON.Parse(ResponseRequestClass.request);
            }
            catch
            {
                response = string.Empty;
                Debug.Log("Error parce mail");
            }
            if (string.IsNullOrEmpty(response.ToString()))
            {
                yield break;
            }

            if (response["messages"].Count > 0)
            {
                for (int i = 0; i < response["messages"].Count; i++)
                {
                    if (!response["messages"][i]["is_read"].AsBool)
                    {
                        unReadMessages++;
                        unReadCount.text = unReadMessages.ToString();
                    }
                    // Counts one message per frame.
                    yield return null;
                }
            }
            CheckUnreadMessages();
        }
    }

    /// <summary>
    /// int.Parse needs unReadCount to hold a number; this class writes only integers or "0" there.
    /// </summary>
    void CheckUnreadMessages()
    {
        if(int.Parse(unReadCount.text) > 0)
        {
            indicator.SetActive(true);
        }
        else
        {
            indicator.SetActive(false);
        }
    }

    /// <summary>
    /// Does not change the unread count, so the indicator still reflects the last load.
    /// </summary>
    public void OpenMessage(string message)
    {
        empty.SetActive(false);
        letter.SetActive(true);
        letter.GetComponentInChildren<Text>().text = message;
        CheckUnreadMessages();
    }

    /// <summary>
    /// Sends a request only if at least one slot is visible.
    /// </summary>
    public void ClearAllMessages()
    {
        if(mailList.FindAll(m => m.mailObj.activeInHierarchy).Count > 0)
        {
            StartCoroutine(ClearAll());
        }
    }

    IEnumerator ClearAll()
    {
        MailManagerRequest request;
        request.token = Tokenizer.GetMd5Hash();
        // The array is sized to every slot, hidden ones included; slots with id 0 leave a 0 entry.
        int[] messageIds = new int[mailList.Count];
        for(int i = 0; i < mailList.Count; i++)
        {
            if (mailList[i].id != 0)
            {
                messageIds[i] = mailList[i].id;
            }
        }
        request.messages_id = messageIds;
        // JsonUtility writes the struct's public fields, so the field names become the JSON keys.
        string json = JsonUtility.ToJson(request);
        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_MAIL_DELETE, json));
        // On success, every slot is emptied.
        if(!ResponseRequestClass.request.Contains("error"))
        {
            foreach(Mail m in mailList)
            {
                m.NowIsEmpty();
            }
        }
        yield return null;
    }

    [Serializable]
    struct MailManagerRequest
    {
        public string token;
        public int[] messages_id;
    }
}
