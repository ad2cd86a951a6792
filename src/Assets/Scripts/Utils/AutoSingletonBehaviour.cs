using UnityEngine;

public class AutoSingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T Current { get; set; }

    // Both, so that a subclass with its own Awake (StationManager, SectorList, HexMapEditor) still registers.
    private void Awake()
    {
        Current = this as T;
    }

    private void OnEnable()
    {
        Current = this as T;
    }
}
