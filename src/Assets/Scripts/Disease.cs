/*
 * Copies its description string into the linked help window's text field.
 */
using UnityEngine;

public class Disease : MonoBehaviour {

	public string desc;

	public HelpWindow help;

	public void SetText()
	{
		help.text.text = desc;
	}
}
