using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using stationGrid;
using UnityEngine;
using Xunit;

/// <summary>Runs the game through the host, as a player does, from a fresh save folder.</summary>
public static class Player
{
    // The game reads its addresses and its data paths once per process: every test uses this port and this save folder.
    public static readonly int Port = FreePort();
    public static readonly string Save = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>Starts the game from an emptied save folder (prepared by <paramref name="prepare"/>), runs the test, then stops it.</summary>
    public static void Play(Action<string> prepare, Action run)
    {
        if (Directory.Exists(Save)) Directory.Delete(Save, true);
        Directory.CreateDirectory(Path.Combine(Save, "DataBase"));
        prepare?.Invoke(Save);
        try
        {
            Game.Start(Port, Save);
            // the game's statics as a new process has them (tests share one process)
            StationManager.isEntered = false;
            StationManager.mmClient = null;
            StationManager.objects.Clear();
            ResponseRequestClass.ClearAll();
            Tokenizer.ClearToken();
            GridBuilder.ClearBuildings();
            ContainerGenerator.buildings.Clear();
            run();
        }
        finally
        {
            Game.Stop();
        }
    }

    /// <summary>Confirms the agreement and waits for the registration window.</summary>
    public static void Agree()
    {
        Shell.Run("set agreementScroll 0");
        Shell.Run("click OK");
        Assert.True(Shell.Until("regConfButton", 60));
    }
}
