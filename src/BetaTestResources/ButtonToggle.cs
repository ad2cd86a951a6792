/*
 * Toggles a target object's active state, and nudges a RectTransform downward.
 */
using UnityEngine;

public class ButtonToggle : MonoBehaviour
{
    public void SetActive(GameObject obj)
    {
        obj.SetActive(!obj.activeInHierarchy);
    }

    public void ResetPosition(RectTransform transform)
    {
        // Each call lowers the anchored y by one unit and keeps x, so repeated calls keep moving
        // it down.
        transform.anchoredPosition = new Vector3(transform.anchoredPosition.x, transform.anchoredPosition.y - 1);
    }
}
