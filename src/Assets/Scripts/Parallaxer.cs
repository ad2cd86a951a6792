/*
 * Shifts the object's local position opposite to smoothed device tilt. Start records the first
 * accelerometer reading as the rest point, and each Update offsets the object by that rest point
 * minus the filtered reading, times parallaxSpeed.
 */
using UnityEngine;

public class Parallaxer : MonoBehaviour {

    [SerializeField]
    private float parallaxSpeed = 10;
    [SerializeField]
    private float parallaxRange = 50;
    [SerializeField]
    private float ourZ = -10;

    private Vector3 startRotation;
    private float AccelerometerUpdateInterval = 1.0f / 60.0f;
    private float LowPassKernelWidthInSeconds = 1.0f;
    private float LowPassFilterFactor;
    private Vector3 lowPassValue = Vector3.zero;

    private Vector3 LowPassFilterAccelerometer()
    {
        lowPassValue = Vector3.Lerp(lowPassValue, Input.acceleration, LowPassFilterFactor);
        return lowPassValue;
    }

    void Start () {
        startRotation = Input.acceleration;

        // Gives (1/60) ÷ 1 ≈ 0.0167, so each filter step moves about 1.7% of the way toward the
        // newest reading.
        LowPassFilterFactor = AccelerometerUpdateInterval / LowPassKernelWidthInSeconds;
        if (parallaxRange == 0) parallaxRange = Screen.height;
    }

	void Update () {
        transform.localPosition = new Vector3(startRotation.x - LowPassFilterAccelerometer().x, startRotation.y - LowPassFilterAccelerometer().y) * parallaxSpeed;
    }
}
