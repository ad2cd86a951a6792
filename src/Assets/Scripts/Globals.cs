public static class Globals
{
    public enum TutorialPhase
    {
        FirstBattle,
        FirstMeta,
        SecondBattle,
        SecondMeta,
        Complete
    }

    /// <summary> Indexes into resources: credits, energy, technology, crystals (hard credits), engineers </summary>
    public enum General
    {
        credits = 0,
        crystals = 3
    }

    public static TutorialPhase currentPhase = TutorialPhase.Complete;

    public static int[] resources = new int[5];
    public static int[] maxResources = new int[5];

    public static int sectorId;

    /// <summary> Battle server address and tokens, set when a match is found </summary>
    public static string ip = string.Empty;
    public static string port = string.Empty;
    public static string token = string.Empty;
    public static string room_token = string.Empty;
    public static string queue_token = string.Empty;
}
