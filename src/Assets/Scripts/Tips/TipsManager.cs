/*
 * Shows or hides a tip window. Awake points the static delegate tipCalled at this instance's Show,
 * so other code can toggle the window without a reference, and Show flips whether tipWindow is
 * active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TipsManager : MonoBehaviour 
{
    public delegate void ShowTip();
    public static ShowTip tipCalled;
    public Text tipText;
    public Image tipBg1;
    public Image tipBg2;
    public GameObject tipWindow;

    private Coroutine animation;

    void Awake()
    {
        tipCalled = new ShowTip(Show);
    }

	public void InitWindow(int id)
    {

    }

    public void Show()
    {
        tipWindow.SetActive(!tipWindow.activeInHierarchy);
    }

    IEnumerator Animation()
    {
        // Fades by 0.1 alpha every 0.1 seconds, so going from 0 to 1 takes about ten steps,
        // roughly one second; only tipBg1's alpha ends the loop.
        Color step = new Color(0, 0, 0, 0.1f);
        if (!tipWindow.activeInHierarchy)
        {
            tipWindow.SetActive(true);
            while (tipBg1.color.a < 1)
            {
                tipBg1.color += step;
                tipBg2.color += step;
                tipText.color += step;
                yield return new WaitForSeconds(0.1f);
            }
        }
        else
        {
            while (tipBg1.color.a > 0)
            {
                tipBg1.color -= step;
                tipBg2.color -= step;
                tipText.color -= step;
                yield return new WaitForSeconds(0.1f);
            }
            tipWindow.SetActive(false);
        }
    }
}
