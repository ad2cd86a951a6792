/*
 * Shows a warning by writing the message into its Text and activating its GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class WarningWindow : MonoBehaviour
{
    public Text text;

    public void ShowWarning(string message)
    {
        text.text = message;
        gameObject.SetActive(true);
    }
}
