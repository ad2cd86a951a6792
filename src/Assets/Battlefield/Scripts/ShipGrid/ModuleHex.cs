/*
 * Shows one module slot of a ship or station hex grid: its icon, an HP slider coloured by health,
 * a protection overlay and a count of shots aimed at it. Init binds the slot to a module and its
 * owner body and wires the button. In changeShot state, a click queues a shot from the active ship
 * at this module and marks both the slot and the owner's map cell as a target. In cancelActions
 * state, a click on a red slot removes those actions. CanChange decides whether the slot takes
 * clicks, and SetHP updates the slider, its colour and the damage effects.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Battlefield.Scripts.ShipGrid
{
    public class ModuleHex : MonoBehaviour
    {
        [SerializeField] private ParticleSystem burn;
        [SerializeField] private ParticleSystem spark;
        [SerializeField] private Image protectedImage;
        [SerializeField] private Text label;
        [SerializeField] private GameObject target;

        /// <summary>
        /// The setter keeps the label and target marker in step with the count: 0 clears the label
        /// and hides the marker, and 3 shows "x3".
        /// </summary>
        public int targetedShots
        {
            get
            {
                return shotsCount;
            }
            set
            {
                shotsCount = value;
                if (value == 0)
                {
                    label.text = string.Empty;
                    target.gameObject.SetActive(false);
                }
                else
                {
                    label.text = "x"+value;
                    target.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// The owner body is looked up by this id at click time, not captured when Init runs.
        /// </summary>
        private int ownerBodyId;
        private BattleScene.Bodies.Module module;
        public int moduleDescId
        {
            get
            {
                return module.desc;
            }
        }

        /// <summary>
        /// The slider's fill image, cached in Init; SetHP colours it, so Init has to run first.
        /// </summary>
        private Image hpFill;
        public Slider hpSlider;
        public Image image;
        public Button btn;
        private int shotsCount;
        public int index;

        public void Init(int bodyId, BattleScene.Bodies.Module module, int index)
        {
            ownerBodyId = bodyId;
            this.index = index;
            this.module = module;

            hpFill = hpSlider.fillRect.GetComponent<Image>();
            Image hexImage = GetComponent<Image>();
            // The default cyan colour; the cancel branch below restores the same value.
            hexImage.color = new Color32(0, 226, 255, 255);

            // Going through the setter also clears the label and hides the marker.
            targetedShots = 0;
            if (module != null)
            {
                stationGrid.Module_Info module_Info = new stationGrid.Module_Info();
                Bodies.PhysicalBody body = Manager.BattleManager.Current.GetObject(bodyId);
                // Ship modules are looked up in DontDestroy.modules and all other bodies in
                // buildings_module, matched by desc id.
                if (body.type == Bodies.ECreatableObjects.ship)
                {
                    module_Info = DontDestroy.modules.Find(s => s.desc_id == module.desc);
                }
                else
                {
                    module_Info = DontDestroy.buildings_module.Find(s => s.desc_id == module.desc);
                }

                // A destroyed module gets a grey icon and no slider, and no click listener is
                // added for it.
                if (module.status != BattleScene.Bodies.Module.Status.destroyed)
                {
                    // maxValue is set before SetHP because SetHP's colour thresholds are fractions
                    // of maxValue.
                    hpSlider.maxValue = module.generalParameters.hp;

                    SetHP(module.generalParameters.currentHP);

                    image.sprite = module_Info.icon;
                    image.color = Color.white;
                    if(module.status == BattleScene.Bodies.Module.Status.disconnected 
                        || module.status == BattleScene.Bodies.Module.Status.overheat)
                    {
                        // Disconnected or overheated modules tint the hex yellow, while the icon
                        // stays white.
                        hexImage.color = Color.yellow;
                    }
                    // When CanChange is false, the slot shows the protected overlay and a click
                    // only flashes red.
                    if (CanChange(body))
                    {
                        protectedImage.gameObject.SetActive(false);
                        btn.onClick.AddListener(() =>
                        {
                            if (Manager.BattleManager.Current.state == Manager.GameState.changeShot)
                            {
                                // A shot is queued only if the active weapon container holds shots
                                // and the ship has energy; otherwise targeting ends and the state
                                // returns to planing.
                                if (Manager.BattleManager.Current.activeShip.activeWeaponContainer.count > 0 && Manager.BattleManager.Current.activeShip.HaveEnergyForShot())
                                {
                                    BattleGrid.HexCell cell = Manager.BattleManager.Current.GetObject(ownerBodyId).cell;
                                    Manager.BattleManager.Current.activeShip.SetShot(this.index, cell);

                                    // The cell's previous state is dropped before it is painted in
                                    // the shootTarget colour.
                                    BattleGrid.HexMapEditor.Current.DeleteLastStateForNotWhiteCell(cell);

                                    BattleGrid.HexMapEditor.Current.SelectColor(Grid.EColors.shootTarget);
                                    BattleGrid.HexMapEditor.Current.EditCell(cell);

                                    hexImage.color = Color.red;
                                    targetedShots++;
                                    // If the active ship has no active weapon container after the
                                    // shot, targeting ends: the ship view closes and the state
                                    // returns to planing.
                                    if (Manager.BattleManager.Current.activeShip.activeWeaponContainer == null)
                                    {
                                        Manager.BattleManager.Current.CloseShip();
                                        Manager.BattleManager.Current.state = Manager.GameState.planing;
                                    }

                                }
                                else
                                {
                                    Manager.BattleManager.Current.CloseShip();
                                    Manager.BattleManager.Current.state = Manager.GameState.planing;
                                }
                                    
                                
                            }
                            else if (Manager.BattleManager.Current.state == Manager.GameState.cancelActions)
                            {
                                // Only red, already targeted slots respond; every action on this
                                // body and index is removed and the counter goes back to 0.
                                if (hexImage.color == Color.red)
                                {
                                    Manager.BattleManager.Current.activeShip.DeleteActions(bodyId, index);
                                    hexImage.color = new Color32(0, 226, 255, 255);
                                    targetedShots = 0;
                                }
                            }
                        });
                    }
                    else
                    {
                        protectedImage.gameObject.SetActive(true);
                        btn.onClick.AddListener(() =>
                        {
                            Manager.BattleManager.Current.FlashingForAction(Color.red);
                        });
                    }
                }
                else
                {
                    hpSlider.gameObject.SetActive(false);
                    image.sprite = module_Info.icon;
                    image.color = new Color32(50, 50, 50, 255);
                }
            }
            else
            {
                image.color = new Color32(0, 0, 0, 0);
                hpSlider.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Marks the slot as targeted and adds one to the counter without queuing a shot through
        /// the active ship.
        /// </summary>
        public void SetRedColor()
        {
            Image hexImage = GetComponent<Image>();
            hexImage.color = Color.red;
            targetedShots++;
        }

        /// <summary>
        /// Thresholds are fractions of maxValue. With max 90, hp 60 is green (above 59.4), hp 30 is
        /// yellow with sparks (above 29.7), and hp 29 is red with sparks and fire.
        /// </summary>
        public void SetHP(float hp)
        {
            hpSlider.value = hp;
            if (hp > hpSlider.maxValue * 0.66f)
            {
                hpFill.color = Color.green;
            }
            else if (hp > hpSlider.maxValue * 0.33f)
            {   hpFill.color = Color.yellow;
                spark.Play();
                // Each tier plays through one shared BattleManager player, and only if it is idle,
                // so many damaged hexes do not stack the same sound.
                if(!Manager.BattleManager.Current.shipDeploymentSounds.isPlaying)
                    Manager.BattleManager.Current.shipDeploymentSounds.PlayTrack(SoundsContainer.TrackNames.brokenModule1.ToString());
            }
            else
            {
                hpFill.color = Color.red;
                spark.Play();
                burn.Play();
                if (!Manager.BattleManager.Current.shipDeploymentSounds2.isPlaying)
                    Manager.BattleManager.Current.shipDeploymentSounds2.PlayTrack(SoundsContainer.TrackNames.brokenModule2.ToString());
            }
        }

        /// <summary>
        /// Returns false for an empty or destroyed slot and for body types other than ship and
        /// station. Otherwise it returns true only when the owner's FindNeighbors returns false for
        /// this module index.
        /// </summary>
        public bool CanChange(Bodies.PhysicalBody body)
        {
            if (module != null && module.status != BattleScene.Bodies.Module.Status.destroyed)
            {
                Bodies.Corp corp;
                switch (body.type)
                {
                    case Bodies.ECreatableObjects.ship:
                        // The ship is fetched again by ownerBodyId instead of casting the body
                        // argument.
                        corp = ((Bodies.Ship)Manager.BattleManager.Current.GetObject(ownerBodyId)).corp;
                        return !(corp.FindNeighbors(module.index));
                    case Bodies.ECreatableObjects.station:
                        return !((Bodies.SentObjects.Station)body).FindNeighbors(module.index);
                    default:
                        return false;
                }
            }
            return false;
        }
    }
}
