/*
 * Reads a plate's two ints from storage, desc first, then hp.
 */
using GServer.Containers;

namespace Assets.Battlefield.Scripts.Bodies
{
	public class SteelPlate : IDeepDeserializable
	{
		public int desc;
		public int hp;

		public void ReadFromDs(DataStorage ds)
		{
			desc = ds.ReadInt32();
			hp = ds.ReadInt32();
		}
	}
}
