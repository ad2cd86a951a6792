/*
 * Base class of turn actions. The constructor stores the ship id and passes it to
 * BattleManager.Current.CheckAllActions. Serialize and Deserialize handle the shared header, a
 * type byte then the ship id, which subclasses write before their own fields.
 */
using Assets.Battlefield.Scripts.Manager;
using GServer.Containers;

namespace Assets.Battlefield.Scripts.Actions
{
	public abstract class GameAction:IDeepSerializable, IDeepDeserializable
	{
		public abstract void ReadFromDs(DataStorage ds);
		public abstract void PushToDs(DataStorage ds);

	    public GameAction(int shipId)
	    {
	        this.shipId = shipId;
            BattleManager.Current.CheckAllActions(shipId);
	    }
        public ActionType type { get; set; }
        public int shipId { get; set; }

		public void Serialize(DataStorage ds)
		{
			ds.Push((byte) type);
			ds.Push(shipId);
		}

		public void Deserialize(DataStorage ds)
		{
			type = (ActionType) ds.ReadByte();
			shipId = ds.ReadInt32();
		}
	}
}
