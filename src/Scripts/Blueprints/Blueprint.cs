/*
 * Shows one blueprint card: the module looked up by id and type, its name and icon, and its
 * collection progress out of 20.
 */
using stationGrid;
using UnityEngine;
using UnityEngine.UI;

public class Blueprint : MonoBehaviour
{
    public int _amount;

    private ModuleContainer _module;
    
    public Slider slider;
    public Text amountText;
    public Image icon;
    public Text blueprintName;

    public int amount
    {
        get { return _amount; }
    }
    public ModuleContainer module
    {
        get { return _module; }
    }

    public void Init(int id, DBType type, int amount)
    {
        _module = ContainerGenerator.Current.GetBlueprint(id, type);
        _amount = amount;
        
        // Progress is written before the null check, so it shows even when no module is found;
        // amount 5 gives "5/20" and a slider value of 0.25.
        amountText.text = amount+"/20";
        slider.value = amount/20f;
        
        if (_module == null)
        {
            Debug.Log("Exception, have no module");
            return;
        }

        icon.sprite = Resources.Load<Sprite>("Graphics/blueprints/"+ type.ToString() +"/blueprint_id" + _module.id);

        blueprintName.text = _module.info.name;
    }
}
