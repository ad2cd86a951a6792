/*
 * Runs the client side of a turn: a planning countdown that ends the turn when it expires, then an
 * action phase that plays back rotations, engine starts, moves and stored results. StartNewTurn
 * clears resultSave and starts the countdown. ActivePhase replays the turn through AllActions and
 * then reports to Client. During playback a tick coroutine raises _iterationNumber every
 * iterationTime seconds.
 */
using Assets.Battlefield.Scripts.Bodies;
using Assets.Battlefield.Scripts.Bodies.SentObjects;
using Assets.Battlefield.Scripts.Manager.UIManager;
using Assets.Battlefield.Scripts.Results;
using Assets.Battlefield.Scripts.Results.Impls;
using Assets.Utils.Other.BattleUI;
using BattleGrid;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Debug = Assets.Battlefield.Scripts.Utils.Debug;

namespace Assets.Battlefield.Scripts.Manager
{
    class PhaseManager :  AutoSingletonBehaviour<PhaseManager>
    {
        [SerializeField]
        private Text timerText;
        [SerializeField]
        private Slider timerSlider;
        internal Coroutine timer;

        internal int _iterationNumber;
        internal int _maxIterationsCount;

        /// <summary>
        /// Results for the current turn, keyed by body id. AllActions starts Action only for bodies
        /// whose id is present here.
        /// </summary>
        internal Dictionary<int,List<ResultSaver>> resultSave = new Dictionary<int,List<ResultSaver>>();

        internal readonly float iterationTime = 0.75f;

        /// <summary>
        /// True only while the tick holds the last iteration; one more increment follows before the
        /// tick ends.
        /// </summary>
        public bool endActionsPhase
        {
            get
            {
                return _iterationNumber == _maxIterationsCount;
            }
        }

        /// <summary>
        /// Counts down in 0.1 s steps, updating the slider and text, and calls EndTurn once the
        /// time reaches zero or less. A time of 30 gives 300 steps.
        /// </summary>
        private IEnumerator PlaningPhaseTimer(int time)
        {
            float remainingTime = time;
            timerSlider.maxValue = time;
            while (remainingTime > 0)
            {
                remainingTime = remainingTime - 0.1f;
                if (!BattleManager.Current.timerSound.isPlaying)
                {
                    // The whole seconds equal 10 while remaining is in [10, 11). The isPlaying
                    // check stops the track restarting on each of those ticks.
                    if ((int)(remainingTime) == 10)
                    {
                        BattleManager.Current.timerSound.PlayTrack(SoundsContainer.TrackNames.timer10Sec.ToString(), 0f);
                    }
                }
                timerSlider.value = remainingTime;
                timerText.text = BattleManager.FormatFloatToTime(remainingTime);
                yield return new WaitForSeconds(0.1f);
            }
            BattleManager.Current.EndTurn();
            yield return null;
        }

        public void StartNewTurn()
        {
            BattleManager.Current.state = GameState.planing;
            timer = StartCoroutine(PlaningPhaseTimer(BattleManager.Current.turnTime));
            // Emptied so AllActions does not replay the previous turn's results.
            resultSave.Clear();
            UIScroller.Current.ChangeState(UIEvent.beginTurn);
            BattleManager.Current.ChangeActivePoints();
            BattleManager.Current.activeShip = BattleManager.Current.activeShip;         
        }

        public IEnumerator ActivePhase()
        {
            BattleManager.Current.state = GameState.actions;
            HexMapEditor.Current.ClearAllColoredCells();
            yield return StartCoroutine(AllActions());
            Client.Current.EndActionsPhase();
        }


        /// <summary>
        /// Runs three stages, each awaited in full: all bodies rotate, then all ships start
        /// engines, then all bodies move while stored results play. Waiting on the coroutines one
        /// by one adds no time, because they already run together.
        /// </summary>
        private IEnumerator AllActions()
        {

            List<Coroutine> moveCoroutines = new List<Coroutine>();
            List<Coroutine> rotateCoroutines = new List<Coroutine>();
            List<Coroutine> shotCoroutines = new List<Coroutine>();

            List<Coroutine> startEngineCoroutines = new List<Coroutine>();
            foreach (PhysicalBody body in BattleManager.Current.allObjectsList)
            {
                rotateCoroutines.Add(StartCoroutine(body.RotateTo()));               
            }

            for (int i = 0; i < rotateCoroutines.Count; i++)
            {
                yield return rotateCoroutines[i];
            }

            foreach (Ship ship in BattleManager.Current.allObjectsList.OfType<Ship>().ToList())
            {
                startEngineCoroutines.Add(StartCoroutine(ship.StartEngines()));
            }

            for (int i = 0; i < startEngineCoroutines.Count; i++)
            {
                yield return startEngineCoroutines[i];
            }

            // Started first, so _iterationNumber is already 0 when the movement coroutines begin.
            Coroutine cor =  StartCoroutine(IterationTick(moveCoroutines, shotCoroutines));

            foreach (PhysicalBody body in BattleManager.Current.allObjectsList)
            {
                moveCoroutines.Add(StartCoroutine(body.MoveTo()));
                if (resultSave.ContainsKey(body.id))
                {
                    shotCoroutines.Add(StartCoroutine(body.Action(resultSave[body.id])));
                }
            }

            for (int i = 0; i < moveCoroutines.Count; i++)
            {
                yield return moveCoroutines[i];
            }

            for (int i = 0; i < shotCoroutines.Count; i++)
            {
                yield return shotCoroutines[i];
            }

            yield return cor;
        }

        /// <summary>
        /// With _maxIterationsCount 3 the values run 0, 1, 2, 3, 4, one per 0.75 s wait, so the
        /// loop lasts 3.75 s.
        /// </summary>
        private IEnumerator IterationTick(List<Coroutine> moveCoroutines, List<Coroutine> shotCoroutines)
        {            
            _iterationNumber = -1;
            while (_iterationNumber <= _maxIterationsCount)
            {
                _iterationNumber++;
                yield return new WaitForSeconds(iterationTime);
            }
        }



    }

}
