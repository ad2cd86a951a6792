/*
 * A battle station body whose modules are kept by grid index. Init marks it as a station, sets up
 * its cell, refreshes the module list from the DataStorage and applies its starting visibility.
 * FindNeighbors walks the hex grid out from a module index, OpenStation shows the module grid only
 * to an active ship that has scanned it, and TargetShot plays particles from the firing module.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Battlefield.Scripts.Fx;
using Assets.Battlefield.Scripts.Manager;
using Assets.Battlefield.Scripts.Results;
using BattleGrid;
using BattleScene.Bodies;
using GServer.Containers;
using UnityEngine;

namespace Assets.Battlefield.Scripts.Bodies.SentObjects {
    public class Station : PhysicalBody {

        public List<Module> modules = new List<Module>();

        public override void Init(DataStorage ds, bool visible) {
            type = ECreatableObjects.station;

            material = GetComponent<MeshRenderer>().materials[0];

            InitCell(ds, false);
            // The list goes by ref, so the call may replace it rather than fill it.
            BattleManager.RefreshList(ref modules, ds);

            if (soundController == null)
                InitSoundController();

            MakeVisibleAtTheBeginning(visible);
        }

        public Module GetModule(int index) {
            return modules.Find(s => s.index == index);
        }

        // true when every direction from the module meets a working station module
        public bool FindNeighbors(int index) {
            // Directions 0 to 5 are the six hex neighbours; the first direction that fails ends
            // the check.
            for (int i = 0; i <= 5; i++) {
                if (!FindNeighborWithDirection(index, i))
                    return false;
            }
            return true;
        }

        private bool FindNeighborWithDirection(int index, int direction) {
            int[] coords = ShipGridCreator.IndexToXY(index);
            int next = ShipGridCreator.XYToIndex(coords[0] + HexMetrics.coordinateDirections[direction][0], coords[1] + HexMetrics.coordinateDirections[direction][1]);
            Module module = GetModule(next);
            if (module == null)
                return false;
            // A destroyed module is passed through in the same direction, so a working module
            // behind it still counts; an empty index ends the walk with false.
            return module.status != Module.Status.destroyed || FindNeighborWithDirection(next, direction);
        }

        public void OpenStation(List<int> targets) {
            // If the active ship's scanned objects lack this station's id, nothing opens.
            if (BattleManager.Current.activeShip.scannedObjects.Contains(id)) {
                BattleManager.Current.shipModulesGrid.gameObject.SetActive(true);
                BattleManager.Current.shipModulesGrid.CreateStationGrid(this);
                BattleManager.Current.shipModulesGrid.SetTargets(targets);
            }
        }

        protected override IEnumerator TargetShot(TargetShotSaver saver) {
            yield return StartCoroutine(ParticleController.Current.PlayParticles(transform, BattleManager.Current.GetObject(saver.target),
                GetModule(saver.weaponIndex), true, type, saver));
        }
    }
}
