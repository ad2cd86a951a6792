/*
 * Rebuilds the blueprint list from the blueprint JSON. Init destroys the previous entries, then
 * instantiates one Blueprint prefab under blueprintList for each item of the modules, corps and
 * steelplates arrays, passing the item's id, type and amount.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class CyberneticManager : MonoBehaviour
{
    public static CyberneticManager instance;

    public Blueprint blueprintPrefab;
    public Transform blueprintList;
    public List<Blueprint> blueprints = new List<Blueprint>();

    private void Awake()
    {
        instance = this;
    }

    // blueprints of the inventory, by type like the inventory: { "modules": [ { "id", "amount" } ], ... }
    public void Init()
    {
        // Unity defers Destroy to the end of the frame, so the list is cleared at once to keep old
        // entries out of the new list.
        foreach (Blueprint bp in blueprints)
            Destroy(bp.gameObject);
        blueprints.Clear();
        JSONNode node = ResponseRequestClass.blueprints;
        foreach (DBType type in new[] { DBType.modules, DBType.corps, DBType.steelplates })
        {
            JSONNode items = node[type.ToString()];
            for (int i = 0; i < items.Count; i++)
            {
                Blueprint bp = Instantiate(blueprintPrefab, blueprintList, false);
                bp.Init(items[i]["id"].AsInt, type, items[i]["amount"].AsInt);
                blueprints.Add(bp);
            }
        }
    }
}
