using GServer.Containers;
using System.Collections;
using UnityEngine;

namespace Assets.Battlefield.Scripts.Bodies.SmallObjects
{
    class Mine : PhysicalBody {

        public Mine() {
            
        }

        public override void Init(DataStorage ds, bool visiable) {
            type = ECreatableObjects.mine;

            InitCell(ds, false);

            if (soundController == null)
            {
                InitSoundController();
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.mortarSet));
            }
            MakeVisibleAtTheBeginning(visiable);
        }

        protected override void MakeVisibleAtTheBeginning(bool visiable)
        {
            if (!visiable) {
                GetComponent<ParticleSystem>().Stop();
            } else {
                GetComponent<ParticleSystem>().Play();
            }
            _visiable = visiable;
        }
        public override IEnumerator Attenuation() {

            if (_visiable)
            {
                GetComponent<ParticleSystem>().Stop();
            }
            else
            {
                soundController.PlayTrack(SoundsContainer.TrackNames.mortarSet.ToString(), 0);
                GetComponent<ParticleSystem>().Play();
            }
            _visiable = !_visiable;

            yield return null;
        }
    }
}
