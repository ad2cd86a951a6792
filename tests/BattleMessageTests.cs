/*
 * Checks the client's battle connection against a plain TcpListener that plays the battle server:
 * one message goes from the client to the socket, and one framed message comes back to a
 * registered handler. EngineLoop.Frame advances the client's coroutines, so every wait here pumps
 * frames; without them neither the connect nor the read would run. The engine loop, Globals and
 * the handler registry are static, which is why the assembly turns off parallel test runs.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Assets.Battlefield.Scripts;
using Assets.Battlefield.Scripts.Connection;
using GServer.Containers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BattleMessageTests
{
    [Fact]
    public void MessagesCrossTheBattleConnectionBothWays()
    {
        EngineLoop.Reset();
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        Globals.token = "player-token";
        new GameObject("Client").AddComponent<Client>();
        Message received = null;
        HandlerController.Clear();
        HandlerController.AddHandler(11113, m => received = m);

        Client.Current.StartCoroutine(TcpConnection.StartTcpConnection("127.0.0.1", port));
        using TcpClient server = listener.AcceptTcpClient();
        // Three frames give the connect coroutine time to finish before anything is sent.
        for (int i = 0; i < 3; i++) EngineLoop.Frame(1f);

        // the client's way: a Message with a DataStorage body
        DataStorage body = DataStorage.CreateForWrite();
        body.Push(42);
        TcpConnection.SendMessage(new Message(11111, body.Serialize()));
        Message sent = new Message();
        sent.ReadFromDs(DataStorage.CreateForRead(ReadAvailable(server)));
        Assert.Equal(11111, sent.type);
        Assert.Equal("player-token", sent.token.ToString());
        Assert.Equal(42, DataStorage.CreateForRead(sent.Body).ReadInt32());

        // the server's way: a length-framed buffer, read back by TcpConnection and handed to the handler
        DataStorage turn = DataStorage.CreateForWrite();
        turn.Push(3);
        byte[] frame = new Message(11113, turn.Serialize()) { token = new GServer.Connection.Token("server") }.Serialize();
        var writer = new BinaryWriter(server.GetStream());
        // BinaryWriter writes the length as a 4-byte little-endian int, ahead of the serialized
        // Message.
        writer.Write(frame.Length);
        writer.Write(frame);
        writer.Flush();
        // Up to 50 rounds of a 0.02 s frame and a 10 ms sleep, stopping as soon as the handler has
        // run.
        for (int i = 0; i < 50 && received == null; i++) { EngineLoop.Frame(0.02f); System.Threading.Thread.Sleep(10); }

        Assert.NotNull(received);
        Assert.Equal(3, DataStorage.CreateForRead(received.Body).ReadInt32());
        TcpConnection.EndGame();
        EngineLoop.Frame(0.02f);
        listener.Stop();
    }

    static byte[] ReadAvailable(TcpClient server)
    {
        // Waits up to about a second (100 × 10 ms) for bytes, then reads only what is buffered at
        // that moment; the caller parses it as one Message.
        for (int i = 0; i < 100 && server.Available == 0; i++) System.Threading.Thread.Sleep(10);
        byte[] data = new byte[server.Available];
        server.GetStream().Read(data, 0, data.Length);
        return data;
    }
}
