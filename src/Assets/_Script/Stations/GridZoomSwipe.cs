/*
 * Lets the user drag a station grid only while that grid is GridStateInfo's current state and
 * input isn't locked. It can restore the position and scale the grid had at Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace stationGrid
{
    public class GridZoomSwipe : MonoBehaviour, IDragHandler
    {
        public GridStateInfo.GridState grid;
        private Vector3 defaultPosition;
        private Vector3 defaultScale;

        private void Awake()
        {
            defaultPosition = transform.localPosition;
            defaultScale = transform.localScale;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (GridStateInfo.state == grid && !GridStateInfo.isLocked)
                transform.localPosition += (Vector3)eventData.delta;
        }

        public void SetDefaultPosition()
        {
            transform.localPosition = defaultPosition;
            transform.localScale = defaultScale;
        }
    }
}
