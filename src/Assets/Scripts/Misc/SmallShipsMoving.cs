/*
 * Drifts a small decorative ship to random points.
 */
using UnityEngine;

public class SmallShipsMoving : MonoBehaviour
{
    public float speed = 50f;
    public float range = 300f;
    private Vector3 target;

    private void Update()
    {
        // The first target is the origin; once within one unit, a new target is picked in a square
        // of ±range with z at 0.
        if (Vector3.Distance(transform.localPosition, target) < 1f)
            target = new Vector3(Random.Range(-range, range), Random.Range(-range, range));
        // For example, speed 50 at 50 frames a second gives 1 unit per frame.
        transform.localPosition = Vector3.MoveTowards(transform.localPosition, target, speed * Time.deltaTime);
    }
}
