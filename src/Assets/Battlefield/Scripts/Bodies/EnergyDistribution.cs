/*
 * Holds a ship's energy split among engines, shields and weapons as percentages, keeps three UI
 * sliders and an engines button in step with it, and writes and reads it as three floats. Changing
 * one share through its property spreads the difference evenly over the other two. Every such
 * change recomputes the flight range, which updates the engines control and either redraws the
 * move-range cells or drops a chosen move cell. Close hands this instance to the active ship as
 * its distribution.
 */
using Assets.Battlefield.Scripts.Manager;
using BattleGrid;
using GServer.Containers;
using UnityEngine;
using UnityEngine.UI;
using Assets.Battlefield.Scripts.Grid;

namespace Assets.Battlefield.Scripts.Bodies
{
	public class EnergyDistribution : MonoBehaviour,IDeepSerializable, IDeepDeserializable
	{
		/// <summary>
		/// Static, so shared by all instances; SetFlyingRange acts only when the whole-number range
		/// differs from it.
		/// </summary>
		private static float lastFlightRange;
		[SerializeField]
		private Image enginesImage;
		private Button _enginesButton;

		private Button enginesButton
		{
			get
			{
				if (_enginesButton == null)
				{
					_enginesButton = enginesImage.GetComponent<Button>();
				}
				return _enginesButton;
			}
		}
		private float _engines;
		private float _shields;
		private float _weapons;

		public Slider engineSlider;
		public Slider shieldSlider;
		public Slider weaponSlider;


		public float engines
		{
			get { return _engines; }
			set
			{
				float correct_value = value;
				// Example: with engines 50, shields 10 and weapons 40, setting engines to 80 takes
				// 15 from each other share; shields would be -5, so shields becomes 0 and weapons
				// becomes 100 - 80 = 20.
				_shields += (_engines - correct_value) / 2;
				_weapons += (_engines - correct_value) / 2;
				// When a share would go negative it is set to zero and the other share takes 100
				// minus the new value, so the total becomes 100 in that case even if it was not
				// before.
				if (_shields < 0)
				{
					_weapons = 100 - correct_value;
					_shields = 0;
				}
				if (_weapons < 0)
				{
					_shields = 100 - correct_value;
					_weapons = 0;
				}
				_engines = correct_value;
				SetFlyingRange(_engines);
			}
		}

		public float shields
		{
			get { return _shields; }
			set
			{
				float correct_value = value;
				_engines += (_shields - correct_value) / 2;
				_weapons += (_shields - correct_value) / 2;
				if (_engines < 0)
				{
					_weapons = 100 - correct_value;
					_engines = 0;
				}
				if (_weapons < 0)
				{
					_engines = 100 - correct_value;
					_weapons = 0;
				}
				_shields = correct_value;
				SetFlyingRange(_engines);
			}
		}

		public float weapons
		{
			get { return _weapons; }
			set
			{
				float correct_value = value;
				_shields += (_weapons - correct_value)/2;
				_engines += (_weapons - correct_value) / 2;
				if (_shields < 0)
				{
					_engines = 100 - correct_value;
					_shields = 0;
				}
				if (_engines < 0)
				{
					_shields = 100 - correct_value;
					_engines = 0;
				}
				_weapons = correct_value;
				SetFlyingRange(_engines);
			}
		}

		[HideInInspector]
		public SoundController soundController;

		private void Awake()
		{
			soundController = GetComponent<SoundController>();
			soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.justClick));
		}

		public EnergyDistribution()
		{
			SetStandartDistribution();
		}

		public EnergyDistribution(float engines,float weapons,float shields)
		{
			_engines = engines;
			_weapons = weapons;
			_shields = shields;
		}

	    /// <summary>
	    /// When the engines are usable, the control is clickable and is yellow if the truncated
	    /// range is 0 and blue otherwise; when they are not usable, it is red and not clickable.
	    /// </summary>
	    void SetEnginesState(int newFlightRange)
		{
		    if (BattleManager.Current.activeShip.CanMove())
		    {
		        enginesImage.raycastTarget = true;
		        enginesButton.interactable = true;
		        if (newFlightRange == 0)
		        {
		            enginesImage.color = Color.yellow;
		        }
		        else
		        {
		            enginesImage.color = Color.blue;
		        }
		    }
		    else
		    {
		        enginesImage.color = Color.red;
		        enginesImage.raycastTarget = false;
		        enginesButton.interactable = false;
		    }
		}

		public void Open()
		{
			shieldSlider.value = shields;
			engineSlider.value = engines;
			weaponSlider.value = weapons;
		}

		public void SetSliders(float engines, float weapons, float shields)
		{
			shieldSlider.value = shields;
			engineSlider.value = engines;
			weaponSlider.value = weapons;
		}

		public void SetWeapons()
		{
			// The click plays when the share before the change truncates to a multiple of 10, for
			// example at 30.7 but not at 31.2.
			if ((int)weapons % 10 == 0)
			{
				soundController.PlayTrack(SoundsContainer.TrackNames.justClick.ToString());
			}
			weapons = weaponSlider.value;
			shieldSlider.value = shields;
			engineSlider.value = engines;
		}

		public void SetShields()
		{
			if ((int)shields % 10 == 0)
			{
				soundController.PlayTrack(SoundsContainer.TrackNames.justClick.ToString());
			}
			shields = shieldSlider.value;
			engineSlider.value = engines;
			weaponSlider.value = weapons;
		}

		public void SetEngines()
		{
			if ((int)engines % 10 == 0)
			{
				soundController.PlayTrack(SoundsContainer.TrackNames.justClick.ToString());
			}
			engines = engineSlider.value;
			shieldSlider.value = shields;
			weaponSlider.value = weapons;
		}

		public void SetDistribution(EnergyDistribution distribution)
		{
			// Copies the fields directly, so no redistribution or flight-range update happens.
			this._engines = distribution.engines;
			this._shields = distribution.shields;
			this._weapons = distribution.weapons;
		}

		public void SetDistribution(Ship ship)
		{
			EnergyDistribution distribution = ship.energyDistribution;
			this._engines = distribution.engines;
			this._shields = distribution.shields;
			this._weapons = distribution.weapons;
		    // Range is flightRange times the engine percent over 100, so 6 at 50 gives 3; storing
		    // it makes the next SetFlyingRange compare against this ship's value.
		    lastFlightRange = BattleManager.Current.activeShip.generalParameters.flightRange*_engines/100;
            SetEnginesState( (int) lastFlightRange);
		}

		public void SetFlyingRange(float enginesEnergyPercent)
		{
			var flyingRange = BattleManager.Current.activeShip.generalParameters.flightRange * _engines / 100;
		    // Only whole-number changes matter: going from 3.4 to 3.9 just updates lastFlightRange
		    // below.
		    if ((int) flyingRange != (int) lastFlightRange)
		    {
		        SetEnginesState((int) flyingRange);
                if (BattleManager.Current.state == Assets.Battlefield.Scripts.Manager.GameState.changeMove)
                {
                    HexMapEditor.Current.EditCells(BattleManager.Current.activeShip.cell, (int)flyingRange,
                        EColors.moveRange);
                }
		        else
		        {
		            // Outside changeMove, a shorter range discards the move cell the ship had
		            // chosen.
		            if (flyingRange < lastFlightRange)
		            {
		                BattleManager.Current.activeShip.changedMoveCell = null;
		            }
		        }
            }
		    lastFlightRange = flyingRange;
			
		}

		public void Close()
		{
			BattleManager.Current.canCameraMove = true;
			BattleManager.Current.activeShip.energyDistribution=this;
		}

		public void SetStandartDistribution()
		{
			// The standard split is 33 each, 99 in all.
			_engines = 33;
			_shields = 33;
			_weapons = 33;
		}

	    public void SetDisconnectDistribution()
	    {
	        _engines = 50;
	        _shields = 50;
	        _weapons = 0;
	    }

		public void SetPirateDistribution()
		{
			_engines = 5;
			_shields = 5;
			_weapons = 5;
			int all_energy = 85;

			// Integer Random.Range excludes its upper bound, so engines gain 0 to 84 of the 85 and
			// rnd keeps the rest, at least 1. Shields then take part of that rest and weapons the
			// remainder, which is at least 1, for a total of 100. For example, draws of 40 and 20
			// give 45, 25 and 30.
			int rnd = all_energy - Random.Range(0, all_energy);
			_engines += all_energy - rnd;
			all_energy = rnd;
			rnd = all_energy - Random.Range(0, all_energy);
			_shields += all_energy - rnd;
			all_energy = rnd;
			_weapons += all_energy;
		}

		public void PushToDs(DataStorage ds)
		{
			// The order engines, shields, weapons must match ReadFromDs.
			ds.Push(_engines);
			ds.Push(_shields);
			ds.Push(_weapons);
		}

		public void ReadFromDs(DataStorage ds)
		{
			_engines = ds.ReadFloat();
			_shields = ds.ReadFloat();
			_weapons = ds.ReadFloat();
		}
	}
}
