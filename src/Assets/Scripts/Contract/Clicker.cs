/*
 * Holds the station ship picked in the sector window and its Send button; clicker is another name
 * for Current.
 */
using UnityEngine;
using stationGrid;

public class Clicker : AutoSingletonBehaviour<Clicker>
{
	public static Clicker clicker { get { return Current; } }

	public ShipsOnSector.ship OpenShip;
	public ModuleContainerHolder Ship;
	public GameObject button;

	public void ChangeShipStatus(string status)
	{
		// Only changes the status field of the held ship entry.
		OpenShip.status = status;
	}

	public void CloseButton()
	{
		button.SetActive(false);
	}
}
