/*
 * Delete credits half of the ModuleContainerHolder price to the first resource slot and destroys
 * the module. BuildingComplete destroys it and hands the given container to the hangar.
 */
using UnityEngine;
using static stationGrid.GridBuilder;

namespace stationGrid
{
    public class ModuleDelete : MonoBehaviour
    {
        public void Delete(WindowType type)
        {
            Globals.resources[0] += transform.GetComponent<ModuleContainerHolder>().price / 2;
            Destroy(transform.gameObject);
        }

        public void BuildingComplete(ModuleContainer c)
        {
            Debug.Log("Модуль был безжалостно уничтожен");
            Destroy(transform.gameObject);
            ContainerGenerator.Current.AddContainerInHangare(c);
        }
    }
}
