// Scene 1, the station, as the Unity scene would hold it: the canvas with the main managers, the loading and registration
// windows, the resources panel, the common windows and the settings; each area has its builder, called from Station().
using System.Linq;
using stationGrid;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// This is set afresh each time scene 1 is built. The area builders read Manager for its
    /// buttons, so Loading must assign it before they run.
    /// </summary>
    public static GameObject StationCanvas;
    public static StationManager Manager;

    /// <summary>
    /// The order of calls matters. Windows makes the ConfirmWindow and Loading makes the Manager
    /// before any builder that looks them up. StationBattle runs before StationSpace, which finds
    /// the BattleSceneChange it made.
    /// </summary>
    static void Station()
    {
        StationCanvas = Make("Canvas");
        StationCanvas.AddComponent<Canvas>();
        StationCanvas.AddComponent<GraphicRaycaster>().enabled = false;
        Transform c = StationCanvas.transform;
        // The sound manager is a root object, outside the canvas.
        Make<SoundManager>("SoundManager");
        Make<FileVersion>("FileVersion", c);
        Make<ZalteNix.SpaceStationMVC.UIManager>("UIManager", c);
        Fill(Make<ContainerGenerator>("ContainerGenerator", c));
        Fill(Make<CyberneticManager>("CyberneticManager", c));
        Windows(c);
        Loading(c);
        // ChatManager sits on the canvas object itself, because StationExtras fetches it with the
        // canvas's GetComponent. It must exist before StationExtras runs.
        Fill(StationCanvas.AddComponent<ChatManager>());
        Settings(c);
        StationBuildings(c);
        StationShips(c);
        StationBattle(c);
        StationSpace(c);
        StationTutorial(c);
        StationMeta(c);
        StationExtras(c);
    }

    // each area's objects, written in its own file (host/Station<Area>.cs)
    static partial void StationBuildings(Transform c);
    static partial void StationShips(Transform c);
    static partial void StationSpace(Transform c);
    static partial void StationBattle(Transform c);
    static partial void StationTutorial(Transform c);
    static partial void StationMeta(Transform c);
    static partial void StationExtras(Transform c);

    /// <summary>StationManager with the loading window, the registration window and the resources panel.</summary>
    static void Loading(Transform c)
    {
        // Manager is assigned here; Settings and the later area builders wire its buttons.
        var sm = Manager = StationCanvas.AddComponent<StationManager>();
        var dl = (sm.downloadWindow = Make("downloadWindow", c)).transform;
        sm.tipField = Make<Text>("tipField", dl);
        sm.progressBar = Make<Image>("progressBar", dl);
        sm.versionTextField = Make<Text>("version", dl);
        Set(sm, "number", Make<Text>("number", dl));
        var reg = Make("regWindow", c);
        var name = Make<InputField>("nameField", reg.transform);
        Set(sm, "regWindow", reg);
        // The input field's text is its first child, the Text that Add made for it.
        Set(sm, "regName", name.transform.GetChild(0).GetComponent<Text>());
        // Listeners run in the order they were added: SetName first, then the window hides.
        sm.regConfButton = NewButton("regConfButton", reg.transform, "OK", sm.SetName);
        Wire(sm.regConfButton, () => reg.SetActive(false));
        // The button starts disabled. Each edit of the name field runs ValidateName, then
        // CheckName.
        sm.regConfButton.interactable = false;
        Shell.OnChange[name] = () => { sm.ValidateName(name); sm.CheckName(); };
        // The button is made here with no listener; Settings wires it to open the settings window.
        sm.settingsButton = NewButton("settingsButton", c, "Settings");
        var res = Make("resources", c).transform;
        // The index order is 0 credits, 1 energy, 2 technology, 3 artifacts and 4 engineers.
        Set(sm, "tResourcesAmount", new[] { "credits", "energy", "technology", "artifacts", "engineers" }.Select(n => Make<Text>(n, res)).ToArray());
        Set(sm, "smallShipPrefab", EngineLoop.MakePrefab(Make<SmallShipsMoving>("smallShip")));
        sm.protect = Fill(Make<ShieldTimer>("protect", c));
        // Fill runs after the explicit sets, so those are kept and only the manager's still-unset
        // serialized fields get fresh objects.
        Fill(sm);
        sm.protect.gameObject.SetActive(false);
        reg.SetActive(false);
    }

    /// <summary>The confirm, choice, warning and waiting windows.</summary>
    static void Windows(Transform c)
    {
        // Fill gives the controller its confirmWindow object, which the confirm window uses below.
        var w = Fill(Make<WindowController>("Windows", c));
        // StationExtras finds this ConfirmWindow through GetComponentInChildren and adds the
        // darker and the listeners that close it.
        var confirm = w.gameObject.AddComponent<ConfirmWindow>();
        confirm.window = w.confirmWindow;
        confirm.text = Make<Text>("text", w.confirmWindow.transform);
        // Yes and No get no listener here; StationExtras adds persistent ones that hide the
        // window.
        confirm.confirmButton = NewButton("confirmButton", w.confirmWindow.transform, "Yes");
        confirm.rejectButton = NewButton("rejectButton", w.confirmWindow.transform, "No");
        w.waitWindow = Fill(Make<LoadWindow>("waitWindow", w.transform));
        w.waitWindow.gameObject.AddComponent<Image>().enabled = false;
        w.warning = Fill(Make<WarningWindow>("warning", w.transform));
        NewButton("closeWarning", w.warning.transform, "OK", () => w.warning.gameObject.SetActive(false));
        w.confirmWindow.SetActive(false);
        w.warning.gameObject.SetActive(false);
    }

    /// <summary>The settings window: sound and music, language, bind account, log in and out, password recovery.</summary>
    static void Settings(Transform c)
    {
        var s = Make<SettingsWindow>("settingsWindow", c);
        // Fill makes the bind fields as children of the settings window. Under then moves them
        // into bindWindow, so they show and hide with it.
        Fill(s);
        var t = s.transform;
        Under(s.bindWindow.transform, s.bindEmail, s.bindPassword, s.confirmBindPassword, s.emailError, s.passwordError);
        NewButton("bind", s.bindWindow.transform, "Bind", s.CheckBindData);
        Label(Wire(s.openBind, () => s.bindWindow.SetActive(true)), "Bind account");
        // Recovery starts disabled, and edits of recoverMail run PreRecoverCheck.
        Label(Wire(s.sendRecoverMail, s.RecoverPassword), "Recover password").interactable = false;
        NewButton("ru", t, "Русский", () => s.SetLang("ru"));
        NewButton("en", t, "English", () => s.SetLang("en"));
        NewButton("login", t, "Log in", s.EnterAnotherAccount);
        NewButton("logout", t, "Log out", s.TryExit);
        NewButton("close", t, "Close", () => s.gameObject.SetActive(false));
        Shell.OnChange[s.recoverMail] = s.PreRecoverCheck;
        // Loading made this button without a listener, so Loading must run before Settings.
        Wire(Manager.settingsButton, () => s.gameObject.SetActive(true));
        // These are hidden last, after all wiring; the settings window opens through the Manager's
        // button.
        s.emailError.gameObject.SetActive(false);
        s.passwordError.gameObject.SetActive(false);
        s.bindWindow.SetActive(false);
        s.gameObject.SetActive(false);
    }
}
