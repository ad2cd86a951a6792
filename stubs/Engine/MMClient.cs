// Stand-in for the game maker's matchmaking client library (COSHMMClient): plain TCP, one text line per message.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace COSHMMClient
{
    public class MMClient
    {
        public class MatchInfo
        {
            public string Address;
            public string Token;
        }

        public Action<string> OnCreatedLobby;
        public Action<string> OnErrorGain;
        public Action<int> OnJoinLobby;
        public Action<MatchInfo> OnMatchFound;
        public Action<string> OnMatchQueued;

        readonly string token;
        readonly AddressFamily family;
        IPAddress address;
        int port;
        TcpClient tcp;
        NetworkStream stream;
        readonly Decoder decoder = Encoding.UTF8.GetDecoder();
        readonly StringBuilder received = new StringBuilder();

        public MMClient(string token, AddressFamily family)
        {
            this.token = token;
            this.family = family;
        }

        public void Connect(IPAddress address, int port)
        {
            this.address = address;
            this.port = port;
            tcp = new TcpClient(family);
            tcp.Connect(address, port);
            stream = tcp.GetStream();
            Send("hello", token);
        }

        // Opens the session again and asks for the player's running battle (answered as a match).
        public void Reconnect()
        {
            Disconnect();
            Connect(address, port);
            Send("reconnect");
        }

        public void Disconnect()
        {
            if (tcp != null)
                tcp.Close();
            tcp = null;
            stream = null;
        }

        public void CreateDuel(int ship) { Send("duel", ship); }
        public void CreateScramble(int ship) { Send("scramble", ship); }
        public void CreateGroupfight(int[] ships) { Send("groupfight", Join(ships)); }
        public void CreateVsStation(int[] ships) { Send("station", Join(ships)); }
        public void CreateVsPirates(int[] ships) { Send("pirate", Join(ships)); }
        public void CreatePve(int[] ships) { Send("pve", Join(ships)); }
        public void CreateTutorial(int id, int ship = -1) { Send("tutorial", id, ship); }
        public void CreateCorporationVsStation(int[] ships, bool vsStation) { Send("corp", Join(ships), vsStation); }
        public void JoinCorporationVsStation(int[] ships, string roomToken) { Send("join", roomToken, Join(ships)); }
        public void ForceStart(string queueToken, string playerToken) { Send("start", queueToken, playerToken); }
        public void Leave(string queueToken) { Send("leave", queueToken); }

        // Reads what the server sent and calls the handler of each whole line: "<event> <args>".
        public void Tick()
        {
            var bytes = new byte[4096];
            var chars = new char[4096];
            while (stream != null && stream.DataAvailable)
            {
                int n = stream.Read(bytes, 0, bytes.Length);
                received.Append(chars, 0, decoder.GetChars(bytes, 0, n, chars, 0));
            }
            string text = received.ToString();
            int end;
            while ((end = text.IndexOf('\n')) >= 0)
            {
                string[] parts = text.Substring(0, end).TrimEnd('\r').Split(' ');
                text = text.Substring(end + 1);
                switch (parts[0])
                {
                    case "queued": OnMatchQueued?.Invoke(parts[1]); break;
                    case "lobby": OnCreatedLobby?.Invoke(parts[1]); break;
                    case "joined": OnJoinLobby?.Invoke(int.Parse(parts[1])); break;
                    case "match": OnMatchFound?.Invoke(new MatchInfo { Address = parts[1], Token = parts[2] }); break;
                    case "error": OnErrorGain?.Invoke(string.Join(" ", parts, 1, parts.Length - 1)); break;
                }
            }
            received.Clear().Append(text);
        }

        static string Join(int[] ids)
        {
            return string.Join(",", ids);
        }

        // A dropped session (disconnected, or closed by the server) is opened again, as the library keeps one.
        void Send(params object[] parts)
        {
            if (tcp == null || tcp.Client.Poll(0, SelectMode.SelectRead) && tcp.Available == 0)
            {
                Disconnect();
                Connect(address, port);
            }
            byte[] line = Encoding.UTF8.GetBytes(string.Join(" ", parts) + "\n");
            stream.Write(line, 0, line.Length);
        }
    }
}
