/*
 * Drives the station's module and shop panels: WindowBuilder takes a GridBuilder.WindowType and
 * sets up the matching panel. It asks ContainerGenerator to build content for every type except
 * the donate-shop range, and shows a "build it first" error for non-shop types whose building is
 * missing. It switches on the type to show a panel from openWindowType together with
 * modulesBigWindow or a shop background, and highlights the chosen shop tab. It then recolours the
 * first price by the crystal count. The other members close panels and backgrounds, offer one-call
 * openers for each building, and unlock menu buttons once a building exists.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using stationGrid;
using UnityEngine.SceneManagement;
using Object = System.Object;

namespace stationGrid
{
    public class ModulePanelOpener : MonoBehaviour
    {
        /// <summary>
        /// Read once, when the class is first used, from the GAME_FAST_BUILD_URL environment
        /// variable, with a fixed default when the variable is unset.
        /// </summary>
        private static readonly string FAST_BUILD = System.Environment.GetEnvironmentVariable("GAME_FAST_BUILD_URL") ?? "http://203.0.113.10/api/build_boost";

        public GameObject error;
        public Text errorText;
        [SerializeField]
        GameObject buildingError;
        [SerializeField]
        Text buildingErrorText;

        /// <summary>
        /// Static, so every instance shares it; WindowBuilder's parameter of the same name hides it
        /// inside that method.
        /// </summary>
        public static bool open = false;

        [SerializeField]
        ContainerGenerator containerManager;

        [SerializeField]
        Text topNameModule;
        [SerializeField]
        Text underModuleName;

        [HideInInspector]
        public GridBuilder.WindowType type =new GridBuilder.WindowType();

        /// <summary>
        /// Panels indexed by slot: 0 is used by Arsenal, Shipyard, Workroom and Polygon, 1 by the
        /// regular shop, 2 by Hangare, 3 by Academy and Laboratory, 4 by Medicine, and 5 by the
        /// donate shop.
        /// </summary>
        [SerializeField]
        GameObject[] openWindowType;
        /// <summary>
        /// Shop backgrounds: index 0 goes with the regular shop panel and index 1 with the donate
        /// shop panel.
        /// </summary>
        [SerializeField]
        GameObject[] openWindowBg;

        [SerializeField]
        public GameObject[] stationBg;

        /// <summary>
        /// Tab labels of the regular shop; WindowBuilder sets every one to white and the selected
        /// one (index 0, 1 or 2) to dark grey.
        /// </summary>
        [SerializeField]
        private Text[] shopAttachmensText;
        [SerializeField]
        private Image shopBG;
        public BuildHelper shopButtonObj;

        /// <summary>
        /// Tab labels of the donate shop, indexed 0 to 4 in the order shopDonateArt, Res, BP, Inv,
        /// Crew.
        /// </summary>
        [SerializeField]
        Text[] dShopAttachmensText;
        [SerializeField]
        Image dShopBG;

        /// <summary>
        /// Only element 0 is recoloured here, against the crystal count.
        /// </summary>
        [SerializeField]
        Text[] priceList;

        [SerializeField]
        GameObject modulesBigWindow;
        [SerializeField]
        Button[] moduleButtons;
        [SerializeField]
        Button[] crewButtons;
        [SerializeField]
        Button[] bigButtons;
        [SerializeField]
        GameObject movedShipHex;
        [SerializeField]
        GameObject movedHangareContainer;

        Animator anim;

        /// <summary>
        /// Set in Awake; if more than one instance exists, the one that woke last is kept.
        /// </summary>
        public static ModulePanelOpener instance;

        void Awake()
        {
            anim = GetComponent<Animator>();
            instance = this;
        }

        void Start()
        {
           
        }

        /// <summary>
        /// Callers pass true when they are switching between panels, as the Open* helpers do, and
        /// false when the window is first opened from a hex's info view.
        /// </summary>
        public void WindowBuilder(GridBuilder.WindowType windowType, bool open)
        {
            // This relies on the enum order: every type whose value lies from shopDonateArt
            // through shopDonateCrew skips module generation, and all other types, including the
            // regular shop types, are generated.
            if (windowType < GridBuilder.WindowType.shopDonateArt || windowType > GridBuilder.WindowType.shopDonateCrew)
            {
                //вызываем контейнер который делает окно
                ContainerGenerator.Current.GenerateModules(windowType);
            }

            // The opener is activated before any child panel is shown, because children of an
            // inactive object are not active in the hierarchy.
            this.gameObject.SetActive(true);

            //закрываем информацию о модуле если окно открылось не оттуда
            if (open == false)
            {
                open = true;

                // The selected hex can be null when nothing was picked, so its info is only closed
                // when one exists.
                if (GridBuilder.Current.CurrentSelectedHex != null)
                {
                    GridBuilder.Current.CurrentSelectedHex.informer.CloseInfo();
                }


                // Stops zooming and swiping on the grid while the window covers it; nothing in
                // this method turns it back on.
                GridBuilder.Current.transform.GetComponent<GridZoomSwipe>().enabled = false;
            }
            else //закрываем все окна не закрытые только что
            {
                for (int i = 0; i < openWindowType.Length; i++)
                {
                    // Slots 1 and 5 are the two shop panels; when one is already showing it stays
                    // up, so the tab cases below can switch tabs without opening it again.
                    if ((i == 1 || i == 5) && openWindowType[i].activeInHierarchy)
                        continue;
                    openWindowType[i].gameObject.SetActive(false);
                }
            }

            // Stored for later callers; the rest of this method still reads the parameter.
            type = windowType;

            //пытаемся понять есть ли завод , в данном случаи верфь
            if (!type.ToString().Contains("shop"))
            {
                bool factory = GridBuilder.Current.IsThereSuchABuilding(windowType);
                if (!factory)
                {
                    buildingError.SetActive(true);
                    // The message reads "To access this window you must build" followed by the
                    // building's name from GridBuilder.
                    buildingErrorText.text = "Для доступа к данному окну небходимо построить " + GridBuilder.Current.GetBuildingName(windowType);
                }
                else
                {
                    buildingError.SetActive(false);
                }
            }


            switch (windowType)
            {
                case GridBuilder.WindowType.Academy:
                    modulesBigWindow.SetActive(true);
                    openWindowType[3].SetActive(true);
                    break;
                case GridBuilder.WindowType.Laboratory:
                    modulesBigWindow.SetActive(true);
                    openWindowType[3].SetActive(true);
                    break;
                case GridBuilder.WindowType.Arsenal:
                    modulesBigWindow.SetActive(true);
                    openWindowType[0].SetActive(true);
                    break;
                case GridBuilder.WindowType.Shipyard:
                    modulesBigWindow.SetActive(true);
                    openWindowType[0].SetActive(true);
                    break;
                case GridBuilder.WindowType.Workroom:
                    modulesBigWindow.SetActive(true);
                    openWindowType[0].SetActive(true);
                    break;
                case GridBuilder.WindowType.Polygon:
                    modulesBigWindow.SetActive(true);
                    openWindowType[0].SetActive(true);
                    break;
                case GridBuilder.WindowType.Hangare:
                    modulesBigWindow.SetActive(true);
                    openWindowType[2].SetActive(true);
                    break;
                case GridBuilder.WindowType.Medicine:
                    modulesBigWindow.SetActive(true);
                    openWindowType[4].SetActive(true);
                    break;
                case GridBuilder.WindowType.shopDefendStation:

                    openWindowBg[0].SetActive(true);
                    // The opening animation only runs if the shop panel is hidden, so moving
                    // between tabs does not replay it.
                    if (!openWindowType[1].activeInHierarchy)
                    {
                        WindowAnimation.instance.OpenWindow(openWindowType[1], true);
                    }

                    // Every tab is reset to white first, so only the chosen tab ends up dark.
                    for (int k = 0; k < shopAttachmensText.Length; k++)
                    {
                        shopAttachmensText[k].color = Color.white;
                    }
                    shopAttachmensText[0].color = new Color32(40, 40, 40, 255);
                    // The regular shop background gets a different tint for each tab; the donate
                    // tabs below all share one colour.
                    shopBG.color = new Color32(9, 87, 116, 64);
                    break;
                case GridBuilder.WindowType.shopResources:

                    openWindowBg[0].SetActive(true);
                    if (!openWindowType[1].activeInHierarchy)
                    {
                        WindowAnimation.instance.OpenWindow(openWindowType[1], true);
                    }


                    for (int k = 0; k < shopAttachmensText.Length; k++)
                    {
                        shopAttachmensText[k].color = Color.white;
                    }
                    shopAttachmensText[1].color = new Color32(40, 40, 40, 255);
                    shopBG.color = new Color32(130, 121, 8, 64);
                    break;
                case GridBuilder.WindowType.shopStationProgress:

                    openWindowBg[0].SetActive(true);
                    if (!openWindowType[1].activeInHierarchy)
                    {
                        WindowAnimation.instance.OpenWindow(openWindowType[1], true);
                    }

                    for (int k = 0; k < shopAttachmensText.Length; k++)
                    {
                        shopAttachmensText[k].color = Color.white;
                    }
                    shopAttachmensText[2].color = new Color32(40, 40, 40, 255);
                    shopBG.color = new Color32(79, 107, 05, 64);
                    break;

                case GridBuilder.WindowType.shopDonateArt:
                    openWindowBg[1].SetActive(true);
                    if (!openWindowType[5].activeInHierarchy)
                    {
                        WindowAnimation.instance.OpenWindow(openWindowType[5], true);
                    }

                    for (int i = 0; i < dShopAttachmensText.Length; i++)
                    {
                        dShopAttachmensText[i].color = Color.white;
                    }
                    dShopAttachmensText[0].color = new Color32(40, 40, 40, 255);
                    dShopBG.color = new Color32(104, 69, 21, 64);
                    break;
                case GridBuilder.WindowType.shopDonateRes:

                    openWindowBg[1].SetActive(true);
                    if (!openWindowType[5].activeInHierarchy)
                    {
                        WindowAnimation.instance.OpenWindow(openWindowType[5], true);
                    }

                    for (int i = 0; i < dShopAttachmensText.Length; i++)
                    {
                        dShopAttachmensText[i].color = Color.white;
                    }
                    dShopAttachmensText[1].color = new Color32(40, 40, 40, 255);
                    dShopBG.color = new Color32(104, 69, 21, 64);
                    break;
                case GridBuilder.WindowType.shopDonateBP:

                    openWindowBg[1].SetActive(true);
                    if (!openWindowType[5].activeInHierarchy)
                    {
                        WindowAnimation.instance.OpenWindow(openWindowType[5], true);
                    }

                    for (int i = 0; i < dShopAttachmensText.Length; i++)
                    {
                        dShopAttachmensText[i].color = Color.white;
                    }
                    dShopAttachmensText[2].color = new Color32(40, 40, 40, 255);
                    dShopBG.color = new Color32(104, 69, 21, 64);
                    break;
                case GridBuilder.WindowType.shopDonateInv:

                    openWindowBg[1].SetActive(true);
                    if (!openWindowType[5].activeInHierarchy)
                    {
                        WindowAnimation.instance.OpenWindow(openWindowType[5], true);
                    }

                    for (int i = 0; i < dShopAttachmensText.Length; i++)
                    {
                        dShopAttachmensText[i].color = Color.white;
                    }
                    dShopAttachmensText[3].color = new Color32(40, 40, 40, 255);
                    dShopBG.color = new Color32(104, 69, 21, 64);
                    break;
                case GridBuilder.WindowType.shopDonateCrew:

                    openWindowBg[1].SetActive(true);
                    if (!openWindowType[5].activeInHierarchy)
                    {
                        WindowAnimation.instance.OpenWindow(openWindowType[5], true);
                    }

                    for (int i = 0; i < dShopAttachmensText.Length; i++)
                    {
                        dShopAttachmensText[i].color = Color.white;
                    }
                    dShopAttachmensText[4].color = new Color32(40, 40, 40, 255);
                    dShopBG.color = new Color32(104, 69, 21, 64);
                    break;
                default:
                    break;


            }

            // Example: with 10 crystals, 15 > 10 is true, so the price turns red; with 15 or more,
            // it turns white.
            if (15 > Globals.resources[(int)Globals.General.crystals])
            {
                priceList[0].color = Color.red;
            }
            else
            {
                priceList[0].color = Color.white;
            }

            open = false;
        }

        public void FastBuilding()
        {
            
        }

        /// <summary>
        /// The donate flag picks which shop panel to animate closed, slot 5 for true and slot 1 for
        /// false, and the grid state is then unlocked either way.
        /// </summary>
        public void CloseWindow(bool donate)
        {
            if (!donate)
            {
                WindowAnimation.instance.CloseWindow(openWindowType[1]);
            }
            else
            {
                WindowAnimation.instance.CloseWindow(openWindowType[5]);
            }
            GridStateInfo.LockState(false);
        }

        /// <summary>
        /// Only the first active background is handled. Before hiding it, the parent of the first
        /// active station background has its Image raycast and Button turned off, so that parent
        /// stops taking clicks.
        /// </summary>
        public void CloseBg()
        {
            for (int i = 0; i < openWindowBg.Length; i++)
            {
                if (openWindowBg[i].activeInHierarchy)
                {
                    for (int j = 0; j < stationBg.Length; j++)
                    {
                        if (stationBg[j].activeInHierarchy)
                        {
                            stationBg[j].transform.parent.GetComponent<Image>().raycastTarget = false;
                            stationBg[j].transform.parent.GetComponent<Button>().interactable = false;
                            break;
                        }
                    }
                    openWindowBg[i].gameObject.SetActive(false);
                    break;
                }
            }
        }

        void Update()
        {
            
        }

        /// <summary>
        /// Each Open* helper passes true, so the other panels are hidden before the new one opens.
        /// </summary>
        public void OpenHangare()
        {
            WindowBuilder(GridBuilder.WindowType.Hangare, true);
        }

        public void OpenArsenal()
        {
            WindowBuilder(GridBuilder.WindowType.Arsenal, true);
        }

        public void OpenWorkroom()
        {
            WindowBuilder(GridBuilder.WindowType.Workroom, true);
        }

        public void OpenShipyard()
        {
            WindowBuilder(GridBuilder.WindowType.Shipyard, true);
        }

        public void OpenPolygon()
        {
            WindowBuilder(GridBuilder.WindowType.Polygon, true);
        }

        public void OpenLab()
        {
            WindowBuilder(GridBuilder.WindowType.Laboratory, true);
        }

        public void OpenMedicine()
        {
            WindowBuilder(GridBuilder.WindowType.Medicine, true);
        }

        /// <summary>
        /// Unlocks the menu buttons for a newly built building by making them interactable and
        /// setting both the button image and its child Text to white. Laboratory and Academy enable
        /// crewButtons 1 and 0 plus bigButtons[2]. Arsenal, Workroom, Shipyard and Polygon enable
        /// moduleButtons 0 to 3 plus bigButtons[0]. Hangare enables bigButtons[1] and Medicine
        /// enables bigButtons[3]. Every other type changes nothing.
        /// </summary>
        public void UpdateButtons(GridBuilder.WindowType newWindow)
        {
            switch (newWindow)
            {
                case GridBuilder.WindowType.CommandCenter:
                    break;
                case GridBuilder.WindowType.Laboratory:
                    crewButtons[1].interactable = true;
                    crewButtons[1].GetComponent<Image>().color = Color.white;
                    crewButtons[1].GetComponentInChildren<Text>().color = Color.white;

                    bigButtons[2].interactable = true;
                    bigButtons[2].GetComponent<Image>().color = Color.white;
                    bigButtons[2].GetComponentInChildren<Text>().color = Color.white;
                    break;
                case GridBuilder.WindowType.Arsenal:
                    moduleButtons[0].interactable = true;
                    moduleButtons[0].GetComponent<Image>().color = Color.white;
                    moduleButtons[0].GetComponentInChildren<Text>().color = Color.white;

                    bigButtons[0].interactable = true;
                    bigButtons[0].GetComponent<Image>().color = Color.white;
                    bigButtons[0].GetComponentInChildren<Text>().color = Color.white;
                    break;
                case GridBuilder.WindowType.CyberneticCenter:
                    break;
                case GridBuilder.WindowType.Medicine:
                    bigButtons[3].interactable = true;
                    bigButtons[3].GetComponent<Image>().color = Color.white;
                    bigButtons[3].GetComponentInChildren<Text>().color = Color.white;
                    break;
                case GridBuilder.WindowType.Shipyard:
                    moduleButtons[2].interactable = true;
                    moduleButtons[2].GetComponent<Image>().color = Color.white;
                    moduleButtons[2].GetComponentInChildren<Text>().color = Color.white;

                    bigButtons[0].interactable = true;
                    bigButtons[0].GetComponent<Image>().color = Color.white;
                    bigButtons[0].GetComponentInChildren<Text>().color = Color.white;
                    break;
                case GridBuilder.WindowType.Workroom:
                    moduleButtons[1].interactable = true;
                    moduleButtons[1].GetComponent<Image>().color = Color.white;
                    moduleButtons[1].GetComponentInChildren<Text>().color = Color.white;

                    bigButtons[0].interactable = true;
                    bigButtons[0].GetComponent<Image>().color = Color.white;
                    bigButtons[0].GetComponentInChildren<Text>().color = Color.white;
                    break;
                case GridBuilder.WindowType.CorporationOffice:
                    break;
                case GridBuilder.WindowType.Hangare:
                    bigButtons[1].interactable = true;
                    bigButtons[1].GetComponent<Image>().color = Color.white;
                    bigButtons[1].GetComponentInChildren<Text>().color = Color.white;
                    break;
                case GridBuilder.WindowType.Academy:
                    crewButtons[0].interactable = true;
                    crewButtons[0].GetComponent<Image>().color = Color.white;
                    crewButtons[0].GetComponentInChildren<Text>().color = Color.white;

                    bigButtons[2].interactable = true;
                    bigButtons[2].GetComponent<Image>().color = Color.white;
                    bigButtons[2].GetComponentInChildren<Text>().color = Color.white;
                    break;
                case GridBuilder.WindowType.Engineer:
                    break;
                case GridBuilder.WindowType.TradeTerminal:
                    break;
                case GridBuilder.WindowType.Bank:
                    break;
                case GridBuilder.WindowType.SolarBattery:
                    break;
                case GridBuilder.WindowType.PowerStorage:
                    break;
                case GridBuilder.WindowType.Polygon:
                    moduleButtons[3].interactable = true;
                    moduleButtons[3].GetComponent<Image>().color = Color.white;
                    moduleButtons[3].GetComponentInChildren<Text>().color = Color.white;

                    bigButtons[0].interactable = true;
                    bigButtons[0].GetComponent<Image>().color = Color.white;
                    bigButtons[0].GetComponentInChildren<Text>().color = Color.white;
                    break;
                case GridBuilder.WindowType.ResearchCenter:
                    break;
                case GridBuilder.WindowType.HitPoint:
                    break;
                case GridBuilder.WindowType.LaserTurel:
                    break;
                case GridBuilder.WindowType.PlasmaGun:
                    break;
                case GridBuilder.WindowType.DronStation:
                    break;
                case GridBuilder.WindowType.DeadHand:
                    break;
                case GridBuilder.WindowType.shopCurrencies:
                    break;
                case GridBuilder.WindowType.shopStationProgress:
                    break;
                case GridBuilder.WindowType.shopResources:
                    break;
                case GridBuilder.WindowType.shopDefendStation:
                    break;
                case GridBuilder.WindowType.shopInvisibleDome:
                    break;
                case GridBuilder.WindowType.ArmorPlates:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// These two accessors hand out the serialized objects to other scripts as they are set in
        /// the inspector.
        /// </summary>
        public GameObject GetMovedShipHex()
        {
            return movedShipHex;
        }

        public GameObject GetMovedHangareContainer()
        {
            return movedHangareContainer;
        }
    }
}
