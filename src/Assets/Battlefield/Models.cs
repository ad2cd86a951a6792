/*
 * Battlefield HUD widgets that mirror the state of BattleManager.Current. PlayerShipView is a
 * ship-selection button tinted by allegiance. WeaponContainer is a per-weapon button with a "count
 * / maxCount" shot label; its count setter also refreshes the shared weapon info panel and can
 * switch the battle to planing. WeaponScroller slides the weapon strip in or out with a coroutine
 * steered by the static needUI flag, and Wiggle keeps an object rocking around its z axis. Init
 * and SetParameters must run before ChangeShip or BeginNewTurn, because those read the stored ship
 * id and module.
 */
using Assets.Battlefield.Scripts.Bodies;
using Assets.Battlefield.Scripts.Manager;
using Assets.Battlefield.Scripts.ViewContainers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SoundsContainer = Assets.Battlefield.Scripts.SoundsContainer;
using UIManager = Assets.Battlefield.Scripts.Manager.UIManager;

namespace Assets.Battlefield
{
    public class PlayerShipView : MonoBehaviour, ContainerController
    {
        #region Variables
        /// <summary>
        /// Grey tint for our ships; ChangeShip switches between this and white to mark the active
        /// one.
        /// </summary>
        private readonly Color STANDART_COLOR = new Color32(150, 150, 150, 255); 
        Button button;
        int id;

        public Image icon;

        public int shipID
        {
            get
            {
                return id;
            }
        }
        #endregion

        /// <summary>
        /// Caches the Button, stores the id and tints the background by allyState; any other
        /// allyState leaves the tint as it is. The click handler plays the change sound only while
        /// state is at or below GameState.atack in enum order, but it always selects the ship.
        /// </summary>
        public void Init(int id)
        {
            button = gameObject.GetComponent<Button>();
            this.id = id;

            // Direct cast, so GetObject must return a Ship for this id or this throws.
            Ship ship = (Ship)BattleManager.Current.GetObject(id);
            switch (ship.allyState)
            {
                case AllyState.our:
                    GetComponent<Image>().color = STANDART_COLOR;
                    break;
                case AllyState.enemy:
                    GetComponent<Image>().color = new Color32(200, 0, 0, 255);
                    break;
                case AllyState.friend:
                    GetComponent<Image>().color = new Color32(0, 200, 0, 255);
                    break;
            }

            SoundController soundController = GetComponent<SoundController>();
            soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.changeShip));

            // The handler captures the id passed to Init, so clicks keep selecting that ship.
            button.onClick.AddListener(delegate {
                if (BattleManager.Current.state <= GameState.atack)
                    soundController.PlayTrack(SoundsContainer.TrackNames.changeShip.ToString());
                BattleManager.Current.SelectActiveShip(id);
            });
        }

        /// <summary>
        /// Only our ships are retinted: white for the active ship, grey for the rest. Enemy and
        /// friend tints from Init are kept.
        /// </summary>
        public void ChangeShip()
        {
            Ship ship = (Ship)BattleManager.Current.GetObject(id);

            if (ship.allyState == AllyState.our)
            {
                if (shipID == BattleManager.Current.activeShip.id)
                {
                    GetComponent<Image>().color = Color.white;
                }
                else
                {
                    GetComponent<Image>().color = STANDART_COLOR;
                }
            }
        }

        /// <summary>
        /// Deactivated or invisible ships get a grey icon and a disabled button. A
        /// KeyNotFoundException from GetObject is treated as the ship no longer existing and gives
        /// a darker, disabled icon.
        /// </summary>
        public void BeginNewTurn()
        {
            try
            {
                Ship ship = (Ship)BattleManager.Current.GetObject(id);
                if (ship.isDeactivated || !ship.visible)
                {
                    icon.color = Color.grey;
                    GetComponent<Button>().interactable = false;
                }
                else
                {
                    icon.color = Color.white;
                    GetComponent<Button>().interactable = true;
                }
            }
            catch (KeyNotFoundException)
            {
                icon.color = new Color32(50, 50, 50, 255);
                GetComponent<Button>().interactable = false;
            }
        }
    }
}

/// <summary>
/// Button for one weapon module of one ship, showing remaining shots against the module's overheat
/// limit.
/// </summary>
public class WeaponContainer : MonoBehaviour, ContainerController
{
    #region Variables

    private int _shipID;
    public Text weaponNameText;
    public Text shotsCount;
    public Image image;
    public Image bgFull;
    
    /// <summary>
    /// Module data, refetched from the ship by index at every BeginNewTurn.
    /// </summary>
    BattleScene.Bodies.Module weapon;

    [HideInInspector]
    public int radius;
    private int _maxCount;
    private int _count;
    private string _weaponName;

    #endregion
    
    public int shipID
    {
        get {
            return _shipID;
        }
    }
    public int weaponIndex
    {
        get
        {
            return weapon.index;
        }
    }
    public int energyForShot
    {
        get
        {
            return weapon.generalParameters.energy;
        }
    }
    public int maxCount
    {
        get
        {
            return _maxCount;
        }
        set
        {
            _maxCount = value;
            shotsCount.text = count + " / " + maxCount;
        }
    }

    /// <summary>
    /// Remaining shots; a negative value marks the weapon as unusable this turn and shows a red
    /// warning text instead of the ratio.
    /// </summary>
    public int count
    {
        get
        {
            return _count;
        }
        set
        {
            _count = value;
            if (value < 0)
            {
                shotsCount.text = "ПЕРЕГРЕВ";
                shotsCount.color = Color.red;
            }
            else
            {
                shotsCount.text = _count + " / " + _maxCount;
                shotsCount.color = Color.white;
                
                try
                {
                    // Any NullReferenceException from this lookup or from ChangeThisWeaponInfo is
                    // ignored, so the label still updates when no ship or weapon is active.
                    if (BattleManager.Current.activeShip.activeWeaponContainer == this)
                    {
                        ChangeThisWeaponInfo();
                    }
                }catch(System.NullReferenceException)
                {
                }

                // Exactly zero (not a negative value) forces the battle into planing, including
                // when a destroyed weapon is reset to 0.
                if (value == 0)
                {
                    BattleManager.Current.state = GameState.planing;
                }
            }
        }
    }

    public string weaponName
    {
        get {
            return _weaponName;
        }
        set {
            _weaponName = value;
            weaponNameText.text = value;
        }
    }

    /// <summary>
    /// A DontDestroy.modules entry whose desc_id matches the module's desc must exist, or reading
    /// its icon fails.
    /// </summary>
    public void SetParameters(BattleScene.Bodies.Module module, int shipId)
    {
        weapon = module;
        stationGrid.Module_Info weaponInfo = DontDestroy.modules.Find(s => s.desc_id == weapon.desc);
        image.sprite = weaponInfo.icon;
        weaponName = weaponInfo.name;
        _shipID = shipId;
        // Assigns right to left: count first, while _maxCount still holds its old value, then
        // maxCount. With overheat 3 and a new container, the label reads "3 / 0" and then "3 / 3".
        this.maxCount = this.count = module.overheat;
        radius = module.fire_range;
        
        SoundController soundController = GetComponent<SoundController>();
        soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.changeWeapon));

        // After asking for the shoot area, the background is white only if BattleManager now holds
        // this container as the active one.
        GetComponent<Button>().onClick.AddListener(delegate
        {
            if (BattleManager.Current.state <= GameState.atack)
                soundController.PlayTrack(SoundsContainer.TrackNames.changeWeapon.ToString());
            BattleManager.Current.GetShootArea(this);
            
            if (BattleManager.Current.activeShip.activeWeaponContainer == this)
            {
                bgFull.color = Color.white;
            }
            else
            {
                bgFull.color = Color.gray;
            }
        });

        BeginNewTurn();
    }

    /// <summary>
    /// Refills the shot count only for containers that belong to the active ship.
    /// </summary>
    public void CancelAllActionsRefresh()
    {
        if (BattleManager.Current.activeShip.id == shipID)
        {
            count = maxCount;
        }
    }

    public void ActivateAnotherContainer()
    {
        bgFull.color = Color.gray;
    }

    public BattleScene.Bodies.Module.ModuleType GetWeaponType()
    {
        return weapon.type;
    }

    /// <summary>
    /// Resets the highlight and shows only the containers of the active ship.
    /// </summary>
    public void ChangeShip()
    {
        bgFull.color = Color.gray;
        if (shipID == BattleManager.Current.activeShip.id)
        {
            this.gameObject.SetActive(true);
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Reads weaponIndex from the previous module, so SetParameters must have run first. Working
    /// enables the button at full count; disconnected or overheat disables it with count -1;
    /// destroyed sets both values to 0.
    /// </summary>
    public void BeginNewTurn()
    {
        Ship ship = (Ship)BattleManager.Current.GetObject(shipID);
        weapon = ship.GetModule(weaponIndex);
        bgFull.color = Color.gray;

        // Reset before the switch so a status with no case still starts the turn full.
        count = maxCount;
        switch (weapon.status)
        {
            case BattleScene.Bodies.Module.Status.working:
                image.color = Color.white;
                GetComponent<Button>().interactable = true;
                count = maxCount;
                break;

            case BattleScene.Bodies.Module.Status.disconnected:
            case BattleScene.Bodies.Module.Status.overheat:
                image.color = Color.black;
                GetComponent<Button>().interactable = false;
                count = -1;
                break;

            case BattleScene.Bodies.Module.Status.destroyed:
                image.color = Color.black;
                GetComponent<Button>().interactable = false;
                // maxCount goes first so the label becomes "0 / 0", and the count setter then
                // switches the state to planing.
                maxCount = 0;
                count = maxCount;
                break;
        }
    }

    /// <summary>
    /// The list needs at least three Texts. The third shows (max - count) * damage * weapons share
    /// * 0.01, truncated: max 5, count 3, damage 10, share 50 gives 2 * 10 * 50 * 0.01 = 10.
    /// </summary>
    public void ChangeThisWeaponInfo()
    {
        List<Text> texts = BattleManager.Current.GetWeaponInfoTexts();
        texts[0].text = this.shotsCount.text;
        texts[1].text = string.Empty + -weapon.generalParameters.energy;
        texts[2].text = string.Empty + (int)((this._maxCount - this._count) * weapon.damage * BattleManager.Current.activeShip.energyDistribution.weapons * 0.01);
    }
}

public class WeaponScroller : AutoSingletonBehaviour<WeaponScroller>
{
    [SerializeField]
    GameObject[] arrows;

    RectTransform rectTransform;
    public UnityEngine.UI.Scrollbar scrollbar;
    public ScrollRect scrollRect;
    /// <summary>
    /// Width of one container slot; a strip hidden for n containers sits at x = -n * shiftX.
    /// </summary>
    readonly int shiftX = 100;
    private bool _canChangeContent = true;
    public bool canChangeContent
    {
        get { return _canChangeContent; }
    }

    /// <summary>
    /// Running ContainerMover, stopped before a new one starts.
    /// </summary>
    public Coroutine cor;

    private void Start()
    {
        scrollRect.movementType = ScrollRect.MovementType.Clamped;
        scrollbar.interactable = false;

        rectTransform = scrollRect.content;
    }

    /// <summary>
    /// Closing moves left 5 units per frame through the targets -shiftX * i, ending at -count *
    /// shiftX. Opening first jumps to -count * shiftX and then moves right one slot at a time; with
    /// count 3 the targets are -200, -100 and 0.
    /// </summary>
    IEnumerator ContainerMover(int count)
    {

        float needPositionX = 0;
        foreach (var v in arrows)
        {
            v.SetActive(false);
        }

        if (needUI == true)
        {
            rectTransform.localPosition = new Vector3(-count * shiftX, rectTransform.localPosition.y, rectTransform.localPosition.z);
        }

        for (int i = 1; i <= count; i++)
        {
            if (needUI == false)
            {
                needPositionX = -shiftX * i;
                while (rectTransform.localPosition.x > needPositionX)
                {
                    rectTransform.localPosition -= Vector3.right * 5f;
                    yield return null;
                }
            }
            else
            {
                needPositionX = rectTransform.localPosition.x + shiftX;
                while (rectTransform.localPosition.x < needPositionX)
                {
                    rectTransform.localPosition += Vector3.right * 5f;
                    yield return null;
                }
            }
        }
        // Snaps onto the last target; with count 0 no step runs and x becomes 0.
        rectTransform.localPosition = new Vector2(needPositionX, rectTransform.localPosition.y);


        // Arrows appear only once the strip is open and more than four containers are active.
        if (count > 4 && needUI == true)
        {
            foreach (var v in arrows)
            {
                v.SetActive(true);
            }
        }

        // Scrolling is re-enabled only when an opening animation finishes; closing leaves it
        // disabled.
        if (needUI == true)
        {
            scrollRect.movementType = ScrollRect.MovementType.Elastic;
            scrollbar.interactable = true;
            _canChangeContent = true;
        }
    }
    
    public void StartGame()
    {
        needUI = false;
        // Uses all containers, not only the active ones, to push the strip out of view.
        rectTransform.localPosition = new Vector3(-UIManager.UIScroller.Current.weaponContainers.Count * shiftX, rectTransform.localPosition.y, rectTransform.localPosition.z);
    }

    public void ActivateNewShip(int id)
    {
        bool showArrows;
        int count = UIManager.UIScroller.Current.weaponContainers.FindAll(s => s.gameObject.activeInHierarchy).Count;
        if (count > 4)
        {
            showArrows = true;
        }
        else
        {
            showArrows = false;
        }

        foreach (var v in arrows)
        {
            v.SetActive(showArrows);
        }
    }

    /// <summary>
    /// Static, so it is shared by every instance; ContainerMover reads it on each step.
    /// </summary>
    private static bool needUI = false;

    /// <summary>
    /// Moves by a tenth of the scrollbar range.
    /// </summary>
    public void ScrollLeft()
    {
        scrollbar.value -= .1f;
    }

    public void ScrollRight()
    {
        scrollbar.value += .1f;
    }

    /// <summary>
    /// Closing disables interaction and canChangeContent at once, while opening restores them only
    /// at the end of ContainerMover.
    /// </summary>
    public void ShowOrNotWeaponContainers(bool needOpen)
    {
        if (cor != null)
        {
            StopCoroutine(cor);
        }

        needUI = needOpen;

        if (needUI == false)
        {
            scrollRect.movementType = ScrollRect.MovementType.Clamped;
            scrollbar.interactable = false;
            _canChangeContent = false;
        }

        cor = StartCoroutine(ContainerMover(UIManager.UIScroller.Current.weaponContainers.FindAll(s => s.gameObject.activeInHierarchy).Count));
    }
}

/// <summary>
/// Keeps the object rocking back and forth around its z axis.
/// </summary>
public class Wiggle : MonoBehaviour
{
    float startRotate;
    float sizeWiggle = .1f;

    void Start()
    {
        // The base is the z component of the rotation quaternion; the first tilt is a random angle
        // within ±2 * sizeWiggle degrees.
        startRotate = transform.rotation.z;
        transform.Rotate(0, 0, Random.Range(-sizeWiggle * 2, sizeWiggle * 2));

        StartCoroutine(RandomWiggle());
    }

    /// <summary>
    /// Turns 1 degree every 0.1 s in one direction until z passes the base minus or plus
    /// sizeWiggle, then turns back, for as long as the coroutine runs.
    /// </summary>
    IEnumerator RandomWiggle()
    {
        while(true)
        {
            if(startRotate - sizeWiggle < transform.rotation.z)
            {
                while (startRotate - sizeWiggle < transform.rotation.z)
                {
                    transform.Rotate(0, 0, -1);
                    yield return new WaitForSeconds(.1f);
                }
            }
            else
            {
                while (startRotate + sizeWiggle > transform.rotation.z)
                {
                    transform.Rotate(0, 0, 1);
                    yield return new WaitForSeconds(.1f);
                }
            }
        }
    }

}
