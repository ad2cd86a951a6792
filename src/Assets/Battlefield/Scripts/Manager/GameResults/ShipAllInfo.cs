/*
 * Builds one ship's detail block from the prefab held by the BattleResults singleton. It adds an
 * ObjectInfo row for the hull in corpContent and one per crew member in crewContent, so
 * BattleResults must exist when Init runs.
 */
using System.Collections.Generic;
using Assets.Battlefield.Scripts.Bodies;
using UnityEngine;
using UnityEngine.UI;
namespace Assets.Battlefield.Scripts.Manager.GameResults
{
    internal class ShipAllInfo : MonoBehaviour
    {
        [SerializeField]
        private GameObject corpContent;

        [SerializeField]
        private GameObject crewContent;

        private Ship ship;
        private List<ObjectInfo> objectInfos = new List<ObjectInfo>();
      

        public void Init(ShipChanges shipChanges)
        {
            var corpInfo = Instantiate(AutoSingletonBehaviour<BattleResults>.Current.objectInfoPrefab, corpContent.transform, false);
            corpInfo.Init(shipChanges);
          

            foreach (var crewmember in shipChanges.crews)
            {
                var crewInfo = Instantiate(AutoSingletonBehaviour<BattleResults>.Current.objectInfoPrefab, crewContent.transform, false);
                crewInfo.Init(crewmember);
                // Only crew rows are tracked in objectInfos; the hull row is not.
                objectInfos.Add(crewInfo);
            }
        }
    }
}
