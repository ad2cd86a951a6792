/*
 * Holds a module's numeric properties as a Serializable struct of ints, so Unity and serializers
 * can store it.
 */
using System;

namespace stationGrid
{
	[Serializable]
	public struct Module_Properties
	{
		public int produced_energy;
		public int accuracy;
		public int action_time;
		public int cons_energy;
		public int detect_range;
		public int extraction;
		public int fire_range;
		public int flight_range;
		public int flight_speed;
		public int make_noise;
		public int module_damage;
		public int module_hp;
		public int overheat;
		public int req_level;
		public int shield_power;
	}
}
