/*
 * Drives the build button of the station's module panel. SetObj loads a module object and shows
 * its credit price, ConstructionBuild checks level, credits, engineers and grid space before
 * starting placement on the grid, and DeleteObj resets the button. GexInit sets up a hex-action
 * button from a HexHolder and records its window type, which OpenWindowModules later passes to the
 * module window. One static instance is published in Start, and the chosen object is held in a
 * field between SetObj and ConstructionBuild.
 */
using UnityEngine;
using UnityEngine.UI;


namespace stationGrid
{
    public class BuildHelper : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start, so it stays null until this component's Start has run.
        /// </summary>
        public static BuildHelper instance;

        private GameObject build;
        private GridBuilder.WindowType gexType;

        public Button button;

        public Text text;
        public GameObject icon;
        

        [SerializeField] private GameObject stationPanel;
        [SerializeField] private GameObject modulePanel;


        private void Start()
        {
            instance = this;
        }

        /// <summary>
        /// Expects obj to carry a ModuleContainerHolder; the price turns red when it exceeds
        /// current credits, for example a price of 500 with 300 credits.
        /// </summary>
        public void SetObj(GameObject obj)
        {
            build = obj;
            button.interactable = true;
            
            if (build.GetComponent<ModuleContainerHolder>().isAboveCommandCenterLevel())
            {
                icon.SetActive(true);
                text.text = "" + build.GetComponent<ModuleContainerHolder>().price;
                
                if (build.GetComponent<ModuleContainerHolder>().price > Globals.resources[(int)Globals.General.credits])
                {
                    text.color = Color.red;
                }
                else
                {
                    text.color = Color.white;
                }
            }
            else
            {
                // Below the required command-center level no price is shown, only the Russian or
                // English unavailable text chosen by DBParser.lang.
                icon.SetActive(false);
                text.text = DBParser.lang == "ru" ? "Недоступно" : "Unavailable";
                text.color = Color.red;
            }
        }

        public void DeleteObj()
        {
            build = null;
            button.interactable = false;
            text.text = DontDestroy.localization["112"][DBParser.lang];
            icon.SetActive(false);
        }

        /// <summary>
        /// Needs a prior SetObj, since it reads build without a null check, and it always ends with
        /// DeleteObj, so the button is cleared after every attempt whether or not building started.
        /// </summary>
        public void ConstructionBuild()
        {
            if (build.GetComponent<ModuleContainerHolder>().isAboveCommandCenterLevel())
            {
                // All three must hold: price within credits, Globals.resources[4] above zero, and
                // GridBuilder accepting the building type; then the station panel closes, the grid
                // opens and placement of the new building starts.
                if (build.GetComponent<ModuleContainerHolder>().price <= Globals.resources[(int)Globals.General.credits] &&
                    Globals.resources[4] > 0 && GridBuilder.Current.CanWeBuild(build.GetComponent<ModuleContainerHolder>()
                        .buildingType))
                {
                    stationPanel.GetComponent<ButtonsCloser>().CloseStation();
                    GridBuilder.Current.OpenGrid();
                    GridBuilder.Current.NewBuild(build.GetComponent<ModuleContainerHolder>().buildingType);
                    modulePanel.GetComponent<ModulePanelOpener>().CloseWindow(false);
                }
                else
                {
                    // Each failing check overwrites errorText, so when several fail, the last one
                    // in this order (credits, engineers, grid) is the message shown.
                    if (build.GetComponent<ModuleContainerHolder>().price > Globals.resources[(int)Globals.General.credits])
                    {
                        modulePanel.GetComponent<ModulePanelOpener>().error.SetActive(true);
                        modulePanel.GetComponent<ModulePanelOpener>().errorText.text = DBParser.lang == "ru" ? "Недостаточно денег" : "Not enough credits";
                    }
                
                    if (Globals.resources[4] == 0)
                    {
                        modulePanel.GetComponent<ModulePanelOpener>().error.SetActive(true);
                        modulePanel.GetComponent<ModulePanelOpener>().errorText.text = DBParser.lang == "ru" ? "Недостаточно инженеров" : "Not enough engineers";
                    }

                    if (!GridBuilder.Current.CanWeBuild(build.GetComponent<ModuleContainerHolder>().buildingType))
                    {
                        modulePanel.GetComponent<ModulePanelOpener>().error.SetActive(true);
                        modulePanel.GetComponent<ModulePanelOpener>().errorText.text = DontDestroy.localization["306"][DBParser.lang];
                    }
                }
            }
        
            else
            {
                modulePanel.GetComponent<ModulePanelOpener>().error.SetActive(true);
                modulePanel.GetComponent<ModulePanelOpener>().errorText.text = 
                    DBParser.lang == "ru" ? "Требуется командный центр " + build.GetComponent<ModuleContainerHolder>().GetRequiredCommandCenter() + " уровня"
                                                : "Requires Command Center " + build.GetComponent<ModuleContainerHolder>().GetRequiredCommandCenter() + " level";
            }

            DeleteObj();
        }

        /// <summary>
        /// Caches the hex type for OpenWindowModules, so it must run first; buttonIndex 2 and 4 get
        /// extra handling, and other indices only record the type.
        /// </summary>
        public void GexInit(HexHolder hex, int buttonIndex)
        {
            gexType = hex.GetHexType;

            if (buttonIndex == 2)
            {
                // Relies on the declared order of WindowType: only values from Shield to Scientist
                // inclusive keep this button, and a hex without a button name or any other type
                // hides it.
                if (gexType >= GridBuilder.WindowType.Shield && gexType <= GridBuilder.WindowType.Scientist)
                {
                    if(hex.GetHexButtonNameIcon != string.Empty)
                    {
                        icon.GetComponent<Image>().sprite = hex.GetHexButtonIcon;
                        text.text = hex.GetHexButtonNameIcon;
                    }
                    else
                    {
                        gameObject.SetActive(false);
                        Debug.Log("Кнопка скрыта потому что не добавлена в Gex список");
                    }
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }

            if (buttonIndex == 4)
            {
                // Compares crystals with 15: with 14 the text turns red, with 15 or more it stays
                // white.
                if (15 > Globals.resources[(int)Globals.General.crystals])
                {
                    text.color = Color.red;
                }
                else
                {
                    text.color = Color.white;
                }
            }
        }

        public void OpenWindowModules()
        {
            StationManager.Current.windowModule.WindowBuilder(gexType, true);
        }
    }
}
