/*
 * Inspector-configured description of a station module: base info, a build time, per-level arrays
 * for price, hp, shield and exp, and container settings. The GetCurrent* accessors index those
 * arrays with level minus one, so level 1 reads element 0. A level above maxLvl is only logged,
 * and the read still happens. GetCurrentTime ignores the level and always returns the single
 * build_Time.
 */
using System;
using UnityEngine;

namespace stationGrid
{
    [Serializable]
    public class BigModule
    {
        [Header("Base Info")]
        public string ModuleName;
        public Sprite mainSprite;
        [Tooltip("Прописывать со второго уровня(maxLvl - 1)")]
        public int[] needParentLvlForUpdate;

        public string info;

        [Header("Base LVL Info")]
        public int maxLvl;
        public int build_Time;
        public int[] buildingPrice;

        [Header("Building Params")]
        [Tooltip("Если отключено, внутри заголовка можно не менять")]
        public DBType type;
        public GridBuilder.WindowType buildingType;
        [Tooltip("Максимальное кол-во зданий на определенных уровнях Командного цетра")]
        public int[] needCCLvlForAmountOfBuildings;
        public Sprite buttonIcon;
        public string buttonNameIcon;

        [Header("Building LVL Info")]
        public int[] hp;
        public int[] shield;
        public int[] exp;

        [Header("Container Params")]
        [Tooltip("Если отключено, внутри заголовка можно не менять")]
        public bool isContainer;
        public ContainerGenerator.BigModuleType bigType;
        public ContainerGenerator.ContainerType containerType;
        [Tooltip("Окно в котором производится")]
        public GridBuilder.WindowType shopType;
        public int needParentLvlForProduction;

        public int GetCurrentTime(int lvl)
        {
            // Only the upper bound is checked, and nothing returns early, so execution always
            // reaches the return below.
            if (lvl > maxLvl)
            {
                Debug.LogError("Неверный уровень модуля");
            }
            return build_Time;
        }

        public int GetCurrentPrice(int lvl)
        {
            if (lvl > maxLvl)
            {
                Debug.LogError("Неверный уровень модуля");
            }
            // Level 3 reads buildingPrice[2]. A level of 0 or less, or an array shorter than the
            // level, throws IndexOutOfRangeException, since the guard above neither checks the
            // lower bound nor stops execution.
            return buildingPrice[lvl - 1];
        }

        public int GetCurrentHp(int lvl)
        {
            if (lvl > maxLvl)
            {
                Debug.LogError("Неверный уровень модуля");
            }
            // hp, shield and exp follow the same one-based indexing, so each needs at least maxLvl
            // entries for every valid level to be readable.
            return hp[lvl - 1];
        }

        public int GetCurrentShield(int lvl)
        {
            if (lvl > maxLvl)
            {
                Debug.LogError("Неверный уровень модуля");
            }
            return shield[lvl - 1];
        }

        public int GetCurrentExp(int lvl)
        {
            if (lvl > maxLvl)
            {
                Debug.LogError("Неверный уровень модуля");
            }
            return exp[lvl - 1];
        }
    }
}
