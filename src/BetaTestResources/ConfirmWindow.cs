/*
 * Shows a modal confirm window with a message and wires its two buttons to callbacks. Awake hands
 * WindowController both ActivateWindow overloads, one for a single-action confirm and one for a
 * confirm/reject choice.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmWindow : MonoBehaviour
{
    public Text text;
    public GameObject window;
    public Action action;
    public Button confirmButton;
    public Button rejectButton;

    private void Awake()
    {
        // Each delegate field picks the ActivateWindow overload whose signature matches its
        // delegate type.
        WindowController.confirmCalled = ActivateWindow;
        WindowController.chooseCalled = ActivateWindow;
    }

    private void ActivateWindow(Action act, string text, bool rate)
    {
        window.SetActive(true);
        this.text.text = text;
        
        // Listeners from an earlier opening are cleared first, or an old callback would fire
        // alongside the new one.
        rejectButton.onClick.RemoveAllListeners();
        confirmButton.onClick.RemoveAllListeners();

        // A supplied action is called on confirm but does not hide the window itself; without one,
        // confirm just closes it.
        if (act != null)
            confirmButton.onClick.AddListener(() => act());
        else
            confirmButton.onClick.AddListener(() => window.SetActive(false));
    }

    private void ActivateWindow(Action confirm, Action reject, string text)
    {
        window.SetActive(true);
        this.text.text = text;


        confirmButton.onClick.RemoveAllListeners();
        rejectButton.onClick.RemoveAllListeners();


        confirmButton.onClick.AddListener(() => confirm());
        rejectButton.onClick.AddListener(() => reject());
    }
}
