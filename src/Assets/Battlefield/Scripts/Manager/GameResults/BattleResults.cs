/*
 * Drives the end-of-battle results screen: a scrolling body of up to four panels that the player
 * pages through with next and back buttons. The panels show the outcome, rank and level, per-ship
 * details and per-ship rewards. Init hides panels that do not apply and derives the step count
 * from the panels still active. It then fills those panels from the static WinLose data and clears
 * WinLose. ChangeScrollStep moves the current step and animates bodyScrollbar toward nowStep *
 * stepSize. In tutorial battles the exit button stays disabled until the tutorial phase coroutine
 * finishes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Battlefield.Scripts.Bodies;
using GServer.Containers;
using UnityEngine;
using UnityEngine.UI;
using Utils;
namespace Assets.Battlefield.Scripts.Manager.GameResults
{
    internal class BattleResults : AutoSingletonBehaviour<BattleResults>
    {
        [Header("Resources")]
        [SerializeField]
        private ShipAllInfo shipInfoPrefab;
        [SerializeField]
        private RewardsShip rewardsShipPrefab;

        [Header("Main UI Elements")]
        [SerializeField]
        private Button buttonNext;
        [SerializeField]
        private Button buttonBack;
        [SerializeField]
        private Button exitButton;
        [SerializeField]
        private Text exitButtonText;
        [SerializeField]
        private Scrollbar bodyScrollbar;
        [SerializeField]
        private List<GameObject> panels;
        [SerializeField]
        private Text headerText;

        [Header("First Step UI Elements")]
        [SerializeField]
        private GameObject[] winLostPanels;
        [SerializeField]
        private GameObject[] winStars;
        [SerializeField]
        private Text resultText;
        /// <summary>
        /// Result label color: white on a win, orange-red (1, 0.25, 0) on a loss.
        /// </summary>
        private Color resultTextColor => WinLose.win ? Color.white : new Color(1, 0.25f, 0);

        [Header("Second Step UI Elements")]
        [SerializeField]
        private Image rankImage;
        [SerializeField]
        private Text rankValueText;
        [SerializeField]
        private Slider rankSlider;
        [SerializeField]
        private Text rankSliderText;
        [SerializeField]
        private Image playerProfileImage;
        [SerializeField]
        private Text levelValueText;
        [SerializeField]
        private Slider levelSlider;
        [SerializeField]
        private Text levelSliderText;

        [Header("Third Step UI Elements")]
        [SerializeField]
        private GameObject contentForShipInfoPrefabs;

        [Header("Fourth Step UI Elements")]
        [SerializeField]
        private GameObject contentForShipRewards;

        /// <summary>
        /// Scrollbar distance between neighbouring steps; IdentifyCountOfSteps recomputes it, so
        /// these starting values only hold before Init.
        /// </summary>
        private float stepSize = 0.25f;
        /// <summary>
        /// Current step index, kept within 0..maxSteps by ChangeNowStep.
        /// </summary>
        private int nowStep;
        private int maxSteps = 4;
        /// <summary>
        /// The running scroll animation, if any; ChangeStep nulls it when done, so ChangeScrollStep
        /// can tell whether one must be stopped.
        /// </summary>
        private Coroutine changeStepCoroutine;
        private Coroutine allPanelsAnimationCoroutine;
        private List<ShipAllInfo> allShipInfos = new List<ShipAllInfo>();
        private List<RewardsShip> shipRewards = new List<RewardsShip>();


        /// <summary>
        /// Prefab that ShipAllInfo instantiates through this singleton, which is why it is internal
        /// rather than private.
        /// </summary>
        [SerializeField]
        internal ObjectInfo objectInfoPrefab;

        /// <summary> Calculates the count of active panels and choose the battle step size </summary>
        private void IdentifyCountOfSteps()
        {
            // Steps are the gaps between active panels. For example, 4 active panels give maxSteps
            // 3 and stepSize 1/3, so step 2 sits at scrollbar value 0.667.
            maxSteps = panels.FindAll(s => s.activeSelf).Count - 1;
            stepSize = 1f / maxSteps;
        }

        /// <summary> Waits end of checkin campaign phase </summary>
        private IEnumerator WaitOfNextPhase()
        {
            // Dims and locks the exit button while the tutorial finishes its phase.
            exitButton.interactable = false;
            exitButtonText.color = new Color(1, 1, 1, 0.7f);
            if (Globals.currentPhase == Globals.TutorialPhase.SecondBattle)
            {
                BattleTutorial.FirstTutorialBattle.Current.doNotActivateHalfDarker = true;
            }

            // Unlocks only after the tutorial's CompletePhase coroutine has finished.
            yield return StartCoroutine(BattleTutorial.FirstTutorialBattle.Current.CompletePhase());
            exitButton.interactable = true;
            exitButtonText.color = Color.white;
        }

        private IEnumerator ChangeStep()
        {
            var nextValue = nowStep * stepSize;
            // Moves a tenth of a step per frame toward the target. With stepSize 1/3 it moves 1/30
            // per frame, stops once within 1/30, then snaps exactly to the target.
            while (Mathf.Abs(bodyScrollbar.value - nextValue) > stepSize / 10)
            {
                bodyScrollbar.value += nextValue > bodyScrollbar.value ? stepSize / 10 : -stepSize / 10;
                yield return new WaitForEndOfFrame();
            }
            bodyScrollbar.value = nextValue;
            // Marks that no scroll animation is running any more.
            changeStepCoroutine = null;
        }
        private void ChangeNowStep(bool back)
        {
            nowStep = back ? nowStep - 1 : nowStep + 1;
            // Clamping makes extra presses at either end harmless.
            nowStep = Mathf.Clamp(nowStep, 0, maxSteps);
            SetButtonsInteractable();
        }
        private void SetButtonsInteractable()
        {
            // Back is hidden on the first step and Next on the last, so the player cannot page
            // past either end.
            buttonBack.gameObject.SetActive(nowStep != 0);
            buttonNext.gameObject.SetActive(nowStep != maxSteps);
        }

        /// <summary> Deactivates panels according to battle results </summary>
        private void DeactivatePanels(bool tutorial)
        {
            // Tutorial battles hide panels[1], the rank and level panel.
            if (tutorial)
            {
                panels[1].SetActive(false);
            }
            if (!WinLose.haveRewards)
            {
                // Without rewards, every panel between the first and last is hidden; with five
                // panels only 0 and 4 stay. Hidden panels are neither filled nor counted as steps.
                for (var i = 1; i < panels.Count - 1; i++)
                {
                    panels[i].SetActive(false);
                }
            }
            else
            {
                // With rewards, only the last panel is hidden.
                panels.Last().SetActive(false);
            }
        }
        /// <summary> Sets up ui elements values according to battle results </summary>
        private void SetValuesInPanels()
        {
            // Panels are addressed by fixed index, so the Inspector order must be 0 outcome, 1
            // rank and level, 2 ship details, 3 rewards.
            if (panels[0].activeSelf)
            {
                resultText.text = WinLose.win ? DontDestroy.GetLoc(327) : DontDestroy.GetLoc(328);
                resultText.color = resultTextColor;

                winLostPanels[0].SetActive(!WinLose.win);
                winLostPanels[1].SetActive(WinLose.win);

                if (WinLose.win)
                {
                    // resources[0] is the number of stars to light and must not exceed
                    // winStars.Length.
                    for (var i = 0; i < WinLose.resources[0]; i++)
                    {
                        winStars[i].SetActive(true);
                    }
                }
            }
            
            if (panels[1].activeSelf)
            {
                // Values come from fixed positions in WinLose.resources: index 2 is the rank id
                // and 4 its progress, 6 the level and 8 its progress. The slider maximum is the
                // req of the matching entry, so progress 40 of req 100 shows "40 / 100".
                rankImage.sprite = DontDestroy.GetRankSprite(WinLose.resources[2]);
                rankValueText.text = "" + WinLose.resources[2];
                rankSlider.maxValue = DontDestroy.GetRankById(true, WinLose.resources[2]).req;
                rankSlider.value = WinLose.resources[4];
                rankSliderText.text = rankSlider.value + " / " + rankSlider.maxValue;

                levelValueText.text = "" + WinLose.resources[6];
                levelSlider.maxValue = DontDestroy.GetRankById(false, WinLose.resources[6]).req;
                levelSlider.value = WinLose.resources[8];
                levelSliderText.text = levelSlider.value + " / " + levelSlider.maxValue;
            }
         
            if (panels[2].activeSelf)
            {
                // One ShipAllInfo block per ship goes under the details content, and allShipInfos
                // keeps each instance.
                foreach (var shipChanges in WinLose.shipChanges)
                {
                    var allInfo = Instantiate(shipInfoPrefab, contentForShipInfoPrefabs.transform, false);
                    allInfo.Init(shipChanges);
                    allShipInfos.Add(allInfo);
                }
            }
       
            if (panels[3].activeSelf)
            {
                // One RewardsShip block per ship goes under the rewards content.
                foreach (var shipChanges in WinLose.shipChanges)
                {
                    var rewards = Instantiate(rewardsShipPrefab, contentForShipRewards.transform, false);
                    rewards.Init(shipChanges);
                    shipRewards.Add(rewards);
                }
            }
        }
        /// <summary> Sets up final values manually. Is necessary for animation stop </summary>
        private void SetFinalValues()
        {
        }
       
        public void Init(bool tutorial)
        {
            // Order matters: panels must be hidden before steps are counted, and SetValuesInPanels
            // must read WinLose before Clear empties it at the end.
            DeactivatePanels(tutorial);
            IdentifyCountOfSteps();
            nowStep = 0;
            bodyScrollbar.value = 0;
            SetButtonsInteractable();
            // The camera is locked while results are shown.
            BattleManager.Current.canCameraMove = false;
            SetValuesInPanels();
            if (tutorial)
            {
                StartCoroutine(WaitOfNextPhase());
            }
            // Afterwards WinLose holds no results, so the panels can be filled only once per
            // ReadFromDs.
            WinLose.Clear();
        }

        public void ChangeScrollStep(bool back)
        {
            // A running panel animation is stopped and its final values applied before the step
            // changes.
            if (allPanelsAnimationCoroutine != null)
            {
                StopCoroutine(allPanelsAnimationCoroutine);
                SetFinalValues();
            }
            ChangeNowStep(back);
            // Only one scroll animation may run; the old one is stopped so it does not pull the
            // scrollbar toward an outdated target.
            if (changeStepCoroutine != null)
            {
                StopCoroutine(changeStepCoroutine);
            }
            changeStepCoroutine = StartCoroutine(ChangeStep());
        }
    }
}
