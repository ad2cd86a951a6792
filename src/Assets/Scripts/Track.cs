using UnityEngine;

[CreateAssetMenu]
public class Track : ScriptableObject
{
    public string clipName; // to find clip from other scripts
    public AudioClip clip; // for play from the AM
    public bool clipLoop; // check for loop tracks

	/// <summary>
	/// Parameterless constructor, used when the asset is created from the menu; tracks default to
	/// not looping.
	/// </summary>
	public Track()
	{
		clipLoop = false; // set loop param to false
	}
    
	//constructor with params
    public Track(string trackName, AudioClip track, bool loop=false)
    {
        clipName = trackName;
        clip = track;
        clipLoop = loop;
    }
}
