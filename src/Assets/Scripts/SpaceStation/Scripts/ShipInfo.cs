/*
 * Shows a ship's hex layout in an info panel, opened with either a ShipGridCreator.ship or a
 * ShipsOnSector.ship. Each OpenShip stores the ship, switches GridStateInfo to InfoGrid and builds
 * the view. CreateShipGrid instantiates one ShipHex per hex index and places it with IndexToXY.
 * Modules are then matched onto cells by index, and the armor plate panel is filled. Only the
 * ShipGridCreator path starts a BuildTime countdown, which calls Close at zero; Close restores the
 * previous grid state and tears the cells down.
 */
using System.Collections;
using System.Collections.Generic;
using stationGrid;
using UnityEngine;
using UnityEngine.UI;

public class ShipInfo : AutoSingletonBehaviour<ShipInfo>
{
    /// <summary>
    /// Cells built by CreateShipGrid, in the order of its index array; null after Close until a
    /// ship is opened again.
    /// </summary>
    private List<ShipHex> grid;
    /// <summary>
    /// Seconds left and total seconds of the countdown, copied from the ship object's GetInfo by
    /// BuildTime; their ratio drives the slider.
    /// </summary>
    private float nowTime;
    private float buildTime;
    public GameObject info;
    public Transform gridTransform;
    public GameObject hexPrefab;
    public PlateInfo platePanelPrefab;
    public Image shipImage;
    public Text shipName;
    public GameObject boost;
    //Timer
    [Header("Timer")]
    public Slider slider;
    public Text time;

    /// <summary>
    /// The ship shown for each opening path. Close resets both to default structs, and the
    /// CreatePlateOnShip overloads read isEmpty from these, so OpenShip must assign them before
    /// building.
    /// </summary>
    ShipGridCreator.ship openShipHangare;
    ShipsOnSector.ship openShipSector;

    /// <summary>
    /// Object the ship was opened from; BuildTime and Hard read its GetInfo, so both need an
    /// OpenShip call first.
    /// </summary>
    GameObject shipObj;

    public List<ShipHex> GetGrid { get { return grid; } }

    public void Close()
    {
        // Stops any running BuildTime countdown so it no longer ticks against the cleared panel.
        StopAllCoroutines();
        GridStateInfo.SetPreviousState();
        openShipHangare = new ShipGridCreator.ship();
        openShipSector = new ShipsOnSector.ship();

        // Close expects an opened ship, since grid is null otherwise; every cell is cleared, but
        // one whose GameObject is named "grid" stays in the scene.
        foreach (var cell in grid)
        {
            cell.ClearCell();
            if (cell.gameObject.name != "grid")
            {
                Destroy(cell.gameObject);
            }
        }

        grid = null;
        nowTime = 0;
        buildTime = 0;
        info.SetActive(false);
    }

    public void Hard()
    {
        // Forwards to the getHard button on the opened ship's GetInfo by invoking its onClick
        // listeners.
        shipObj.GetComponent<GetInfo>().getHard.onClick.Invoke();
    }

    //Доки
    public void OpenShip(ShipGridCreator.ship ship, GameObject shipObj)
    {
        // openShipHangare is set before CreateShipOnGrid because the corps lookup and the plate's
        // enabled state read it.
        GridStateInfo.SetState(GridStateInfo.GridState.InfoGrid);
        info.SetActive(true);
        openShipHangare = ship;

        this.shipObj = shipObj;    

        CreateShipOnGrid(ship);

        shipImage.sprite = ContainerGenerator.Current.GetModuleByType(ship.descID, ship.type).info.icon;
        // White tint at alpha 125 of 255 makes the ship picture half transparent.
        shipImage.color = new Color32(255, 255, 255, 125);
        // Only this path shows the slider and boost, since only it runs the countdown.
        slider.gameObject.SetActive(true);
        boost.SetActive(true);
    }

    private void CreateShipOnGrid(ShipGridCreator.ship ship)
    {
        shipName.text = ship.shipName;
        shipImage.sprite = ContainerGenerator.Current.GetModuleByType(ship.descID, ship.type).info.icon;
        // The hull layout comes from the first corps whose descID equals the opened ship's.
        foreach (var corp in ShipGridCreator.Current.corps)
        {
            if (corp.descID == openShipHangare.descID)
            {
                CreateShipGrid(corp.mure, corp.additional_hexes);
                break;
            }
        }
        CreateModulesOnShip(ship.modules);
        CreatePlateOnShip(ship.armor);

        // Restarting here keeps a single countdown when another ship is opened while one is shown.
        StopAllCoroutines();
        StartCoroutine(BuildTime(ship));
    }

    private void CreateModulesOnShip(List<ShipGridCreator.hex> hexes)
    {
        // Each module goes on the cell with the same index; modules without a matching cell are
        // skipped, and filled cells are disabled.
        foreach (var module in hexes)
        {
            foreach (var cell in grid)
            {
                if (cell.index == module.index)
                {
                    cell.Init(ContainerGenerator.Current.GetModuleByType(module.descID, module.type),module.current_hp);
                    cell.enabled = false;
                }
            }
        }
    }

    private void CreatePlateOnShip(ShipGridCreator.plate armor)
    {
        // Index 0 means no plate, so the panel stays enabled and empty after CreateShipGrid's
        // NowIsEmpty. With a plate it is filled and enabled only when the ship is flagged isEmpty.
        if (armor.index != 0)
        {
            platePanelPrefab.Init(ContainerGenerator.Current.GetModuleByType(armor.desc_id, armor.type));
            if (!openShipHangare.isEmpty)
            {
                platePanelPrefab.enabled = false;
            }
            else
            {
                platePanelPrefab.enabled = true;
            }
        }
        else
            platePanelPrefab.enabled = true;
    }

    //На участке?
    public void OpenShip(ShipsOnSector.ship ship, GameObject shipObj)
    {
        GridStateInfo.SetState(GridStateInfo.GridState.InfoGrid);
        info.SetActive(true);
        openShipSector = ship;

        this.shipObj = shipObj;

        CreateShipOnGrid(ship);

        shipImage.sprite = ContainerGenerator.Current.GetModuleByType(ship.descID, ship.type).info.icon;
        shipImage.color = new Color32(255, 255, 255, 125);
        // Sector ships have no countdown, so slider and boost are hidden.
        slider.gameObject.SetActive(false);
        boost.SetActive(false);
    }

    private void CreateShipOnGrid(ShipsOnSector.ship ship)
    {
        shipName.text = ship.shipName;
        shipImage.sprite = ContainerGenerator.Current.GetModuleByType(ship.descID, ship.type).info.icon;
        // Hull layout comes from the corps entries in ContainerGenerator.buildings, matched by
        // desc_id.
        List<DB> corps = ContainerGenerator.buildings.FindAll(objects => objects.type == DBType.corps);
        CreateShipGrid(corps.Find(c=>c.desc_id == ship.descID).mure, corps.Find(c => c.desc_id == ship.descID).additional_hexes);
        CreateModulesOnShip(ship.modules);
        CreatePlateOnShip(ship.armor);

        // Stops a countdown left over from a ship opened through the other path; none is started
        // here.
        StopAllCoroutines();
    }

    private void CreateModulesOnShip(List<ShipsOnSector.hex> hexes)
    {
        foreach (var module in hexes)
        {
            foreach (var cell in grid)
            {
                if (cell.index == module.index)
                {
                    cell.Init(ContainerGenerator.Current.GetModuleByType(module.descID, module.type), module.current_hp);
                    // Unlike the other path, sector cells are also marked info.
                    cell.info = true;
                    cell.enabled = false;
                }
            }
        }
    }

    private void CreatePlateOnShip(ShipsOnSector.plate armor)
    {
        if (armor.index != 0)
        {
            platePanelPrefab.Init(ContainerGenerator.Current.GetModuleByType(armor.desc_id, armor.type));
            if (!openShipSector.isEmpty)
            {
                platePanelPrefab.enabled = false;
            }
            else
            {
                platePanelPrefab.enabled = true;
            }
        }
        else
            platePanelPrefab.enabled = true;
    }

    //Таймер
    public IEnumerator BuildTime(ShipGridCreator.ship ship)
    {
        // Starting values come from the ship object's GetInfo.
        nowTime = shipObj.GetComponent<GetInfo>().nowTime;
        buildTime = shipObj.GetComponent<GetInfo>().buildTime;

        // The check this != null ends the loop once the component is destroyed. Each pass takes
        // 0.1 s off and waits 0.1 s, and at zero the panel closes itself.
        while (nowTime > 0 && this != null)
        {
            nowTime -= 0.1f;
            SetTime(nowTime);
            yield return new WaitForSeconds(.1f);
        }

        Close();

        yield return null;
    }

    private void SetTime(float now)
    {
        string t = StationManager.FormatFloatToTime(now);
        // Slider shows the fraction left: 30 of 120 seconds gives 0.25.
        slider.value = now / buildTime;
        time.text = t;
    }



    //Grid
    private void CreateShipGrid(int mure, List<int> additionalHexes)
    {
        // Cells from the previous ship are destroyed and the plate panel is reset before the new
        // list is built.
        if (grid != null)
        {
            for (int i = grid.Count - 1; i >= 0; i--)
                Destroy(grid[i].gameObject);
        }
        if (platePanelPrefab != null)
            platePanelPrefab.NowIsEmpty();

        grid = new List<ShipHex>();

        int[] xy;

        // mure 1 gives the centre plus the first ring (indices 0–6, 7 hexes), and mure 2 adds the
        // second ring (0–18, 19 hexes). Extra indices from the corps get slots after these.
        if (additionalHexes != null)
            xy = new int[7 + additionalHexes.Count];
        else
            xy = new int[7];

        if (mure == 1)
        {
            for (int i = 0; i < 7; i++)
            {
                xy[i] = i;
            }
        }
        else if (mure == 2)
        {
            if (additionalHexes != null)
                xy = new int[19 + additionalHexes.Count];
            else
                xy = new int[19];

            for (int i = 0; i < 19; i++)
            {
                xy[i] = i;
            }
        }

        // Extras fill the tail backwards: with mure 1 and additional [20, 21], xy has 9 slots,
        // xy[8] = 20 and xy[7] = 21.
        if (additionalHexes != null)
        {
            for (int i = 0; i < additionalHexes.Count; i++)
            {
                xy[xy.Length - 1 - i] = additionalHexes[i];
            }
        }

        for (int i = 0; i < xy.Length; i++)
        {
            // Pointy-top axial layout: x = (q + r/2)·width and y = r·0.75·height. Index 1 maps to
            // (1, 0), one width right of the centre.
            int[] gridIndex = IndexToXY(xy[i]);

            var gh = Instantiate(hexPrefab, gridTransform, false);
            float width = gh.GetComponent<RectTransform>().rect.width;
            float height = gh.GetComponent<RectTransform>().rect.height;
            float xOffset = width / 2;
            float yOffset = height / 2;

            float indexToCordX = (gridIndex[0] + gridIndex[1] * 0.5f) * (xOffset * 2);
            float indexToCordY = gridIndex[1] * yOffset * 1.5f;

            gh.GetComponent<RectTransform>().anchoredPosition = new Vector2(indexToCordX, indexToCordY);
            grid.Add(gh.GetComponent<ShipHex>());
            gh.GetComponent<ShipHex>().index = xy[i];
        }
    }

    /// <summary>
    /// Maps axial (x, y) to a spiral index: the centre is 0, and ring k starts at 3k(k−1)+1 with 6k
    /// cells in six sides of k. exXY is the ring, the largest of |x|, |y| and |s| with s = −x − y.
    /// Which of the three reaches it picks the side. Example: for (1, −1), ring 1 starts at 1, side
    /// 0 plus |y| = 1 gives 2.
    /// </summary>
    public static int XYToIndex(int x, int y)
    {
        int s = -x - y;
        int xa = Mathf.Abs(x);
        int ya = Mathf.Abs(y);
        int sa = Mathf.Abs(s);
        int exXY = Mathf.Max(Mathf.Max(xa, ya), sa);

        int exSign;

        // exSign is 0 only at the centre, so ring 0 returns 0 and every outer ring adds one for
        // the centre cell.
        if (exXY == 0)
            exSign = 0;
        else if (exXY > 0)
            exSign = 1;
        else exSign = -1;

        int summ = exXY * (exXY - 1) / 2 * 6 + exSign;

        int side;

        if (xa == exXY)
        {
            side = x > 0 ? 0 : 3;
            side *= exXY;
            side += ya;
        }
        else if (ya == exXY)
        {
            side = y > 0 ? 4 : 1;
            side *= exXY;
            side += sa;
        }
        else
        {
            side = s > 0 ? 2 : 5;
            side *= exXY;
            side += xa;
        }

        return summ + side;
    }

    /// <summary>
    /// Inverse of XYToIndex. The loop overshoots to the ring start past index, and num−− steps back
    /// to ring k. red is the offset in that ring, with red / k the side and red % k the step along
    /// it. Example: 2 gives k = 1, red = 1, side 1 → (1, −1); 7 starts ring 2 → (2, 0).
    /// </summary>
    public static int[] IndexToXY(int index)
    {
        int[] XY = new int[2];

        int sign;

        if (index == 0)
            sign = 0;
        else if (index > 0)
            sign = 1;
        else sign = -1;

        int num = sign;
        int sum = num;

        while (sum <= index)
        {
            sum = num * (num + 1) / 2 * 6 + 1;
            num++;
        }
        num--;
        sum = num * (num - 1) / 2 * 6 + 1;

        int red = index - sum;

        // Index 0, and any negative index, resolves to the centre.
        if (num <= 0)
        {
            XY[0] = 0;
            XY[1] = 0;
            return XY;
        }

        int side = red / num;
        int add = red % num;

        switch (side)
        {
            case 0:
                XY[0] = num;
                XY[1] = -add;
                break;
            case 1:
                XY[1] = -num;
                int k = add;
                XY[0] = -XY[1] - k;
                break;
            case 2:
                k = num;
                XY[0] = -add;
                XY[1] = -XY[0] - k;
                break;
            case 3:
                XY[0] = -num;
                XY[1] = add;
                break;
            case 4:
                XY[1] = num;
                k = -add;
                XY[0] = -XY[1] - k;
                break;
            case 5:
                k = -num;
                XY[0] = add;
                XY[1] = -XY[0] - k;
                break;
        }

        return XY;
    }

    /// <summary>
    /// Closed-form IndexToXY. (index + 5) / 6 is ceil(index / 6), and rounding √(2·that) gives ring
    /// k. t is the side and n the step, and the sign and k[] rotation build the pair. It gives 1 →
    /// (1, 0), 2 → (1, −1), 7 → (2, 0) and 18 → (1, 1), as IndexToXY does.
    /// </summary>
    public int[] NewIndexToXY(int index)
    {
        int[] hexIndex;
        int layer = (index + 5) / 6;
        layer = (int)(Mathf.Sqrt(2 * layer) + 0.5f);
        int firstIndex = layer * (layer - 1) * 3 + 1;

        if (layer <= 0)
            return hexIndex = new int[2] { 0, 0 };

        int nIndex = index - firstIndex;

        int t = nIndex / layer;
        int n = nIndex % layer;

        int[] k = new int[3] { -layer, layer - n, n };

        hexIndex = new int[2];

        hexIndex[0] = (t % 2 * 2 - 1) * k[t % 3];
        hexIndex[1] = (t % 2 * 2 - 1) * k[(t + 2) % 3];

        return hexIndex;
    }
}
