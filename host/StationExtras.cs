// Scene 1's extras: the asteroid near the station and the digger drone, the chat window with its lobby invitations, the
// notifications, the cheat, the parallax background and the camera, the confirm window's darker; scene 0's file and screen logs.
using Assets.Battlefield.Scripts.Fx;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void StationExtras(Transform c)
    {
        var asteroids = Make<AsteroidsManager>("asteroids", c);
        asteroids.asteroidParent = Make("asteroidParent", asteroids.transform).transform;
        asteroids.timer = Make<Text>("asteroidTimer", asteroids.transform);
        var asteroid = Label(Make<Button>("asteroid"), "Asteroid");
        asteroid.gameObject.AddComponent<Asteroid>();
        asteroid.transform.localPosition = new Vector3(120, 40, 0);
        asteroids.asteroidPrefab = EngineLoop.MakePrefab(asteroid.gameObject);
        var digger = asteroids.digger = Make<Digger>("digger", asteroids.transform);
        digger.drone = Make<Image>("drone", digger.transform);
        digger.lineParticles = Make<UVTextureAnimator>("laser", digger.transform);
        digger.explosion = Make<ParticleSystem>("explosion", digger.transform);
        digger.particles = Make("particles", digger.transform);

        // the chat: its button opens and closes the window (ButtonToggle), the window's close button clicks it (OnClickInvoker)
        var chat = c.GetComponent<ChatManager>();
        var window = Make("chatWindow", c);
        chat.chatText.transform.parent = window.transform;
        var toggle = chat.openChatButton.gameObject.AddComponent<ButtonToggle>();
        Wire(Label(chat.openChatButton, "Chat"), () => toggle.SetActive(window));
        var close = NewButton("closeChat", window.transform, "Close");
        var invoker = close.gameObject.AddComponent<OnClickInvoker>();
        invoker.button = chat.openChatButton;
        Wire(close, invoker.Invoke);
        var lobby = Make<LobbyMessage>("lobbyMessage");
        lobby.textField = Make<Text>("text", lobby.transform);
        lobby.joinButton = NewButton("join", lobby.transform, "Join");
        chat.lobbyMessagePrefab = EngineLoop.MakePrefab(lobby);
        window.SetActive(false);
        chat.openChatButton.gameObject.SetActive(false);

        Make<NotificationsManager>("notifications", c);
        NewButton("cheat", c, "Cheat", Manager.Cheat);
        Make<Parallaxer>("background", c).transform.SetAsFirstSibling();
        Make<CameraRotate>("Main Camera").gameObject.AddComponent<Camera>();

        // the confirm window: a darker behind it while open; yes and no close it (the scene's own listeners)
        var confirm = c.GetComponentInChildren<ConfirmWindow>();
        confirm.window.AddComponent<DarkerActivator>().darker = Make("darker", confirm.transform);
        confirm.window.GetComponent<DarkerActivator>().darker.SetActive(false);
        foreach (Button b in new[] { confirm.confirmButton, confirm.rejectButton })
            EngineLoop.AddPersistentListener(b.onClick, () => confirm.window.SetActive(false));
    }

    /// <summary>Scene 0's logs, kept with DontDestroy: the log file and the on-screen log, shown and hidden by its button.</summary>
    static void Diagnostics(Transform keep)
    {
        Make<Logger>("logger", keep);
        var log = Make<Text>("screenLog", keep);
        log.gameObject.AddComponent<ScreenLog>();
        log.enabled = false;
        NewButton("logButton", keep, "Log", () => log.enabled = !log.enabled);
    }
}
