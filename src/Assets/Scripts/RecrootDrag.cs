/*
 * Drag-and-drop of recruits between slots. A drag starts by copying the source slot's data into
 * one shared floating proxy object from PrepareShip, then moves that proxy with the pointer. On
 * release the proxy is hidden and the drop is applied: onto another slot it moves the recruit
 * there or swaps the two, and onto a Dropable area it creates a new crew entry and empties the
 * source. Tutorial instances hold no slot of their own; they move themselves and forward each
 * event to the real handler in draggedObj.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using stationGrid;
using System;

public class RecrootDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {

    /// <summary>
    /// Shared proxy shown during a drag. Start must run before any drag, because only Start assigns
    /// this field and currentRec.
    /// </summary>
    private GameObject movedCrew;

    private Recroot currentRec;
    private Recroot lastRec;

    public bool tutorialObj;

    public GameObject draggedObj;

    public void Start()
    {
        if (!this.tutorialObj)
        {
            movedCrew = PrepareShip.Current.GetCrewMoved();
            this.currentRec = this.gameObject.GetComponent<Recroot>();
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
        {
        if (!this.tutorialObj)
        {
            // An empty slot cannot be dragged. OnEndDrag checks isEmpty again, so nothing is
            // dropped either.
            if (this.currentRec.isEmpty)
            {
                return;
            }
            movedCrew.SetActive(true);
            movedCrew.GetComponent<Recroot>().icon.sprite = this.currentRec.icon.sprite;
            movedCrew.GetComponent<Recroot>().AcademyInit(this.currentRec.recrootName, this.currentRec.lvl, this.currentRec.id, this.currentRec.recClass, this.currentRec.gender,this.currentRec.index);
            movedCrew.transform.position = this.transform.position;
            movedCrew.transform.localScale = this.transform.localScale;
        }
        else
        {
            Tutorial.instance.SetActiveOnRecDrag(false);
            this.draggedObj.GetComponent<RecrootDrag>().OnBeginDrag(eventData);
        }
    }

    public void OnDrag(PointerEventData eventData)
        {
            // Следить за перемещением
        if (!this.tutorialObj)
        {
            // The pointer delta is in screen pixels and the anchored position is in reference
            // units. With a 1920-pixel-wide screen and a 960 reference width the scale is 2, so a
            // 10-pixel move shifts the proxy by 5.
            var currentScale = Screen.width / this.GetComponentInParent<Canvas>().GetComponent<CanvasScaler>().referenceResolution.x;
            movedCrew.GetComponent<RectTransform>().anchoredPosition += eventData.delta / currentScale;
        }
        else
        {
            var currentScale = Screen.width / this.GetComponentInParent<Canvas>().GetComponent<CanvasScaler>().referenceResolution.x;
            this.GetComponent<RectTransform>().anchoredPosition += eventData.delta / currentScale;
            this.draggedObj.GetComponent<RecrootDrag>().OnDrag(eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
        {
        if (!this.tutorialObj)
        {
            movedCrew.SetActive(false);
            // pointerEnter is null when the pointer is released over nothing, and then the drop is
            // discarded.
            if (!this.currentRec.isEmpty && eventData.pointerEnter != null)
            {
                this.lastRec = eventData.pointerEnter.GetComponent<Recroot>();
                var dropable = eventData.pointerEnter.transform.parent.gameObject.GetComponent<Dropable>();
                if (this.lastRec != null)
                {
                    if (this.lastRec.IsEmpty())
                    {
                        this.lastRec.AcademyInit(this.currentRec.recrootName, this.currentRec.lvl, this.currentRec.id, this.currentRec.recClass, this.currentRec.gender, this.currentRec.index);
                        this.currentRec.NowIsEmpty();
                        if (StationManager._tutorial) Tutorial.instance.NextStep();
                    }
                    else
                    {
                        // currentRec is overwritten first, so the dragged recruit's own data is
                        // read back from the proxy, which still holds the copy made in
                        // OnBeginDrag.
                        this.currentRec.AcademyInit(this.lastRec.recrootName, this.lastRec.lvl, this.lastRec.id, this.lastRec.recClass, this.lastRec.gender, this.lastRec.index);
                        this.lastRec.AcademyInit(movedCrew.GetComponent<Recroot>().recrootName, movedCrew.GetComponent<Recroot>().lvl, movedCrew.GetComponent<Recroot>().id, movedCrew.GetComponent<Recroot>().recClass, movedCrew.GetComponent<Recroot>().gender, movedCrew.GetComponent<Recroot>().index);
                    }
                }
                else if (dropable != null)
                {
                    var crewObj = UnityEngine.Object.Instantiate(PrepareShip.Current.GetCrewPrefab(), PrepareShip.Current.GetCrewList().transform, false);
                    crewObj.GetComponent<Recroot>().AcademyInit(this.currentRec.recrootName, this.currentRec.lvl, this.currentRec.id, this.currentRec.recClass, this.currentRec.gender, this.currentRec.index);
                    crewObj.GetComponent<DragAndDropModule>().id = this.currentRec.id;
                    crewObj.GetComponent<DragAndDropModule>().isCrew = true;
                    this.currentRec.NowIsEmpty();
                }
            }
        }
        else
        {
            this.draggedObj.GetComponent<RecrootDrag>().OnEndDrag(eventData);
            Tutorial.instance.SetActiveOnRecDrag(true);
        }
    }
}
