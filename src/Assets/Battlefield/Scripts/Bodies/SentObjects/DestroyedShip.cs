/*
 * Sets up a wrecked ship read from the stream with a cell and no pending move. It fades in or out
 * without sound and snaps the alpha to an exact end value.
 */
using GServer.Containers;
using UnityEngine;

namespace Assets.Battlefield.Scripts.Bodies.SentObjects {
    class DestroyedShip : PhysicalBody {

        public DestroyedShip() {
            
        }

        public override void Init(DataStorage ds, bool visible) {
            type = ECreatableObjects.destroyedShip;

            // The material must be taken before MakeVisible uses it.
            material = GetComponent<MeshRenderer>().materials[0];

            InitCell(ds, false);

            if (soundController == null)
                InitSoundController();

            MakeVisible(visible);
        }

        private void MakeVisible(bool visible) {
            if (!visible) {
                material.color = new Color(1f, 1f, 1f, 0f);
            } else {
                material.color = new Color(1f, 1f, 1f, 1f);
            }
            _visible = visible;
        }

        public override System.Collections.IEnumerator Attenuation() {

            if (_visible) {
                // Stops once the alpha drops below 0.1 and then sets it to exactly 0, so float
                // rounding in the 0.1 steps cannot leave a faint or negative alpha.
                while (material.color.a >= 0.1f) {
                    material.color = new Color(1f, 1f, 1f, material.color.a - 0.1f);
                    yield return new WaitForSeconds(0.1f);
                }
                material.color = new Color(1f, 1f, 1f, 0);
            }
            else
            {
                // Likewise stops above 0.9 and then sets the alpha to exactly 1.
                while (material.color.a <= 0.9f)
                {
                    material.color = new Color(1f, 1f, 1f, material.color.a + 0.1f);
                    yield return new WaitForSeconds(0.1f);
                }
                material.color = new Color(1f, 1f, 1f, 1);
            }

           _visible = !_visible;
        }
    }
}
