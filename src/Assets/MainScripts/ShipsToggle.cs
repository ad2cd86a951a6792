/*
 * A slot in a group of ship toggles where at most one is selected: selecting a slot first
 * deselects every toggle in shipToggles, and the battle button can only be pressed while its slot
 * is selected. InitShip fills the slot and ClearShip empties it and resets the selection.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShipsToggle : MonoBehaviour
{
    public GameObject selectedIcon, shipObject;
    public Image shipIcon;
    public Text shipName;
    public Button shipButton, battleButton;

    public List<ShipsToggle> shipToggles;

    private int _id;

    /// <summary>
    /// A slot counts as empty until InitShip fills it.
    /// </summary>
    private bool _isSelected, _isEmpty = true;

    public bool isEmpty { get { return _isEmpty; } }

    public bool GetSelectStatus()
    {
        return _isSelected;
    }

    public int GetShipId()
    {
        return _id;
    }

    public void SelectShip()
    {
        // Deselecting every toggle in the list comes before selecting this one, so at most one
        // slot in the group stays selected.
        for (int i = 0; i < shipToggles.Count; i++)
        {
            shipToggles[i].DeselectShip();
        }
        selectedIcon.SetActive(true);
        battleButton.interactable = true;
        _isSelected = true;
    }

    public void DeselectShip()
    {
        selectedIcon.SetActive(false);
        battleButton.interactable = false;
        _isSelected = false;
    }

    public void InitShip(Sprite icon, string text, int id)
    {
        shipIcon.sprite = icon;
        shipName.text = text;
        _id = id;
        shipObject.SetActive(true);
        shipButton.interactable = true;
        _isEmpty = false;
    }

    public void ClearShip()
    {
        shipObject.SetActive(false);
        selectedIcon.SetActive(false);
        shipButton.interactable = false;
        _isEmpty = true;
        _isSelected = false;
        battleButton.interactable = false;
    }

    public void TapOnShip()
    {
        if (_isSelected)
        {
            DeselectShip();
        }
        else
        {
            SelectShip();
        }
    }
}
