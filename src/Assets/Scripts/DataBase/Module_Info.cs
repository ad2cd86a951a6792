using UnityEngine;

namespace stationGrid
{
    // A struct: DBParser fills one value and adds it to a list on each pass.
    public struct Module_Info
    {
        public int desc_id;
        public DBType type;
        public string name;
        public string desc;
        public string effect;
        public Sprite icon;
        public Texture texture;
    }
}
