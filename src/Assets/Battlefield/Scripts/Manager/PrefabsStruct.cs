/*
 * Pairs a creatable object type with its PhysicalBody prefab; Serializable so Unity can store it.
 */
using System;
using Assets.Battlefield.Scripts.Bodies;

namespace Assets.Battlefield.Scripts.Manager
{
    [Serializable]
    public struct PrefabsStruct
    {
        public ECreatableObjects type;
        public PhysicalBody obj;
    }
}
