/*
 * Keeps one sound manager across scenes and stores the sound and music on or off switches in
 * PlayerPrefs.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public static SoundManager instance;

    private int sounds;
    private int music;

    private void Awake()
    {
        // A later copy destroys itself, so the first one and its saved settings remain.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        // Each value is 1 for on or 0 for off, and defaults to 1.
        sounds = PlayerPrefs.GetInt("sounds", 1);
        music = PlayerPrefs.GetInt("music", 1);
    }

    public float GetSoundsLevel()
    {
        return sounds;
    }

    public float GetMusicLevel()
    {
        return music;
    }

    public bool SetSoundsLevel()
    {
        // Flips between 0 and 1, saves the value, and returns true when the result is on.
        sounds = 1 - sounds;
        PlayerPrefs.SetInt("sounds", sounds);
        return sounds == 1;
    }

    public bool SetMusicLevel()
    {
        music = 1 - music;
        PlayerPrefs.SetInt("music", music);
        return music == 1;
    }

    public SoundController GetSoundController(string controllerName)
    {
        // Matches the child GameObject name and returns null if none matches.
        return System.Array.Find(gameObject.GetComponentsInChildren<SoundController>(), c => c.name == controllerName);
    }
}
