/*
 * Defines a menu-creatable asset that holds a sector's icon, name, id and scene id, plus separate
 * Russian and English title and info text; Init returns true.
 */
using UnityEngine;

[CreateAssetMenu()]
public class Sector: ScriptableObject {
	public Sprite icon;
	public string name;
	public int id;
	public int sceneId;

	public Sector.ru ruInfo;
	public Sector.en enInfo;


	[System.Serializable]
	public struct ru
	{
		public string title;
		public string info;
	}
	[System.Serializable]
	public struct en
	{
		public string title;
		public string info;
	}

	public bool Init() {
		try {
			return true;
		}
		catch(System.Exception e) {
			Debug.Log("Я умудрился сломаться на дебаге О_о");
			return false;
		}
	}
}
