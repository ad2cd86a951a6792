/*
 * Holds the serializable data of one hex building: its price, production and storage in credits,
 * energy, technology and hard, plus build time, hp, sprites and the number of buildings allowed.
 * Each GetCurrent getter takes a level argument but ignores it and returns the stored field. So
 * every level yields the same values, and changing one field changes the result for all levels.
 */
using System;
using UnityEngine;

namespace stationGrid
{
	[Serializable]
	public class Gex
	{
		public int GetCurrentPrice_Credits(int lvl)
		{
			return price_credits;
		}

		public int GetCurrentPrice_Energy(int lvl)
		{
			return price_energy;
		}

		public int GetCurrentPrice_Tech(int lvl)
		{
			return price_technology;
		}

		public int GetCurrentPrice_Hard(int lvl)
		{
			return price_hard;
		}

		public int GetCurrentProd_Credits(int lvl)
		{
			return prod_credits;
		}

		public int GetCurrentProd_Energy(int lvl)
		{
			return prod_energy;
		}

		public int GetCurrentProd_Tech(int lvl)
		{
			return prod_technology;
		}

		public int GetCurrentProd_Hard(int lvl)
		{
			return prod_hard;
		}

		public int GetCurrentStor_Credits(int lvl)
		{
			return stor_credits;
		}

		public int GetCurrentStor_Energy(int lvl)
		{
			return stor_energy;
		}

		public int GetCurrentStor_Tech(int lvl)
		{
			return stor_technology;
		}

		public int GetCurrentStor_Hard(int lvl)
		{
			return stor_hard;
		}

		/// <summary>
		/// The int time field is widened to float. For example, 30 is returned as 30f.
		/// </summary>
		public float GetCurrentTime(int lvl)
		{
			return time;
		}

		/// <summary>
		/// comandCenterLvl is ignored, so the allowed amount does not change with the command
		/// centre level.
		/// </summary>
		public int GetCurrentBuildingsAmount(int comandCenterLvl)
		{
			return buildingsAmountDependingComandCenterLevel;
		}

		public int id;

		public Gex_Info info;

		public GridBuilder.WindowType wType;

		public string nameBuilding;

		public Sprite sprite;

		public Sprite icon;

		public string nameIcon;

		public int lvl;

		public int time;

		public int hp;

		public int price_credits;

		public int price_energy;

		public int price_technology;

		public int price_hard;

		public int prod_credits;

		public int prod_energy;

		public int prod_technology;

		public int prod_hard;

		public int stor_credits;

		public int stor_energy;

		public int stor_technology;

		public int stor_hard;
		public int updateBuildTime;
		public int buildingsAmountDependingComandCenterLevel;
	}
}
