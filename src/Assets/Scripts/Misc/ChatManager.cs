/*
 * Shows chat from a chat client and lobby invitations in the station or battle scene. Awake points
 * the static hooks at Join, Leave and a lobby announcer, so outside code drives the chat through
 * them. Client is looked up on each use, so the battle's client replaces the station's while a
 * battle runs. Update ticks that client every frame. The chat button stays shown while at least
 * one channel is joined.
 */
using System;
using System.Collections.Generic;
using Assets.Battlefield.Scripts.Manager;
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
    public LobbyMessage lobbyMessagePrefab;
    public Transform lobbyMessages;

    private readonly List<string> _channels = new List<string>();

    // the battle's chat client while a battle runs, else the station's
    private static ChatClient Client => BattleManager.Current != null ? BattleManager.Current.client : StationManager.client;

    private void Awake()
    {
        // Hooks stay null until this object wakes, and they are replaced if a later instance
        // wakes.
        onChatConnect = Join;
        onChannelConnect = Join;
        onChannelDisconnect = Leave;
        onCreateLobby = (roomToken, vsStation) =>
        {
            string text = (vsStation ? "Station battle lobby: " : "Battle lobby: ") + roomToken;
            // The room token is sent with the text, so receivers get a lobby invitation; the
            // sender's own line is added locally below.
            Client.Say(corpChatName, text, roomToken);
            MessageGain(ResponseRequestClass.user["name"], text, corpChatName);
        };
    }

    private void Update()
    {
        if (Client != null)
            Client.Tick();
    }

    private void Join(string channel)
    {
        // Set on every join, so the current client routes its messages to Gain.
        Client.OnMessage = Gain;
        Client.Join(channel);
        // A repeated join keeps one entry, so a single Leave removes it.
        if (!_channels.Contains(channel))
            _channels.Add(channel);
        openChatButton.gameObject.SetActive(true);
    }

    private void Leave(string channel)
    {
        Client.Leave(channel);
        _channels.Remove(channel);
        openChatButton.gameObject.SetActive(_channels.Count > 0);
    }

    public void MessageGain(string sender, string text, string channel)
    {
        // Appends one line, for example "[corp] Ann: hi".
        chatText.text += "[" + channel + "] " + sender + ": " + text + "\n";
    }

    // another player's message; a lobby invitation also shows a LobbyMessage whose button joins the lobby
    private void Gain(string sender, string text, string channel, string roomToken)
    {
        MessageGain(sender, text, channel);
        // An empty room token means a plain message with no invitation.
        if (roomToken != "")
            Instantiate(lobbyMessagePrefab, lobbyMessages).Init(sender + ": " + text, JoinLobby, roomToken);
    }

    private static void JoinLobby(string roomToken)
    {
        // The token is stored before the scene change, which reads it from Globals.
        Globals.room_token = roomToken;
        BattleSceneChange.instance.JoinLobby();
    }
}
