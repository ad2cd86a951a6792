using UnityEngine;

// Marks a drop zone: an item dropped on it goes back to the list.
public class Dropable : MonoBehaviour
{
}
