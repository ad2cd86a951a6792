/*
 * A component with only a public isBusy flag for other scripts.
 */
using UnityEngine;

namespace Assets.Battlefield.Scripts.Fx {
	public class Asteroid : MonoBehaviour {
		public bool isBusy;
	}
}
