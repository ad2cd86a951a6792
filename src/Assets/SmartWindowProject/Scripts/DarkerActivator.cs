/*
 * Shows the darker object while this component is enabled and hides it when disabled.
 */
using UnityEngine;

public class DarkerActivator : MonoBehaviour
{
	public GameObject darker;

	private void OnEnable()
	{
		darker.SetActive(true);
	}

	private void OnDisable()
	{
		darker.SetActive(false);
	}
}
