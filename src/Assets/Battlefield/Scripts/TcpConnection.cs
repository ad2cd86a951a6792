/*
 * Keeps one static TCP link, driven by coroutines on Client. StartTcpConnection resolves the host
 * and creates the socket, and CreateTcpThread retries the connection every second. ReceiveMessage
 * then polls each frame for length-prefixed batches, which GetMessages splits into Message objects
 * and dispatches through HandlerController. On a receive error, Disconnect closes everything and
 * asks Client to reconnect unless EndGame has set isOver; SendMessage writes serialized messages
 * straight to the shared stream.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Assets.Battlefield.Scripts.Connection;
using Assets.Battlefield.Scripts.Manager;
using GServer.Connection;
using GServer.Containers;
using UnityEngine;

namespace Assets.Battlefield.Scripts
{
    public static class TcpConnection
    {
        private static string userName;
        private static int port = 8888;
        private static TcpClient client;
        private static NetworkStream stream;

        private static Coroutine thread;
        private static Socket socket;

        private static bool isOver = false;

        private static string host = "127.0.0.1";

        public static IEnumerator StartTcpConnection(string hostName, int newPort)
        {
            try
            {
                // Stops the previous connection coroutine; any exception raised while stopping it
                // is ignored.
                Client.Current.StopCoroutine(thread);
            }
            catch (Exception)
            {
            }

            port = newPort;
            // Keeps only the text after the last slash, so any prefix ending in a slash is dropped
            // before the DNS lookup.
            var correctHostName = hostName.Split('/').Last();
            // Takes the first IPv4 or IPv6 address that DNS returns; the client socket is then
            // created for that address family.
            var hostAddress = Dns.GetHostAddresses(correctHostName).ToList().Find(s => s.AddressFamily == AddressFamily.InterNetwork || s.AddressFamily == AddressFamily.InterNetworkV6);
            host = hostAddress.ToString();
            Debug.Log(host);
            userName = Globals.token;
            client = new TcpClient(hostAddress.AddressFamily);
            client.NoDelay = true;
            client.ReceiveTimeout = 15000;
            client.SendTimeout = 500;
            isOver = false;
            thread = Client.Current.StartCoroutine(CreateTcpThread());
            yield return thread;

        }

        static IEnumerator CreateTcpThread()
        {
            while (!client.Connected)
            {
                try
                {
                    client.Connect(host, port);
                }
                catch (Exception ex)
                {
                    Debug.Log(ex.Message);
                }
                yield return new WaitForSeconds(1f);
            }
            stream = client.GetStream();
            Client.Current.StartCoroutine(ReceiveMessage());
            yield return null;

        }

        public static void SendMessage(Message msg)
        {
            // Every outgoing message gets a token built from the stored userName, overwriting
            // whatever token it had.
            msg.token = new Token(userName);
            Byte[] data = msg.Serialize();
            stream.Write(data, 0, data.Length);
        }

        static IEnumerator ReceiveMessage()
        {
            using (BinaryReader reader = new BinaryReader(stream))
            {
                while (!isOver)
                {
                    try
                    {
                        // Reads only when bytes are waiting, so the coroutine can yield every
                        // frame while the stream is idle.
                        if (client.Available > 0)
                        {
                            // Each batch starts with an Int32 byte count, and the loop below spins
                            // without yielding until that many bytes are available.
                            var bytesToRead = reader.ReadInt32();
                            Console.WriteLine("Message length:" + bytesToRead);

                            while (client.Available < bytesToRead)
                            {
                                Console.WriteLine("stream data size: " + client.Available);
                            }

                            byte[] data = reader.ReadBytes(bytesToRead);
                            GetMessages(data);
                        }
                    }
                    catch (Exception ex)
                    {

                        Debug.Log("Подключение прервано! " + ex);
                        Disconnect();
                        // Ends the coroutine after Disconnect; leaving the using block still
                        // disposes the reader.
                        yield break;

                    }
                    yield return null;
                }
            }

            if (stream != null)
                stream.Close();
            if (client != null)
                client.Close();

        }

        static void GetMessages(byte[] buffer)
        {
            DataStorage dataStorage = DataStorage.CreateForRead(buffer);
            // A batch can hold several messages back to back; each one is read from the shared
            // cursor and dispatched in order.
            while (!dataStorage.Empty)
            {
                Message newMessage = new Message();
                newMessage.ReadFromDs(dataStorage);
                HandlerController.InvokeHandler(newMessage);
            }
        }

        static void Disconnect()
        {
            if (stream != null)
                stream.Close();
            if (client != null)
                client.Close();
            // isOver, set by EndGame, marks a deliberate end, so no reconnect is started.
            if (!isOver)
            {
                BattleManager.Current.CancelAllActionsForReconnect();
                Client.Current.StartCoroutine(Client.Current.Reconnect());
            }

        }

        public static void EndGame()
        {
            isOver = true;

        }
    }
}
