/*
 * A singleton behaviour that paints hex cells with highlight colors and turns screen taps into
 * battle actions depending on the current battle state. Painting works in two steps: SelectColor
 * fixes the active palette entry, then EditCell, EditSpiral, EditRing, CubeLineDraw or
 * EditAllCells apply it. Every non-invisible paint is recorded in a per-category list, so
 * ClearAllColoredCells, ClearSpecificCells and RemoveNotWhiteCells can later repaint exactly those
 * cells invisible. HandleInput raycasts the pointer onto the grid, finds the tapped cell, and
 * reads its current color to choose between moving, shooting, using a biochip, inspecting a nearby
 * body or cancelling an action.
 */
using Assets.Battlefield.Scripts;
using Assets.Battlefield.Scripts.Grid;
using Assets.Battlefield.Scripts.Manager;
using BattleScene.Bodies.Weapons;
using System.Collections.Generic;
using UnityEngine;
using Assets.Battlefield.Scripts.Bodies;
using Assets.Battlefield.Scripts.Bodies.SentObjects;

namespace BattleGrid
{
    public class HexMapEditor : AutoSingletonBehaviour<HexMapEditor>
    {
        /// <summary>
        /// Reverse of colors, used to turn a cell's current color back into its category; lookups
        /// need an exact match of all four components to one of the seven palette colors, otherwise
        /// the indexer throws.
        /// </summary>
        private Dictionary<Color, EColors> eColors = new Dictionary<Color, EColors>();
        private Dictionary<EColors, Color> colors = new Dictionary<EColors, Color>();
        private Color activeColor;
        private EColors activeEColor;

        /// <summary>
        /// Cells painted in each category, in paint order. Invisible is created too but EditCell
        /// never adds to it, because invisible is the reset color.
        /// </summary>
        private Dictionary<EColors, List<HexCell>> notWhiteCells;
        public HexGrid hexGrid;
        public ParticleSystem touchParticle;

        private void Awake()
        {
            // Both dictionaries and these lists must exist before any painting call, so other
            // components can only paint after this Awake has run.
            notWhiteCells = new Dictionary<EColors, List<HexCell>>();

            notWhiteCells.Add(EColors.invisible, new List<HexCell>());
            notWhiteCells.Add(EColors.movePath, new List<HexCell>());
            notWhiteCells.Add(EColors.moveRange, new List<HexCell>());
            notWhiteCells.Add(EColors.shootRange, new List<HexCell>());
            notWhiteCells.Add(EColors.shootTarget, new List<HexCell>());
            notWhiteCells.Add(EColors.biochipRange, new List<HexCell>());
            notWhiteCells.Add(EColors.biochipTarget, new List<HexCell>());

            colors.Add(EColors.invisible, new Color(0f, 0f, 0f, 0.3f));
            colors.Add(EColors.movePath, Color.green);
            colors.Add(EColors.moveRange, Color.yellow);
            colors.Add(EColors.shootRange, new Color(1f, 0.5f, 0, 1));
            colors.Add(EColors.shootTarget, Color.red);
            colors.Add(EColors.biochipRange, new Color(1f, 0f, 1f, 1f));
            colors.Add(EColors.biochipTarget, new Color(0.5f, 0f, 1f, 1f));

            // The same seven values as above in reverse, so both maps stay one-to-one; changing a
            // palette color means changing it in both places.
            eColors.Add(new Color(0f, 0f, 0f, 0.3f), EColors.invisible);
            eColors.Add(Color.green, EColors.movePath);
            eColors.Add(Color.yellow, EColors.moveRange);
            eColors.Add(new Color(1f, 0.5f, 0, 1), EColors.shootRange);
            eColors.Add(Color.red, EColors.shootTarget);
            eColors.Add(new Color(1f, 0f, 1f, 1f), EColors.biochipRange);
            eColors.Add(new Color(0.5f, 0f, 1f, 1f), EColors.biochipTarget);

            // Starts with the reset color active, so a stray EditCell before any SelectColor
            // clears rather than highlights.
            SelectColor(EColors.invisible);
        }

        /// <summary>
        /// Called from outside once per tap; does nothing unless the ray hits a collider, such as
        /// the HexMesh collider, and the battle is still in a planning-phase state.
        /// </summary>
        public void HandleInput()
        {
            Ray inputRay = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            // Relies on the GameState enum order: only states declared before sendingOutActions
            // accept taps.
            if (BattleManager.Current.state < GameState.sendingOutActions && Physics.Raycast(inputRay, out hit))
            {
                // Turning the object off and on again restarts an effect that is still playing
                // from an earlier tap.
                if (touchParticle.isPlaying)
                {
                    touchParticle.gameObject.SetActive(false);
                }

                touchParticle.gameObject.SetActive(true);
                touchParticle.transform.position = hit.point;
                touchParticle.Play();
                BattleManager.Current.wrongTapSound.PlayTrack(SoundsContainer.TrackNames.Tap.ToString());

                // The rest of the method dispatches on the state read here; each branch reads or
                // repaints this cell.
                var cell = hexGrid.GetCell(hit.point);

                switch (BattleManager.Current.state)
                {
                    // Stores the chosen destination and returns to planing; no painting happens
                    // here.
                    case GameState.changeMove:
                        BattleManager.Current.activeShip.changedMoveCell = cell;
                        BattleManager.Current.state = GameState.planing;
                        break;

                    case GameState.changeShot:
                        {
                            try
                            {
                                var bodyInNeighbor = GetNeighborBodyForCell(cell);
                                // Shooting needs ammo, energy and CanShoot's range test. If any
                                // check fails, the else branch drops the weapon selection and goes
                                // back to planing.
                                if (BattleManager.Current.activeShip.activeWeaponContainer.count > 0 && BattleManager.Current.activeShip.HaveEnergyForShot() && CanShoot(cell))
                                {
                                    // A plain hex shot is placed only when neither the tapped cell
                                    // nor the cell of the body found near it holds a scanned ship
                                    // or station that this weapon can aim at. Otherwise the
                                    // target's own view is opened instead.
                                    if (!CanAimShot(cell))
                                    {
                                        if (bodyInNeighbor == null || !CanAimShot(bodyInNeighbor.cell))
                                        {
                                            BattleManager.Current.activeShip.SetShot(cell);
                                            // Takes the cell out of the list of its current
                                            // category before repainting it as a target, so
                                            // clearing that category later will not wipe the new
                                            // target color.
                                            notWhiteCells[eColors[cell.color]].Remove(cell);
                                            SelectColor(EColors.shootTarget);
                                            EditCell(cell);
                                            return;
                                        }
                                    }
                                    // Reached only when an aimable body was found, either in the
                                    // tapped cell or close to it, so body is not null here.
                                    var body = GetNeighborBodyForCell(cell);
                                    int id = body.id;
                                    switch (body.type)
                                    {
                                        case ECreatableObjects.ship: ((Ship)body).OpenShip(BattleManager.Current.activeShip.GetShipHexTargets(id)); break;
                                        case ECreatableObjects.station: ((Assets.Battlefield.Scripts.Bodies.SentObjects.Station)body).OpenStation(BattleManager.Current.activeShip.GetShipHexTargets(id)); break;
                                    }
                                }
                                else
                                {
                                    BattleManager.Current.state = GameState.planing;
                                    BattleManager.Current.activeShip.activeWeaponContainer = null;
                                }

                            }
                            catch (System.NullReferenceException)
                            {
                                // A null active ship, weapon or body anywhere in this branch ends
                                // up here; the tap is dropped after the state and weapon are
                                // logged.
                                Debug.LogError(BattleManager.Current.state + " & " + BattleManager.Current.activeShip.activeWeaponContainer);
                            }
                            break;
                        }

                    case GameState.changeBiochip:
                        {
                            // Only cells painted in the biochip range count; a tap anywhere else
                            // just leaves biochip mode.
                            if (cell.color == colors[EColors.biochipRange])
                            {
                                BattleManager.Current.activeBiochip.SetBiochipInCrewView();
                                BattleManager.Current.CreateAndSaveBiochipAction(BattleManager.Current.activeShip.id, BattleManager.Current.activeBiochipID, 
                                                                                 BattleManager.Current.activeCrew.id, cell);
                            }
                            BattleManager.Current.state = GameState.planing;
                            break;
                        }

                    case GameState.planing:
                        {
                            // Planing taps only open the view of a ship or station at or near the
                            // cell; asteroids found nearby match neither branch and are ignored.
                            var body = GetNeighborBodyForCell(cell);

                            if (body != null)
                            {
                                int id = body.id;

                                if (body.type == ECreatableObjects.ship)
                                {
                                    ((Ship)body).OpenShip(BattleManager.Current.activeShip.GetShipHexTargets(id));
                                }
                                else if (body.type == ECreatableObjects.station)
                                {
                                    ((Assets.Battlefield.Scripts.Bodies.SentObjects.Station)body).OpenStation(BattleManager.Current.activeShip.GetShipHexTargets(id));
                                }
                            }
                        }
                        break;

                    case GameState.cancelActions:
                        // Only cells showing a planned move, shot or biochip can be cancelled.
                        if (cell.color == colors[EColors.movePath] || cell.color == colors[EColors.shootTarget] || cell.color == colors[EColors.biochipTarget])
                        {
                            PhysicalBody body = GetNeighborBodyForCell(cell);

                            // A shot target that holds an aimable body opens that body's view; any
                            // other cancellable cell has its actions deleted.
                            if (body != null && cell.color == colors[EColors.shootTarget] && CanAimShot(cell))
                            {
                                int id = body.id;

                                switch (body.type)
                                {
                                    case ECreatableObjects.ship: ((Ship)body).OpenShip(BattleManager.Current.activeShip.GetShipHexTargets(id)); break;
                                    case ECreatableObjects.station: ((Assets.Battlefield.Scripts.Bodies.SentObjects.Station)body).OpenStation(BattleManager.Current.activeShip.GetShipHexTargets(id)); break;
                                }
                            }
                            else
                            {
                                BattleManager.Current.activeShip.DeleteActions(cell);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Finds the body a tap refers to: the direct occupant first, then the first station or
        /// qualifying asteroid within three rings, searched ring by ring outward. Ships in
        /// neighbouring cells are never returned.
        /// </summary>
        private PhysicalBody GetNeighborBodyForCell(HexCell cell)
        {
            PhysicalBody body = BattleManager.Current.GetObjectInCell(cell);

            if (body != null) { return body; }

            // Up to 6 + 12 + 18 = 36 cells, nearest ring first; the tapped cell itself is not
            // included.
            var spiral = GetSpiral(cell, 3);
            foreach (var c in spiral)
            {
                body = BattleManager.Current.GetObjectInCell(c);

                if (body != null)
                {
                    if (body.type == ECreatableObjects.station)
                    {
                        return body;
                    }
                    else if (body.type == ECreatableObjects.asteroid)
                    {
                        // An asteroid covers mure + 1 cells around its center. Example: mure 1
                        // gives radius 2, so a tap at distance 2 selects it and one at distance 3
                        // does not.
                        int distance = GetDistance(cell, body.cell);
                        int radius = ((Asteroid)body).mure + 1;

                        Debug.Log("Distance: " + distance + ". Radius: " + radius);

                        if (distance <= radius)
                        {
                            return body;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// True only if the exact cell holds a scanned ship or station. Weapons of the four area
        /// types listed below never aim at a body. With no weapon selected, aiming is allowed only
        /// while cancelling actions.
        /// </summary>
        private bool CanAimShot(HexCell cell)
        {
            if (BattleManager.Current.activeShip.activeWeaponContainer != null)
            {
                var typeWeapon = BattleManager.Current.activeShip.activeWeaponContainer.GetWeaponType();

                if (typeWeapon != BattleScene.Bodies.Module.ModuleType.massDestructionWeapon &&
                    typeWeapon != BattleScene.Bodies.Module.ModuleType.shieldImpactWeapon &&
                    typeWeapon != BattleScene.Bodies.Module.ModuleType.mortarWeapon &&
                    typeWeapon != BattleScene.Bodies.Module.ModuleType.moveImpactWeapon)
                {
                    var body = BattleManager.Current.GetObjectInCell(cell);
                    if (body != null && BattleManager.Current.activeShip.scannedObjects.Contains(body.id))
                        if (body.type == ECreatableObjects.ship || body.type == ECreatableObjects.station)
                            return true;
                }
            }
            else
            {
                PhysicalBody body = BattleManager.Current.GetObjectInCell(cell);

                if (BattleManager.Current.state == GameState.cancelActions && body != null && BattleManager.Current.activeShip.scannedObjects.Contains(body.id))
                {
                    if (body.type == ECreatableObjects.ship || body.type == ECreatableObjects.station)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Range grows with the size of the body in the cell: asteroids add their mure, stations
        /// add 2. Example: weapon radius 3 and a station 5 cells away give 3 + 2 &gt;= 5, so the
        /// shot is allowed. Needs a selected weapon.
        /// </summary>
        private bool CanShoot(HexCell cell)
        {
            var ship = BattleManager.Current.activeShip;
            var body = BattleManager.Current.GetObjectInCell(cell);
            int mure = 0;

            if (body != null)
            {
                switch (body.type)
                {
                    case ECreatableObjects.asteroid: mure = ((Asteroid)body).mure; break;
                    case ECreatableObjects.station: mure = 2; break;
                }
            }

            // Cells painted invisible are out of bounds even when within range.
            if ((ship.activeWeaponContainer.radius + mure >= GetDistance(ship.cell, cell) && cell.color != colors[EColors.invisible]))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a category missing from the palette.
        /// </summary>
        public Color GetColor(EColors color)
        {
            return colors[color];
        }

        /// <summary>
        /// Paints the cell with the active color unless a lower-priority highlight would hide a
        /// planned action. A move path never covers a shot target, and move or shoot ranges cover
        /// neither. Invisible and every other category paint unconditionally.
        /// </summary>
        public void EditCell(HexCell cell)
        {
            switch (activeEColor)
            {
                case EColors.movePath:
                    if (cell.color == colors[EColors.shootTarget])
                        return;
                    break;
                case EColors.moveRange:
                    if (cell.color == colors[EColors.movePath] || cell.color == colors[EColors.shootTarget])
                        return;
                    break;
                case EColors.shootRange:
                    if (cell.color == colors[EColors.movePath] || cell.color == colors[EColors.shootTarget])
                        return;
                    break;
            }

            cell.color = activeColor;

            // The cell is not removed from any other list, and Add does not check for an earlier
            // entry. Callers such as HandleInput remove the cell first where that matters.
            if (activeColor != colors[EColors.invisible])
                notWhiteCells[activeEColor].Add(cell);
        }

        /// <summary>
        /// Keeps the color and its category in step; every painting method reads both.
        /// </summary>
        public void SelectColor(EColors color)
        {
            activeColor = colors[color];
            activeEColor = color;
        }

        /// <summary>
        /// Clears only the range layers before drawing a new range, so planned paths and targets
        /// stay visible.
        /// </summary>
        public void EditCells(HexCell center, int brushSize, EColors colorId)
        {
            ClearAllColoredCells();
            SelectColor(colorId);
            EditSpiral(center, brushSize);
        }

        /// <summary>
        /// Paints rings 1 through r around the center but never the center itself. Example: r = 2
        /// gives up to 6 + 12 = 18 cells.
        /// </summary>
        private void EditSpiral(HexCell center, int r)
        {
            r++;

            for (int i = 1; i < r; i++)
            {
                EditRing(center, i);
            }
        }

        private void EditRing(HexCell center, int r)
        {
            for (HexDirection startDir = HexDirection.NE; startDir <= HexDirection.NW; startDir++)
            {
                for (int offsetFactor = 0; offsetFactor < r; offsetFactor++)
                {
                    // A ring of radius r starts r steps away in startDir, then walks r cells along
                    // the direction two turns further on (Next2); six sides give 6r positions.
                    int x = center.coordinates.X + r * HexMetrics.coordinateDirections[(int)startDir][0] + offsetFactor * HexMetrics.coordinateDirections[(int)startDir.Next2()][0];
                    int z = center.coordinates.Z + r * HexMetrics.coordinateDirections[(int)startDir][1] + offsetFactor * HexMetrics.coordinateDirections[(int)startDir.Next2()][1];
                    var cell = HexGrid.GetCellByCoord(new HexCoordinates(x, z));
                    // Cells off the grid are skipped. Path and target cells are skipped here for
                    // every active color, even ones EditCell would allow.
                    if (cell != null && cell.color != colors[EColors.movePath] && cell.color != colors[EColors.shootTarget])
                        EditCell(cell);
                }
            }
        }

        /// <summary>
        /// The same ring walk as EditSpiral, but it only collects cells without painting them.
        /// Off-grid positions are dropped, so rings at the map edge return fewer than 6r cells.
        /// </summary>
        public static List<HexCell> GetSpiral(HexCell center, int r)
        {
            List<HexCell> area = new List<HexCell>();

            r++;

            for (int i = 1; i < r; i++)
            {
                area.AddRange(GetRing(center, i));
            }

            return area;
        }

        public static List<HexCell> GetRing(HexCell center, int r)
        {
            List<HexCell> area = new List<HexCell>();

            for (HexDirection startDir = HexDirection.NE; startDir <= HexDirection.NW; startDir++)
            {
                for (int offsetFactor = 0; offsetFactor < r; offsetFactor++)
                {
                    int x = center.coordinates.X + r * HexMetrics.coordinateDirections[(int)startDir][0] + offsetFactor * HexMetrics.coordinateDirections[(int)startDir.Next2()][0];
                    int z = center.coordinates.Z + r * HexMetrics.coordinateDirections[(int)startDir][1] + offsetFactor * HexMetrics.coordinateDirections[(int)startDir.Next2()][1];
                    var cell = HexGrid.GetCellByCoord(new HexCoordinates(x, z));
                    if (cell != null)
                        area.Add(cell);
                }
            }

            return area;
        }

        /// <summary>
        /// Paints the whole grid, subject to EditCell's priority rules, then paints the center
        /// invisible again and leaves invisible as the active color.
        /// </summary>
        public void EditAllCells(HexCell center, EColors color)
        {
            SelectColor(color);

            foreach (var cell in HexGrid.cells)
            {
                EditCell(cell);
            }

            SelectColor(EColors.invisible);
            EditCell(center);
        }

        /// <summary>
        /// Cube-coordinate hex distance, the largest absolute difference on any axis. Example: X,
        /// Y, Z of (0, 0, 0) and (2, -3, 1) give max(2, 3, 1) = 3.
        /// </summary>
        public int GetDistance(HexCell a, HexCell b)
        {
            return Mathf.Max(Mathf.Max(Mathf.Abs(a.coordinates.X - b.coordinates.X), Mathf.Abs(a.coordinates.Z - b.coordinates.Z)), Mathf.Abs(a.coordinates.Y - b.coordinates.Y));
        }

        /// <summary>
        /// Returns the N cells on the straight line from a to b, excluding a and including b, and
        /// paints each as move path. It leaves movePath as the active color. If a equals b, N is 0
        /// and the list is empty.
        /// </summary>
        public List<HexCell> CubeLineDraw(HexCell a, HexCell b)
        {
            int N = GetDistance(a, b);

            List<HexCell> list = new List<HexCell>();
            SelectColor(EColors.movePath);
            for (int i = 1; i <= N; i++)
            {
                // Samples the world-space line at i/N and snaps each point to the hex under it.
                // Example: N = 3 samples at one third, two thirds and the end.
                HexCoordinates coord = HexCoordinates.FromPosition(Vector3.Lerp(a.position, b.position, (float)i / N));

                HexCell cell = HexGrid.GetCellByCoord(coord);

                EditCell(cell);
                list.Add(cell);
            }

            return list;
        }

        /// <summary>
        /// Selecting invisible first is required: RemoveNotWhiteCells repaints through EditCell,
        /// and only invisible both overrides every color and is not added back to a list.
        /// </summary>
        public void ClearSpecificCells(EColors specificColor)
        {
            SelectColor(EColors.invisible);
            RemoveNotWhiteCells(specificColor);
        }

        /// <summary>
        /// Planned paths and targets are left alone; only the three range layers are wiped.
        /// </summary>
        public void ClearAllColoredCells()
        {
            SelectColor(EColors.invisible);
            RemoveNotWhiteCells(EColors.moveRange);
            RemoveNotWhiteCells(EColors.shootRange);
            RemoveNotWhiteCells(EColors.biochipRange);
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes by the caller alter what later clears will
        /// repaint.
        /// </summary>
        public List<HexCell> GetColoredCells(EColors color)
        {
            return notWhiteCells[color];
        }

        /// <summary>
        /// Walks backwards because RemoveAt shifts later items. Each cell is repainted with the
        /// active color, which callers set to invisible. Shot targets also get their shot count
        /// reset to 0.
        /// </summary>
        private void RemoveNotWhiteCells(EColors color)
        {
            for (int i = notWhiteCells[color].Count - 1; i >= 0; i--)
            {
                EditCell(notWhiteCells[color][i]);

                if (color == EColors.shootTarget)
                {
                    notWhiteCells[color][i].shotsCount = 0;
                }

                notWhiteCells[color].RemoveAt(i);
            }
        }

        /// <summary>
        /// Removes the first entry for the cell from the list of its current color, so a later
        /// clear of that category will not repaint it. Throws if the cell's color is not in the
        /// palette.
        /// </summary>
        public void DeleteLastStateForNotWhiteCell(HexCell cell)
        {
            notWhiteCells[eColors[cell.color]].Remove(cell);
        }
    }
}
