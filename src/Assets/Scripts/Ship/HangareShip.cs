/*
 * Tints the hangar assemble button by whether the ship grid can be assembled, and flashes it red
 * on an error.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HangareShip : MonoBehaviour
{
    public Button assembleButton;

    public void SomethingHasChanged()
    {
        // Gray means CheckAssembleButton returned false; the button itself stays clickable.
        assembleButton.image.color = GetComponent<ShipGridCreator>().CheckAssembleButton(false, true) ? Color.white : Color.gray;
    }

    public void ErrorAnim()
    {
        StartCoroutine(Blink());
    }

    private IEnumerator Blink()
    {
        assembleButton.image.color = Color.red;
        yield return new WaitForSeconds(0.5f);
        // After half a second the color is recomputed rather than restored, so it matches the
        // current grid.
        SomethingHasChanged();
    }
}
