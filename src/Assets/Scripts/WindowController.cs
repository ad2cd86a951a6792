/*
 * Front for UI windows. Confirmation requests go through the static confirmCalled delegate, which
 * another script must assign. Warnings go to the instance registered in Awake. Windows open
 * directly or through WindowAnimation, optionally switching to a tab and a sub-tab.
 */
using System;
using UnityEngine;

public class WindowController : MonoBehaviour
{
    public static WindowController instance;
    public static Action<Action, string, bool> confirmCalled;
    public static Action<Action, Action, string> chooseCalled;

    public GameObject confirmWindow;
    public LoadWindow waitWindow;
    public WarningWindow warning;

    private void Awake()
    {
        instance = this;
    }

    public static void ConfirmCall(Action action, string text)
    {
        // Invoking an unassigned delegate throws a NullReferenceException; this path always passes
        // false as the third argument.
        confirmCalled(action, text, false);
    }

    public static void ShowWarning(string text)
    {
        instance.warning.ShowWarning(text);
    }

    public void OpenWindow(Window window)
    {
        window.gameObject.SetActive(true);
    }

    public void OpenWindowWithAnimation(Window window)
    {
        WindowAnimation.instance.OpenWindow(window.gameObject);
    }

    public void OpenWithActionAndAnimation(Window window, Action<Sector> action, Sector sector)
    {
        OpenWindowWithAnimation(window);
        action(sector);
    }

    public void OpenWithSubTab(Window window, stationGrid.GridBuilder.WindowType type, SubTabButton.SubType subType)
    {
        OpenWindowWithAnimation(window);
        Tab tab = window.tabs.Find(t => t.w_type == type);
        window.ChangeTab(tab);
        if (subType != SubTabButton.SubType.None)
            tab.OpenSubTab(subType);
    }

    public void ShowNewSchievement(int id)
    {
        Achievement achievement = ProfileAndAchievements.achieves.Find(a => a.id == id);
        // Only the exact language code "ru" picks the Russian title; any other code falls back to
        // English.
        ShowWarning(DBParser.lang == "ru" ? "Новое достижение: " + achievement.loc.ru_title : "New achievement: " + achievement.loc.eng_title);
    }
}
