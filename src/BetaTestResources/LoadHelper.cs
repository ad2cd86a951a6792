using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoadHelper : MonoBehaviour
{
    public GameObject UI;
    private void Awake()
    {
        // Forces the UI object active on load, whatever its saved scene state.
        UI.SetActive(true);
    }

    IEnumerator Starting()
    {
        yield return new WaitForSeconds(1f);
    }
}
