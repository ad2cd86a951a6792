/*
 * Sets its Text field to the help text passed in.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelpWindow : MonoBehaviour
{
    public Text text;

    public void SetNewText(string text, Text obj)
    {
        this.text.text = text;
    }

}
