/*
 * Holds one scene reference, darker, as a public field.
 */
using UnityEngine;

namespace stationGrid
{
    public class GridBuilderHelper : MonoBehaviour
    {
        public GameObject darker;
    }
}
