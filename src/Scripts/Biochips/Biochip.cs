/*
 * Fills one biochip slot in the UI from the biochips database entry for an id, and on click hands
 * itself to MedCenterManager as the selected biochip. Init shows either the list layout (name,
 * level, clickable button) or the slot layout (delete button), and ResetPlace returns the slot to
 * its empty look.
 */
using MedCenter;
using stationGrid;
using UnityEngine;
using UnityEngine.UI;

namespace Station
{
    public class Biochip : MonoBehaviour
    {
        public Image icon;
        public Text empty;
        public Text biochipName;
        public Text level;
        public Button button;
        public GameObject deleteButton;

        private ModuleContainer _container;
        private DBType _type = DBType.biochips;
        
        public ModuleContainer container
        {
            get { return _container; }
        }

        /// <summary>
        /// inList picks the layout; the level text is set in both cases, but its object is only
        /// switched on for list entries.
        /// </summary>
        public void Init(int id, bool inList)
        {
            _container = ContainerGenerator.Current.GetModuleByIdAndDBType(id, _type);


            if (inList)
            {
                biochipName.gameObject.SetActive(true);
                biochipName.text = _container.info.name;
                button.enabled = true;
                level.gameObject.SetActive(true);
            }
            else
            {
                deleteButton.SetActive(true);
            }
            
            icon.gameObject.SetActive(true);

            if (empty != null)
            {
                empty.gameObject.SetActive(false);
            }

            icon.sprite = _container.info.icon;
            // Example: a needParentLevel of 3 shows "Mk 3".
            level.text = "Mk " + _container.needParentLevel;
        }

        public void ResetPlace()
        {
            icon.gameObject.SetActive(false);
            empty.gameObject.SetActive(true);
            level.gameObject.SetActive(false);
            deleteButton.SetActive(false);
        }

        public void SetBiochip()
        {
            MedCenterManager.instance.selectedBiochip = this;
            MedCenterManager.instance.SetTry();
        }
    }
}
