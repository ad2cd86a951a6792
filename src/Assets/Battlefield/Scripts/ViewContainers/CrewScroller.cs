/*
 * Slides the crew list's content vertically in or out of view by shiftY per active crew container.
 * ShowOrNotCrewmembers stops any running move, stores the direction in the static needUI and
 * starts ContainerMover. Hiding locks scrolling at once, while showing unlocks it only after the
 * move ends. StartGame puts the content in the hidden position without animation.
 */
using Assets.Battlefield.Scripts;
using Assets.Battlefield.Scripts.Manager.UIManager;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Battlefield.Scripts.ViewContainers
{
    class CrewScroller : AutoSingletonBehaviour<CrewScroller>
    {
        private RectTransform rectTransform;
        /// <summary>
        /// Height of one crew row in content units; n rows hidden means a y offset of n * shiftY.
        /// </summary>
        readonly float shiftY = 67.8f;
        private bool _canChangeContent = true;
        public bool canChangeContent { get => _canChangeContent; }
        private static bool needUI = false;
        public ScrollRect scrollRect;
        public Scrollbar scrollbar;
        public Coroutine cor;

        void Start()
        {
            scrollRect.movementType = ScrollRect.MovementType.Clamped;
            scrollbar.interactable = false;
            rectTransform = scrollRect.content;
        }

        /// <summary>
        /// Moves content 5 units per frame. With count 3, hiding stops at 67.8, 135.6 and 203.4.
        /// Showing first jumps to 203.4, then steps down by 67.8 per row to about 0. With count 0
        /// the loop is skipped and the content snaps to y 0.
        /// </summary>
        IEnumerator ContainerMover(int count)
        {
            float needPositionY = 0;
            if (needUI)
            {
                rectTransform.localPosition = new Vector3(rectTransform.localPosition.x, count * shiftY, rectTransform.localPosition.z);
            }
            for (int i = 1; i <= count; i++)
            {
                if (!needUI)
                {
                    needPositionY = shiftY * i;
                    while (rectTransform.localPosition.y < needPositionY)
                    {
                        rectTransform.localPosition += Vector3.up * 5;
                        yield return null;
                    }
                }
                else
                {
                    // Each target is taken from the current y, so the rows count down from the
                    // jump position set above.
                    needPositionY = rectTransform.localPosition.y - shiftY;
                    while (rectTransform.localPosition.y > needPositionY)
                    {
                        rectTransform.localPosition -= Vector3.up * 5;
                        yield return null;
                    }
                }
            }
            // The 5-unit steps overshoot the target, so y snaps to the exact last target.
            rectTransform.localPosition = new Vector3(rectTransform.localPosition.x, needPositionY);

            if (needUI)
            {
                scrollRect.movementType = ScrollRect.MovementType.Elastic;
                scrollbar.interactable = true;
                _canChangeContent = true;
            }
        }

        public void StartGame()
        {
            needUI = false;
            rectTransform.localPosition = new Vector3(rectTransform.localPosition.x, UIScroller.Current.crewContainers.Count * shiftY, rectTransform.localPosition.z);
        }

        public void ShowOrNotCrewmembers(bool needOpen)
        {
            if (cor != null)
            {
                StopCoroutine(cor);
            }
            // needUI is static and read by ContainerMover, so it must be set before the coroutine
            // starts.
            needUI = needOpen;
            if (!needUI)
            {
                _canChangeContent = false;
                scrollRect.movementType = ScrollRect.MovementType.Clamped;
                scrollbar.interactable = false;
            }

            // Only containers active in the hierarchy count toward the distance.
            cor = StartCoroutine(ContainerMover(UIScroller.Current.crewContainers.FindAll(s => s.gameObject.activeInHierarchy).Count));
        }

    }
}
