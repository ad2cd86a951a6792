/*
 * Fills one results row for either a crew member or a ship hull. The row shows an icon, name,
 * level, progress toward the next level and a status label. It also has markers for a level-up
 * (rise) and a loss (cross). Each Init overload reads a deserialized change record and gets
 * sprites, localized text and level tables through DontDestroy. Markers are only switched on here,
 * so each row needs a fresh prefab instance.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Battlefield.Scripts.Bodies;
using GServer.Containers;
using UnityEngine;
using UnityEngine.UI;
using Utils;
namespace Assets.Battlefield.Scripts.Manager.GameResults
{
    internal class ObjectInfo : MonoBehaviour

    {
        [SerializeField]
        private Image objectIcon;

        [SerializeField]
        private GameObject cross;
        [SerializeField]
        private GameObject rise;

        [SerializeField]
        private GameObject pointsPanel;
        [SerializeField]
        private Text pointsValue;
        [SerializeField]
        private Text levelValueText;

        [SerializeField]
        private Text statusText;
        [SerializeField]
        private Text nameText;
        [SerializeField]
        private Text perksText;

        public void Init(CrewChanges crewmember)
        {
            nameText.text = crewmember.name + ":";
            objectIcon.sprite = Resources.Load<Sprite>(DontDestroy.GetCrewIconPath(crewmember.type));
            // Progress shows battles after this fight over the fights needed at the new level. The
            // false flag picks the table used for crew; the ship overload passes true.
            pointsValue.text = crewmember.battleCountAfter + " / " + DontDestroy.GetNextLevelByLvl(false, crewmember.lvlAfter).fights;
            levelValueText.text = "" + crewmember.lvlAfter;

            var newPercs = new List<int>();
            // New perks are those present after the battle but not before. Before [1, 2] and after
            // [1, 2, 5, 7] give [5, 7], shown as "+ name5, name7". Each id is assumed to have an
            // entry in DontDestroy.perks.
            newPercs = crewmember.percsAfter.FindAll(s => !crewmember.percsBefore.Contains(s));
            if (newPercs.Count > 0)
            {
                perksText.text = "+ " + DontDestroy.perks.Find(s => s.desc_id == newPercs.First()).name;
                if (newPercs.Count > 1)
                {
                    for (int i = 1; i < newPercs.Count; i++)
                    {
                        perksText.text += ", " + DontDestroy.perks.Find(s => s.desc_id == newPercs[i]).name;
                    }
                }
            }


            // Status 0 shows white and a rise marker if the level changed. Status 1 grays the icon
            // and reddens the label but can still show a rise. Any other value shows the cross and
            // hides the points panel.
            if (crewmember.status == 0)
            {
                objectIcon.color = Color.white;
                statusText.text = DontDestroy.GetLoc(486);
                statusText.color = Color.white;
                if (crewmember.lvlAfter != crewmember.lvlBefore)
                {
                    rise.SetActive(true);
                }
            }
            else
            {
                objectIcon.color = Color.gray;
                statusText.color = Color.red;
                if (crewmember.status == 1)
                {
                    statusText.text = DontDestroy.GetLoc(484);
                    if (crewmember.lvlAfter != crewmember.lvlBefore)
                    {
                        rise.SetActive(true);
                    }
                }
                else
                {
                    cross.SetActive(true);
                    statusText.text = DontDestroy.GetLoc(485);
                    pointsPanel.SetActive(false);
                }
            }
        }

        public void Init(ShipChanges shipChanges)
        {
            // The ID must resolve to a Ship in the current battle, or the cast throws.
            var ship = (Ship)AutoSingletonBehaviour<BattleManager>.Current.GetObject(shipChanges.id);
            var corp = ship.corp;
            nameText.text = corp.name + ":";
            // The icon comes from the first corps entry whose desc_id matches the hull's desc.
            objectIcon.sprite = DontDestroy.corps.Find(c => c.desc_id == corp.desc).icon;
            // A destroyed ship gets the cross, a gray icon and a red label; its points panel keeps
            // whatever state the prefab gave it.
            if (shipChanges.destroyed)
            {
                cross.SetActive(true);
                objectIcon.color = Color.gray;
                statusText.text = DontDestroy.GetLoc(483);
                statusText.color = Color.red;
            }
            else
            {
                objectIcon.color = Color.white;
                statusText.text = DontDestroy.GetLoc(486);
                statusText.color = Color.white;
                if (shipChanges.lvlAfter != shipChanges.lvlBefore)
                {
                    rise.SetActive(true);
                }
                pointsPanel.SetActive(true);
                pointsValue.text = shipChanges.battlesCountAfter + " / " + DontDestroy.GetNextLevelByLvl(true, shipChanges.lvlAfter).fights;
            }

            // The level is shown for both outcomes.
            levelValueText.text = "" + shipChanges.lvlAfter;
        }

    }
}
