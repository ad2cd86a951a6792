/*
 * Poses a beam between two points. SetShot aims the object from the start point at the end, scales
 * its z to the distance and its x and y to the width, plays a matching sound and clears free until
 * shotTime seconds pass, so free tells a caller whether the beam may be reused. SetTracks loads
 * the three tracks, since PlayTrack finds a playlist track by the enum's name.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Battlefield.Scripts.Fx
{
    public class UVTextureAnimator : MonoBehaviour
    {
        public bool free = true;
        public SoundController soundController;
        public float shotTime = 0.5f;

        public void SetTracks()
        {
            soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.laser));
            soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.laserExt));
            soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.infernoHit));
        }

        public void SetShot(Vector3 from, Vector3 to, ParticleType type, int width)
        {
            free = false;
            transform.position = from;
            transform.rotation = Quaternion.LookRotation(to - from, Vector3.up);
            transform.localScale = new Vector3(width, width, Vector3.Distance(from, to));
            if (soundController != null)
                soundController.PlayTrack((type == ParticleType.stationLaser ? SoundsContainer.TrackNames.laserExt
                    : type == ParticleType.infernoLineShot ? SoundsContainer.TrackNames.infernoHit : SoundsContainer.TrackNames.laser).ToString());
            // A new shot cancels the pending release, so free turns true only shotTime after the
            // latest shot.
            StopAllCoroutines();
            StartCoroutine(Release());
        }

        private IEnumerator Release()
        {
            yield return new WaitForSeconds(shotTime);
            free = true;
        }
    }
}
