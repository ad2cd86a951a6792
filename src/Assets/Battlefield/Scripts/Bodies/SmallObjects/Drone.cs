/*
 * Sets up a drone read with its cells and a laser turret module. Shots are drawn as turret
 * particle effects toward a target body or a hex cell. Becoming visible plays the launch sound.
 */
using Assets.Battlefield.Scripts.Fx;
using Assets.Battlefield.Scripts.Manager;
using Assets.Battlefield.Scripts.Results;
using Assets.Battlefield.Scripts.Results.Impls;
using BattleScene.Bodies;
using GServer.Containers;
using System.Collections;
using UnityEngine;

namespace Assets.Battlefield.Scripts.Bodies.SmallObjects {
    class Drone : PhysicalBody {

        private Module laserTurret;

        public Drone() {
            
        }

        public override void Init(DataStorage ds, bool visible) {
            type = ECreatableObjects.drone;

            material = GetComponent<MeshRenderer>().materials[0];

            // The two cells come before the turret, so the stream must hold them in that order.
            InitCell(ds, true);

            // The turret's data directly follows the cells in the stream, and it supplies the
            // effect used by both shot kinds.
            laserTurret = new Module();
            laserTurret.ReadFromDs(ds);

            if (soundController == null)
            {
                InitSoundController();
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.droneLauncher));
            }

            MakeVisibleAtTheBeginning(visible);
        }

        public override IEnumerator Attenuation() {
            
            if (_visible) {
                while (material.color.a > 0) {
                    material.color = new Color(1f, 1f, 1f, material.color.a - 0.1f);
                    yield return new WaitForSeconds(0.1f);
                }
            }
            else {
                // The launch sound plays only when the drone fades in.
                soundController.PlayTrack(SoundsContainer.TrackNames.droneLauncher.ToString(), 0);
                while (material.color.a < 1f) {
                    material.color = new Color(1f, 1f, 1f, material.color.a + 0.1f);
                    yield return new WaitForSeconds(0.1f);
                }
            }
            _visible = !_visible;
        }

        protected override IEnumerator TargetShot(TargetShotSaver saver) {

            // The target is looked up by the id in the result. If the battle manager no longer
            // returns a body for it, the shot effect is skipped.
            PhysicalBody target = BattleManager.Current.GetObject(saver.target);

            if (target != null)
                yield return StartCoroutine(ParticleController.Current.PlayParticles(transform, target, laserTurret, true, type, saver));
        }

        protected override IEnumerator HexShot(HexShotSaver hexSaver) {
            // Hex shots aim at the cell's position, so they need no target lookup.
            yield return StartCoroutine(ParticleController.Current.PlayParticles(transform, hexSaver.cell.position, laserTurret, hexSaver));
        }
    }
}
