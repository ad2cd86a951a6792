using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChatManager : MonoBehaviour
{
    public static string corpChatName;
    public static Action<string> onChatConnect;
    public static Action<string> onChannelConnect;
    public static Action<string> onChannelDisconnect;
    public static Action<string, bool> onCreateLobby;

    public Button openChatButton;
    public Text chatText;

    private readonly List<string> _channels = new List<string>();

    private void Awake()
    {
        onChatConnect = Join;
        onChannelConnect = Join;
        onChannelDisconnect = Leave;
        onCreateLobby = (roomToken, vsStation) => MessageGain(ResponseRequestClass.user["name"],
            (vsStation ? "Station battle lobby: " : "Battle lobby: ") + roomToken, corpChatName);
    }

    private void Join(string channel)
    {
        if (!_channels.Contains(channel))
            _channels.Add(channel);
        openChatButton.gameObject.SetActive(true);
    }

    private void Leave(string channel)
    {
        _channels.Remove(channel);
        openChatButton.gameObject.SetActive(_channels.Count > 0);
    }

    public void MessageGain(string sender, string text, string channel)
    {
        chatText.text += "[" + channel + "] " + sender + ": " + text + "\n";
    }
}
