using UnityEngine;

// What a draggable item (module, plate, ship, crew member) carries; draggedObj is the object a tutorial overlay stands for.
public class DragAndDropModule : MonoBehaviour
{
    public int id;
    public bool isCrew;
    public bool isEmpty;
    public bool isPlate;
    public GameObject draggedObj;
}
