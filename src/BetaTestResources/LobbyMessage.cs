/*
 * Shows one lobby message with a join button. The button passes the stored room token to the given
 * callback, and the message destroys itself after five minutes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LobbyMessage : MonoBehaviour
{
    public Text textField;
    public Button joinButton;

    public void Init(string text, Action<string> action, string room_token)
    {
        textField.text = text;
        joinButton.onClick.RemoveAllListeners();
        joinButton.onClick.AddListener(() => action(room_token));
        gameObject.SetActive(true);
        // Each Init call starts another timer; the earliest one still destroys the object 300
        // seconds after it began.
        StartCoroutine(WaitForDestroy());
    }
    public IEnumerator WaitForDestroy()
    {
        yield return new WaitForSeconds(300f);
        Destroy(this.gameObject);
    }
}
