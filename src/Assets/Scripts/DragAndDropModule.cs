using stationGrid;
using UnityEngine;
using UnityEngine.EventSystems;

// A card dragged from a list onto a ship: a hull or a ship of the hangar onto its field opens it, a module onto a cell of the
// open ship, a plate onto its plate slot, a crew member onto a free seat; draggedObj is the object a tutorial overlay stands for.
public class DragAndDropModule : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public int id;
    public bool isCrew;
    public bool isEmpty;
    public bool isPlate;
    public GameObject draggedObj;
    private bool dropped;

    private GameObject Moved
    {
        // Crew cards share the crew drag image, and all other cards share the hangar container
        // image.
        get { return isCrew ? PrepareShip.Current.GetCrewMoved() : GridBuilder.Current.panelOpener.GetMovedHangareContainer(); }
    }

    private bool IsHangarShip
    {
        // A card counts as a hangar ship when ContainerGenerator's ship list holds its holder.
        get { return !isCrew && ContainerGenerator.Current.GetShipContainer().Contains(GetComponent<ModuleContainerHolder>()); }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (draggedObj != null)
        {
            // the tutorial's overlay stands for the card to drag: the drag is the card's
            Tutorial.instance.SetActiveOnDrag(false);
            draggedObj.GetComponent<DragAndDropModule>().OnBeginDrag(eventData);
            return;
        }
        Moved.SetActive(true);
        Moved.transform.position = transform.position;
        // Only a hangar ship uses the drop zone, and every ending path for one switches it off
        // again.
        if (IsHangarShip)
            ShipGridCreator.Current.ActivateDropZone();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (draggedObj != null)
        {
            draggedObj.GetComponent<DragAndDropModule>().OnDrag(eventData);
            return;
        }
        Moved.GetComponent<RectTransform>().anchoredPosition += eventData.delta;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (draggedObj != null)
        {
            var card = draggedObj.GetComponent<DragAndDropModule>();
            // Cleared before forwarding, so the tutorial reacts only to this drop's result.
            card.dropped = false;
            card.OnEndDrag(eventData);
            Tutorial.instance.SetActiveOnDrag(true);
            if (card.dropped)
                Tutorial.instance.ActionClick();
            else
                Tutorial.instance.ResetDragObj();
            return;
        }
        Moved.SetActive(false);
        GameObject target = eventData.pointerEnter;
        ModuleContainerHolder holder = GetComponent<ModuleContainerHolder>();
        if (target == null)
        {
            // released where no UI object lies under the pointer: nothing is dropped
            if (IsHangarShip)
                ShipGridCreator.Current.DeactivateDropZone();
            return;
        }
        if (isCrew)
        {
            Seat(target.GetComponent<Recroot>());
            return;
        }
        ShipGridCreator hangar = ShipGridCreator.Current;
        if (IsHangarShip)
        {
            hangar.DeactivateDropZone();
            // A ship is accepted only over the hangar's ship view or one of its children.
            dropped = target.GetComponentInParent<ShipGridCreator>() == hangar;
            if (dropped)
                hangar.OpenShip(id, isEmpty);
            return;
        }
        // Modules and plates need an open ship grid.
        if (hangar.GetGrid == null)
            return;
        if (isPlate)
        {
            PlateInfo plate = target.GetComponent<PlateInfo>();
            // Only the open ship's own plate slot, and only while it is enabled, accepts a plate.
            if (plate != hangar.GetPlate || !plate.enabled)
                return;
            // An occupied slot sends its plate back to the hangar before taking the new one.
            if (!plate.IsEmpty())
                ContainerGenerator.Current.AddContainerInHangare(plate.GetContainer);
            plate.Init(holder.container);
        }
        else
        {
            ShipHex hex = target.GetComponent<ShipHex>();
            if (!hangar.GetGrid.Contains(hex))
                return;
            // A replaced module goes back to the hangar with its current HP.
            if (!hex.isEmpty)
                ContainerGenerator.Current.AddContainerInHangare(hex.container, hex.currentHP);
            hex.Init(holder.container, holder.current_hp);
        }
        // Stock is counted down only after a placement. Every earlier return leaves it unchanged.
        holder.DecAmountContainers();
        hangar.GetComponent<HangareShip>().SomethingHasChanged();
        dropped = true;
    }

    // A crew member takes a free seat of the ship if the ship has the module the class serves.
    private void Seat(Recroot seat)
    {
        Recroot rec = GetComponent<Recroot>();
        // Only an empty seat that has a RecrootDrag component takes the crew member.
        if (seat == null || seat.GetComponent<RecrootDrag>() == null || !seat.IsEmpty())
            return;
        if (!PrepareShip.Current.IsEmbarkation(rec.recClass, Clicker.clicker.OpenShip.id, rec.id))
        {
            WindowController.ShowWarning(DBParser.lang == "ru" ? "На корабле нет модуля для этого члена экипажа" : "The ship has no module for this crew member");
            return;
        }
        seat.AcademyInit(rec.recrootName, rec.lvl, rec.id, rec.recClass, rec.gender, rec.index);
        // The card hides once the crew member is seated.
        gameObject.SetActive(false);
        dropped = true;
    }
}
