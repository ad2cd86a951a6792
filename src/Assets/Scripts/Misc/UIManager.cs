namespace ZalteNix.SpaceStationMVC
{
    /// <summary>
    /// Reached through AutoSingletonBehaviour&lt;UIManager&gt;.Current, like the other managers.
    /// </summary>
    public class UIManager : AutoSingletonBehaviour<UIManager>
    {
        // Redraws the station's resource panel after a build changes the station.
        public void Build()
        {
            StationManager.Current.RepeatResources();
        }
    }
}
