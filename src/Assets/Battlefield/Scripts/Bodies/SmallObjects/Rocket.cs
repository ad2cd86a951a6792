/*
 * Sets up a rocket read with its current and pending cell. It fades in or out like the base body
 * and plays the launch sound when it appears.
 */
using GServer.Containers;
using UnityEngine;

namespace Assets.Battlefield.Scripts.Bodies.SmallObjects {
    class Rocket : PhysicalBody {

        public Rocket() {
            
        }

        public override void Init(DataStorage ds, bool visible) {
            type = ECreatableObjects.rocket;

            material = GetComponent<MeshRenderer>().materials[0];

            // Reading the pending cell lets MoveTo fly the rocket to it.
            InitCell(ds, true);

            if (soundController == null)
            {
                InitSoundController();
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.rocketLaunch));
            }

            MakeVisibleAtTheBeginning(visible);
        }

        public override System.Collections.IEnumerator Attenuation() {

            if (_visible) {
                while (material.color.a > 0) {
                    material.color = new Color(1f, 1f, 1f, material.color.a - 0.1f);
                    yield return new WaitForSeconds(0.1f);
                }
            }
            else {
                // The launch sound plays at the start of the fade-in, not when fading out.
                soundController.PlayTrack(SoundsContainer.TrackNames.rocketLaunch.ToString(), 0);
                while (material.color.a < 1f) {
                    material.color = new Color(1f, 1f, 1f, material.color.a + 0.1f);
                    yield return new WaitForSeconds(0.1f);
                }
            }
            _visible = !_visible;
        }
    }
}
