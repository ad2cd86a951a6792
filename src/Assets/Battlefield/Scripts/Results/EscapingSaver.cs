/*
 * Escaping result whose payload is just the common owner and iteration header.
 */
using Assets.Battlefield.Scripts.Bodies;
using GServer.Containers;

namespace Assets.Battlefield.Scripts.Results.Impls
{
    public class EscapingSaver : ResultSaver
    {
        public override void ReadFromDs(DataStorage ds)
        {
            this.Deserialize(ds);
        }
    }
}
