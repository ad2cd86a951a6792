/*
 * Moves a UI engineer figure. While idle it wanders between random points; given a point of
 * interest or a work target, it walks there and stays busy. Update starts Walking on each idle
 * frame, Walking picks a new target only after arrival, and Go performs the move. Every Go runs on
 * the StationManager coroutine host, which is why stopping one also goes through that host.
 */
using System.Collections;
using UnityEngine;

namespace stationGrid
{
    public class EngineerWeekdays : MonoBehaviour
    {
    
        public bool isBusy = false;
        private Vector2 moveTarget;
        /// <summary>
        /// The running Go coroutine, kept so that a new target can cancel the old move.
        /// </summary>
        private Coroutine coroutine;
    
        private float radiusX;
        private float radiusY;
        private float newAngle = 0.0f;
        public float radiusFactor;
    
        void Start()
        {
            moveTarget = GetComponent<RectTransform>().localPosition;
            radiusX = Screen.width;
            // The wander range is the screen size at start, scaled by radiusFactor; later resizes
            // are not picked up.
            radiusY = Screen.height;
        }
    
        void Update()
        {
            // A new Walking starts on every idle frame, but each one does nothing unless the
            // engineer is within 1 unit of its current target.
            if (!isBusy)
                StartCoroutine(Walking());
        }
    
        #region Methods

        public void SetPointOfInterest(Transform point)
        {
            isBusy = true;
            if (coroutine != null)
                AutoSingletonBehaviour<StationManager>.Current.StopCoroutine(coroutine);
            // Only the x and y of the point's local position are used.
            moveTarget = point.localPosition;
            coroutine = AutoSingletonBehaviour<StationManager>.Current.StartCoroutine(Go());
        }

        public void DeletePointOfInterest()
        {
            isBusy = false;
        }
    
        public IEnumerator Walking()
        {
            if(NeedTarget())
            {
                moveTarget = GetTarget();
                // The figure faces left through a 180-degree Y rotation when the target lies to
                // its left.
                if(moveTarget.x < GetComponent<RectTransform>().localPosition.x)
                {
                    GetComponent<RectTransform>().localEulerAngles = new Vector3(0, 180, 0);
                }
                else
                {
                    GetComponent<RectTransform>().localEulerAngles = new Vector3(0, 0, 0);
                }
                coroutine = AutoSingletonBehaviour<StationManager>.Current.StartCoroutine(Go());
                yield return coroutine;
                yield return new WaitForSeconds(Random.Range(0.0f, 1f));
            }
        }
    
        public IEnumerator Working(Vector3 target)
        {
            isBusy = true;
            if (coroutine != null)
                AutoSingletonBehaviour<StationManager>.Current.StopCoroutine(coroutine);
            moveTarget = target;
            coroutine = AutoSingletonBehaviour<StationManager>.Current.StartCoroutine(Go());
            yield return coroutine;
            // Unlike SetPointOfInterest, this clears the busy flag itself once the engineer
            // arrives.
            isBusy = false;
        }
    
        IEnumerator Go()
        {
            while(!NeedTarget())
            {
                // Each frame covers 0.5 × deltaTime of the remaining gap, about 0.8% at 60 fps.
                // The move therefore eases out, and it ends once the figure is within 1 unit.
                GetComponent<RectTransform>().localPosition =  Vector2.Lerp(GetComponent<RectTransform>().localPosition, moveTarget, 0.50f * Time.deltaTime);
            
                if(NeedTarget())
                    break;
                yield return new WaitForEndOfFrame();
            }
        }
    
        bool NeedTarget()
        {
        
            if(Vector2.Distance((Vector2)GetComponent<RectTransform>().localPosition, moveTarget) < 1.0f)
                return true;
        
            return false;
        }
    
        Vector2 GetTarget()
        {
            float x;
            float y;
            if(!isBusy)
            {
                x = Random.Range(-radiusX, radiusX) * radiusFactor;
                y = Random.Range(-radiusY, radiusY) * radiusFactor;
            }
            else
            {
                float offsetX = Mathf.Cos(newAngle) * radiusX * radiusFactor;
                float offsetY = Mathf.Sin(newAngle) * radiusY * radiusFactor;
                x = moveTarget.x + offsetX;
                y = moveTarget.y + offsetY;
                newAngle += Random.Range(120, 220) * Mathf.Deg2Rad;
            }
        
            return new Vector2(x, y);
        }
        #endregion
    }
}
