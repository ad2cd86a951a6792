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

    /// <summary>
    /// Binding port 0 lets the system pick a free loopback port; the listener is stopped so the
    /// game can bind that same port.
    /// </summary>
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
        // Each test starts from an empty save folder. DataBase is created before prepare runs so
        // that prepare can write files into it.
        if (Directory.Exists(Save)) Directory.Delete(Save, true);
        Directory.CreateDirectory(Path.Combine(Save, "DataBase"));
        // This runs before Game.Start so that the game reads, at startup, whatever files prepare
        // wrote. A null prepare is skipped.
        prepare?.Invoke(Save);
        try
        {
            Game.Start(Port, Save);
            // the game's statics as a new process has them (tests share one process)
            StationManager.isEntered = false;
            StationManager.mmClient = null;
            StationManager._tutorial = false;
            Globals.currentPhase = Globals.TutorialPhase.Complete;
            StationManager.objects.Clear();
            ResponseRequestClass.ClearAll();
            Tokenizer.ClearToken();
            GridBuilder.ClearBuildings();
            ContainerGenerator.buildings.Clear();
            run();
        }
        finally
        {
            // The game is stopped even when an assertion fails, so the next Play never finds it
            // running.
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

    /// <summary>Signs a new player in under that name and waits until the station shows that text (if any).</summary>
    public static void Register(string name, string shown = "Bind account to your e-mail")
    {
        Agree();
        Shell.Run("type nameField " + name);
        // The false form waits for the text to go: the disabled OK disappears once the typed name
        // is accepted.
        Assert.True(Shell.Until("OK (disabled)", 60, false));
        Shell.Run("click regConfButton");
        // a new player is offered the tutorial, and skips it
        Assert.True(Shell.Until("Continue the tutorial?", 60));
        Shell.Run("click rejectButton");
        // A null text skips this wait, as FightModes does.
        if (shown != null) Assert.True(Shell.Until(shown, 60));
    }

    /// <summary>Clicks those keys in turn (each must be clickable), runs two seconds and shows the screen.</summary>
    public static string Click(params string[] keys)
    {
        foreach (string key in keys)
            Assert.Equal("ok", Shell.Run("click " + key));
        Game.Frames(2);
        return Shell.Show();
    }

    /// <summary>A new guest, Tester, opens the sector Alpha and its first ship's (Falcon's) fight modes.</summary>
    public static void FightModes()
    {
        StationManager.mmClient = null;
        Register("Tester", null);
        // This waits at most 100 × 0.1 = 10 seconds of game time for the station to be entered.
        for (int i = 0; i < 100 && !StationManager.isEntered; i++) Game.Frames(0.1f);
        Shell.Run("click Alpha belt");
        Assert.True(Shell.Until("Falcon", 10));
        Game.Frames(0.1f);
        Shell.Run("click battleShip");
    }
}
