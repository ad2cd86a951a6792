/*
 * Shows one dead crew in pre-placed Recroot slots and lets the player pay crystals to clone it.
 * Init fills the slots from a JSON array, stores the crew id and shows the cost. CallConfirm opens
 * a confirmation dialog. When the player has enough crystals, the dialog is given ReviveCrew as
 * its action; ReviveCrew runs Cloning, which posts the token and crew id and then asks
 * MedCenterManager to reload the dead crews. ResetDeadCrew hides the slots and disables the
 * button.
 */
using MedCenter;
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Dead_crew : MonoBehaviour 
{
	public List<Recroot> deadRecroots;
	public Button reviveButton;
	public Text cost;
	private int _dead_crew_id;

	/// <summary>
	/// deadRecroots needs at least crew.Count entries, or the indexing below throws. cost must
	/// parse as an integer, or int.Parse throws.
	/// </summary>
	public void Init(JSONArray crew, string cost, int crew_id)
	{
		_dead_crew_id = crew_id;
		for(int j = 0; j < crew.Count; j++)
		{
			int id = crew[j]["id"].AsInt;
			string name = crew[j]["name"];
			int lvl = crew[j]["lvl"].AsInt;
			string status = "dead";
			string type = crew[j]["class"];
			deadRecroots[j].gameObject.SetActive(true);
			deadRecroots[j].GetComponent<Recroot>().Init(id, name, type, lvl,false, new int[] { }, new int[] { }, status, new int[0], "null", "null");
		}
		reviveButton.interactable = true;
		// Compares current crystals with the cost. For example, 50 crystals against a cost of "60"
		// gives red, and 60 or more gives white.
		this.cost.color = Globals.resources[(int)Globals.General.crystals] >= int.Parse(cost) ? Color.white : Color.red;
		this.cost.text = cost;
	}

	public void ResetDeadCrew()
	{
		foreach(Recroot rec in deadRecroots)
		{
			rec.gameObject.SetActive(false);
		}
		reviveButton.interactable = false;
		cost.text = "0";
	}

	public void CallConfirm()
	{
		// The cost is read back from the label text, so it is whatever Init or ResetDeadCrew last
		// wrote there.
		if(Globals.resources[(int)Globals.General.crystals] >= int.Parse(cost.text))
		{
			WindowController.ConfirmCall(ReviveCrew, "Вы хотите клонировать данный погибший экипаж за " + cost.text + " артефактов?");
		}
		else
		{
			WindowController.ConfirmCall(null, "Недостаточно артефактов, перейти в магазин?");
		}
	}

	public void ReviveCrew()
	{
		StartCoroutine(Cloning());
	}

	public IEnumerator Cloning()
	{
		Dictionary<string, string> request = new Dictionary<string, string>();
		request.Add("token", Tokenizer.GetMd5Hash());
		request.Add("id", _dead_crew_id.ToString());

		string json = JsonParcer.JsonParcer.ToJson(request);
		Debug.Log(json);
		// The dead crew list is reloaded once the request coroutine finishes, whatever the server
		// replied.
		yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_CLONE_DEAD_CREW, json));
		MedCenter.MedCenterManager.instance.ShowDeadCrews();
	}
}
