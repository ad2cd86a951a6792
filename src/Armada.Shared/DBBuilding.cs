// A struct: JsonParser fills the elements of a freshly made array in place.
public struct DBBuilding
{
    public int id;
    public int station_req;
    public int hp;
    public int price_credits;
    public int price_energy;
    public int price_hard_credits;
    public int build_time;
    public int max_count;
    public int lvl;
    /// <summary>
    /// store and prod stay null if an earlier field of that building failed to parse.
    /// </summary>
    public string[] store;
    public string[] prod;
    public int radius;
    public int damage;
}
