/*
 * An empty marker component with no members or behaviour.
 */
using UnityEngine;

namespace Assets.Battlefield.Scripts.ViewContainers
{
    public class Swipeable : MonoBehaviour
    {
    }
}
