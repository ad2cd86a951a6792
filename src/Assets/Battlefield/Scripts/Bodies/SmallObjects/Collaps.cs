/*
 * Sets up a collapsar that has no mesh material. Its visibility is its particle system playing or
 * stopped, and appearing also plays the collapsar sound.
 */
using Assets.Battlefield.Scripts.Fx;
using GServer.Containers;
using System.Collections;
using UnityEngine;

namespace Assets.Battlefield.Scripts.Bodies.SmallObjects
{
    class Collaps : PhysicalBody {
        public Collaps() {
        }

        public override void Init(DataStorage ds, bool visible) {
            type = ECreatableObjects.collaps;

            // Reads only the current cell; a collapsar has no pending move.
            InitCell(ds, false);


            if (soundController == null) {
                InitSoundController();
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.collapsarSet));
            }

            MakeVisibleAtTheBeginning(visible);
        }

        /// <summary>
        /// Overrides the base version, which would touch a material this body never assigns.
        /// </summary>
        protected override void MakeVisibleAtTheBeginning(bool visible) {
            if (!visible) {
                GetComponent<ParticleSystem>().Stop();
            } else {
                GetComponent<ParticleSystem>().Play();
            }
            _visible = visible;
        }

        /// <summary>
        /// Switches instantly instead of fading, then yields a single frame so it can still run as
        /// a coroutine.
        /// </summary>
        public override IEnumerator Attenuation() {
            if (_visible) {
                GetComponent<ParticleSystem>().Stop();
            } else {
                soundController.PlayTrack(SoundsContainer.TrackNames.collapsarSet.ToString(), 0);
                GetComponent<ParticleSystem>().Play();
            }
            _visible = !_visible;

            yield return null;
        }
    }
}
