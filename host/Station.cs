// Scene 1, the station, as the Unity scene would hold it.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void Station()
    {
    }
}
