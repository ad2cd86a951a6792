/*
 * A window that shows one tab at a time from its list and keeps GridStateInfo's lock state in step
 * with what is shown. Switching tabs hides every tab, shows the chosen one and sets activeTab,
 * which GetScreenState reads. Closing returns the window to startTab and sets the lock state from
 * the caller's argument.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class Window : MonoBehaviour
{

    public List<Tab> tabs;
    public Tab startTab;
    public bool isLockScreen;
    private Tab activeTab;

    public void OnEnable()
    {
        // Each time the window is enabled, the grid lock is set from isLockScreen.
        GridStateInfo.LockState(isLockScreen);
    }

    /// <summary>
    /// With no active tab this falls back to isLockScreen. Otherwise every tab type except Hangar
    /// counts as locked.
    /// </summary>
    public bool GetScreenState()
    {
        if (activeTab == null)
            return isLockScreen;
        
        return (activeTab.type != Tab.TabType.Hangar);
    }

    public void ChangeTab(Tab tab)
    {
        activeTab = tab;
        // CloseAllTabs deactivates every listed tab, including this one, so it has to run before
        // the tab is shown.
        CloseAllTabs();
        tab.ChangeOpenButtonActive(false);
        tab.gameObject.SetActive(true);

        // The grid is locked for every window type except Hangare.
        if(tab.w_type != stationGrid.GridBuilder.WindowType.Hangare)
        {
            GridStateInfo.LockState(true);
        } else
        {
            GridStateInfo.LockState(false);
        }
    }

    public void ChangeTabWithSubTab(Tab tab)
    {
        activeTab = tab;
        CloseAllTabs();
        tab.ChangeOpenButtonActive(false);
        tab.gameObject.SetActive(true);

        // Takes the first unlocked sub-tab and opens it by type, so Tab.OpenSubTab clicks the
        // first button of that type. The tab still opens if all its sub-tabs are locked.
        SubTabButton unlockedButton = tab.subTabButtons.Find((o) => {
            return !o.GetComponent<MultiToggle>().isLocked;
        });
        if (unlockedButton)
        {
            tab.OpenSubTab(unlockedButton.type);
        }

        if (tab.w_type != stationGrid.GridBuilder.WindowType.Hangare)
        {
            GridStateInfo.LockState(true);
        }
        else
        {
            GridStateInfo.LockState(false);
        }
    }

    public void SetStartTab(Tab tab)
    {
        startTab = tab;
    }

    private void CloseAllTabs(bool openStartTab = false)
    {
        if (tabs.Count > 0)
        {
            foreach (Tab tab in tabs)
            {
                tab.CloseTab();
            }
        }

        // The flag is only set on close, so the window reopens on startTab, with activeTab
        // pointing to it.
        if (openStartTab && startTab != null)
        {
            startTab.gameObject.SetActive(true);
            startTab.ChangeOpenButtonActive(false);
            activeTab = startTab;
        }
    }

    public void CloseWindow(bool lockedScreen = false)
    {
        CloseAllTabs(openStartTab: true);

        gameObject.SetActive(false);

        GridStateInfo.LockState(lockedScreen);
    }

    public void CloseWindowWithAnimation(bool lockedScreen = false)
    {
        CloseAllTabs(openStartTab: true);

        // Windows with a BuildModuleWindow are hidden at once; others are handed to
        // WindowAnimation. The lock state is set immediately either way, without waiting for the
        // animation.
        if (gameObject.GetComponent<BuildModuleWindow>() == null)
        {
            WindowAnimation.instance.CloseWindow(gameObject);
        } else
        {
            gameObject.SetActive(false);
        }

        GridStateInfo.LockState(lockedScreen);
    }
}
