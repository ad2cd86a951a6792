/*
 * Fills a panel's text fields, either a name/value pair or a single effect line, and can hide its
 * border.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoPanel : MonoBehaviour
{
    [SerializeField]
    Text name;
    [SerializeField]
    Text value;

    [SerializeField]
    Text effect;

    [SerializeField]
    GameObject border;

    public void Init(string name, string value)
    {
        this.name.text = name;
        this.value.text = value;
    }

    public void Init(string effect)
    {
        this.effect.text = effect;
    }

    /// <summary>
    /// The border is hidden only when no effect Text is assigned; panels with an effect field keep
    /// it.
    /// </summary>
    public void InActiveBorder()
    {
        if(effect!=null)
        {
            return;
        }
        border.SetActive(false);
    }
}
