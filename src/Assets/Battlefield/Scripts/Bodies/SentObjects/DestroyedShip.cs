using GServer.Containers;
using UnityEngine;

namespace Assets.Battlefield.Scripts.Bodies.SentObjects {
    class DestroyedShip : PhysicalBody {

        public DestroyedShip() {
            
        }

        public override void Init(DataStorage ds, bool visiable) {
            type = ECreatableObjects.destroyedShip;

            material = GetComponent<MeshRenderer>().materials[0];

            InitCell(ds, false);

            if (soundController == null)
                InitSoundController();

            MakeVisible(visiable);
        }

        private void MakeVisible(bool visiable) {
            if (!visiable) {
                material.color = new Color(1f, 1f, 1f, 0f);
            } else {
                material.color = new Color(1f, 1f, 1f, 1f);
            }
            _visiable = visiable;
        }

        public override System.Collections.IEnumerator Attenuation() {

            if (_visiable) {
                while (material.color.a >= 0.1f) {
                    material.color = new Color(1f, 1f, 1f, material.color.a - 0.1f);
                    yield return new WaitForSeconds(0.1f);
                }
                material.color = new Color(1f, 1f, 1f, 0);
            }
            else
            {
                while (material.color.a <= 0.9f)
                {
                    material.color = new Color(1f, 1f, 1f, material.color.a + 0.1f);
                    yield return new WaitForSeconds(0.1f);
                }
                material.color = new Color(1f, 1f, 1f, 1);
            }

           _visiable = !_visiable;
        }
    }
}
