/*
 * Jitters the object's local x and y each frame by up to ±power for duration seconds, then puts it
 * back at its rest position.
 */
using UnityEngine;

namespace Assets.Battlefield.Scripts.Fx
{
    public class CameraShake : AutoSingletonBehaviour<CameraShake>
    {
        private Vector3 _origin;
        private float _time, _power;

        public void Shake(float duration, float power)
        {
            // A shake started during a running one keeps the first rest point, so the offsets
            // don't pile up.
            if (_time <= 0)
                _origin = transform.localPosition;
            _time = duration;
            _power = power;
        }

        private void Update()
        {
            if (_time <= 0)
                return;
            _time -= Time.deltaTime;
            transform.localPosition = _time > 0
                ? _origin + new Vector3(Random.Range(-_power, _power), Random.Range(-_power, _power), 0)
                : _origin;
        }
    }
}
