using System.Collections.Generic;
using UnityEngine;

public class SoundController : MonoBehaviour
{
    public List<Track> playlist = new List<Track>();
    public bool lowpass;
    private Track current;

    // No audio here: a one-shot track ends at once, a looping one plays until stopped.
    public bool isPlaying { get { return current != null && current.clipLoop; } }

    public void AddTrackToPlaylist(Track track)
    {
        playlist.Add(track);
    }

    public void PlayTrack(string trackName, float delay = 0)
    {
        current = playlist.Find(t => t != null && t.clipName == trackName);
    }

    public void StopPlaying()
    {
        current = null;
    }

    public void SetLowpassAndVolume(bool active)
    {
        lowpass = active;
    }
}
