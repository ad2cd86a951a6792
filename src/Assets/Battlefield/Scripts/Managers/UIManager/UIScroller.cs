/*
 * Shows and hides the battle HUD for each phase of a turn. ChangeState maps a UI event to a state,
 * and OpenAndCloseUI turns that state into on/off flags per element. A coroutine then applies the
 * flags through the crew, weapon and end-turn scrollers. Current and previous flags sit in static
 * dictionaries, so end-turn row buttons move only when their flag changed. MoveUIElement
 * separately slides the weapon info panel in and out.
 */
using Assets.Battlefield.Scripts.ViewContainers;
using Assets.Scripts.ViewContainers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = Assets.Battlefield.Scripts.Utils.Debug;

namespace Assets.Battlefield.Scripts.Manager.UIManager
{
    public class UIScroller : AutoSingletonBehaviour<UIScroller>
    {

        /// <summary>
        /// The shown and hidden positions of the weapon info panel sit this far either side of zero
        /// along its slide axis.
        /// </summary>
        private static readonly float WEAPON_INFO_PANEL_POSITION_X = 92;

        public RectTransform weaponInfoPanel;
        public List<WeaponContainer> weaponContainers = new List<WeaponContainer>();
        public List<PlayerCrewView> crewContainers = new List<PlayerCrewView>();
        public List<PlayerShipView> playerShipContainers = new List<PlayerShipView>();

        /// <summary>
        /// Each handle's coroutine is stopped before a new one starts, so at most one of each kind
        /// runs.
        /// </summary>
        private static Coroutine changeWeaponCoroutine;
        private static Coroutine changeShipCoroutine;


        private static UIState nowUIState;
        /// <summary>
        /// All five elements are preset, so indexer lookups never miss.
        /// </summary>
        private static Dictionary<UIElements, bool> uiElementStates = new Dictionary<UIElements, bool>()
        {
            { UIElements.endTurnButton, false},
            { UIElements.weaponContainers, false},
            { UIElements.moveButton, false},
            { UIElements.crewContainers, false},
            { UIElements.energyDistButton, false},
        };
        /// <summary>
        /// Holds the flags from before the last OpenAndCloseUI call; compared with uiElementStates
        /// so buttons toggle only on change.
        /// </summary>
        private static Dictionary<UIElements, bool> previousUIElementStates = new Dictionary<UIElements, bool>()
        {
            { UIElements.endTurnButton, false},
            { UIElements.weaponContainers, false},
            { UIElements.moveButton, false},
            { UIElements.crewContainers, false},
            { UIElements.energyDistButton, false},
        };

        /// <summary>
        /// Gives the position along moveVector: for Vector2.left, (x, y)·(-1, 0) = -x.
        /// </summary>
        private static float DotProduct(Vector2 vectorOne, Vector2 vectorTwo)
        {
            return vectorOne.x * vectorTwo.x + vectorOne.y * vectorTwo.y;
        }

        /// <summary>
        /// With changeShip set, the containers are hidden and the scrollers' cor coroutines awaited
        /// before every container gets ChangeShip, so the swap happens out of view. Crew and weapon
        /// visibility are then always reapplied. End-turn row buttons 0 (move), 1 (end turn) and 2
        /// (energy distribution) are opened or closed only when their flag changed.
        /// </summary>
        private IEnumerator ShowOrNotUIElementsEnumerator(bool changeShip)
        {
            if (changeShip)
            {
                CrewScroller.Current.ShowOrNotCrewmembers(false);
                WeaponScroller.Current.ShowOrNotWeaponContainers(false);

                yield return CrewScroller.Current.cor;
                yield return WeaponScroller.Current.cor;

                foreach (ContainerController wc in weaponContainers)
                {
                    wc.ChangeShip();
                }

                foreach (ContainerController playerContainer in crewContainers)
                {
                    playerContainer.ChangeShip();
                }

                foreach (ContainerController pshipContainer in playerShipContainers)
                {
                    pshipContainer.ChangeShip();
                }
            }

            CrewScroller.Current.ShowOrNotCrewmembers(uiElementStates[UIElements.crewContainers]);
            WeaponScroller.Current.ShowOrNotWeaponContainers(uiElementStates[UIElements.weaponContainers]);
            if(previousUIElementStates[UIElements.moveButton] != uiElementStates[UIElements.moveButton])
                EndTurnButtonScroller.Current.OpenOrCloseOneElement(0, uiElementStates[UIElements.moveButton]);
            if (previousUIElementStates[UIElements.endTurnButton] != uiElementStates[UIElements.endTurnButton])
                EndTurnButtonScroller.Current.OpenOrCloseOneElement(1, uiElementStates[UIElements.endTurnButton]);
            if (previousUIElementStates[UIElements.energyDistButton] != uiElementStates[UIElements.energyDistButton])
                EndTurnButtonScroller.Current.OpenOrCloseOneElement(2, uiElementStates[UIElements.energyDistButton]);
        }

        /// <summary>
        /// Previous flags are saved before the switch overwrites them. Only the ship state sets
        /// changeShip, so every call in that state reruns the hide-and-refresh sequence.
        /// </summary>
        private void OpenAndCloseUI()
        {

            var changeShip = false;
            SavePreviousUIElementStates();
            switch (nowUIState)
            {
                case UIState.actions:
                    uiElementStates[UIElements.crewContainers] = false;
                    uiElementStates[UIElements.weaponContainers] = false;
                    uiElementStates[UIElements.moveButton] = false;
                    uiElementStates[UIElements.energyDistButton] = false;
                    uiElementStates[UIElements.endTurnButton] = false;
                    break;
                case UIState.deactivatedShip:
                    uiElementStates[UIElements.crewContainers] = false;
                    uiElementStates[UIElements.weaponContainers] = false;
                    uiElementStates[UIElements.moveButton] = false;
                    uiElementStates[UIElements.energyDistButton] = false;
                    uiElementStates[UIElements.endTurnButton] = true;
                    break;
                case UIState.ship:
                    changeShip = true;
                    uiElementStates[UIElements.crewContainers] = true;
                    uiElementStates[UIElements.weaponContainers] = true;
                    uiElementStates[UIElements.moveButton] = true;
                    uiElementStates[UIElements.energyDistButton] = true;
                    uiElementStates[UIElements.endTurnButton] = true;
                    break;
            }

            if(changeShipCoroutine != null)
            {
                StopCoroutine(changeShipCoroutine);
            }

            changeShipCoroutine = StartCoroutine(ShowOrNotUIElementsEnumerator(changeShip));
        }

        private void SavePreviousUIElementStates()
        {
            previousUIElementStates[UIElements.crewContainers] = uiElementStates[UIElements.crewContainers];
            previousUIElementStates[UIElements.weaponContainers] = uiElementStates[UIElements.weaponContainers];
            previousUIElementStates[UIElements.moveButton] = uiElementStates[UIElements.moveButton];
            previousUIElementStates[UIElements.energyDistButton] = uiElementStates[UIElements.energyDistButton];
            previousUIElementStates[UIElements.endTurnButton] = uiElementStates[UIElements.endTurnButton];
        }

        /// <summary>
        /// beginTurn also resets every container for the new turn. beginTurn and changeShip choose
        /// deactivatedShip or ship from the active ship, and endTurn chooses actions, which hides
        /// everything. OpenAndCloseUI runs for any event, so an unhandled one just reapplies the
        /// current state.
        /// </summary>
        public void ChangeState(UIEvent state)
        {

            switch (state)
            {

                case UIEvent.beginTurn:

                    foreach (ContainerController wc in weaponContainers)
                    {
                        wc.BeginNewTurn();
                    }

                    foreach (ContainerController playerContainer in crewContainers)
                    {
                        playerContainer.BeginNewTurn();
                    }

                    foreach (ContainerController pshipContainer in playerShipContainers)
                    {
                        pshipContainer.BeginNewTurn();
                    }

                    nowUIState = BattleManager.Current.activeShip.isDeactivated ? UIState.deactivatedShip : UIState.ship;
                    break;

                case UIEvent.endTurn:
                    nowUIState = UIState.actions;
                    break;

                case UIEvent.changeShip:
                    nowUIState = BattleManager.Current.activeShip.isDeactivated ? UIState.deactivatedShip : UIState.ship;
                    break;
            }
            OpenAndCloseUI();
        }

        public void CancelActions() => weaponContainers.ForEach(ws => ws.CancelAllActionsRefresh());

        /// <summary>
        /// Calls ChangeShip on every container at once, without the hide-and-wait that the ship
        /// state uses.
        /// </summary>
        public void DeactivateContainersForStartGame()
        {
            foreach (ContainerController wc in weaponContainers)
                wc.ChangeShip();

            foreach (ContainerController playerContainer in crewContainers)
                playerContainer.ChangeShip();

            foreach (ContainerController pshipContainer in playerShipContainers)
                pshipContainer.ChangeShip();

        }

        /// <summary>
        /// Stops any running slide before starting one in the needUI direction.
        /// </summary>
        public void ChangeWeaponContainer(bool needUI)
        {
            if(changeWeaponCoroutine != null)
            {
                StopCoroutine(changeWeaponCoroutine);
            }

            changeWeaponCoroutine = StartCoroutine(MoveUIElement(weaponInfoPanel, Vector2.left, WEAPON_INFO_PANEL_POSITION_X, needUI));
        }

        /// <summary>
        /// Moves uiElement 5 units per frame along moveVector. When needUI is true it snaps to
        /// -deltaValue along the vector and slides forward to deltaValue; when false it slides back
        /// from its current place to -deltaValue. Axes where moveVector is 0 keep their value. With
        /// Vector2.left and 92, showing starts at x 92 and passes x -92 after 37 frames, at x -93;
        /// hiding moves x up until it is at least 92.
        /// </summary>
        public static IEnumerator MoveUIElement(RectTransform uiElement, Vector2 moveVector, float deltaValue, bool needUI)
        {
            float needPosition = -deltaValue;
            if (needUI)
            {
                uiElement.anchoredPosition = new Vector2(moveVector.x == 0 ? uiElement.anchoredPosition.x : needPosition * moveVector.x,
                            moveVector.y == 0 ? uiElement.anchoredPosition.y : needPosition * moveVector.y);
            }

            if (!needUI)
            {
                while (DotProduct(uiElement.anchoredPosition, moveVector) > needPosition)
                {
                    uiElement.anchoredPosition -= moveVector * 5;
                    yield return null;
                }
            }
            else
            {
                needPosition = deltaValue;
                while (DotProduct(uiElement.anchoredPosition, moveVector) < needPosition)
                {
                    uiElement.anchoredPosition += moveVector * 5;
                    yield return null;
                }
            }

            // Removes the overshoot of the last step, so the Vector2.left example ends at exactly
            // x -92 when shown or 92 when hidden.
            uiElement.anchoredPosition = new Vector2(moveVector.x == 0 ? uiElement.anchoredPosition.x : needPosition * moveVector.x,
                                        moveVector.y == 0 ? uiElement.anchoredPosition.y : needPosition * moveVector.y);
        }
    }
}
