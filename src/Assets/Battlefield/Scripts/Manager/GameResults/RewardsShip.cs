/*
 * Shows one ship's battle rewards: gains in credits and technologies with their new totals, plus
 * optional energy and bonus rows. Init reads a ShipChanges record and finds the ship's name
 * through the battle's object lookup.
 */
using Assets.Battlefield.Scripts.Bodies;
using UnityEngine;
using UnityEngine.UI;
namespace Assets.Battlefield.Scripts.Manager.GameResults
{
    internal class RewardsShip: MonoBehaviour
    {
        [SerializeField]
        private Text shipNameText;

        [SerializeField]
        private Text creditsValueText;
        [SerializeField]
        private Text technologiesValueText;
        [SerializeField]
        private Text energyText;
        [SerializeField]
        private Text energyValueText;
        [SerializeField]
        private Text bonusText;
        [SerializeField]
        private Text bonusValueText;

        [SerializeField]
        private Text totalCreditsValueText;
        [SerializeField]
        private Text totalTechnologiesValueText;
        [SerializeField]
        private Text totalEnergyText;
        [SerializeField]
        private Text totalEnergyValueText;

        public void Init(ShipChanges shipChanges)
        {
            shipNameText.text = ((Ship)AutoSingletonBehaviour<BattleManager>.Current.GetObject(shipChanges.id)).corp.name;
            // Gains are after minus before; credits going from 100 to 150 show "50" here and "150"
            // in the total.
            creditsValueText.text = "" + (shipChanges.creditsAfter - shipChanges.creditsBefore);
            technologiesValueText.text = "" + (shipChanges.technologiesAfter - shipChanges.technologiesBefore);

            // Energy rows stay hidden unless the ship had energy before the battle; when shown,
            // they give the change and the new total.
            if (shipChanges.energyBefore > 0)
            {
                energyText.gameObject.SetActive(true);
                energyValueText.gameObject.SetActive(true);
                energyValueText.text = "" + (shipChanges.energyAfter - shipChanges.energyBefore);
                totalEnergyText.gameObject.SetActive(true);
                totalEnergyValueText.gameObject.SetActive(true);
                totalEnergyValueText.text = "" + shipChanges.energyAfter;
            }
            // The bonus row appears only when blueprintsBefore is positive, and it shows that
            // value itself, not a difference.
            if (shipChanges.blueprintsBefore > 0)
            {
                bonusText.gameObject.SetActive(true);
                bonusValueText.gameObject.SetActive(true);
                bonusValueText.text = "" + shipChanges.blueprintsBefore;
            }

            totalCreditsValueText.text = "" + shipChanges.creditsAfter;
            totalTechnologiesValueText.text = "" + shipChanges.technologiesAfter;
        }
    }
}
