// The host's start: the servers' stand-in, the settings that point the game at it, the scenes, the frames.
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Game
{
    public static StandIn.Server Server;
    public static bool Quit => EngineLoop.QuitRequested;

    /// <summary>Starts the stand-in (unless one runs already), sets the addresses and the save folder, loads scene 0.</summary>
    public static void Start(int port, string saveFolder, bool startServer = true)
    {
        if (startServer)
        {
            Server = new StandIn.Server { Log = TextWriter.Null };
            Server.Start(port);
        }
        string local = "http://127.0.0.1:" + port;
        Environment.SetEnvironmentVariable("GAME_API_URL", local);
        Environment.SetEnvironmentVariable("GAME_ORBIT_URL", local);
        Environment.SetEnvironmentVariable("GAME_FAST_BUILD_URL", local + "/api/build_boost");
        Environment.SetEnvironmentVariable("GAME_CHAT_HOST", "127.0.0.1");
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_PATH", saveFolder);
        Directory.CreateDirectory(saveFolder);
        Resources.folder = Path.Combine(AppContext.BaseDirectory, "Resources");
        EngineLoop.Reset();
        Scenes.Register();
        SceneManager.LoadSceneAsync(0);
        Frames(0.2f);
    }

    public static void Stop()
    {
        EngineLoop.Reset();
        Server?.Stop();
        Server = null;
    }

    /// <summary>Runs frames of 50 ms of game time for the given seconds, letting real time pass for the network.</summary>
    public static void Frames(float seconds)
    {
        for (float t = 0; t < seconds && !Quit; t += 0.05f)
        {
            // game time runs ahead of the clock: a frame waits for the stand-in's answers, so they come in game time
            for (int ms = 0; EngineLoop.NetworkBusy && ms < 5000; ms++) Thread.Sleep(1);
            EngineLoop.Frame(0.05f);
            Thread.Sleep(2);
        }
    }
}
