/*
 * A component holding only a public isLocked flag.
 */
using UnityEngine;

public class MultiToggle : MonoBehaviour
{
    public bool isLocked;
}
