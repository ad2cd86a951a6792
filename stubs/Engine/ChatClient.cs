// Stand-in for the game maker's chat client library (COSHChatClient / ZENRIVIAChatClient): plain TCP, one text line per message.
using System.Net;
using System.Net.Sockets;
using System.Text;

public class ChatClient
{
    readonly string token;
    TcpClient tcp;

    public ChatClient(string token)
    {
        this.token = token;
    }

    public void Connect(IPAddress address, int port)
    {
        tcp = new TcpClient(address.AddressFamily);
        tcp.Connect(address, port);
        byte[] line = Encoding.UTF8.GetBytes("hello " + token + "\n");
        tcp.GetStream().Write(line, 0, line.Length);
    }

    public void Disconnect()
    {
        if (tcp != null)
            tcp.Close();
        tcp = null;
    }
}
