// Stand-in for the game maker's chat client library (COSHChatClient / ZENRIVIAChatClient): plain TCP, one text line per message.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

public class ChatClient
{
    /// <summary>sender, text, channel, and the room token of a lobby invitation ("" for a plain message)</summary>
    public Action<string, string, string, string> OnMessage;

    readonly string token;
    TcpClient tcp;
    readonly Decoder decoder = Encoding.UTF8.GetDecoder();
    readonly StringBuilder received = new StringBuilder();

    public ChatClient(string token)
    {
        this.token = token;
    }

    public void Connect(IPAddress address, int port)
    {
        tcp = new TcpClient(address.AddressFamily);
        tcp.Connect(address, port);
        Send("hello", token);
    }

    public void Disconnect()
    {
        if (tcp != null)
            tcp.Close();
        tcp = null;
    }

    public void Join(string channel) { Send("join", channel); }
    public void Leave(string channel) { Send("leave", channel); }
    public void Say(string channel, string text, string roomToken = "") { Send("say", channel, text, roomToken); }

    // Reads what the server sent and hands each whole line "msg\t<channel>\t<sender>\t<text>\t<room>" to OnMessage.
    public void Tick()
    {
        var bytes = new byte[4096];
        var chars = new char[4096];
        while (tcp != null && tcp.Available > 0)
        {
            int n = tcp.GetStream().Read(bytes, 0, bytes.Length);
            received.Append(chars, 0, decoder.GetChars(bytes, 0, n, chars, 0));
        }
        string text = received.ToString();
        int end;
        while ((end = text.IndexOf('\n')) >= 0)
        {
            string[] p = text.Substring(0, end).Split('\t');
            text = text.Substring(end + 1);
            if (p[0] == "msg")
                OnMessage?.Invoke(p[2], p[3], p[1], p[4]);
        }
        received.Clear().Append(text);
    }

    void Send(params string[] parts)
    {
        byte[] line = Encoding.UTF8.GetBytes(string.Join("\t", parts) + "\n");
        tcp.GetStream().Write(line, 0, line.Length);
    }
}
