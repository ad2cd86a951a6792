/*
 * Runs the scripted tutorial for the first and second tutorial battles, choosing the script from
 * Globals.currentPhase in Start. Start hides the panels that phase should not show and builds the
 * dialog steps and hint texts. WaitBattleBegin then starts that phase's scenario coroutine once
 * the move button becomes interactable. Each scenario alternates NextDialog, which shows the next
 * TutorialStep and advances step, with ActivateButton, which highlights a UI object or hex cell
 * and binds a callback. After each of these, WaitTap suspends the scenario until the shared onTap
 * flag is set by Tap, by AfterButtonUse or by WaitNewPhase.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BattleGrid;
using UnityEngine;
using UnityEngine.UI;
using Assets.Battlefield;
using Assets.Battlefield.Scripts;
using Assets.Battlefield.Scripts.Bodies;
using Assets.Battlefield.Scripts.Grid;
using Assets.Battlefield.Scripts.Manager;
using Assets.Battlefield.Scripts.Manager.UIManager;
using Assets.Battlefield.Scripts.ShipGrid;
using Assets.Battlefield.Scripts.ViewContainers;

namespace BattleTutorial
{
    /// <summary>
    /// Singleton MonoBehaviour reached through AutoSingletonBehaviour; all of its state belongs to
    /// the one running scenario coroutine.
    /// </summary>
    public class FirstTutorialBattle : AutoSingletonBehaviour<FirstTutorialBattle>
    {
        [Header("For Tutorial UI control")]
        [SerializeField] private Camera cam;
        [SerializeField] private int camMoveSpeed = 100;
        /// <summary>
        /// Index of the next entry in tutorialSteps; only NextDialog reads and increments it, so
        /// the scenario's NextDialog calls must match the step list one for one.
        /// </summary>
        private int step;
        /// <summary>
        /// Set to true by Tap, AfterButtonUse or WaitNewPhase and polled by WaitTap, which clears
        /// it before and after waiting.
        /// </summary>
        private bool onTap;
        /// <summary>
        /// Weapon container being highlighted; GetWeaponArea passes it to BattleManager to show its
        /// shooting area.
        /// </summary>
        private WeaponContainer weapon;

        /// <summary>
        /// Id of the object the camera is moved to. It briefly holds the player's own ship id in
        /// the first battle, so ApproachingTheShip zooms to the player's ship.
        /// </summary>
        private int enemyId;

        /// <summary>
        /// The three distinct shot cells picked in the first battle; they are reused in the same
        /// order for the cancel-shot steps.
        /// </summary>
        private List<HexCell> shots;
        /// <summary>
        /// Energy preset that SetEnergy copies to the active ship and the UI sliders; the scenario
        /// assigns it before each slider highlight.
        /// </summary>
        private EnergyDistribution energyDistribution;
        /// <summary>
        /// Module hex of the opened enemy ship, set by OpenShip and clicked by ShotToShipCell, so
        /// OpenShip has to run first.
        /// </summary>
        private ModuleHex hex;
        private PlayerCrewView mech;
        private BiochipView biochip;
        /// <summary>
        /// Cell passed to the cell form of ActivateButton; AfterHexMoveUse, AfterHexShotUse and
        /// CancelShot act on it when the highlight is tapped.
        /// </summary>
        private HexCell activeCell;
        private HexCell minXCell;

        /// <summary>
        /// Ship view containers found in the scroller in the first battle; their shipID fills
        /// enemyId.
        /// </summary>
        private PlayerShipView playerShipView;
        private PlayerShipView enemyShipView;
        /// <summary>
        /// Handle of the running FlashingSkipText coroutine, kept so ActivateSkip can stop it
        /// before starting a new one.
        /// </summary>
        private Coroutine flashing;
        /// <summary>
        /// Handle of the running ReSizeClickField coroutine, kept so only one pulse animation runs
        /// at a time.
        /// </summary>
        private Coroutine reSizer;

        /// <summary>
        /// Dialog steps for the current phase, built by SetSteps and consumed in order by
        /// NextDialog.
        /// </summary>
        private List<TutorialStep> tutorialSteps;

        /// <summary>
        /// Hint text for each highlighted button; every ButtonForHint value has an entry, so the
        /// lookup in ActivateButton finds a key for any value.
        /// </summary>
        private Dictionary<ButtonForHint, string> clickButtonHints;
        //Объекты UI
        public GameObject darker;
        /// <summary>
        /// Half-transparent overlay shown behind dialogs and during planning phases; EndTurn hides
        /// it and WaitNewPhase restores it.
        /// </summary>
        public GameObject halfDarker;
        /// <summary>
        /// Clickable dialog panel whose Button calls Tap; ActivateSkip toggles whether it accepts
        /// clicks.
        /// </summary>
        public GameObject dialogPanel;
        /// <summary>
        /// Overlay that ActivateButton moves onto the highlighted target.
        /// </summary>
        public GameObject nonDarker;
        /// <summary>
        /// Tap area placed over the highlighted target; Tutorial.ActivateButton binds the step's
        /// callback to it.
        /// </summary>
        public GameObject clickField;
        public GameObject continueText;
        public Text hintText;
        public GameObject hintBg;
        /// <summary>
        /// Image scaled between 0.8 and 1 by ReSizeClickField to pulse the tap area.
        /// </summary>
        public RectTransform clickImage;
        /// <summary>
        /// Index 0 is the top dialog and index 1 the bottom one, chosen by TutorialStep.isTop.
        /// </summary>
        public List<Dialogue> dialogs;
        /// <summary>
        /// Portraits looked up by CrewSprites in NextDialog.
        /// </summary>
        public List<CrewDictionary> sprites;

        [Header("GameObjects")]
        public GameObject vectorButton;
        public Button moveButton;
        public GameObject energyDistributionButton;
        public GameObject energyCountPanel;
        public GameObject crewPanel;
        public GameObject capsuleButton;
        public GameObject exitButton;
        public GameObject timerPanel;
        public GameObject chatPanel;
        public GameObject statePanel;
        public GameObject endTurnButton;
        public GameObject cancelActionsButton;
        /// <summary>
        /// Slider ends for the energy panel. Index 0 is the engines target and also the anchor for
        /// cell highlights, 1 is the shields target and 2 the weapons target, so at least three
        /// entries are needed.
        /// </summary>
        public GameObject[] endSliders;
        public EnergyDistribution uiEnergyDist;
        /// <summary>
        /// Background of the energy panel, hidden by WaitCloseEnergyBg after a preset has been
        /// applied.
        /// </summary>
        public GameObject energyDistributionBg;
        /// <summary>
        /// When true, WaitNewPhase leaves halfDarker off; Start resets it to false.
        /// </summary>
        public bool doNotActivateHalfDarker;

        /// <summary>
        /// Keys into clickButtonHints, one per kind of highlighted action.
        /// </summary>
        private enum ButtonForHint { shipView, move, moveHex, endTurnMove, enemyView, weaponView, shotToEnemy, threeShots, cancel, cancelShots, killEnemy,
                                    energyDistribution, energyToEngines, energyToShields, energyToWeapons, shotIntoScannerArea, shotToModule, capsule,
                                    endTurnShot, endTurnEnergy, endTurn}

        /// <summary>
        /// One line of tutorial dialog: speaker portrait, localized text and whether it goes in the
        /// top or bottom dialog.
        /// </summary>
        public struct TutorialStep
        {
            public CrewSprites type;
            public string phrase;
            public bool isTop;
            public TutorialStep(CrewSprites type, string phrase, bool isTop)
            {
                this.type = type;
                this.phrase = phrase;
                this.isTop = isTop;
            }
            
        }
        /// <summary>
        /// Wires the dialog panel to Tap, configures the UI for the current phase and starts
        /// waiting for the battle to accept input.
        /// </summary>
        void Start()
        {
            dialogPanel.GetComponent<Button>().onClick.AddListener(Tap);
            doNotActivateHalfDarker = false;
            // Phases with no case here keep all panels, get an empty step list and start no
            // scenario in WaitBattleBegin. Complete disables this object and returns before
            // SetSteps, so no tutorial runs.
            switch (Globals.currentPhase)
            {
                case Globals.TutorialPhase.FirstBattle:
                    // The first battle keeps the full darker on so that CloseDarker can fade it
                    // out after the first dialog appears.
                    darker.SetActive(true);
                    energyDistributionButton.SetActive(false);
                    energyCountPanel.SetActive(false);
                    crewPanel.SetActive(false);
                    capsuleButton.SetActive(false);
                    exitButton.SetActive(false);
                    timerPanel.SetActive(false);
                    chatPanel.SetActive(false);
                    break;
                case Globals.TutorialPhase.SecondBattle:
                    crewPanel.SetActive(false);
                    capsuleButton.SetActive(false);
                    chatPanel.SetActive(false);
                    timerPanel.SetActive(false);
                    energyCountPanel.SetActive(false);
                    exitButton.SetActive(false);
                    break;
                case Globals.TutorialPhase.Complete:
                    this.gameObject.SetActive(false);
                    return;
            }
            SetSteps(Globals.currentPhase);

            // Camera movement stays locked while the tutorial drives the camera;
            // DeactivateTutorScript unlocks it.
            BattleManager.Current.canCameraMove = false;
            Debug.Log("Tutorial phase:" + Globals.currentPhase.ToString());
            StartCoroutine(WaitBattleBegin());
        }

        /// <summary>
        /// Builds the ordered dialog list for a phase and the hint text table shared by both
        /// phases.
        /// </summary>
        void SetSteps(Globals.TutorialPhase phase)
        {
             
            tutorialSteps = new List<TutorialStep>();
            switch (phase)
            {
                case Globals.TutorialPhase.FirstBattle:
                    // Nine steps, matching the nine NextDialog calls in
                    // FirstTutorialBattleIEnumerator; adding a call without a step would index
                    // past the end of the list.
                    tutorialSteps.AddRange(new List<TutorialStep>{
                            new TutorialStep(CrewSprites.mechanic, DontDestroy.GetLoc(350), true),
                            new TutorialStep(CrewSprites.captain, DontDestroy.GetLoc(351), false),
                            new TutorialStep(CrewSprites.captain, DontDestroy.GetLoc(352), true),
                            new TutorialStep(CrewSprites.mechanic, DontDestroy.GetLoc(353), true),
                            new TutorialStep(CrewSprites.captain, DontDestroy.GetLoc(354), false),
                            new TutorialStep(CrewSprites.captain, DontDestroy.GetLoc(355), true),
                            new TutorialStep(CrewSprites.mechanic, DontDestroy.GetLoc(356), false),
                            new TutorialStep(CrewSprites.captain, DontDestroy.GetLoc(357), true),
                            new TutorialStep(CrewSprites.captain, DontDestroy.GetLoc(358), true),
                    });
                    break;
                case Globals.TutorialPhase.SecondBattle:
                    // Fourteen steps, matching the fourteen NextDialog calls in
                    // SecondTutorialBattleIEnumerator.
                    tutorialSteps.AddRange(new List<TutorialStep>
                    {
                        new TutorialStep(CrewSprites.mechanic, DontDestroy.GetLoc(367), true),
                        new TutorialStep(CrewSprites.captain, DontDestroy.GetLoc(368), false),
                        new TutorialStep(CrewSprites.mechanic, DontDestroy.GetLoc(369), true),
                        new TutorialStep(CrewSprites.mechanic, DontDestroy.GetLoc(370), true),
                        new TutorialStep(CrewSprites.captain, DontDestroy.GetLoc(371), true),
                        new TutorialStep(CrewSprites.mechanic, DontDestroy.GetLoc(372), true),
                        new TutorialStep(CrewSprites.mechanic, DontDestroy.GetLoc(373), true),
                        new TutorialStep(CrewSprites.mechanic, DontDestroy.GetLoc(374), true),
                        new TutorialStep(CrewSprites.captain, DontDestroy.GetLoc(375), false),
                        new TutorialStep(CrewSprites.mechanic, DontDestroy.GetLoc(468), true),
                        new TutorialStep(CrewSprites.mechanic, DontDestroy.GetLoc(378), true),
                        new TutorialStep(CrewSprites.captain, DontDestroy.GetLoc(379), false),
                        new TutorialStep(CrewSprites.captain, DontDestroy.GetLoc(380), true),
                        new TutorialStep(CrewSprites.mechanic, DontDestroy.GetLoc(381), true),
                    });
                    break;
                    
            }
            // Built for both phases; every enum value is present, so ActivateButton never misses a
            // key.
            clickButtonHints = new Dictionary<ButtonForHint, string>
            {
                { ButtonForHint.shipView, DontDestroy.GetLoc(390) },
                { ButtonForHint.move, DontDestroy.GetLoc(391) },
                { ButtonForHint.cancel, DontDestroy.GetLoc(400) },
                { ButtonForHint.cancelShots, DontDestroy.GetLoc(401) },
                { ButtonForHint.capsule,DontDestroy.GetLoc(439) },
                { ButtonForHint.endTurnMove,DontDestroy.GetLoc(428) },
                { ButtonForHint.enemyView, DontDestroy.GetLoc(394) },
                { ButtonForHint.energyDistribution, DontDestroy.GetLoc(425) },
                { ButtonForHint.energyToEngines, DontDestroy.GetLoc(426) },
                { ButtonForHint.energyToShields, DontDestroy.GetLoc(430) },
                { ButtonForHint.energyToWeapons, DontDestroy.GetLoc(433) },
                { ButtonForHint.killEnemy, DontDestroy.GetLoc(438) },
                { ButtonForHint.moveHex, DontDestroy.GetLoc(392) },
                { ButtonForHint.shotIntoScannerArea, DontDestroy.GetLoc(435) },
                { ButtonForHint.shotToEnemy, DontDestroy.GetLoc(396) },
                { ButtonForHint.shotToModule, DontDestroy.GetLoc(436) },
                { ButtonForHint.threeShots, DontDestroy.GetLoc(399) },
                { ButtonForHint.weaponView,DontDestroy.GetLoc(434) },
                { ButtonForHint.endTurnShot, DontDestroy.GetLoc(437) },
                { ButtonForHint.endTurnEnergy, DontDestroy.GetLoc(431) },
                { ButtonForHint.endTurn, DontDestroy.GetLoc(440) },
            };

        }

        /// <summary>
        /// Polls once per frame until moveButton becomes interactable, then starts the scripted
        /// scenario for the current phase.
        /// </summary>
        private IEnumerator WaitBattleBegin()
        {
            while (!moveButton.interactable) yield return null;

            switch (Globals.currentPhase)
            {
                case Globals.TutorialPhase.FirstBattle:
                    StartCoroutine(FirstTutorialBattleIEnumerator());
                    break;
                case Globals.TutorialPhase.SecondBattle:
                    StartCoroutine(SecondTutorialBattleIEnumerator());
                    break;

            }
            
        }

        /// <summary>
        /// Fades the full darker to transparent black, then hides it and enables tapping to
        /// continue.
        /// </summary>
        private IEnumerator CloseDarker()
        {
            float alpha = this.darker.GetComponent<Image>().color.a;
            while (true)
            {
                while (alpha > 0)
                {
                    // Alpha drops by 0.1 every 0.1 s, so a fully opaque darker fades out in about
                    // ten steps, roughly one second. The colour is rebuilt as black, so any
                    // original tint is dropped.
                    alpha -= 0.1f;
                    darker.GetComponent<Image>().color = new Color(0, 0, 0, alpha);
                    yield return new WaitForSeconds(0.1f);
                }

                
                darker.SetActive(false);
                ActivateSkip(true);
           
                break;
            }
        }

        /// <summary>
        /// Pulses the continue text by moving its green channel between about 0.5 and 1; it runs
        /// until ActivateSkip stops it.
        /// </summary>
        IEnumerator FlashingSkipText()
        {
            Text cText = continueText.GetComponent<Text>();
            float g = cText.color.g;
            while (true)
            {
                while (g > 0.5f)
                {
                    // Steps of 0.05 every 0.05 s, so starting from g = 1 it takes about ten steps
                    // (0.5 s) each way. The three-argument Color sets alpha to 1.
                    g -= 0.05f;
                    cText.color = new Color(cText.color.r, g, cText.color.b);
                    yield return new WaitForSeconds(0.05f);
                }
                yield return null;

                while (g < 1)
                {
                    g += 0.05f;
                    cText.color = new Color(cText.color.r, g, cText.color.b);
                    yield return new WaitForSeconds(0.05f);
                }
                yield return null;
            }

        }

        /// <summary>
        /// Pulses the tap area by shrinking it to about 0.8 and growing it back to 1, forever,
        /// until ActivateButton stops it through reSizer.
        /// </summary>
        IEnumerator ReSizeClickField()
        {
            while (true)
            {
                while (clickImage.localScale.x > 0.8f)
                {
                    // Steps of 0.05 every 0.1 s: 1.0 → 0.95 → 0.9 → 0.85 → 0.8, about 0.4 s each
                    // way. The two-argument Vector3 sets z to 0.
                    clickImage.localScale = new Vector3(clickImage.localScale.x - 0.05f, clickImage.localScale.y - 0.05f);
                    yield return new WaitForSeconds(0.1f);
                }
                yield return null;

                while (clickImage.localScale.x < 1)
                {
                    clickImage.localScale = new Vector3(clickImage.localScale.x + 0.05f, clickImage.localScale.y + 0.05f);
                    yield return new WaitForSeconds(0.1f);
                }
                yield return null;
            }
        }

        /// <summary>
        /// Removes all tutorial overlays and gives camera control back to the player; used once
        /// guidance ends.
        /// </summary>
        private void DeactivateTutorScript()
        {
            halfDarker.SetActive(false);
            dialogPanel.SetActive(false);
            nonDarker.SetActive(false);
            hintBg.SetActive(false);
            BattleManager.Current.canCameraMove = true;
        }

        /// <summary>
        /// Enables or disables tapping the dialog panel to continue. The flashing coroutine is
        /// restarted in both cases, with the previous one stopped first so that only one runs.
        /// </summary>
        private void ActivateSkip(bool activate)
        {
            dialogPanel.GetComponent<Button>().interactable = activate;
            continueText.SetActive(activate);
            if (flashing != null)
            {
                StopCoroutine(flashing);
            }
            flashing = StartCoroutine(FlashingSkipText());
        }

        /// <summary>
        /// Puts the hint box on the side of the tap area away from the screen centre, based on the
        /// signs of the tap area's anchored position.
        /// </summary>
        private void FindPositionForHintBg()
        {
            RectTransform clickFieldTransform = clickField.GetComponent<RectTransform>();
            RectTransform hintTransform = hintBg.GetComponent<RectTransform>();
            float right = 160;
            float up = 30;
            // For example, a tap area at (200, -50) gives right = -160 and up = 30, so the hint
            // sits at (-160, 30).
            if (clickFieldTransform.anchoredPosition.x > 0)
            {
                right = -right;
            }
            if (clickFieldTransform.anchoredPosition.y > 0)
            {
                up = -up;
            }
            hintTransform.anchoredPosition = new Vector2(right, up);
        }

        /// <summary>
        /// Highlights a UI object. It hides the dialog, moves the overlay and tap area onto the
        /// target, binds the action, restarts the pulse and shows the hint text for hintType.
        /// </summary>
        private void ActivateButton(GameObject target, System.Action action, ButtonForHint hintType)
        {
            dialogPanel.SetActive(false);
            Tutorial.Move(nonDarker, target);
            Tutorial.Move(clickField, target);
            Tutorial.ActivateButton(clickField, action);
            if (reSizer != null)
            {
                StopCoroutine(reSizer);
            }
            reSizer = StartCoroutine(ReSizeClickField());
            FindPositionForHintBg();
            hintBg.SetActive(true);
            hintText.text = clickButtonHints[hintType];
        }

        /// <summary>
        /// Highlights a hex cell. The overlay and tap area are first placed on endSliders[0] as an
        /// anchor, then shifted by the cell offset. That offset is the world x/z difference between
        /// targetCell and startCell, divided by the ratio of the two cameras' orthographic sizes.
        /// </summary>
        private void ActivateButton(HexCell targetCell, HexCell startCell, System.Action action, ButtonForHint hintType)
        {
            dialogPanel.SetActive(false);
            activeCell = targetCell;
            // For example, a target at (10, 0, 5) and a start at (4, 0, 1) give (6, 4); with a
            // main size of 10 and a cam size of 5 the ratio is 2, so the offset is (3, 2). Passing
            // the same cell twice gives a zero offset.
            Vector3 cellOffset = new Vector3(activeCell.position.x - startCell.position.x, activeCell.position.z - startCell.position.z) / (Camera.main.orthographicSize/cam.orthographicSize);
            Tutorial.Move(nonDarker, endSliders[0]);
            Tutorial.Move(clickField, endSliders[0]);
            Tutorial.MoveToCell(nonDarker, cellOffset);
            Tutorial.MoveToCell(clickField, cellOffset);
            Tutorial.ActivateButton(clickField, action);
            if (reSizer != null)
            {
                StopCoroutine(reSizer);
            }
            reSizer = StartCoroutine(ReSizeClickField());

            FindPositionForHintBg();
            hintBg.SetActive(true);
            hintText.text = clickButtonHints[hintType];
        }

        /// <summary>
        /// Shared ending for highlight callbacks. It hides the highlight, sets onTap so the pending
        /// WaitTap returns, and relocks the camera.
        /// </summary>
        private void AfterButtonUse()
        {
            hintBg.SetActive(false);
            nonDarker.SetActive(false);
            clickField.SetActive(false);
            onTap = true;
            BattleManager.Current.canCameraMove = false;
        }

        /// <summary>
        /// Posts a request whose JSON has a single "token" field from Tokenizer.GetMd5Hash, and
        /// waits for the send coroutine to finish.
        /// </summary>
        public IEnumerator CompletePhase()
        {
            Debug.Log("CompletePhase start send");
            var request = new Dictionary<string, string>();
            request.Add("token", Tokenizer.GetMd5Hash());
            string json = JsonParcer.JsonParcer.ToJson(request);
            yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_COMPLETE_PHASE, json));
            Debug.Log("CompletePhase send end");
            yield return null;
        }


        //Функционал

        private void ApproachingTheShip()
        {
            // Starts the camera move toward the object with enemyId without waiting for it, then
            // releases the scenario.
            StartCoroutine(BattleManager.Current.MoveAndZoomCam(BattleManager.Current.GetObject(enemyId).transform.position));
            AfterButtonUse();
        }

        private void Evacuation()
        {
            // Queues an evacuation action for the active ship.
            BattleManager.Current.CreateAndSaveEvacuationAction(BattleManager.Current.activeShip.id);
            AfterButtonUse();
        }

        private void AfterMoveUse()
        {
            // Shows the move area, which the scenario then reads back as cells coloured moveRange.
            BattleManager.Current.GetMoveArea();
            AfterButtonUse();
        }

        private void AfterHexMoveUse()
        {
            // Sets the active ship's chosen move cell to the highlighted cell and puts the battle
            // into planning state.
            BattleManager.Current.wrongTapSound.PlayTrack(SoundsContainer.TrackNames.Tap.ToString(), 0);
            BattleManager.Current.activeShip.changedMoveCell = activeCell;
            BattleManager.Current.state = GameState.planing;
            AfterButtonUse();
        }

        private void AfterHexShotUse()
        {
            // Registers a shot at the highlighted cell and paints that cell with the shootTarget
            // colour.
            BattleManager.Current.wrongTapSound.PlayTrack(SoundsContainer.TrackNames.Tap.ToString(), 0);
            BattleManager.Current.activeShip.SetShot(activeCell);
            AutoSingletonBehaviour<HexMapEditor>.Current.SelectColor(EColors.shootTarget);
            AutoSingletonBehaviour<HexMapEditor>.Current.EditCell(activeCell);
            AfterButtonUse();
        }

        private void OpenCrew()
        {
            BattleManager.Current.activeCrew = mech;
            AfterButtonUse();
        }

        private void UseBiochip()
        {
            biochip.GetComponent<Button>().onClick.Invoke();
            AfterButtonUse();
        }

        /// <summary>
        /// Simulates a click on the module hex that OpenShip stored.
        /// </summary>
        private void ShotToShipCell()
        {
            hex.btn.onClick.Invoke();
            AfterButtonUse();
        }

        /// <summary>
        /// Shows the shooting area of the highlighted weapon, which the first battle reads back as
        /// cells coloured shootRange.
        /// </summary>
        private void GetWeaponArea()
        {
            BattleManager.Current.GetShootArea(weapon);
            AfterButtonUse();
        }

        private void OpenEnergyDistribution()
        {
            BattleManager.Current.OpenEnergyDistribution();
            AfterButtonUse();
        }

        private void CancelActions()
        {
            BattleManager.Current.Cancel();
            AfterButtonUse();
        }

        /// <summary>
        /// Ends scripted guidance so that the player plays freely; the scenario coroutine carries
        /// on waiting after this.
        /// </summary>
        private void ContinueBattle()
        {
            AfterButtonUse();
            DeactivateTutorScript();
        }

        /// <summary>
        /// Removes the active ship's actions at the highlighted cell.
        /// </summary>
        private void CancelShot()
        {
            BattleManager.Current.wrongTapSound.PlayTrack(SoundsContainer.TrackNames.Tap.ToString(), 0);
            BattleManager.Current.activeShip.DeleteActions(activeCell);
            AfterButtonUse();
        }

        /// <summary>
        /// Applies the current preset to the active ship and mirrors it on the UI sliders and their
        /// engines value.
        /// </summary>
        private void SetEnergy()
        {
            uiEnergyDist.soundController.PlayTrack(SoundsContainer.TrackNames.justClick.ToString(), 0);
            BattleManager.Current.activeShip.energyDistribution = energyDistribution;
            uiEnergyDist.engines = energyDistribution.engines;
            uiEnergyDist.SetSliders(energyDistribution.engines, energyDistribution.weapons, energyDistribution.shields);
            uiEnergyDist.SetSliders(energyDistribution.engines, energyDistribution.weapons, energyDistribution.shields);
            AfterButtonUse();
        }

        /// <summary>
        /// Opens the enemy ship's module view and stores the first module hex whose CanChange
        /// accepts that ship. The cast requires enemyId to refer to a Ship.
        /// </summary>
        private void OpenShip()
        {
            var enemyIntoScannerArea = (Ship)BattleManager.Current.GetObject(enemyId);
            enemyIntoScannerArea.OpenShip();
            hex = BattleManager.Current.shipModulesGrid.GetComponent<BattleShipGrid>().grid.Find(s => s.CanChange(enemyIntoScannerArea));
            AfterButtonUse();
        }

        /// <summary>
        /// Unlike the other callbacks, it does not call AfterButtonUse. It hides the overlays and
        /// ends the turn, and WaitNewPhase sets onTap later, so the scenario's WaitTap resumes only
        /// once the next planning phase is ready.
        /// </summary>
        private void EndTurn()
        {
           
            hintBg.SetActive(false);
            nonDarker.SetActive(false);
            clickField.SetActive(false);
            halfDarker.SetActive(false);
            BattleManager.Current.EndTurn();
            StartCoroutine(WaitNewPhase());
        }

        /// <summary>
        /// Asks BattleManager to exit the ship, then releases the scenario.
        /// </summary>
        private void ExitBattle()
        {
            BattleManager.Current.ExitShip();
            AfterButtonUse();
        }

        

        //Конец функционала

        //Ожидание событий

        private IEnumerator WaitNewPhase()
        {
            while (BattleManager.Current.state <= GameState.enemyAction) yield return null;

            while (BattleManager.Current.state != GameState.planing) yield return null;

            // Reaching this point means the state first moved past enemyAction and then came back
            // to planing, so the turn resolved and a new planning phase began.
            if (!doNotActivateHalfDarker)
            {
                halfDarker.SetActive(true);
            }
            // The weapon scroller wait is skipped when the active ship is deactivated.
            if (!BattleManager.Current.activeShip.isDeactivated)
            {
                while (!AutoSingletonBehaviour<WeaponScroller>.Current.canChangeContent) yield return null;
            }
            if (crewPanel.active)
            {
                while (!AutoSingletonBehaviour<CrewScroller>.Current.canChangeContent) yield return null;
            }
            // Releases any pending WaitTap only after the scrollers are ready, so highlighted
            // containers exist when the scenario looks them up.
            onTap = true;
        }

        /// <summary>
        /// Waits for the number of ships to grow beyond the count at the call, then for planning
        /// state and ready scrollers; it does not set onTap.
        /// </summary>
        private IEnumerator WaitNewEnemies()
        {
            // A count of 2 ships means the loop waits until at least 3 are present.
            var countShips = BattleManager.Current.allObjectsList.OfType<Ship>().ToList().Count;  
            while (BattleManager.Current.allObjectsList.OfType<Ship>().ToList().Count <= countShips) yield return null;

            while (BattleManager.Current.state != GameState.planing) yield return null;

            while (!AutoSingletonBehaviour<WeaponScroller>.Current.canChangeContent) yield return null;
            if (crewPanel.active)
            {
                while (!AutoSingletonBehaviour<CrewScroller>.Current.canChangeContent) yield return null;
            }
        }

        //Конец событий

        //Диалоги и управления ими

        private void NextDialog()
        {
            // Disables tapping on the dialog, so a tap cannot skip the new text before WaitTap
            // re-enables it 0.1 s later.
            ActivateSkip(false);
            dialogPanel.SetActive(true);
            halfDarker.SetActive(true);
            Debug.Log("Tap step " + step);
            // A top step uses dialogs[0] and clears the bottom message; a bottom step uses
            // dialogs[1] and leaves the top one as it is.
            int dialog = tutorialSteps[step].isTop ? 0 : 1;
            if (dialog == 0)
            {
                dialogs[1].dialog.ResetMessage();
            }
            
            // If no CrewDictionary entry matches the type, Find returns a default struct and the
            // sprite becomes null.
            dialogs[dialog].image.sprite = sprites.Find(s => s.type == tutorialSteps[step].type).sprite;
            dialogs[dialog].dialog.Init(tutorialSteps[step].phrase);
            step++;
        }


        /// <summary>
        /// Suspends the scenario until onTap is set. The flag is cleared first, so a tap from
        /// before the call does not count. The short delay before enabling the skip keeps the tap
        /// that ended the previous step from also ending this one.
        /// </summary>
        private IEnumerator WaitTap()
        {
            onTap = false;
            yield return new WaitForSeconds(0.1f);
            ActivateSkip(true);
            while (!onTap)
            {
                yield return null;
            }
            // Cleared again so the next wait starts from a false flag.
            onTap = false;
        }

        //Сценарий тутора
        private IEnumerator WaitCloseEnergyBg()
        {
            // Half a second before and after hiding the energy background, so the slider change
            // can be seen before the scenario moves on.
            yield return new WaitForSeconds(0.5f);
            energyDistributionBg.SetActive(false);
            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// First battle script: own ship view, move, end turn, enemy view, a single shot, three
        /// shots, cancelling them, and finally free play.
        /// </summary>
        private IEnumerator FirstTutorialBattleIEnumerator()
        {
            // The camera starts on the north-west neighbour of the active ship's cell.
            var startCamPosition =
                BattleManager.Current.activeShip.cell.GetNeighbor(HexDirection.NW);
            yield return StartCoroutine(BattleManager.Current.MoveAndZoomCam(startCamPosition.position));
            NextDialog();
            // The darker fades after the first dialog is shown, so the text is visible while the
            // fade runs.
            yield return StartCoroutine(CloseDarker());
            yield return StartCoroutine(WaitTap());
            NextDialog();
            yield return StartCoroutine(WaitTap());
            // The player's own ship container; its id is put into enemyId so that the first view
            // tap zooms to the player's ship.
            playerShipView = UIScroller.Current.playerShipContainers.Find(s =>
                s.shipID == AutoSingletonBehaviour<BattleManager>.Current.activeShip.id);
            enemyId = playerShipView.shipID;
            ActivateButton(playerShipView.gameObject, ApproachingTheShip, ButtonForHint.shipView);
            yield return StartCoroutine(WaitTap());
            ActivateButton(vectorButton, AfterMoveUse, ButtonForHint.move);
            yield return StartCoroutine(WaitTap());
            List<HexCell> cells = new List<HexCell>();
            cells.AddRange(AutoSingletonBehaviour<HexMapEditor>.Current.GetColoredCells(EColors.moveRange));
            // Keeps move-range cells within distance 4 of the ship, excluding the ship's own cell.
            // Cells at distances 1 to 6 leave those at 1 to 4, and one of them is picked at
            // random.
            cells.RemoveAll(s =>
                AutoSingletonBehaviour<HexMapEditor>.Current.GetDistance(s, BattleManager.Current.activeShip.cell) > 4 ||
                s.Equals(BattleManager.Current.activeShip.cell));

            var cell = cells[UnityEngine.Random.Range(0, cells.Count)];

            ActivateButton(cell, BattleManager.Current.activeShip.cell, AfterHexMoveUse, ButtonForHint.moveHex);

            yield return StartCoroutine(WaitTap());
            // The next WaitTap returns only when WaitNewPhase sets onTap after the turn resolves.
            ActivateButton(endTurnButton, EndTurn, ButtonForHint.endTurnMove);
            yield return StartCoroutine(WaitTap());
            NextDialog();
            yield return StartCoroutine(WaitTap());
            // The first container that is not the player's ship is taken as the enemy.
            enemyShipView = UIScroller.Current.playerShipContainers.Find(s =>
                s.shipID != AutoSingletonBehaviour<BattleManager>.Current.activeShip.id);
            enemyId = enemyShipView.shipID;
            ActivateButton(enemyShipView.gameObject, ApproachingTheShip, ButtonForHint.enemyView);
            yield return StartCoroutine(WaitTap());
            // The weapon whose desc lies in 49..51 inclusive; its index selects the visible weapon
            // container.
            var plasma = BattleManager.Current.activeShip.GetWeapons().Find(s => s.desc >= 49 && s.desc <= 51);
            weapon = UIScroller.Current.weaponContainers.Find(s => s.isActiveAndEnabled && s.weaponIndex == plasma.index);
            ActivateButton(weapon.gameObject, GetWeaponArea, ButtonForHint.weaponView);
            yield return StartCoroutine(WaitTap());
            // Target and start are the same cell, so the highlight uses a zero cell offset.
            ActivateButton(BattleManager.Current.GetObject(enemyId).cell, BattleManager.Current.GetObject(enemyId).cell,
                AfterHexShotUse, ButtonForHint.shotToEnemy);
            yield return StartCoroutine(WaitTap());
            NextDialog();
            yield return StartCoroutine(WaitTap());
            NextDialog();
            yield return StartCoroutine(WaitTap());
            ActivateButton(endTurnButton, EndTurn, ButtonForHint.endTurnShot);
            yield return StartCoroutine(WaitTap());
            enemyId = enemyShipView.shipID;


            yield return StartCoroutine(
                BattleManager.Current.MoveAndZoomCam(BattleManager.Current.GetObject(enemyId).transform.position));
            NextDialog();
            yield return StartCoroutine(WaitTap());
            NextDialog();
            yield return StartCoroutine(WaitTap());
            // && binds tighter than ||, so this matches desc in 46..48 or desc equal to 68.
            var turret = BattleManager.Current.activeShip.GetWeapons().Find(s => s.desc >= 46 && s.desc <= 48 || s.desc == 68);
            weapon = UIScroller.Current.weaponContainers.Find(s => s.isActiveAndEnabled && s.weaponIndex == turret.index);
            ActivateButton(weapon.gameObject, GetWeaponArea, ButtonForHint.weaponView);
            yield return StartCoroutine(WaitTap());
            List<HexCell> shotCells = new List<HexCell>();
            shotCells.AddRange(AutoSingletonBehaviour<HexMapEditor>.Current.GetColoredCells(EColors.shootRange));
            var enemy = BattleManager.Current.allObjectsList.Find(s =>
                s.type == ECreatableObjects.ship && ((Ship)s).allyState == AllyState.enemy);
            // Keeps shoot-range cells within distance 2 of the enemy, excluding the enemy's own
            // cell.
            shotCells.RemoveAll(s => AutoSingletonBehaviour<HexMapEditor>.Current.GetDistance(s, enemy.cell) > 2 ||
                                     s.Equals(enemy.cell));

            // Removing each picked cell before the next pick keeps the three shots distinct; at
            // least three candidate cells are needed.
            shots = new List<HexCell>();
            shots.Add(shotCells[UnityEngine.Random.Range(0, shotCells.Count)]);
            shotCells.Remove(shots.Last());
            shots.Add(shotCells[UnityEngine.Random.Range(0, shotCells.Count)]);
            shotCells.Remove(shots.Last());
            shots.Add(shotCells[UnityEngine.Random.Range(0, shotCells.Count)]);
            ActivateButton(shots[0], enemy.cell, AfterHexShotUse, ButtonForHint.threeShots);
            yield return StartCoroutine(WaitTap());

            ActivateButton(shots[1], enemy.cell, AfterHexShotUse, ButtonForHint.threeShots);
            yield return StartCoroutine(WaitTap());
            
            ActivateButton(shots[2], enemy.cell, AfterHexShotUse, ButtonForHint.threeShots);
            yield return StartCoroutine(WaitTap());
            NextDialog();
            yield return StartCoroutine(WaitTap());
            ActivateButton(cancelActionsButton, CancelActions, ButtonForHint.cancel);
            yield return StartCoroutine(WaitTap());

            // The three shot cells are repainted as targets before each one is tapped to cancel
            // it.
            AutoSingletonBehaviour<HexMapEditor>.Current.SelectColor(EColors.shootTarget);
            foreach (var shot in shots)
            {
                AutoSingletonBehaviour<HexMapEditor>.Current.EditCell(shot);
            }
            ActivateButton(shots[0], enemy.cell, CancelShot, ButtonForHint.cancelShots);
            yield return StartCoroutine(WaitTap());
            ActivateButton(shots[1], enemy.cell, CancelShot, ButtonForHint.cancelShots);
            yield return StartCoroutine(WaitTap());
            ActivateButton(shots[2], enemy.cell, CancelShot, ButtonForHint.cancelShots);
            yield return StartCoroutine(WaitTap());

            // Clears any remaining planned actions before the final dialog.
            BattleManager.Current.CancelAll();
            NextDialog();
            yield return StartCoroutine(WaitTap());
            // Tapping the enemy calls ContinueBattle, which ends guidance for this battle.
            ActivateButton(BattleManager.Current.GetObject(enemyId).cell, BattleManager.Current.GetObject(enemyId).cell,
                ContinueBattle, ButtonForHint.killEnemy);
            yield return StartCoroutine(WaitTap());
        }

        /// <summary>
        /// Second battle script: move, three energy presets, a scanner shot on an enemy module,
        /// free play until new ships appear, then evacuation and end turns.
        /// </summary>
        private IEnumerator SecondTutorialBattleIEnumerator()
        {
            // There is no darker fade in this phase, so the half overlay is switched on directly.
            halfDarker.SetActive(true);
            ActivateButton(vectorButton, AfterMoveUse, ButtonForHint.move);
            yield return StartCoroutine(WaitTap());
            NextDialog();
            yield return StartCoroutine(WaitTap());
            NextDialog();
            yield return StartCoroutine(WaitTap());
            ActivateButton(energyDistributionButton, OpenEnergyDistribution, ButtonForHint.energyDistribution);
            yield return StartCoroutine(WaitTap());
            NextDialog();
            yield return StartCoroutine(WaitTap());
            // Preset paired with the engines slider end and the engines hint.
            energyDistribution = new EnergyDistribution(100, 0, 0);
            ActivateButton(endSliders[0], SetEnergy, ButtonForHint.energyToEngines);
            yield return StartCoroutine(WaitTap());
            yield return StartCoroutine(WaitCloseEnergyBg());
            var enemy = BattleManager.Current.allObjectsList.Find(s => s.type == ECreatableObjects.ship && ((Ship)s).allyState == AllyState.enemy);
            enemyId = enemy.id;
            yield return StartCoroutine(BattleManager.Current.MoveAndZoomCam(BattleManager.Current.GetObject(enemyId).transform.position));
            List<HexCell> cells = new List<HexCell>();
            cells.AddRange(AutoSingletonBehaviour<HexMapEditor>.Current.GetColoredCells(EColors.moveRange));
            // Picks the move cell whose distance to the enemy is closest to 3; ties keep the
            // earlier cell. Distances 5, 2, 3 select 5, then 2 (off by 1), then 3 (off by 0).
            var minDistanceCell = cells.First();
            foreach (var cell in cells)
            {
                if (Mathf.Abs(AutoSingletonBehaviour<HexMapEditor>.Current.GetDistance(cell, enemy.cell) - 3) < Mathf.Abs(AutoSingletonBehaviour<HexMapEditor>.Current.GetDistance(minDistanceCell, enemy.cell) - 3))
                    minDistanceCell = cell;

            }
            // The camera was just centred on the enemy, so the enemy's cell is the start of the
            // offset.
            ActivateButton(minDistanceCell, enemy.cell, AfterHexMoveUse, ButtonForHint.moveHex);
           
            yield return StartCoroutine(WaitTap());
            ActivateButton(endTurnButton, EndTurn, ButtonForHint.endTurnMove);
            yield return StartCoroutine(WaitTap());
            ActivateButton(energyDistributionButton, OpenEnergyDistribution, ButtonForHint.energyDistribution);
            yield return StartCoroutine(WaitTap());
            NextDialog();
            yield return StartCoroutine(WaitTap());
            // Preset paired with the shields slider end.
            energyDistribution = new EnergyDistribution(0, 0, 100);
            ActivateButton(endSliders[1], SetEnergy, ButtonForHint.energyToShields);
            yield return StartCoroutine(WaitTap());
            yield return StartCoroutine(WaitCloseEnergyBg());
            ActivateButton(endTurnButton, EndTurn, ButtonForHint.endTurnEnergy);
            yield return StartCoroutine(WaitTap());
            
            ActivateButton(energyDistributionButton, OpenEnergyDistribution, ButtonForHint.energyDistribution);
            yield return StartCoroutine(WaitTap());
            NextDialog();
            yield return StartCoroutine(WaitTap());
            // Preset paired with the weapons slider end.
            energyDistribution = new EnergyDistribution(0, 100, 0);
            ActivateButton(endSliders[2], SetEnergy, ButtonForHint.energyToWeapons);
            yield return StartCoroutine(WaitTap());
            yield return StartCoroutine(WaitCloseEnergyBg());
            NextDialog();
            yield return StartCoroutine(WaitTap());
            var turret = BattleManager.Current.activeShip.GetWeapons().Find(s => s.desc >= 46 && s.desc <= 48 || s.desc == 68);
            weapon = UIScroller.Current.weaponContainers.Find(s => s.isActiveAndEnabled && s.weaponIndex == turret.index);
            ActivateButton(weapon.gameObject, GetWeaponArea, ButtonForHint.weaponView);
            yield return StartCoroutine(WaitTap());
            yield return StartCoroutine(BattleManager.Current.MoveAndZoomCam(BattleManager.Current.GetObject(enemyId).transform.position));
            // Tapping the enemy cell calls OpenShip, which fills hex for the module step that
            // follows.
            ActivateButton(BattleManager.Current.GetObject(enemyId).cell, BattleManager.Current.GetObject(enemyId).cell,
                OpenShip, ButtonForHint.shotIntoScannerArea);
            yield return StartCoroutine(WaitTap());
            NextDialog();
            yield return StartCoroutine(WaitTap());
            ActivateButton(hex.gameObject, ShotToShipCell, ButtonForHint.shotToModule);
            yield return StartCoroutine(WaitTap());
            // Closes the module view before the end-turn step.
            BattleManager.Current.CloseShip();

            ActivateButton(endTurnButton, EndTurn, ButtonForHint.endTurnShot);
            yield return StartCoroutine(WaitTap());
            NextDialog();
            yield return StartCoroutine(WaitTap());
            NextDialog();
            yield return StartCoroutine(WaitTap());
            yield return StartCoroutine(BattleManager.Current.MoveAndZoomCam(BattleManager.Current.GetObject(enemyId).transform.position));
            // ContinueBattle ends guidance; the script then waits for more ships to appear before
            // its next dialog.
            ActivateButton(BattleManager.Current.GetObject(enemyId).cell, BattleManager.Current.GetObject(enemyId).cell, ContinueBattle,
                ButtonForHint.killEnemy);
            yield return StartCoroutine(WaitTap());
            yield return StartCoroutine(WaitNewEnemies());  
            NextDialog();
            yield return StartCoroutine(WaitTap());
            // Guidance is removed while the player finishes the turn; WaitNewPhase restores
            // halfDarker for the dialogs that follow.
            DeactivateTutorScript();
            yield return StartCoroutine(WaitNewPhase());
            NextDialog();
            yield return StartCoroutine(WaitTap());
            NextDialog();
            yield return StartCoroutine(WaitTap());
            // The capsule button, hidden in Start for this phase, is shown only now for the
            // evacuation step.
            capsuleButton.SetActive(true);
            ActivateButton(capsuleButton, Evacuation, ButtonForHint.capsule);
            yield return StartCoroutine(WaitTap());
            ActivateButton(endTurnButton, EndTurn, ButtonForHint.endTurn);
            yield return StartCoroutine(WaitTap());
            NextDialog();
            yield return StartCoroutine(WaitTap());
            ActivateButton(endTurnButton, EndTurn, ButtonForHint.endTurn);
            yield return StartCoroutine(WaitTap());
            NextDialog();
            yield return StartCoroutine(WaitTap());
            // The last highlight has no WaitTap after it, so the script ends here; tapping it
            // still ends the turn.
            ActivateButton(endTurnButton, EndTurn, ButtonForHint.endTurn);
        }
        //Конец сценария

        public void Tap()
        {
            // Called by the dialog panel's Button to release the pending WaitTap.
            onTap = true;
        }

        /// <summary>
        /// Serialized pair linking a crew type to its portrait, set up in the inspector.
        /// </summary>
        [System.Serializable]
        public struct CrewDictionary
        {
            public CrewSprites type;
            public Sprite sprite;
        }

        /// <summary>
        /// Speakers used by TutorialStep and the sprites lookup.
        /// </summary>
        public enum CrewSprites { captain, mechanic }

        /// <summary>
        /// One dialog slot: the message component and its portrait image.
        /// </summary>
        [System.Serializable]
        public struct Dialogue
        {
            public DialogMessage dialog;
            public Image image;
        }
    }
}
