/*
 * Slides up to three end-turn UI elements in or out, each with its own coroutine slot, so the
 * elements move independently. Elements with a Swipeable component move horizontally by xPosition;
 * others move vertically by yPosition, both through UIScroller.MoveUIElement.
 */
using Assets.Battlefield.Scripts;
using Assets.Battlefield.Scripts.Manager.UIManager;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Battlefield.Scripts.ViewContainers
{
    public class EndTurnButtonScroller : AutoSingletonBehaviour<EndTurnButtonScroller>
    {
        [SerializeField] private List<RectTransform> rectTransforms = new List<RectTransform>();
        /// <summary>
        /// One running move per element index 0 to 2; the size matches the range check in
        /// OpenOrCloseOneElement.
        /// </summary>
        private Coroutine[] cor = new Coroutine[3];
        private readonly float xPosition = 57f;
        private readonly float yPosition = 61.744f;


        public void OpenOrCloseOneElement(int uiElement, bool needUIElement)
        {
            // Indexes outside 0..2 are logged and ignored.
            if (uiElement > 2 || uiElement < 0)
            {
                Debug.LogError("Invalid uiElement");
                return;
            }
            // Stops the earlier move of the same element so two coroutines do not drive one
            // RectTransform at once.
            if (cor[uiElement] != null)
            {
                StopCoroutine(cor[uiElement]);
            }
            if (rectTransforms[uiElement].GetComponent<Swipeable>() != null)
            {
                cor[uiElement] = StartCoroutine(UIScroller.MoveUIElement(rectTransforms[uiElement], Vector2.right, xPosition, needUIElement));
            }
            else
            {
                cor[uiElement] = StartCoroutine(UIScroller.MoveUIElement(rectTransforms[uiElement], Vector2.up, yPosition, needUIElement));
            }
        }
    }
}
