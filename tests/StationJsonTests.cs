/*
 * Feeds station JSON and a database file through JsonParser, then checks the static
 * Globals.resources, Globals.maxResources and JsonParser.buildings. The state is shared, so each
 * test sets the values it later reads.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StationJsonTests
{
    [Fact]
    public void StationResourcesReachGlobals()
    {
        JsonParser.SetResources("{\"credits\":\"150\",\"max_credits\":\"1000\",\"energy\":\"20\",\"max_energy\":\"300\",\"technology\":\"7\"," +
            "\"max_technology\":\"90\",\"hard_credits\":\"5\",\"engineers\":\"3\",\"max_engineers\":\"4\",\"on_build\":[12]}");
        // The order is credits, energy, technology, hard_credits, engineers. Engineers go in as 3
        // with one on_build entry, and the test expects 2.
        Assert.Equal(new[] { 150, 20, 7, 5, 2 }, Globals.resources);
        Assert.Equal(1000, Globals.maxResources[0]);
        // Index 0 holds max_credits and index 4 holds max_engineers.
        Assert.Equal(4, Globals.maxResources[4]);
        // The array overload writes both arrays directly, with no JSON involved.
        JsonParser.SetResources(new[] { 150, 20, 7, 5, 2 }, new[] { 2000, 300, 90, 0, 4 });
        Assert.Equal(2000, Globals.maxResources[0]);
    }

    [Fact]
    public void BuildingListsOfTheDatabaseFileAreReadAsTheirEntries()
    {
        string folder = Path.Combine(Application.streamingAssetsPath, "DataBase");
        Directory.CreateDirectory(folder);
        // store is given as a comma-separated string and prod as a JSON array. Both must come back
        // as the same kind of string list.
        File.WriteAllText(Path.Combine(folder, "db.db"), "{\"buildings\":[{\"id\":3,\"store\":\"energy,credits\",\"prod\":[\"energy\"]}]}");
        JsonParser.GetAllBuildings();
        Assert.Equal(new[] { "energy", "credits" }, JsonParser.buildings[0].store);
        Assert.Equal(new[] { "energy" }, JsonParser.buildings[0].prod);
    }

    [Fact]
    public void MalformedStationJsonLeavesGlobalsAlone()
    {
        Globals.resources[0] = 11;
        // The JSON is cut off after the first value. It must fail as a whole, so the 11 set above
        // stays.
        JsonParser.SetResources("{\"credits\": 150,");
        Assert.Equal(11, Globals.resources[0]);
    }
}
