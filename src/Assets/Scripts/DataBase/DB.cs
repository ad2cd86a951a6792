/*
 * DBType lists the database sections. DB is an abstract record with one wide set of fields
 * covering buildings, modules, ships, perks and crew effects, plus an abstract AddInManager.
 * DBFactory.Build creates the concrete subclass for six of the DBType values and returns null for
 * every other value.
 */
using SimpleJSON;
using System.Collections.Generic;

public enum DBType
{
    /// <summary>
    /// Members after none are numbered implicitly in order, so inserting one shifts the values of
    /// all that follow. This matters anywhere the values are stored or cast to int.
    /// </summary>
    none = 0,
    buildings,
    modules,
    corps,
    perks,
    packages,
    equips,
    ship_specials,
    packages_rates,
    spaceship,
    module_types,
    blueprints,
    ammunition,
    ship_types,
    skills,
    resources,
    hangar,
    achievements,
    news,
    daily_bonus,
    biochips,
    steelplates,
    packageItems,
    station
}

public static class DBFactory
{
    public static DB Build(DBType type)
    {
        DB result = null;
        // Types without a case, none included, leave result null, so callers must check before
        // use.
        switch (type)
        {
            case DBType.buildings:
                result = new Buildings();
                break;
            case DBType.modules:
                result = new Modules();
                break;
            case DBType.corps:
                result = new Corps();
                break;
            case DBType.perks:
                result = new Perks();
                break;
            case DBType.biochips:
                result = new Biochips();
                break;
            case DBType.steelplates:
                result = new Steelplates();
                break;
        }
        return result;
    }
}

public abstract class DB
{
    public string name;
    public int id;
    public int desc_id;
    public DBType type;
    public stationGrid.GridBuilder.WindowType wType;
    public int build_time;
    public string[] price;
    public int station_req;
    public int build_hp;
    public int price_credits;
    public int price_energy;
    public int price_technology;
    public int price_hard_credits;
    public int max_count;
    public int lvl;
    public int prod_credits;
    public int prod_energy;
    public int prod_technology;
    public int prod_hard_credits;
    public int store_credits;
    public int store_energy;
    public int store_technology;
    public int store_hard_credits;
    public int radius;
    public int build_damage;
    public string[] special;
    public string module_type;
    public int produced_energy;
    public int cons_energy;
    public int module_hp;
    public int flight_range;
    public int detect_range;
    public int flight_speed;
    public int make_noise;
    public int shield_power;
    public int accuracy;
    public int extraction;
    public int module_damage;
    public int overheat;
    public int fire_range;
    public int action_time;
    public int current_hp;
    public int index;
    public int req_level;
    public int mass;
    public int mure;
    /// <summary>
    /// Not initialized here, so it stays null until something assigns it.
    /// </summary>
    public List<int> additional_hexes;
    public int max_crew;
    public bool curable;
    public string perk_modificator;
    public string value;
    public string effect;
    public int effect_duration;
    public string post_effect;
    public int post_effect_duration;
    public string mf_effect;
    public int post_mf_effect;
    public bool is_passive;
    public string crew_type;
    public string mod;
    public int mod_value;

    /// <summary>
    /// Each concrete subclass from DBFactory supplies its own body.
    /// </summary>
    public abstract void AddInManager();
}
