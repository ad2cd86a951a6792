/*
 * Destruction result read after the common header as the destroyer id, the object type sent as an
 * int, and the isModule flag, in that order.
 */
using Assets.Battlefield.Scripts.Bodies;
using GServer.Containers;

namespace Assets.Battlefield.Scripts.Results
{
    public class DestructionSaver : ResultSaver
    {
        public int destroyer;
        public ECreatableObjects destructionType;
        public bool isModule;

        public override void ReadFromDs(DataStorage ds)
        {
            this.Deserialize(ds);
            destroyer = ds.ReadInt32();
            destructionType = (ECreatableObjects)ds.ReadInt32();
            isModule = ds.ReadBoolean();
        }
    }
}
