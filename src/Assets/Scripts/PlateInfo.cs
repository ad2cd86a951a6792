/*
 * Runs one hex slot in a drag-and-drop module layout. A filled slot can be dragged as a shared
 * floating hex taken from GridBuilder's panel opener. Dropping it on an empty slot moves the
 * container there, on a filled slot swaps the two, and on an area whose parent has Dropable
 * returns it to the hangar through ContainerGenerator. Grid zoom and swipe are off while dragging,
 * and HangareShip is notified after every drag ends.
 */
using stationGrid;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PlateInfo : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public Image image;
    private int desc_id;
    private ModuleContainer _container;
    private ModuleContainerHolder _cHolder;
    private int index;
    private bool isEmpty = true;
    private GameObject movedHex;
    private GameObject movedContainer;
    private PlateInfo lastPlate;

    public ModuleContainer GetContainer { get { return _container; } }
    public ModuleContainerHolder GetCHolder { get { return _cHolder; } }
    public int GetIndex { get { return index; } }

    public void Init(ModuleContainer m)
    {
        _container = m;
        image.sprite = _container.info.icon;
        image.color = new Color32(255, 255, 255, 255);
        desc_id = _container.info.desc_id;
        isEmpty = false;
    }

    public void SetIndex(int ind)
    {
        index = ind;
    }

    public bool IsEmpty()
    {
        return isEmpty;
    }

    /// <summary>
    /// Clears the container, hides the icon with zero alpha, and resets the slot background to
    /// opaque white, which removes any red tint.
    /// </summary>
    public void NowIsEmpty()
    {
        _container = null;
        image.sprite = null;
        image.color = new Color32(255, 255, 255, 0);
        GetComponent<Image>().color = new Color32(255, 255, 255, 255);
        name = null;
        isEmpty = true;
    }

    public void SetActiveField(bool active)
    {
        GetComponent<Image>().raycastTarget = active;
    }

    public void Start()
    {
        movedHex = GridBuilder.Current.panelOpener.GetMovedShipHex();
        movedContainer = GridBuilder.Current.panelOpener.GetMovedHangareContainer();
    }

    /// <summary>
    /// Empty slots ignore the drag. The floating hex starts at this slot and copies the grid's
    /// current scale so it matches the zoom.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (isEmpty)
        {
            return;
        }
        ShipGridCreator.Current.GetComponent<GridZoomSwipe>().enabled = false;
        movedHex.SetActive(true);
        movedHex.GetComponent<PlateInfo>().image.sprite = _container.info.icon;
        movedHex.transform.position = transform.position;
        movedHex.transform.localScale = ShipGridCreator.Current.transform.localScale;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Example: a Screen.width of 1080 with a reference width of 720 gives a ratio of 1.5, so a
        // 15-pixel pointer move shifts the hex by 10 canvas units.
        float ratio = Screen.width / GetComponentInParent<Canvas>().GetComponent<CanvasScaler>().referenceResolution.x;
        movedHex.GetComponent<RectTransform>().anchoredPosition += eventData.delta / ratio;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        movedHex.SetActive(false);

        if (!isEmpty)
        {
            // A PlateInfo under the pointer at release is the target slot. Failing that, the
            // parent of the object under the pointer is checked for Dropable.
            lastPlate = eventData.pointerEnter != null ? eventData.pointerEnter.GetComponent<PlateInfo>() : null;
            ShipGridCreator.Current.GetComponent<GridZoomSwipe>().enabled = true;
            Dropable dropTarget = eventData.pointerEnter != null ? eventData.pointerEnter.transform.parent.gameObject.GetComponent<Dropable>() : null;
            if (lastPlate != null)
            {
                if (lastPlate.IsEmpty())
                {
                    lastPlate.Init(_container);
                    // A negative count from GetCountHangareModule marks the slot with a
                    // translucent red tint (255, 0, 0, 150).
                    if (ContainerGenerator.Current.GetCountHangareModule(_container.info.desc_id, _container.info.type, _container.current_hp) < 0)
                    {
                        lastPlate.GetComponent<Image>().color = new Color32(255, 0, 0, 150);
                    }
                    NowIsEmpty();
                }
                else
                {
                    // For a swap, this slot takes the target's container first and the target then
                    // takes the saved one. Each slot is checked separately for the red tint.
                    ModuleContainer temp = _container;
                    Init(lastPlate.GetContainer);
                    if (ContainerGenerator.Current.GetCountHangareModule(lastPlate.GetContainer.info.desc_id, lastPlate.GetContainer.info.type, lastPlate.GetContainer.current_hp) < 0)
                    {
                        GetComponent<Image>().color = new Color32(255, 0, 0, 150);
                    }
                    lastPlate.Init(temp);
                    if (ContainerGenerator.Current.GetCountHangareModule(temp.info.desc_id, temp.info.type, temp.current_hp) < 0)
                    {
                        lastPlate.GetComponent<Image>().color = new Color32(255, 0, 0, 150);
                    }
                }
            }
            else if (dropTarget != null)
            {
                ContainerGenerator.Current.AddContainerInHangare(_container);
                NowIsEmpty();
            }
        }
        if(ShipGridCreator.Current != null)
        {

            // Any exception from SomethingHasChanged, including a missing HangareShip component,
            // is caught and ignored.
            try
            {
                ShipGridCreator.Current.GetComponent<HangareShip>().SomethingHasChanged();
            }
            catch
            {

            }
        }
    }
}
