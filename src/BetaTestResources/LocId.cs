/*
 * Fills a Text with a localized string looked up by id and current language when the component
 * starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocId : MonoBehaviour
{
    [SerializeField] private Text text;

    [Tooltip("Введи id больший на 1 нужного")]
    public int id;

    private void Start()
    {
        // A negative id leaves the text untouched.
        if (id < 0) return;
        if (text == null)
            text = GetComponent<Text>();
        try
        {
            // The key is id minus one as a string; id 5 looks up "4". A missing key or language is
            // caught and only logged.
            text.text = (string)DontDestroy.localization[(id - 1).ToString()][DBParser.lang];
        }
        catch
        {
            Debug.Log("error");
        }         
    }
}
