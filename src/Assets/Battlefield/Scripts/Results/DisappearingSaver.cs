/*
 * Disappearing result whose data is only the common owner and iteration header.
 */
using GServer.Containers;

namespace Assets.Battlefield.Scripts.Results
{
    public class DisappearingSaver : ResultSaver
    {
        public override void ReadFromDs(DataStorage ds)
        {
            this.Deserialize(ds);
        }
    }
}
