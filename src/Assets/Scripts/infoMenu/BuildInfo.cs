/*
 * Fills a popup panel that describes one station building. Init shows the panel, writes the
 * building's name with its level, its description and its icon, and clears the old rows. It then
 * calls FillInfo for a placed building or FillInfoShop for a shop entry. Both fillers add one row
 * for each nonzero stat by making a copy of infoPrefab under infoList and writing a label and a
 * value, then call BonusInfo to add fixed bonuses by level for some building types. Every text is
 * Russian when DBParser.lang is "ru" and English otherwise, and Init for a placed building locks
 * the grid state until Close releases it.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BuildInfo: MonoBehaviour
{
	/// <summary>
	/// Set in Awake so other scripts can reach the panel without a reference; if several instances
	/// exist, the last one to wake wins.
	/// </summary>
	public static BuildInfo instance;
	
	
	/// <summary>
	/// Root object of the panel; Init turns it on, and nothing here turns it off.
	/// </summary>
	[SerializeField] private GameObject info;
	/// <summary>
	/// Overlay image whose raycastTarget Init turns on, so the overlay catches pointer events while
	/// the panel is open.
	/// </summary>
	[SerializeField] private Image darker;
	[SerializeField] private Image buildIcon;
	[SerializeField] private Text buildDescription;
	[SerializeField] private Text buildName;

	[Header("InfoFields")]
	[SerializeField] private GameObject infoPrefab;
	/// <summary>
	/// Parent that receives every row; its children are cleared by Init and ClearAll.
	/// </summary>
	[SerializeField] private GameObject infoList;

	void Awake()
	{
		instance = this;

	}

	/// <summary>
	/// Entry point for showing a building; c supplies name, level, description and icon, and shop
	/// selects the shop layout, which takes no grid lock.
	/// </summary>
	public void Init(stationGrid.ModuleContainer c, bool shop = false)
	{
		info.SetActive(true);
		darker.raycastTarget = true;

		// Level goes into the title, for example "(LVL. 2)" in English.
		buildName.text = (DBParser.lang == "ru") ? c.info.name + " (УР. " + c.level + ")" : c.info.name + " (LVL. " + c.level + ")";
		buildDescription.text = c.info.desc;
		buildIcon.sprite = c.info.icon;
		// Destroy in Unity takes effect at the end of the frame, so the old rows are still
		// children while the new ones are being added in this call.
		foreach (Transform tr in infoList.transform)
		{
			if (tr.gameObject != infoList)
			{
				Destroy(tr.gameObject);
			}
		}

		if (!shop)
		{
			// The stats come from the GetAllBuildings entry with the same id whose type is
			// buildings, not from c, while c is passed along for limits, special data and required
			// level.
			FillInfo(stationGrid.GridBuilder.Current.GetAllBuildings().Find(g => g.id == c.id && g.info.type == DBType.buildings), c);
			// Only placed-building views take the lock; Close is where it is released.
			GridStateInfo.LockState(true);
		}
		else
		{
			FillInfoShop(stationGrid.GridBuilder.Current.GetAllBuildings().Find(g => g.id == c.id && g.info.type == DBType.buildings), c);
		}

	}

	/// <summary>
	/// Adds rows for a building already on the grid, including upgrade data that is shown only when
	/// a next-level entry exists. The lookups assume the next level has id + 1.
	/// </summary>
	private void FillInfo(stationGrid.Gex hex, stationGrid.ModuleContainer cont)
	{
		int k;
		GameObject plate;
		// A zero value hides the row; the same nonzero test gates most sections below.
		if (hex.hp != 0)
		{
			
			plate = Instantiate(infoPrefab, infoList.transform, false);
			plate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Прочность" : "Durability";
			plate.GetComponentsInChildren<Text>()[1].text = hex.hp.ToString();
		}

		// The Command Center gets no required-level row here. The value shown is the requirement
		// of the next module (id + 1) from ContainerGenerator, not cont's own.
		if (hex.wType != stationGrid.GridBuilder.WindowType.CommandCenter && cont.station_req_lvl != 0)
		{
			if (stationGrid.GridBuilder.Current.GetAllBuildings().Find(m => m.id == hex.id + 1 && m.lvl > hex.lvl) != null)
			{
				plate = Instantiate(infoPrefab, infoList.transform, false);
				plate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Необходимый уровень Ком. Центра для улучшения" : "Necessary level of the Command Center to upgrade";
				plate.GetComponentsInChildren<Text>()[1].text = stationGrid.ContainerGenerator.Current.GetAllModules().Find(m => m.id == cont.id + 1 && m.info.type == DBType.buildings).station_req_lvl.ToString();
			}
		}

		if (hex.updateBuildTime != 0)
		{
			
			// Upgrade time is shown only if a building with id + 1 and lvl + 1 exists, meaning the
			// building can still be upgraded.
			if (stationGrid.GridBuilder.Current.GetAllBuildings().Find(b => b.id == hex.id+1 && b.lvl == hex.lvl+1) != null)
			{
				plate = Instantiate(infoPrefab, infoList.transform, false);
				plate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Время улучшения" : "Building time";
				// Times of a minute or more go through GetCalcTime; for example, 45 gives "45
				// seconds" and 9000 gives "2 hours 30 minutes".
				if (hex.updateBuildTime >= 60)
				{
				plate.GetComponentsInChildren<Text>()[1].text = GetCalcTime(hex.updateBuildTime);	
				}
				else
				{
				plate.GetComponentsInChildren<Text>()[1].text =
							hex.updateBuildTime + (DBParser.lang == "ru" ? " секунд" : " seconds");	
				}
			}
		}

		if (cont.max_count != 0)
		{
			plate = Instantiate(infoPrefab, infoList.transform, false);
			plate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Допустимое кол-во" : "Max quantity";
			// GetBuildingAmounts for the building's type is read as a pair, shown as first/second,
			// for example "2/4".
			plate.GetComponentsInChildren<Text>()[1].text = stationGrid.GridBuilder.Current.GetBuildingAmounts(hex.wType)[0] + "/" + 
			                                                stationGrid.GridBuilder.Current.GetBuildingAmounts(hex.wType)[1];
		}

		// The gate tests the current level's prices, but every amount written below is read from
		// the id + 1 entry, which is the cost of the next upgrade.
		if (hex.price_credits != 0 || hex.price_energy != 0 || hex.price_technology != 0 || hex.price_hard != 0)
		{
			if (stationGrid.GridBuilder.Current.GetAllBuildings().Find(b => b.id == hex.id + 1 && b.lvl == hex.lvl + 1) != null)
			{
				plate = Instantiate(infoPrefab, infoList.transform, false);
				plate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Цена улучшения" : "Upgrade price";
				// Credits assign the value text, while energy and technology append ", amount", so
				// the order is fixed as credits, energy, technology.
				if (hex.price_credits != 0)
				{
					plate.GetComponentsInChildren<Text>()[1].text = stationGrid.GridBuilder.Current.GetAllBuildings()
						    .Find(m => m.id == cont.id + 1).price_credits +
					    (DBParser.lang == "ru" ? " кредитов" : " credits");
				}

				if (hex.price_energy != 0)
				{
					plate.GetComponentsInChildren<Text>()[1].text += ", " +  stationGrid.GridBuilder.Current.GetAllBuildings()
						.Find(m => m.id == cont.id + 1).price_energy +
					                                                 (DBParser.lang == "ru" ? " энегрии" : " energy");
				}

				if (hex.price_technology != 0)
				{
					plate.GetComponentsInChildren<Text>()[1].text += ", " +  stationGrid.GridBuilder.Current.GetAllBuildings()
						.Find(m => m.id == cont.id + 1).price_technology +
					                                                 (DBParser.lang == "ru" ? " технологий" : " technologies");
				}

				// Removes the leading comma left when the credits part was skipped and energy or
				// technology came first.
				plate.GetComponentsInChildren<Text>()[1].text =plate.GetComponentsInChildren<Text>()[1].text.TrimStart(',');
			}
		}

		if (hex.stor_credits != 0 || hex.stor_energy != 0 || hex.stor_technology != 0)
		{
			plate = Instantiate(infoPrefab, infoList.transform, false);
			plate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Хранимые ресурсы" : "Stored resources";
			// The text is cleared first so that every part below can be appended.
			plate.GetComponentsInChildren<Text>()[1].text = "";
			if (hex.stor_credits != 0)
			{
				// k starts at 1 and goes up once for each building with positive credit storage
				// whose GetBuildHex entry has a nonzero id.
				k = 1;
				foreach (var b in stationGrid.GridBuilder.Current.GetAllBuildings().FindAll(b => b.stor_credits > 0))
				{
					if (stationGrid.GridBuilder.Current.GetBuildHex(b.id).id != 0)
					{
						k++;
					}
			    }
				plate.GetComponentsInChildren<Text>()[1].text = hex.stor_credits +
				                                                (DBParser.lang == "ru" ? " кредитов" : " credits");
			}

			if (hex.stor_energy != 0)
			{
				k = 1;
				foreach (var b in stationGrid.GridBuilder.Current.GetAllBuildings().FindAll(b => b.stor_energy > 0))
				{
					if (stationGrid.GridBuilder.Current.GetBuildHex(b.id).id != 0)
					{
						k++;
					}
			    }
				plate.GetComponentsInChildren<Text>()[1].text += ", " + hex.stor_energy +
				                                                (DBParser.lang == "ru" ? " энергии" : " energy");
			}

			if (hex.stor_technology != 0)
			{
				k = 1;
				foreach (var b in stationGrid.GridBuilder.Current.GetAllBuildings().FindAll(b => b.stor_technology > 0))
				{
					if (stationGrid.GridBuilder.Current.GetBuildHex(b.id).id != 0)
					{
						k++;
					}
			    }
				plate.GetComponentsInChildren<Text>()[1].text += ", " + hex.stor_technology +
				                                                (DBParser.lang == "ru" ? " технологий" : " technologies");
			}
			// Removes both comma and space, so if credits is zero, energy 500 and technology 200
			// give ", 500 energy, 200 technologies", which becomes "500 energy, 200 technologies".
			plate.GetComponentsInChildren<Text>()[1].text = plate.GetComponentsInChildren<Text>()[1].text.TrimStart(',', ' ');
		}

		// Same layout as stored resources, with rates given per hour.
		if (hex.prod_credits != 0 || hex.prod_energy != 0 || hex.prod_technology != 0)
		{
			plate = Instantiate(infoPrefab, infoList.transform, false);
			plate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Производимые ресурсы" : "Produced resources";
			plate.GetComponentsInChildren<Text>()[1].text = "";
			if (hex.prod_credits != 0)
			{
				k = 1;
				foreach (var b in stationGrid.GridBuilder.Current.GetAllBuildings().FindAll(b => b.prod_credits > 0))
				{
					if (stationGrid.GridBuilder.Current.GetBuildHex(b.id).id != 0)
					{
						k++;
					}
			    }
				plate.GetComponentsInChildren<Text>()[1].text = hex.prod_credits +
				                                                (DBParser.lang == "ru" ? " кредиты/час" : " credits/hour");
			}

			if (hex.prod_energy != 0)
			{
				k = 1;
				foreach (var b in stationGrid.GridBuilder.Current.GetAllBuildings().FindAll(b => b.prod_energy > 0))
				{
					if (stationGrid.GridBuilder.Current.GetBuildHex(b.id).id != 0)
					{
						k++;
					}
			    }
				plate.GetComponentsInChildren<Text>()[1].text += ", " + hex.prod_energy + 
				                                                (DBParser.lang == "ru" ? " энергия/час" : " energy/hour");
			}

			if (hex.prod_technology != 0)
			{
				k = 1;
				foreach (var b in stationGrid.GridBuilder.Current.GetAllBuildings().FindAll(b => b.prod_technology > 0))
				{
					if (stationGrid.GridBuilder.Current.GetBuildHex(b.id).id != 0)
					{
						k++;
					}
			    }
				plate.GetComponentsInChildren<Text>()[1].text += ", " + hex.prod_technology +
				                                                (DBParser.lang == "ru" ? " технологии/час" : " technologies/hour");
			}
			plate.GetComponentsInChildren<Text>()[1].text = plate.GetComponentsInChildren<Text>()[1].text.TrimStart(',', ' ');
		}

		// Damage and range come from GetBuildingsList, matched by id only, which is a separate
		// list from GetAllBuildings.
		if (stationGrid.GridBuilder.Current.GetBuildingsList().Find(b => b.id == hex.id).build_damage != 0)
		{
			
			plate = Instantiate(infoPrefab, infoList.transform, false);
			plate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Урон" : "Damage";
			plate.GetComponentsInChildren<Text>()[1].text =
				stationGrid.GridBuilder.Current.GetBuildingsList().Find(b => b.id == hex.id).build_damage.ToString();
		}

		if (stationGrid.GridBuilder.Current.GetBuildingsList().Find(b => b.id == hex.id).radius != 0)
		{
			plate = Instantiate(infoPrefab, infoList.transform, false);
			plate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Дальность" : "Range";
			plate.GetComponentsInChildren<Text>()[1].text =
				stationGrid.GridBuilder.Current.GetBuildingsList().Find(b => b.id == hex.id).radius.ToString();
		}

		// special[0] is searched as text; only "shield" adds a row, and that row reads special[1]
		// as the percentage, so a shield entry needs at least two elements.
		if (cont.special != null && cont.special.Length != 0)
		{
			if (cont.special[0].Contains("shield") || cont.special[0].Contains("drone"))
			{
				if (cont.special[0].Contains("shield"))
				{
					plate = Instantiate(infoPrefab, infoList.transform, false);
					plate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Уменьшение урона" : "Damage reduction";
					plate.GetComponentsInChildren<Text>()[1].text = cont.special[1] + " %";
				}
			}
		}

		// Bonus rows are created last, so they come after all stat rows in infoList.
		BonusInfo(hex.wType, hex.lvl);
	}
	
	/// <summary>
	/// Shop version: shows the cost and time to build this level, using the entry's own values with
	/// no check for a next level. The required-level row also appears for the Command Center.
	/// </summary>
	private void FillInfoShop(stationGrid.Gex hex, stationGrid.ModuleContainer cont)
    	{
    		int k;
    		GameObject plate;
    		if (hex.hp != 0)
    		{
    			
    			plate = Instantiate(infoPrefab, infoList.transform, false);
    			plate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Прочность" : "Durability";
    			plate.GetComponentsInChildren<Text>()[1].text = hex.hp.ToString();
    		}
    
    		// Taken straight from cont, unlike FillInfo, which reads the requirement of the next
    		// level.
    		if (cont.station_req_lvl != 0)
    		{
    			plate = Instantiate(infoPrefab, infoList.transform, false);
    			plate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Необходимый уровень Ком. Центра для улучшения" : "Necessary level of the Command Center to upgrade";
    			plate.GetComponentsInChildren<Text>()[1].text = cont.station_req_lvl.ToString();
    		}
    
    		// Build time comes from cont.build_time; FillInfo uses hex.updateBuildTime instead.
    		if (cont.build_time != 0)
    		{
    			plate = Instantiate(infoPrefab, infoList.transform, false);
    			plate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Время постройки" : "Building time";
    			if (cont.build_time >= 60)
    			{
    				plate.GetComponentsInChildren<Text>()[1].text = GetCalcTime(cont.build_time);
    			}
    			else
    			{
    				plate.GetComponentsInChildren<Text>()[1].text = cont.build_time + (DBParser.lang == "ru" ? " секунд" : " seconds");
    			}
    		}
    
    		// Prices here are hex's own, the price of building this level, not of the next.
    		if (hex.price_credits != 0 || hex.price_energy != 0 || hex.price_technology != 0 || hex.price_hard != 0)
    		{
    			plate = Instantiate(infoPrefab, infoList.transform, false);
    			plate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Цена постройки" : "Construction price";
    			if (hex.price_credits != 0)
    			{
    				plate.GetComponentsInChildren<Text>()[1].text = hex.price_credits +
    				                                                (DBParser.lang == "ru" ? " кредитов" : " credits");
    			}
    
    			if (hex.price_energy != 0)
    			{
    				plate.GetComponentsInChildren<Text>()[1].text += ", " + hex.price_energy +
    					                                                 (DBParser.lang == "ru" ? " энегрии" : " energy");
    			}
    
    			if (hex.price_technology != 0)
    			{
    				plate.GetComponentsInChildren<Text>()[1].text += ", " + hex.price_technology +
    					                                                 (DBParser.lang == "ru" ? " технологий" : " technologies");
    			}
    			plate.GetComponentsInChildren<Text>()[1].text =plate.GetComponentsInChildren<Text>()[1].text.TrimStart(',');
    			
    
    		}
    
    		if (hex.stor_credits != 0 || hex.stor_energy != 0 || hex.stor_technology != 0)
    		{
    			plate = Instantiate(infoPrefab, infoList.transform, false);
    			plate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Хранимые ресурсы" : "Stored resources";
    			plate.GetComponentsInChildren<Text>()[1].text = "";
    			if (hex.stor_credits != 0)
    			{
    				k = 1;
    				foreach (var b in stationGrid.GridBuilder.Current.GetAllBuildings().FindAll(b => b.stor_credits > 0))
    				{
    					if (stationGrid.GridBuilder.Current.GetBuildHex(b.id).id != 0)
    					{
    						k++;
    					}
    			    }
    				plate.GetComponentsInChildren<Text>()[1].text = hex.stor_credits +
    				                                                (DBParser.lang == "ru" ? " кредитов" : " credits");
    			}
    
    			if (hex.stor_energy != 0)
    			{
    				k = 1;
    				foreach (var b in stationGrid.GridBuilder.Current.GetAllBuildings().FindAll(b => b.stor_energy > 0))
    				{
    					if (stationGrid.GridBuilder.Current.GetBuildHex(b.id).id != 0)
    					{
    						k++;
    					}
    			    }
    				plate.GetComponentsInChildren<Text>()[1].text += ", " + hex.stor_energy +
    				                                                (DBParser.lang == "ru" ? " энергии" : " energy");
    			}
    
    			if (hex.stor_technology != 0)
    			{
    				k = 1;
    				foreach (var b in stationGrid.GridBuilder.Current.GetAllBuildings().FindAll(b => b.stor_technology > 0))
    				{
    					if (stationGrid.GridBuilder.Current.GetBuildHex(b.id).id != 0)
    					{
    						k++;
    					}
    			    }
    				plate.GetComponentsInChildren<Text>()[1].text += ", " + hex.stor_technology +
    				                                                (DBParser.lang == "ru" ? " технологий" : " technologies");
    			}
    			plate.GetComponentsInChildren<Text>()[1].text = plate.GetComponentsInChildren<Text>()[1].text.TrimStart(',', ' ');
    		}
    
    		if (hex.prod_credits != 0 || hex.prod_energy != 0 || hex.prod_technology != 0)
    		{
    			plate = Instantiate(infoPrefab, infoList.transform, false);
    			plate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Производимые ресурсы" : "Produced resources";
    			plate.GetComponentsInChildren<Text>()[1].text = "";
    			if (hex.prod_credits != 0)
    			{
    				k = 1;
    				foreach (var b in stationGrid.GridBuilder.Current.GetAllBuildings().FindAll(b => b.prod_credits > 0))
    				{
    					if (stationGrid.GridBuilder.Current.GetBuildHex(b.id).id != 0)
    					{
    						k++;
    					}
    			    }
    				plate.GetComponentsInChildren<Text>()[1].text = hex.prod_credits +
    				                                                (DBParser.lang == "ru" ? " кредиты/час" : " credits/hour");
    			}
    
    			if (hex.prod_energy != 0)
    			{
    				k = 1;
    				foreach (var b in stationGrid.GridBuilder.Current.GetAllBuildings().FindAll(b => b.prod_energy > 0))
    				{
    					if (stationGrid.GridBuilder.Current.GetBuildHex(b.id).id != 0)
    					{
    						k++;
    					}
    			    }
    				plate.GetComponentsInChildren<Text>()[1].text += ", " + hex.prod_energy + 
    				                                                (DBParser.lang == "ru" ? " энергия/час" : " energy/hour");
    			}
    
    			if (hex.prod_technology != 0)
    			{
    				k = 1;
    				foreach (var b in stationGrid.GridBuilder.Current.GetAllBuildings().FindAll(b => b.prod_technology > 0))
    				{
    					if (stationGrid.GridBuilder.Current.GetBuildHex(b.id).id != 0)
    					{
    						k++;
    					}
    			    }
    				plate.GetComponentsInChildren<Text>()[1].text += ", " + hex.prod_technology +
    				                                                (DBParser.lang == "ru" ? " технологии/час" : " technologies/hour");
    			}
    			plate.GetComponentsInChildren<Text>()[1].text = plate.GetComponentsInChildren<Text>()[1].text.TrimStart(',', ' ');
    		}
    
    		if (stationGrid.GridBuilder.Current.GetBuildingsList().Find(b => b.id == hex.id).build_damage != 0)
    		{
    			
    			plate = Instantiate(infoPrefab, infoList.transform, false);
    			plate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Урон" : "Damage";
    			plate.GetComponentsInChildren<Text>()[1].text =
    				stationGrid.GridBuilder.Current.GetBuildingsList().Find(b => b.id == hex.id).build_damage.ToString();
    		}
    
    		if (stationGrid.GridBuilder.Current.GetBuildingsList().Find(b => b.id == hex.id).radius != 0)
    		{
    			plate = Instantiate(infoPrefab, infoList.transform, false);
    			plate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Дальность" : "Range";
    			plate.GetComponentsInChildren<Text>()[1].text =
    				stationGrid.GridBuilder.Current.GetBuildingsList().Find(b => b.id == hex.id).radius.ToString();
    		}
    
    		if (cont.special != null && cont.special.Length != 0)
    		{
    			if (cont.special[0].Contains("shield") || cont.special[0].Contains("drone"))
    			{
    				if (cont.special[0].Contains("shield"))
    				{
    					plate = Instantiate(infoPrefab, infoList.transform, false);
    					plate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Уменьшение урона" : "Damage reduction";
    					plate.GetComponentsInChildren<Text>()[1].text = cont.special[1] + " %";
    				}
    			}
    		}
    		// Same bonus rows as for placed buildings, chosen by the entry's type and level.
    		BonusInfo(hex.wType, hex.lvl);
    	}

	/// <summary>
	/// Adds fixed rows for four building types; any other type adds nothing. For levels outside 1
	/// to 5, the plate is still made, but its value text keeps whatever the prefab holds.
	/// </summary>
	private void BonusInfo(stationGrid.GridBuilder.WindowType type, int level)
	{
		switch (type)
		{
			case stationGrid.GridBuilder.WindowType.CommandCenter:
				// The Command Center gains a row only at level 3.
				if (level == 3)
				{
					GameObject plate = Instantiate(infoPrefab, infoList.transform, false);
 					plate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Доп. инженер" : "Additional engineer";
 					plate.GetComponentsInChildren<Text>()[1].text = "1";			
				}
				break;
				
			case stationGrid.GridBuilder.WindowType.Hangare:
				GameObject shipsPlate = Instantiate(infoPrefab, infoList.transform, false);
				shipsPlate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Количество хранимых кораблей" : "Stored ships quantity";
				// Hangar ship capacity by level: 3, 5, 10, 15, 20. Level 3 also adds a row for an
				// extra captain.
				switch (level)
				{
					case 1:
						shipsPlate.GetComponentsInChildren<Text>()[1].text = "3";
						break;
					case 2:
						shipsPlate.GetComponentsInChildren<Text>()[1].text = "5";
						break;
					case 3:
						shipsPlate.GetComponentsInChildren<Text>()[1].text = "10";
						GameObject captainPlate = Instantiate(infoPrefab, infoList.transform, false);
			 			captainPlate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Доп. капитан" : "Additional captain";
			 			captainPlate.GetComponentsInChildren<Text>()[1].text = "1";	
						break;
					case 4:
						shipsPlate.GetComponentsInChildren<Text>()[1].text = "15";
						break;
					case 5:
						shipsPlate.GetComponentsInChildren<Text>()[1].text = "20";
						break;
				}
				break;
				
			case stationGrid.GridBuilder.WindowType.Medicine:
				GameObject healingPlate = Instantiate(infoPrefab, infoList.transform, false);
				healingPlate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Время лечения члена экипажа(минуты)" : "Healing time (minutes)";
				// Healing time in minutes falls with level, from 5 at level 1 to 0.5 at level 5.
				switch (level)
				{
					case 1:
						healingPlate.GetComponentsInChildren<Text>()[1].text = "5";
						break;
					case 2:
						healingPlate.GetComponentsInChildren<Text>()[1].text = "3";
						break;
					case 3:
						healingPlate.GetComponentsInChildren<Text>()[1].text = "1.5";
						break;
					case 4:
						healingPlate.GetComponentsInChildren<Text>()[1].text = "1";
						break;
					case 5:
						healingPlate.GetComponentsInChildren<Text>()[1].text = "0.5";
						break;
				}
				break;
				
			case stationGrid.GridBuilder.WindowType.Academy:
				// Both plates are made before the switch, so each level case fills the value of
				// both.
				GameObject updatePlate = Instantiate(infoPrefab, infoList.transform, false);
				updatePlate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Время обновления рекрутов(час)" : "Recruit update time (hour)";
				GameObject recruitsPlate = Instantiate(infoPrefab, infoList.transform, false);
 				recruitsPlate.GetComponentsInChildren<Text>()[0].text = DBParser.lang == "ru" ? "Кол-во рекрутов" : "Number of recruits";
				switch (level)
				{
					case 1:
						updatePlate.GetComponentsInChildren<Text>()[1].text = "24";
						recruitsPlate.GetComponentsInChildren<Text>()[1].text = "3";
						break;
					case 2:
						updatePlate.GetComponentsInChildren<Text>()[1].text = "18";
						recruitsPlate.GetComponentsInChildren<Text>()[1].text = "5";
						break;
					case 3:
						updatePlate.GetComponentsInChildren<Text>()[1].text = "10";
						recruitsPlate.GetComponentsInChildren<Text>()[1].text = "7";
						break;
					case 4:
						updatePlate.GetComponentsInChildren<Text>()[1].text = "5";
						recruitsPlate.GetComponentsInChildren<Text>()[1].text = "10";
						break;
					case 5:
						updatePlate.GetComponentsInChildren<Text>()[1].text = "3";
						recruitsPlate.GetComponentsInChildren<Text>()[1].text = "12";
						break;
				}
				break;
		}
	}

	/// <summary>
	/// Turns seconds into hours and minutes text. Callers only pass values of 60 or more. textTime
	/// starts as null, and += treats null as empty.
	/// </summary>
	string GetCalcTime(int time)
	{
		string textTime = null;
		string hour = DBParser.lang == "ru" ? " час" : " hour";
		string minutes = DBParser.lang == "ru" ? " минут" : " minutes";
				// Fractional hours: 9000 gives 2.5, and 1800 gives 0.5.
				double hours = time / 3600d;
				// The hours part is skipped below one hour, so 1800 gives " 30 minutes" with a
				// leading space.
				if ((int)hours != 0)
				{
					// The suffix comes from hours % 10: exactly 1 gives the singular form, values
					// between 1 and 5 take "а" in Russian or "s" in English, and others take "ов"
					// or "s". For 9000, hours % 10 is 2.5, so the result is "2 hours" or "2 часа".
					textTime += time / 3600 + 
					            (hours % 10 == 1 ? hour : ((hours % 10 > 1) && (hours % 10 < 5) ? hour + 
						            (DBParser.lang == "ru" ? "а" : "s") : hour + (DBParser.lang == "ru" ? "ов" : "s")));
				}

				// The fraction of an hour times 60 gives the minutes; for 9000 this is 0.5 × 60 =
				// 30, and 30 % 10 = 0 picks the plain " minutes" form.
				if (hours % 1 != 0)
				{
					textTime += " " + (hours % 1)*60 + 
					            ((hours % 1)*60 % 10 == 1 ? (DBParser.lang == "ru" ? minutes + 'а' : "minute") : ((hours % 1)*60 % 10 > 1) && ((hours % 1)*60 % 10 < 5) ? 
						            minutes + (DBParser.lang == "ru" ? "ы": "s") : minutes);
				}
				return textTime;		
	}
	

	/// <summary>
	/// Destroys every child of infoList except one named "Content".
	/// </summary>
	public void ClearAll()
	{
		foreach (Transform tr in infoList.transform)
		{
			if (tr.name != "Content")
			{
				Destroy(tr.gameObject);
			}
		}
	}
	
	/// <summary>
	/// Releases the grid-state lock that Init takes for non-shop views; the panel object itself is
	/// left as it is.
	/// </summary>
	public void Close()
	{
		GridStateInfo.LockState(false);
	}
	
}
