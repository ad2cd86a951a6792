/*
 * Loads player resource values and building definitions from JSON into shared static storage.
 * SetResources writes credits, energy, technology, hard credits and engineers into
 * Globals.resources at indices 0 to 4, with caps in Globals.maxResources. It takes these either
 * parsed from a server JSON string or copied from two arrays. GetAllBuildings reads a JSON
 * database in the streaming assets folder into the static buildings array, and turns list fields
 * into string arrays through Entries.
 */
using SimpleJSON;
using System.IO;
using System.Linq;
using UnityEngine;

public class JsonParser  {

#region Parser
	/// <summary>
	/// Resolved once, when the class is first used, from the platform's streaming assets folder
	/// plus DataBase/db.db.
	/// </summary>
	private static string filePath = Path.Combine(Application.streamingAssetsPath, "DataBase", "db.db");

    public static DBBuilding[] buildings;

    public static void SetResources(string jsonText)
    {
        try
        {
            var resources = JSON.Parse(jsonText);
            // Each value is read as a string and passed to int.Parse, so a missing key or
            // non-numeric text throws; the catch below then logs, and fields assigned before the
            // failure keep their new values.
            var e = (string)resources["credits"];
            Globals.resources[0] = int.Parse(e);
            e = (string)resources["max_credits"];
            Globals.maxResources[0] = int.Parse(e);
            e = (string)resources["energy"];
            Globals.resources[1] = int.Parse(e);
            e = (string)resources["max_energy"];
            Globals.maxResources[1] = int.Parse(e);
            e = (string)resources["technology"];
            Globals.resources[2] = int.Parse(e);
            e = (string)resources["max_technology"];
            Globals.maxResources[2] = int.Parse(e);

            // Hard credits get no cap here, so Globals.maxResources[3] is left as it was.
            e = (string)resources["hard_credits"];
            Globals.resources[3] = int.Parse(e);

            e = (string)resources["engineers"];
            // Engineers currently building are subtracted: engineers "5" with two entries in
            // on_build gives resources[4] = 3.
            Globals.resources[4] = int.Parse(e) - resources["on_build"].AsArray.Count;
            e = (string)resources["max_engineers"];
            Globals.maxResources[4] = int.Parse(e);
        }
        catch
        {
            Debug.Log("Error parce resources");
        }
    }

    /// <summary>
    /// Copies all five current values by index but caps only for indices 0 and 1; caps at 2, 3 and
    /// 4 keep their earlier values. resources needs at least five entries and maxResources at least
    /// two.
    /// </summary>
    public static void SetResources(int[] resources, int[] maxResources)
    {
        Globals.resources[1] = resources[1];
        Globals.maxResources[1] = maxResources[1];
        Globals.resources[0] = resources[0];
        Globals.maxResources[0] = maxResources[0];
        Globals.resources[3] = resources[3];
        Globals.resources[2] = resources[2];
        Globals.resources[4] = resources[4];
    }		

    public static void GetAllBuildings()
    {
        string jsonString = string.Empty;
        // Lines are concatenated without line breaks, which JSON ignores between tokens.
        using (StreamReader reader = File.OpenText(filePath))
        {
            while (!reader.EndOfStream)
            {
                jsonString += reader.ReadLine();
            }
            var dict = JSON.Parse(jsonString);
            // The array size follows the number of entries under "buildings", and each entry fills
            // the slot with the same index.
            buildings = new DBBuilding[dict["buildings"].Count];
            for (int i = 0; i < dict["buildings"].Count; i++)
            {
                // An entry that throws while being read is skipped silently, so its slot keeps
                // default or partly set values and the loop moves on.
                try
                {
                    buildings[i].id = dict["buildings"][i]["id"].AsInt;
                    buildings[i].station_req = dict["buildings"][i]["station_req"].AsInt;
                    buildings[i].hp = dict["buildings"][i]["hp"].AsInt;
                    buildings[i].price_credits = dict["buildings"][i]["price_credits"].AsInt;
                    buildings[i].price_energy = dict["buildings"][i]["price_energy"].AsInt;
                    buildings[i].price_hard_credits = dict["buildings"][i]["price_hard_credits"].AsInt;
                    buildings[i].build_time = dict["buildings"][i]["build_time"].AsInt;
                    buildings[i].max_count = dict["buildings"][i]["max_count"].AsInt;
                    buildings[i].lvl = dict["buildings"][i]["lvl"].AsInt;
                    buildings[i].store = Entries(dict["buildings"][i]["store"]);
                    buildings[i].prod = Entries(dict["buildings"][i]["prod"]);
                    buildings[i].radius = dict["buildings"][i]["radius"].AsInt;
                    buildings[i].damage = dict["buildings"][i]["damage"].AsInt;
                }
                catch
                {

                }
            }
        }
    }

    // a list given as a string "a,b" or as an array: its entries, without the JSON quotes and brackets
    static string[] Entries(JSONNode node)
    {
        if (node is JSONArray)
            return node.AsArray.Cast<JSONNode>().Select(n => n.Value).ToArray();
        // A plain JSON value is split on commas, "a,b" giving ["a", "b"]; any other non-array node
        // is turned into its JSON text first and that text is split.
        return node is JSONData ? node.Value.Split(',') : node.ToString().Split(',');
    }
#endregion

}
