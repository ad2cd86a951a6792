/*
 * Sets up a capsule read with a current and pending cell. Its trail is shown at width 7.5 with the
 * body and removed with width 0 when the body is hidden. Becoming visible also plays the eject
 * sound.
 */
using GServer.Containers;
using UnityEngine;

namespace Assets.Battlefield.Scripts.Bodies.SmallObjects {
    public class Capsule : PhysicalBody {

        /// <summary>
        /// Assigned in the inspector; its width follows the capsule's visibility.
        /// </summary>
        [SerializeField]
        private TrailRenderer trail;

        public Capsule() {
            
        }

        public override void Init(DataStorage ds, bool visible) {
            type = ECreatableObjects.capsule;

            material = GetComponent<MeshRenderer>().materials[0];
            InitCell(ds, true);

            if (soundController == null)
            {
                InitSoundController();
                // The eject track is added after the collision track, and only on the first Init.
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.eject));
            }

            MakeVisibleAtTheBeginning(visible);
        }

        protected override void MakeVisibleAtTheBeginning(bool visible)
        {
            if (!visible) {
                material.color = new Color(1f, 1f, 1f, 0f);
                trail.startWidth = 0;
            } else {
                material.color = Color.white;
                trail.startWidth = 7.5f;
            }
            _visible = visible;
        }
        public override System.Collections.IEnumerator Attenuation() {

            if (_visible)
            {
                // The trail disappears at once, before the mesh fade starts.
                trail.startWidth = 0;
                while (material.color.a > 0)
                {
                    material.color = new Color(1f, 1f, 1f, material.color.a - 0.1f);
                    yield return new WaitForSeconds(0.1f);
                }
            }
            else
            {
                trail.startWidth = 7.5f;
                // The trail and eject sound start together at the beginning of the fade-in.
                soundController.PlayTrack(SoundsContainer.TrackNames.eject.ToString(), 0);
                while(material.color.a< 1f)
                {
                    material.color = new Color(1f, 1f, 1f, material.color.a + 0.1f);
                    yield return new WaitForSeconds(0.1f);
                }
            }
            _visible = !_visible;
        }
    }
}
