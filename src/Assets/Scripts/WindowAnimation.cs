/*
 * Scales a window from half to full size when opening and from full to half when closing, over
 * `frames` frames, and on open can call GridStateInfo.LockState(true). The instance set in Awake
 * is the static access point.
 */
using System.Collections;
using UnityEngine;

public class WindowAnimation : MonoBehaviour
{
    public static WindowAnimation instance;
    public int frames = 10;

    private void Awake()
    {
        instance = this;
    }

    public void OpenWindow(GameObject window, bool lockScreen = false)
    {
        window.SetActive(true);
        if (lockScreen)
            GridStateInfo.LockState(true);
        StartCoroutine(Scale(window, 0.5f, 1f, false));
    }

    public void CloseWindow(GameObject window)
    {
        StartCoroutine(Scale(window, 1f, 0.5f, true));
    }

    private IEnumerator Scale(GameObject window, float from, float to, bool close)
    {
        for (int i = 0; i < frames; i++)
        {
            window.transform.localScale = Vector3.Lerp(Vector3.one * from, Vector3.one * to, (float)i / frames);
            yield return null;
        }
        // With 10 frames the loop's last lerp is at 9/10, so this snaps to full size. A closed
        // window is also left at full size while hidden.
        window.transform.localScale = Vector3.one;
        if (close)
            window.SetActive(false);
    }
}
