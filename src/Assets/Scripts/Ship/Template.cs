/*
 * Acts as one ship template entry in the UI, keeping the template id and a name field and
 * forwarding open, save and delete requests for that id to ShipGridCreator.Current.
 */
using UnityEngine;
using UnityEngine.UI;

public class Template : MonoBehaviour {

	[SerializeField]
	private InputField name;
	public int id;

	public void DeleteTemplate(){
		// The delete coroutine runs on ShipGridCreator because destroying this object would stop
		// coroutines started on it.
		ShipGridCreator.Current.StartCoroutine(ShipGridCreator.Current.DeleteTemplate(id));
		Destroy(gameObject);
	}

	public void OpenTemplate(){
		ShipGridCreator.Current.OpenTemplate(id);
	}

	public void NewName(string s){
		name.text = s;
	}

    public void SaveTemplate()
    {
        StartCoroutine(ShipGridCreator.Current.SaveTemplate(id, name.text));
    }
}
