using UnityEngine;
using Assets.Battlefield.Scripts.Bodies;

namespace Assets.Battlefield.Scripts.ShipGrid
{
    /// <summary>
    /// Keeps the ship whose information is shown and shows or hides this panel with it.
    /// </summary>
    public class ShipInfoController : MonoBehaviour
    {
        private Ship ship;

        /// <summary>
        /// Stores the ship first, then activates the panel.
        /// </summary>
        public void Build(Ship ship)
        {
            this.ship = ship;
            gameObject.SetActive(true);
        }

        public void Close()
        {
            ship = null;
            gameObject.SetActive(false);
        }
    }
}
