/*
 * Animates one mining drone. Work places the drone image, records the target asteroid and starts
 * Moving. Moving flies to the asteroid, fires laser lines and explosions at random points on it
 * while the asteroid reports busy, turns back toward _firstPoint and flies home. The busy flag
 * stays true from Work until the return trip ends, so callers can tell whether this drone is free.
 * FadeInDrone raises the image alpha while the outbound flight runs.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Assets.Battlefield.Scripts.Fx;

public class Digger : MonoBehaviour {

	public GameObject _secondPoint;

	public GameObject particles;

	public UVTextureAnimator lineParticles;

	public ParticleSystem explosion;

	public Vector3 _firstPoint = new Vector3();

	public Image drone;

	public float explosionPositionZ;

	private bool _busy;
	private Vector3 target;

	public bool busy
	{
		get
		{
			return _busy;
		}
	}

	public void Work(float expand, Asteroid asteroid, bool boost = false)
	{
		_busy = true;
		drone.GetComponent<RectTransform>().transform.localPosition = Vector3.zero;
		_secondPoint = asteroid.gameObject;
		// Offsets the image below the centre by half of expand plus 10; for example, expand 40
		// gives a local y of -30.
		drone.GetComponent<RectTransform>().transform.localPosition -= new Vector3(0f, expand / 2 + 10f);
		StartCoroutine(Moving(boost));
	}

	IEnumerator Moving(bool boost)
	{
		gameObject.transform.localPosition = _firstPoint;
		// Only x and y of the asteroid are used, so the target's z is 0. MoveTowards lands exactly
		// on the target, which lets the distance reach 0 and end the loop.
		Vector3 target_position = new Vector3(_secondPoint.transform.localPosition.x, _secondPoint.transform.localPosition.y);
		StartCoroutine(FadeInDrone(true));
		while (Vector3.Distance(transform.localPosition, target_position) > 0)
		{
			transform.LookAt(_secondPoint.transform);
			Debug.Log(Vector3.Distance(transform.localPosition, target_position));
			// The step is fixedDeltaTime times 60 per tick; at 0.02 that is 1.2 units, and a boost
			// multiplies it by 100 to give 120.
			transform.localPosition = Vector3.MoveTowards(gameObject.transform.localPosition, target_position, Time.fixedDeltaTime * 60f * (boost ? 100 : 1));
			yield return new WaitForSeconds(Time.fixedDeltaTime);
		}

		SetTarget();
		// Mining lasts exactly as long as the asteroid's isBusy stays true, so the asteroid
		// decides when the drone leaves.
		while (_secondPoint.GetComponent<Asteroid>().isBusy)
		{
			lineParticles.SetShot(transform.GetChild(1).transform.position, target, ParticleType.laserLineShot,35);
			
			// A new random target is chosen only after the previous explosion has finished
			// playing, so each burst plays to its end in one place.
			if (!explosion.isPlaying)
			{
				SetTarget();			
				explosion.transform.position = target;
				explosion.Play();
			}

			transform.Rotate(new Vector3(Time.fixedDeltaTime * -20f, 0, 0));
			yield return new WaitForSeconds(Time.fixedDeltaTime);
		}
		// TransformPoint turns the local home point into world space, and the drone keeps spinning
		// about its x axis until it faces home within 1 degree.
		while(Vector3.Angle(transform.forward, transform.parent.TransformPoint(_firstPoint) - transform.position) > 1)
		{
			Debug.Log(Vector3.Angle(transform.forward, transform.parent.TransformPoint(_firstPoint) - transform.position));
			transform.Rotate(new Vector3(Time.fixedDeltaTime * -20f, 0, 0));
			yield return new WaitForSeconds(Time.fixedDeltaTime);
		}
		while (Vector3.Distance(transform.localPosition, _firstPoint) > 0)
		{
			Debug.Log(Vector3.Distance(transform.localPosition, _firstPoint));
			transform.localPosition = Vector3.MoveTowards(gameObject.transform.localPosition, _firstPoint, Time.fixedDeltaTime * 60f);
			yield return new WaitForSeconds(Time.fixedDeltaTime);
		}
		_busy = false;
		yield return null;
	}

	/// <summary>
	/// Picks a point at a random radius up to the asteroid's x scale and a random angle of 0 to 1
	/// radian around its world position. For example, radius 2 and angle 0.5 give an offset of
	/// about (1.755, 0.959), so points stay within a wedge of about 57 degrees. The z value is
	/// fixed at explosionPositionZ.
	/// </summary>
	private void SetTarget()
	{
			float distance = Random.Range(0f, _secondPoint.transform.localScale.x);
			float angle = Random.Range(0f, 1f);
			float x = _secondPoint.transform.position.x + distance * Mathf.Cos(angle);
			float y = _secondPoint.transform.position.y + distance * Mathf.Sin(angle);
			target = new Vector3(x, y, explosionPositionZ);
	}

	/// <summary>
	/// Raises alpha by fixedDeltaTime each tick; at 0.02 the image goes from 0 to 1 in about 50
	/// ticks. Passing false does nothing.
	/// </summary>
	IEnumerator FadeInDrone(bool active)
	{
		if (active)
		{
			while (drone.color.a < 1)
			{
				drone.color += new Color(0, 0, 0, Time.fixedDeltaTime);
				yield return new WaitForSeconds(Time.fixedDeltaTime);
			}
		}
	}
}
