/*
 * Shows a dialog phrase with literal backslash-n pairs turned into real line breaks, and hides and
 * clears it on reset.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogMessage : MonoBehaviour
{
	public Text phraseField;

	public void Init(string phrase)
	{
		gameObject.SetActive(true);
		phraseField.text = phrase.Replace("\\n", "\n");
	}

	public void ResetMessage()
	{
		gameObject.SetActive(false);
		phraseField.text = string.Empty;
	}
}
