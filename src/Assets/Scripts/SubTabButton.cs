/*
 * Marks a sub-tab button with the kind of items its tab shows.
 */
using UnityEngine;

public class SubTabButton : MonoBehaviour
{
    public enum SubType
    {
        None,
        Module,
        Weapon,
        Corp,
        Armor,
        Biochips,
        Recroot
    }

    public SubType type;
}
