/*
 * Implements one cell of the ship-fitting hex grid, holding a module and its health, and lets the
 * player drag modules between cells or back to the hangar. Init fills a cell and ClearCell empties
 * it. Dragging shows a shared floating hex fetched in Start, highlights the grid and the cell
 * under the pointer, and disables grid zoom and swipe. On release the module moves to an empty
 * cell, swaps with an occupied one, or returns to the hangar over a Dropable. HangareShip is then
 * told that the layout changed.
 */
using UnityEngine;
using stationGrid;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ShipHex : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private ModuleContainer _container;
    private GameObject movedHex;
    private GameObject movedContainer;
    private ShipHex lastHex, currentHex, newHex;
    private bool _isEmpty = true;

    public Image hexColor;
    public Image image;
    public Text label;
    public Slider hpSlider;

    /// <summary>
    /// Info cells are display-only and ignore every drag event.
    /// </summary>
    public bool info;

    private int _index;
    private int _currentHP;
    private int _descID;

    public ModuleContainer container
    {
        get { return _container; }
    }

    public bool isEmpty
    {
        get { return _isEmpty; }
    }

    public int descID
    {
        get { return _descID; }
    }

    public int index
    {
        get { return _index; }
        set { _index = value; }
    }

    public int currentHP
    {
        get { return _currentHP; }
    }

    void Start()
    {
        // The floating hex and hangar container are shared objects from the panel opener. Drags
        // rely on them being fetched here first.
        movedHex = GridBuilder.Current.panelOpener.GetMovedShipHex();
        movedContainer = GridBuilder.Current.panelOpener.GetMovedHangareContainer();
    }

    public void Init(ModuleContainer m, int hp)
    {
        _container = m;
        image.sprite = _container.info.icon;
        image.color = new Color32(255, 255, 255, 255);
        hexColor.color = new Color32(255, 255, 255, 150);
        _descID = _container.info.desc_id;
        _currentHP = hp;
        if (hpSlider != null)
        {
            // This works out to currentHP / full hp. For example, 30 of 60 gives 0.5. A health of
            // 0 is treated as full, giving 1.
            hpSlider.value = _currentHP != 0 ? 1f / ((float)_container.hp / _currentHP) : 1f;
        }
        // The bar is shown only for damaged modules, strictly between 0 and 1.
        if (hpSlider != null && hpSlider.value > 0 && hpSlider.value < 1)
        {
            SetColor(hpSlider);
            hpSlider.gameObject.SetActive(true);
        }
        else if (hpSlider != null)
        {
            hpSlider.gameObject.SetActive(false);
        }
        _isEmpty = false;
    }

    /// <summary>
    /// Red grows as health falls and green as it rises. At 0.5 both are equal, giving yellow.
    /// </summary>
    public static void SetColor(Slider slider)
    {
        Color sliderColor = new Color(
        Mathf.Abs((1f - slider.value) * 2f),
        slider.value * 2f, 0f);
        slider.fillRect.GetComponent<Image>().color = sliderColor;
    }

    public void ClearCell()
    {
        _container = null;
        image.sprite = null;
        _descID = 0;
        _currentHP = 0;
        image.color = new Color32(255, 255, 255, 0);
        hexColor.color = new Color32(255, 255, 255, 150);
        name = null;
        if (hpSlider != null)
        {
            hpSlider.value = 1f;
            hpSlider.gameObject.SetActive(false);
        }
        if (label != null)
        {
            label.enabled = false;
        }
        _isEmpty = true;
    }

    #region ДЕЙСТВИЯ
    
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (info)
        {
            return;
        }
        else if (isEmpty)
        {
            return;
        }
        // Grid zoom and swipe are turned off during the drag so the pointer movement drags the
        // module instead of panning the grid.
        ShipGridCreator.Current.IlluminationGrid();

        ShipGridCreator.Current.GetComponent<GridZoomSwipe>().enabled = false;
        movedHex.SetActive(true);
        movedHex.GetComponent<ShipHex>().image.sprite = _container.info.icon;
        movedHex.transform.position = transform.position;
        movedHex.transform.localScale = ShipGridCreator.Current.transform.localScale;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (info)
        {
            return;
        }
        else if(_isEmpty)
        {
            return;
        }
        
        // The target is whichever ShipHex is under the pointer. It is tinted, and the previously
        // tinted cell is restored to the default colour.
        newHex = eventData.pointerEnter != null ? eventData.pointerEnter.GetComponent<ShipHex>() : null;
        if (newHex != null)
        {
            if (currentHex != newHex)
            {
                newHex.hexColor.color = new Color(0, 255, 255, 255);
                if (currentHex != null)
                {
                    currentHex.hexColor.color = new Color32(255, 255, 255, 150);
                }
                currentHex = newHex;
            }
        }
        else
        {
            if (currentHex != null)
            {
                currentHex.hexColor.color = new Color32(255, 255, 255, 150);
                currentHex = newHex;
            }
        }

        // The pointer delta is in screen pixels, while the floating hex moves in canvas units. For
        // example, a 1920-pixel-wide screen with a reference width of 960 gives a factor of 2, so
        // a 10-pixel move shifts the hex 5 units.
        float scaleFactor = Screen.width / this.GetComponentInParent<Canvas>().GetComponent<CanvasScaler>().referenceResolution.x;
        movedHex.GetComponent<RectTransform>().anchoredPosition += eventData.delta / scaleFactor;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (info)
        {
            return;
        }
        else if (_isEmpty)
        {
            return;
        }
        // The floating hex is hidden and grid highlighting and zoom are restored before the drop
        // is resolved.
        movedHex.SetActive(false);
        if (!_isEmpty)
        {
            lastHex = eventData.pointerEnter != null ? eventData.pointerEnter.GetComponent<ShipHex>() : null;
            ShipGridCreator.Current.DeIlluminationGrid();
            ShipGridCreator.Current.GetComponent<GridZoomSwipe>().enabled = true;
            GameObject go = eventData.pointerEnter != null ? eventData.pointerEnter.transform.parent.gameObject : null;
            Dropable dropTarget = go != null ? go.GetComponent<Dropable>() : null;
            if (lastHex != null)
            {
                // On an empty target the module and health move over and this cell is cleared. If
                // the hangar count for that module comes back negative, the target is tinted red.
                if(lastHex.isEmpty)
                {
                    lastHex.Init(_container, _currentHP);
                    if (ContainerGenerator.Current.GetCountHangareModule
                        (_container.info.desc_id,
                        _container.info.type,
                        _currentHP) < 0)
                    {
                        lastHex.GetComponent<Image>().color = new Color32(255, 0, 0, 150);
                    }
                    ClearCell();
                }
                else
                {
                    // On an occupied target the cells swap. This cell's module and health are
                    // saved first, because Init overwrites them before the target is refilled.
                    ModuleContainer ownContainer = _container;
                    int ownHP = _currentHP;
                    Init(lastHex.container, lastHex.currentHP);
                    if (ContainerGenerator.Current.GetCountHangareModule
                        (lastHex.container.info.desc_id, 
                        lastHex.container.info.type, 
                        lastHex.currentHP) < 0)
                    {
                        this.GetComponent<Image>().color = new Color32(255, 0, 0, 150);
                    }
                    lastHex.Init(ownContainer, ownHP);
                    if (ContainerGenerator.Current.GetCountHangareModule
                        (ownContainer.info.desc_id, 
                        ownContainer.info.type,
                        ownHP) < 0)
                    {
                        lastHex.GetComponent<Image>().color = new Color32(255, 0, 0, 150);
                    }
                }
            }
            else if(dropTarget != null)
            {
                ModuleContainer copyContainer = _container;
                int copyHP = _currentHP;
                ClearCell();
                ContainerGenerator.Current.AddContainerInHangare(copyContainer, copyHP);
            }
        }
        // Runs only when a real drag ends, because the early returns skip it for info and empty
        // cells.
        ShipGridCreator.Current.GetComponent<HangareShip>().SomethingHasChanged();
    }

    #endregion
}
