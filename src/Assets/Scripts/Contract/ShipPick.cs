using UnityEngine;
using stationGrid;

// A tap on a station ship's card in the sector window picks it: the Clicker holds the ship and shows its Send button.
public class ShipPick : MonoBehaviour
{
	public void Pick()
	{
		var card = GetComponent<ModuleContainerHolder>();
		Clicker.clicker.OpenShip = ShipsOnSector.Current.GetShipList.Find(s => s.id == card.GetID());
		Clicker.clicker.Ship = card;
		Clicker.clicker.button.SetActive(true);
	}
}
