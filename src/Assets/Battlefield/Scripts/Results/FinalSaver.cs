/*
 * Final marker that reads no data, so ownerID and iteration stay 0.
 */
using Assets.Battlefield.Scripts.Bodies;
using GServer.Containers;

namespace Assets.Battlefield.Scripts.Results.Impls
{
    class FinalSaver : ResultSaver
    {
        public override void ReadFromDs(DataStorage ds)
        {
        }
    }
}
