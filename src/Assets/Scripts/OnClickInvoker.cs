/*
 * Fires the assigned button's onClick listeners on demand.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnClickInvoker : MonoBehaviour {
    public Button button;

    public void Invoke()
    {
        button.onClick.Invoke();
    }
}
