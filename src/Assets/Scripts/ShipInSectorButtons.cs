/*
 * Wires the buttons on one ship's entry in a sector. Battle opens the battle selection for the
 * held ship, return asks PrepareShip for its recruit list, and the actions button toggles the
 * action panel animation and tracks whether the panel is open.
 */
using UnityEngine;
using UnityEngine.UI;
using stationGrid;

public class ShipInSectorButtons : MonoBehaviour
{
	public Button battleShip;
	public Button returnShip;
    public Button openActionsButton;
    public Animator anim;
    public GameObject check;

    private ShipsOnSector.ship _ship;
    public bool open = false;

    public ShipsOnSector.ship ship
    { get { return _ship; } set { _ship = value; } }

	void Start ()
    {
		// The listeners read _ship when clicked, so the ship may be assigned after Start.
		battleShip.onClick.AddListener(() => {
			WindowAnimation.instance.OpenWindow(ShipsOnSector.Current.battleSelect);
			BattleSceneChange.instance.CurrentShip(this._ship);
		});

		returnShip.onClick.AddListener(() => {
            PrepareShip.Current.GetRecrootsList(_ship, this.gameObject.GetComponent<ModuleContainerHolder>());
		});

        openActionsButton.onClick.AddListener(() => {
            if (!check.activeInHierarchy)
            {
                anim.SetTrigger("someTrigger");
                Clicker.Current.CloseButton();
                if (!open)
                {
                    open = true;
                    ShipsOnSector.Current.SetShipAnim(_ship.id);
                }
                else
                {
                    open = false;
                }
            }
            else
            {
                // While check is active, a click only closes an open panel and never opens one.
                if (open) anim.SetTrigger("someTrigger");
                open = false;
            }
            
        });
    }

    public void ClosePanels(bool check)
    {
        ShipsOnSector.Current.SetShipAnim(_ship.id);
    }
}
