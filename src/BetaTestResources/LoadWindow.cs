/*
 * Shows a "waiting for server" overlay on this object's Image and Text. ActivateWindow(true)
 * starts a delayed overlay that darkens and begins an endless dot animation. ActivateWindow(false)
 * cancels both coroutines and hides everything.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoadWindow : MonoBehaviour
{
    public static LoadWindow instance;

    public Text text;

    public void ActivateWindow(bool active)
    {
        // Stopping all coroutines first cancels a pending delay and the looping text animation, so
        // repeated calls restart cleanly.
        StopAllCoroutines();
        text.enabled = false;
        GetComponent<Image>().enabled = false;
        if(active)
            StartCoroutine(WaitAnswer());
    }

    IEnumerator WaitAnswer()
    {
        // For the first three seconds the image is nearly invisible (alpha 2 of 255), then it
        // darkens to alpha 150 with the text shown.
        GetComponent<Image>().color = new Color32(0, 0, 0, 2);
        GetComponent<Image>().enabled = true;
        yield return new WaitForSeconds(3);
        text.enabled = true;
        StartCoroutine(TextAnimation());
        GetComponent<Image>().color = new Color32(0, 0, 0, 150);

        yield return null;
    }

    IEnumerator TextAnimation()
    {
        while(true)
        {
            // The language is re-read at every step, so a language change shows within half a
            // second. One cycle of four dot states lasts two seconds.
            text.text = DBParser.lang == "ru" ? "Ожидание ответа от сервера" : "Waiting for a response from the server";
            yield return new WaitForSeconds(0.5f);

            text.text = DBParser.lang == "ru" ? "Ожидание ответа от сервера." : "Waiting for a response from the server.";
            yield return new WaitForSeconds(0.5f);

            text.text = DBParser.lang == "ru" ? "Ожидание ответа от сервера.." : "Waiting for a response from the server..";
            yield return new WaitForSeconds(0.5f);

            text.text = DBParser.lang == "ru" ? "Ожидание ответа от сервера..." : "Waiting for a response from the server...";
            yield return new WaitForSeconds(0.5f);
        }
    }
}
