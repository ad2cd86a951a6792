/*
 * Holds one pooled particle effect: its ParticleSystem, renderer, sound player and status text,
 * plus the free flag that ParticleController uses to lend and reclaim it. Start caches the
 * particle and renderer components. SetTracks loads the sound set for the pool the object belongs
 * to, so later PlayTrack calls by track name find their clip.
 */
using UnityEngine;
using Assets.Battlefield.Scripts;

public class ParticleScript : MonoBehaviour
{
    /// <summary>
    /// One value per controller pool; each value selects the tracks that pool's coroutines play.
    /// </summary>
    public enum ParticleSoundType
    {
        local,
        remote,
        shot
    };

    [HideInInspector]
    public ParticleSystem particle;
    [HideInInspector]
    public new Renderer renderer;
    /// <summary>
    /// True on creation so that a new copy can be taken at once; the controller's coroutines clear
    /// it while the effect plays.
    /// </summary>
    [HideInInspector]
    public bool free = true;
    public SoundController soundController;
    public TextMesh shotStatusText;

    /// <summary>
    /// particle and renderer stay unset until this runs, and the controller reads both whenever it
    /// plays an effect.
    /// </summary>
    void Start()
    {
        particle = GetComponent<ParticleSystem>();
        renderer = particle.GetComponent<Renderer>();
    }

    /// <summary>
    /// Each set holds exactly the tracks that the controller plays with the matching pool. The
    /// default case adds nothing.
    /// </summary>
    public void SetTracks(ParticleSoundType type)
    {
        switch (type)
        {
            case ParticleSoundType.local :
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.infernoShot));
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.shipDestroyed));
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.collapsarHit));
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.nuclearExplosion));
                break;
            case ParticleSoundType.remote :
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.damageToShield));
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.plasmaHit));
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.plasmaExtHit));
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.emiHit));
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.hit));
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.moduleDestroy));
                break;
            case ParticleSoundType.shot :
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.mortarShot));
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.emiShot));
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.plasmaShot));
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.plasmaExt));
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.collapsarShot));
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.taxion));
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.railgun));
                break;
            default :
                break;
        }
    }
}
