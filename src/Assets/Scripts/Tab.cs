/*
 * A tab panel inside a window, tied to the button that opens it and to a list of sub-tab buttons.
 * Closing hides the panel and makes its open button clickable again with the closed text colour.
 * Sub-tabs are opened by invoking a button's onClick, so the button's own handlers do the
 * switching.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class Tab : MonoBehaviour
{
    public int tabIndex;
    public Button openTabButton;
    public List<SubTabButton> subTabButtons = new List<SubTabButton>();
    public Button openSubTabButton;
    public stationGrid.GridBuilder.WindowType w_type;

    public Color32 activeTabTextColor = new Color32(45, 45, 45, 255);
    public Color32 closedTabTextColor = new Color32(255, 255, 255, 255);

    public TabType type;
    public enum TabType
    {
        None,
        Hangar,
        Crew,
        Modules,
        Medicine
    }

    public void OpenSubTab(SubTabButton.SubType sType)
    {
        // A sub-tab with this type must be in subTabButtons, because Find returns null when none
        // matches.
        SubTabButton btn = subTabButtons.Find((sbt => sbt.type == sType));
        btn.GetComponent<Button>().onClick.Invoke();
    }

    public void CloseTab()
    {
        openTabButton.interactable = true;
        openTabButton.GetComponentInChildren<Text>().color = closedTabTextColor;
        gameObject.SetActive(false);
    }

    public void ChangeOpenButtonActive(bool active)
    {
        openTabButton.interactable = active;
        // The colours run opposite to the flag: passing false marks the tab as open, so its
        // non-clickable button shows activeTabTextColor.
        openTabButton.GetComponentInChildren<Text>().color = (!active) ? activeTabTextColor : closedTabTextColor;
    }

    public void OpenSubTab(Button button)
    {
        // Each button needs a MultiToggle. A locked button falls back to the first unlocked
        // sub-tab in list order. If every sub-tab is locked, nothing opens.
        if (!button.GetComponent<MultiToggle>().isLocked)
            button.onClick.Invoke();
        else {
            SubTabButton unlockedButton = subTabButtons.Find((btn) => {
                return (btn.GetComponent<MultiToggle>().isLocked == false);
            });

            if (unlockedButton != null)
            {
                unlockedButton.GetComponent<Button>().onClick.Invoke();
            }
        }
    }
}
