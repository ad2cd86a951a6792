/*
 * Builds the module-tile view of a selected ship or station. Every build destroys the old tiles,
 * then places one ModuleHex per module index under content and binds it to the body's module. Ship
 * builds also set the hull background, fill the info controller and pick info panels by ally
 * state. Station builds close the controller and use the enemy panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Assets.Battlefield.Scripts.Bodies;

namespace Assets.Battlefield.Scripts.ShipGrid
{
    public class BattleShipGrid : MonoBehaviour
    {
        /// <summary>
        /// Info panel sprites for one ally state; SetInfoColor picks the entry matching a state.
        /// </summary>
        [Serializable]
        public struct InfoPanelsVariables
        {
            public Sprite topPanel;
            public Sprite downPanel;
            public Bodies.AllyState allyState;
        }


        [SerializeField]
        private Transform content;
        public ShipInfoController shipInfoController;
        public ModuleHex hexPrefab;
        public Image shipBgImage;
        public Image topPanelInfo;
        public Image downPanelInfo;

        public List<InfoPanelsVariables> infoPanelsVariables;
        [HideInInspector]
        public List<ModuleHex> grid = new List<ModuleHex>();

        /// <summary>
        /// Each rebuild also resets content to half scale.
        /// </summary>
        private void DestroyGrid()
        {
            if (grid.Count > 0)
            {
                for (int i = grid.Count - 1; i >= 0; i--)
                {
                    Destroy(grid[i].gameObject);
                }
            }
            grid.Clear();
            content.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        }

        /// <summary>
        /// Tiles come from each module's index. Content is then moved to the negated world position
        /// of the tile whose moduleDescId is 1; a station without such a tile leaves capsule null,
        /// so that line throws.
        /// </summary>
        public void CreateStationGrid(Bodies.SentObjects.Station station)
        {
            DestroyGrid();
            shipInfoController.Close();
            SetInfoColor(null);
            List<int> hexes = new List<int>();
            foreach (BattleScene.Bodies.Module module in station.modules)
            {
                hexes.Add(module.index);
            }
            CreateGrid(hexes, station);
            ModuleHex capsule = grid.Find(s => s.moduleDescId == 1);
            content.GetComponent<RectTransform>().position = -capsule.GetComponent<RectTransform>().position;
        }

        public void CreateShipGrid(Bodies.Ship ship)
        {
            DestroyGrid();
            shipBgImage.sprite = DontDestroy.corps.Find(s => s.desc_id == ship.corp.desc).icon;
            shipInfoController.Build(ship);
            SetInfoColor(ship);

            List<int> additionalHexes = ship.corp.additionalHexes;
            // Size 1 fills indices 0–6 and size 2 fills 0–18. Any other size leaves the first 7
            // slots at 0.
            int corpSize = ship.corp.mure;
            int[] hexIndexes = new int[7 + additionalHexes.Count];
            if (corpSize == 1)
            {
                for (int i = 0; i < 7; i++)
                {
                    hexIndexes[i] = i;
                }
            }
            else if (corpSize == 2)
            {
                hexIndexes = new int[19 + additionalHexes.Count];
                for (int i = 0; i < 19; i++)
                {
                    hexIndexes[i] = i;
                }
            }
            // Extra hexes fill from the end backwards: size 1 with [20, 21] gives 0…6, 21, 20.
            for (int i = 0; i < additionalHexes.Count; i++)
            {
                hexIndexes[hexIndexes.Length - 1 - i] = additionalHexes[i];
            }
            CreateGrid(hexIndexes.ToList(), ship);

        }

        /// <summary>
        /// Uses an offset hex layout: each row shifts half a tile width, and rows sit 3/4 of a tile
        /// height apart. Coordinates (1, 2) on a 100 × 116 tile give x = (1 + 1) × 100 = 200 and y
        /// = 2 × 58 × 1.5 = 174.
        /// </summary>
        private void CreateGrid(List<int> hexes, Bodies.PhysicalBody body)
        {
            foreach (int i in hexes)
            {
                int[] coord = ShipGridCreator.IndexToXY(i);
                ModuleHex hexObject = Instantiate(hexPrefab, content, false);
                float width = hexObject.GetComponent<RectTransform>().rect.width;
                float height = hexObject.GetComponent<RectTransform>().rect.height;
                float halfHeight = height / 2;
                float halfWidth = width / 2;
                float x = (coord[0] + coord[1] * 0.5f) * (halfWidth * 2);
                float y = coord[1] * halfHeight * 1.5f;
                hexObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);

                // Bodies that are neither ship nor station get a null module.
                BattleScene.Bodies.Module module = null;
                switch (body.type)
                {
                    case ECreatableObjects.ship:
                        module = ((Bodies.Ship)body).GetModule(i);
                        break;
                    case ECreatableObjects.station:
                        module = ((Bodies.SentObjects.Station)body).GetModule(i);
                        break;
                }
                hexObject.Init(body.id, module, i);
                grid.Add(hexObject);
            }
        }

        private void SetInfoColor(Bodies.Ship ship)
        {
            // A null ship selects the enemy pair. If no entry matches, Find returns a default
            // struct whose sprites are null.
            InfoPanelsVariables panel;
            if (ship == null)
            {
                panel = infoPanelsVariables.Find(s => s.allyState == Bodies.AllyState.enemy);
            }
            else
            {
                panel = infoPanelsVariables.Find(s => s.allyState == ship.allyState); 
            }
            topPanelInfo.sprite = panel.topPanel;
            downPanelInfo.sprite = panel.downPanel;
        }

        /// <summary>
        /// A null list does nothing. A listed index with no tile leaves hex null, so SetRedColor
        /// throws.
        /// </summary>
        public void SetTargets(List<int> targets)
        {
            if (targets != null)
            {
                foreach (int i in targets)
                {
                    ModuleHex hex = grid.Find(c => c.index == i);
                    hex.SetRedColor();
                }
            }
        }
    }
}
