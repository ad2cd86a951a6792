/*
 * Numeric parameters of a ship or module, filled from a DataStorage in a fixed field order.
 * Several setters are not plain assignments. energy, flightRange, extraction and shieldPower add
 * the value to what is already there. accuracy, makeNoise and both detecting ranges keep only a
 * larger value, so assigning a smaller one has no effect.
 */
using GServer.Containers;

namespace Assets.Battlefield.Scripts.Bodies
{
	public struct GeneralParametersStruct:IDeepDeserializable
	{
		private int _extraction;
		private int _flightRange;
		private int _detectingRangeRadar;
		private int _detectingRangeScanner;
		private int _makeNoise;
		private int _shieldPower;
		private int _energy;
		private int _currentEnergy;
		private int _accuracy;
		private int _actionTime;
		private int _hp;
		private int _currentHP;

		public int actionTime
		{
			get { return _actionTime; }
			set { _actionTime = value; }
		}

		public int currentHP
		{
			get { return _currentHP; }
			set { _currentHP = value; }
		}

		public int hp
		{
			get { return _hp; }
			set
			{
				// Setting hp also refills currentHP to the same value.
				_currentHP = value;
				_hp = value;
			}
		}

		public int accuracy
		{
			get { return _accuracy; }
			set
			{
				if (value > _accuracy)
				{
					_accuracy = value;
				}
			}
		}

		public int energy
		{
			get { return _energy; }
			set
			{
				// Adds the value and resets the current energy to the new total: energy 10 plus 5
				// gives energy 15 and currentEnergy 15.
				_energy = _energy + value;
				_currentEnergy = _energy;
			}
		}

		public int currentEnergy
		{
			get { return _currentEnergy; }
			set { _currentEnergy = value; }
		}

		public int shieldPower
		{
			get { return _shieldPower; }
			// Adds the value, capped at 90: 80 plus 20 gives 90.
			set { _shieldPower = _shieldPower + value > 90 ? 90 : _shieldPower + value; }
		}

		public int makeNoise
		{
			get { return _makeNoise; }
			set
			{
				if (value > _makeNoise)
				{
					_makeNoise = value;
				}
			}
		}

		public int detectingRangeScanner
		{
			get { return _detectingRangeScanner; }
			set
			{
				if (value > _detectingRangeScanner)
				{
					_detectingRangeScanner = value;
				}
			}
		}

		public int detectingRangeRadar
		{
			get { return _detectingRangeRadar; }
			set
			{
				if (value > _detectingRangeRadar)
				{
					_detectingRangeRadar = value;
				}
			}
		}

		public int flightRange
		{
			get { return _flightRange; }
			set { _flightRange += value; }
		}

		public int extraction
		{
			get { return _extraction; }
			set { _extraction += value; }
		}

		public void ReadFromDs(DataStorage ds)
		{
			// Writes the fields directly, bypassing the adding and raising setters.
			_hp = ds.ReadInt32();
			_currentHP = ds.ReadInt32();
			_accuracy = ds.ReadInt32();
			_energy = ds.ReadInt32();
			_currentEnergy = ds.ReadInt32();
			_shieldPower = ds.ReadInt32();
			_makeNoise = ds.ReadInt32();
			_detectingRangeScanner = ds.ReadInt32();
			_detectingRangeRadar = ds.ReadInt32();
			_flightRange = ds.ReadInt32();
			_extraction = ds.ReadInt32();
			_actionTime = ds.ReadInt32();
		}
	}
}
