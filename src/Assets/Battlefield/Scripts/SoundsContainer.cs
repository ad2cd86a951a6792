/*
 * Holds the scene's list of sound tracks and finds one by enum value, matching each track's
 * clipName against the name text of the TrackNames member.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Battlefield.Scripts
{
    public class SoundsContainer : AutoSingletonBehaviour<SoundsContainer>
    {
        public enum TrackNames
        {
            eject, mortarShot, interfaceWrong, mortarSet, brokenModule1, brokenModule2,
            plasmaHit, energyRep, emiShot, emiHit, shipMoving1, shipMoving2, laser, changeWeapon,
            infernoHit, changeShip, infernoShot, changeBiochip, taxion, timer10Sec, plasmaShot,
            collapsarShot, collapsarHit, shipDestroyed, railgun, damageToShield, collision, Tap, collapsarSet,
            droneLauncher, justClick, moduleDestroy, rocketLaunch, laserExt, plasmaExt, hit,
            nuclearExplosion, plasmaExtHit
        }

        [SerializeField] private List<Track> tracks;

        /// <summary>
        /// Returns null if no track's clipName equals the enum name. The string comparison is
        /// case-sensitive, so a clip named for Tap must be spelled "Tap".
        /// </summary>
        public Track GetTrack(TrackNames name)
        {
            return tracks.Find(s => s.clipName.Equals(name.ToString()));
        }
    }
}
