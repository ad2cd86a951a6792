/*
 * Drives one crew member's portrait in the player's crew panel. Init binds it to a Crewmember,
 * builds a BiochipView for each of that member's biochips, and makes a click set this view as
 * BattleManager's active crew. Open is a coroutine that animates the biochip drawer open or shut,
 * but only outside the waiting and actions states. BeginNewTurn re-reads the crew member from its
 * ship each turn and picks an interference sprite. ChangeBiochip, DeactivateOldBiochip and
 * ChangeShip share changedBiochip and changedBiochipFlashing to start, stop and resume the
 * flashing of the chosen chip.
 */
using Assets.Battlefield.Scripts;
using Assets.Battlefield.Scripts.Bodies;
using Assets.Battlefield.Scripts.Crew;
using Assets.Battlefield.Scripts.ViewContainers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Battlefield.Scripts.Manager
{
    public class PlayerCrewView : MonoBehaviour, ContainerController
    {
        private Button button;
        private bool _isOpen = false;
        private int _id;
        private int _shipID;
        private Crewmember _crewmember;
        /// <summary>
        /// Set by ChangeBiochip and cleared by DeactivateOldBiochip; DeactivateOldBiochip and
        /// ChangeShip test it for null to decide whether changedBiochipFlashing must be stopped or
        /// restarted.
        /// </summary>
        private Biochip changedBiochip;
        private Coroutine changedBiochipFlashing;
        [SerializeField] private Image interference;

        [Header("Biochips")]
        [SerializeField] private Image biochipsBg;
        [SerializeField] private Transform biochipsContent;
        private List<BiochipView> _biochips = new List<BiochipView>();
        [SerializeField] private Image changedBiochipImage;
        public Image icon;

        public bool isOpen
        {
            get
            {
                return _isOpen;
            }
        }
        public int id
        {
            get
            {
                return _id;
            }
        }
        public int shipID
        {
            get
            {
                return _shipID;
            }
        }
        public CrewType type
        {
            get
            {
                // Reads from the current _crewmember, which BeginNewTurn replaces with a fresh
                // copy from the ship every turn.
                return _crewmember.type;
            }
        }
        public List<BiochipView> biochips
        {
            get
            {
                return _biochips;
            }
        }

        /// <summary>
        /// Collapses the drawer instantly, with no animation; resetting fill to 0 and _isOpen to
        /// false makes the next Open animate from empty.
        /// </summary>
        void SetClose()
        {
            biochipsBg.fillAmount = 0;
            biochipsBg.gameObject.SetActive(false);
            _isOpen = false;
        }

        /// <summary>
        /// Loops until StopCoroutine: it fades in by 0.1 alpha every 0.1 s, holds for 1 s, fades
        /// out the same way, then waits one frame. From alpha 0, each fade takes about ten steps,
        /// or one second. It starts from the image's current alpha, so a restart in ChangeShip
        /// continues from wherever the last run stopped.
        /// </summary>
        IEnumerator FlashingBiochip()
        {
            float alpha = changedBiochipImage.color.a;
            while (true)
            {
                while (alpha < 1)
                {
                    alpha += 0.1f;
                    changedBiochipImage.color = new Color(1, 1, 1, alpha);
                    yield return new WaitForSeconds(0.1f);
                }
                yield return new WaitForSeconds(1f);
                while (alpha > 0)
                {
                    alpha -= 0.1f;
                    changedBiochipImage.color = new Color(1, 1, 1, alpha);
                    yield return new WaitForSeconds(0.1f);
                }
                yield return null;
            }

        }

        /// <summary>
        /// Does nothing if no chip was chosen; otherwise it forgets the chip, stops the flashing
        /// and hides the image by setting alpha to 0.
        /// </summary>
        public void DeactivateOldBiochip()
        {
            if (changedBiochip != null)
            {
                changedBiochip = null;
                StopCoroutine(changedBiochipFlashing);
                changedBiochipImage.color = new Color(1, 1, 1, 0);
            }
        }

        /// <summary>
        /// Must run before the other methods, because BeginNewTurn and the click handler rely on
        /// the ids, the button and the icon set here.
        /// </summary>
        public void Init(Crewmember crewmember)
        {
            button = gameObject.GetComponent<Button>();
            _shipID = crewmember.shipID;
            _id = crewmember.id;
            _crewmember = crewmember;

            // Needs _shipID and _id from the lines above, because it fetches the ship and crew
            // member by them and overwrites _crewmember.
            BeginNewTurn();

            icon.sprite = Resources.Load<Sprite>(DontDestroy.GetCrewIconPath(crewmember.type));

            // Chip views are built from the crewmember passed in, once; BeginNewTurn refreshes
            // _crewmember but does not rebuild these views.
            foreach (Biochip b in crewmember.biochips)
            {
                BiochipView biochipView = Instantiate(BattleManager.Current.biochipViewPrefab, biochipsContent, false);
                biochipView.Init(b, this);
                _biochips.Add(biochipView);
            }
            SoundController soundController = GetComponent<SoundController>();
            soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.changeWeapon));
            // The sound plays only in states before actions, but the crew becomes active in any
            // state.
            button.onClick.AddListener(() => {
                if (BattleManager.Current.state < GameState.actions)
                {
                    soundController.PlayTrack(SoundsContainer.TrackNames.changeWeapon.ToString());
                }
                BattleManager.Current.activeCrew = this;
            });
        }

        /// <summary>
        /// Each step moves the fill by 0.1 and waits about a frame, so a full open or close takes
        /// about ten frames; _isOpen flips only after the animation finishes.
        /// </summary>
        public IEnumerator Open()
        {
            // In the waiting or actions states the drawer stays put, and BattleManager flashes red
            // instead.
            if (BattleManager.Current.state != GameState.waiting && BattleManager.Current.state != GameState.actions)
            {
                if (!_isOpen)
                {
                    biochipsBg.gameObject.SetActive(true);
                    while (biochipsBg.fillAmount < 1)
                    {
                        biochipsBg.fillAmount += 0.1f;
                        yield return new WaitForSeconds(0);
                    }
                }
                else
                {
                    while (biochipsBg.fillAmount > 0)
                    {
                        biochipsBg.fillAmount -= 0.1f;
                        yield return new WaitForSeconds(0);
                    }
                    biochipsBg.gameObject.SetActive(false);
                }
                _isOpen = !_isOpen;
            }
            else
            {
                BattleManager.Current.FlashingForAction(Color.red);
            }
        }

        /// <summary>
        /// Shows the view only for crew of the active ship. Showing restarts the flashing if a chip
        /// is chosen and closes the drawer. Hiding stops the flashing but keeps changedBiochip, so
        /// the flashing resumes when this ship is active again.
        /// </summary>
        public void ChangeShip()
        {
            if (shipID == BattleManager.Current.activeShip.id)
            {
                gameObject.SetActive(true);
                if (changedBiochip != null)
                {
                    changedBiochipFlashing = StartCoroutine(FlashingBiochip());
                }
                SetClose();
            }
            else
            {
                if (changedBiochip != null)
                {
                    StopCoroutine(changedBiochipFlashing);
                }
                
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Clears any chosen chip first, then refreshes the crew member and closes the drawer
        /// before choosing interference.
        /// </summary>
        public void BeginNewTurn()
        {
            DeactivateOldBiochip();
            Ship ship = (Ship)BattleManager.Current.GetObject(shipID);
            _crewmember = ship.GetCrew(_id);
            SetClose();
            biochipsBg.gameObject.SetActive(false);

            // Interference index: 2 if the crew member is damaged, 0 if their module has more than
            // half its HP, else 1. With hp 100 and currentHP 50, 50 > 50 fails, so index 1 is
            // used.
            if (_crewmember.damaged)
            {
                interference.sprite = FxContainer.Current.crewInterferences[2];
            }
            else
            {
                BattleScene.Bodies.Module m = ship.GetModule(_crewmember.moduleIndex);
                if (m.generalParameters.currentHP > m.generalParameters.hp * 0.5f)
                {
                    interference.sprite = FxContainer.Current.crewInterferences[0];
                }
                else
                {
                    interference.sprite = FxContainer.Current.crewInterferences[1];
                }
            }
        }

        /// <summary>
        /// Replaces any chip already flashing with this one; BiochipView.SetBiochipInCrewView calls
        /// it.
        /// </summary>
        public void ChangeBiochip(BiochipView biochipView)
        {
            DeactivateOldBiochip();
            changedBiochip = biochipView.GetBiochip();
            changedBiochipImage.sprite = biochipView.GetImage();
            changedBiochipFlashing = StartCoroutine(FlashingBiochip());

        }
    }
}
