/*
 * Plays the visual and sound effects for combat results: shots or beam lines travelling from a
 * shooter to a victim, explosions at the victim's position, and a floating status text describing
 * the result. Effect objects come from three ParticleScript pools, keyed 0 for large explosions, 1
 * for small explosions and 2 for travelling shots, and from one UVTextureAnimator pool for beam
 * lines. Start seeds each pool with its serialized template, and a pool grows by a new copy
 * whenever no member is free. The weapon overload of PlayParticles maps a module to a
 * ParticleType, then fires a line shot, starts an explosion, or runs MoveBullet, which flies a
 * shot and then chains into Play8X4Explosion or Play8X8Explosion. Each ParticleScript coroutine
 * marks its object busy while it runs and free again only when its explosion and status text have
 * finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Battlefield.Scripts.Bodies;
using Assets.Battlefield.Scripts.Results;
using BattleScene.Bodies;
using UnityEngine;
using Object = UnityEngine.Object;
using EAllyState = Assets.Battlefield.Scripts.Bodies.AllyState;

namespace Assets.Battlefield.Scripts.Fx
{
    class ParticleController : AutoSingletonBehaviour<ParticleController>
    {
        /// <summary>
        /// Added to the status text's world position every frame while its alpha falls by 0.01, so
        /// from alpha 1 the text drifts for about 100 frames and ends roughly (20, 0, 50) from
        /// where it started.
        /// </summary>
        private readonly Vector3 DELTA_POSITION = new Vector3(0.2f, 0, 0.5f);

        /// <summary>
        /// Keys must match the cases in GetNewParticleSystem and the pool getters: 0 feeds
        /// Play8X8Explosion, 1 feeds Play8X4Explosion, 2 feeds MoveBullet.
        /// </summary>
        private Dictionary<int, List<ParticleScript>> particles;
        /// <summary>
        /// Scene templates that Start adds as the first member of each pool and that
        /// GetNewParticleSystem copies when a pool runs out.
        /// </summary>
        [SerializeField] private ParticleScript _localExplosionSystem;
        [SerializeField] private ParticleScript _remoteExplosionSystem;
        [SerializeField] private UVTextureAnimator lineShotSystem;
        [SerializeField] private ParticleScript _shotSystem;
        /// <summary>
        /// Play8X4Explosion shakes with these values as they are; Play8X8Explosion triples both.
        /// </summary>
        [SerializeField] private float shakeDuration = 1;
        [SerializeField] private float shakePower = 5;

        private ParticleScript localExplosionSystem
        {
            // Returns the first free member or grows the pool. The getter does not mark the object
            // busy, so the caller sets free to false at once, or the same object could be handed
            // out twice.
            get { return particles[0].Find(s => s.free) ?? GetNewParticleSystem(0); }
        }

        private ParticleScript remoteExplosionSystem
        {
            get { return particles[1].Find(s => s.free) ?? GetNewParticleSystem(1); }
        }

        private ParticleScript shotSystem
        {
            get { return particles[2].Find(s => s.free) ?? GetNewParticleSystem(2); }
        }

        private List<UVTextureAnimator> lineParticles;
        private UVTextureAnimator lineParticleSystem
        {
            get { return lineParticles.Find(s => s.free) ?? GetNewLineParticleSystem(); }
        }

        /// <summary>
        /// Builds the empty pools with keys 0 to 2 so that the getters and GetNewParticleSystem can
        /// index them.
        /// </summary>
        public ParticleController()
        {
            particles = new Dictionary<int, List<ParticleScript>>
            {
                {0, new List<ParticleScript>()},
                {1, new List<ParticleScript>()},
                {2, new List<ParticleScript>()},
            };
            lineParticles = new List<UVTextureAnimator>();
        }

        /// <summary>
        /// Adds each template to its pool and loads that pool's sound set. Copies made later get
        /// the same set in GetNewParticleSystem, so every member of a pool can play the tracks its
        /// coroutine asks for.
        /// </summary>
        void Start()
        {
            particles[0].Add(_localExplosionSystem);
            _localExplosionSystem.SetTracks(ParticleScript.ParticleSoundType.local);

            particles[1].Add(_remoteExplosionSystem);
            _remoteExplosionSystem.SetTracks(ParticleScript.ParticleSoundType.remote);

            particles[2].Add(_shotSystem);
            _shotSystem.SetTracks(ParticleScript.ParticleSoundType.shot);

            lineParticles.Add(lineShotSystem);
        }

        /// <summary>
        /// Chooses an explosion by victim type and starts it without waiting, so the caller resumes
        /// after one frame while the explosion plays on. Victim types with no case produce no
        /// effect.
        /// </summary>
        public IEnumerator PlayParticles(PhysicalBody victim, ResultSaver saver)
        {
            switch (victim.type)
            {
                case ECreatableObjects.mine:
                    StartCoroutine(Play8X4Explosion(victim, ParticleType.plasmaShot, saver));
                    break;
                case ECreatableObjects.collaps:
                    StartCoroutine(Play8X8Explosion(victim, ParticleType.collapsarShot, saver));
                    break;
                case ECreatableObjects.asteroid:
                    StartCoroutine(Play8X8Explosion(victim, ParticleType.infernoLineShot, saver));
                    break;
                case ECreatableObjects.drone:
                case ECreatableObjects.rocket:
                case ECreatableObjects.capsule:
                case ECreatableObjects.physicalBody:
                    StartCoroutine(Play8X4Explosion(victim, ParticleType.moduleDestruction, saver));
                    break;
                case ECreatableObjects.ship:
                    StartCoroutine(Play8X8Explosion(victim, ParticleType.deathShip, saver));
                    break;
                case ECreatableObjects.station:
                    StartCoroutine(Play8X8Explosion(victim, ParticleType.deadHand, saver));
                    break;
            }

            yield return null;
        }

        /// <summary>
        /// Handles a shot at a bare position by wrapping it in a new PhysicalBody with only its
        /// vector set. needExplosion is false, so only the travelling or line effect plays, and the
        /// caller waits for it to finish.
        /// </summary>
        public IEnumerator PlayParticles(Transform startPosition, UnityEngine.Vector3 victimPosition, Module weapon, ResultSaver saver)
        {
            PhysicalBody phantom = new PhysicalBody();
            phantom.vector = victimPosition;
            yield return StartCoroutine(PlayParticles(startPosition, phantom, weapon, false, phantom.type, saver));
        }

        /// <summary>
        /// Line shots and deadHand start their effects and return after one frame. Every other type
        /// waits for MoveBullet, including its explosion when needExplosion is true. deadHand
        /// explodes whatever needExplosion says.
        /// </summary>
        public IEnumerator PlayParticles(Transform startPosition, PhysicalBody victim, Module weapon, bool needExplosion, ECreatableObjects shooterType, ResultSaver saver)
        {
            ParticleType weaponType = GetParticleType(weapon, shooterType);
            switch (weaponType)
            {
                // Beam line from the shooter to the victim. An inferno beam ends in a large
                // explosion, while the two laser cases below end in a small one.
                case ParticleType.infernoLineShot:
                    lineParticleSystem.SetShot(startPosition.position, victim.vector, weaponType, 35);
                    if (needExplosion)
                    {
                        StartCoroutine(Play8X8Explosion(victim, weaponType, saver));
                    }
                    break;
                case ParticleType.laserLineShot:
                    lineParticleSystem.SetShot(startPosition.position, victim.vector, weaponType, 35);
                    if (needExplosion)
                    {
                        StartCoroutine(Play8X4Explosion(victim, weaponType, saver));
                    }
                    break;
                case ParticleType.stationLaser:
                    lineParticleSystem.SetShot(startPosition.position, victim.vector, weaponType, 140);
                    if (needExplosion)
                    {
                        StartCoroutine(Play8X4Explosion(victim, weaponType, saver));
                    }
                    break;
                case ParticleType.deadHand:
                    StartCoroutine(Play8X8Explosion(victim, weaponType, saver));
                    break;
                default:
                    yield return StartCoroutine(MoveBullet(startPosition, victim, weaponType, needExplosion, saver));
                    break;
            }
            yield return null;
        }

        /// <summary>
        /// Small explosion taken from pool 1. It follows the victim every frame while the particle
        /// system plays, and it runs alongside the status text so that the object is freed only
        /// after both end. A target shot that deals zero damage shows only the status text, with no
        /// particles or sound.
        /// </summary>
        IEnumerator Play8X4Explosion(PhysicalBody victim, ParticleType weaponType, ResultSaver saver)
        {
            ParticleScript sys = remoteExplosionSystem;
            sys.free = false;
            SoundsContainer.TrackNames type = SoundsContainer.TrackNames.hit;
            sys.transform.position = victim.vector;

            // Started before the branch so the text moves in parallel with the explosion; yielding
            // the returned Coroutine later waits for the fade to finish.
            var shotStatusCoroutine = StartCoroutine(MoveShotStatusText(sys.shotStatusText, saver));

            // The cast relies on every saver of type TargetShot being a TargetShotSaver.
            if (saver.type == ResultSaver.ResultType.TargetShot && ((TargetShotSaver) saver).damage == 0)
            {
                yield return shotStatusCoroutine;
            }
            else
            {
                // Pooled systems keep the start size set by their last use, so it is reset to 4
                // here; stationLaser and the default case then set 8 or 2 for a physicalBody
                // victim, and stationPlasma sets 8.
                sys.particle.startSize = 4;
                int materialNumber = 0;
                // materialNumber indexes FxContainer.explosion8X4, and indexes 0 to 3 are used, so
                // that array needs at least four entries. For example, mortarShot takes index 1
                // with the plasmaHit sound, the same as plasmaShot.
                switch (weaponType)
                {
                    case ParticleType.moduleDestruction:
                        materialNumber = 0;
                        type = SoundsContainer.TrackNames.moduleDestroy;
                        break;
                    case ParticleType.plasmaShot:
                    case ParticleType.mortarShot:
                        materialNumber = 1;
                        type = SoundsContainer.TrackNames.plasmaHit;
                        break;
                    case ParticleType.emi :
                        materialNumber = 3;
                        type = SoundsContainer.TrackNames.emiHit;
                        break;
                    case ParticleType.stationLaser :
                        // The cast to Ship is made only after the type check, so it relies on a
                        // ship-typed body being a Ship; a ship with a working shield gets the
                        // shield material and sound.
                        if (victim.type == ECreatableObjects.ship && isHaveShield((Ship)victim))
                        {
                            materialNumber = 2;
                            type = SoundsContainer.TrackNames.damageToShield;
                        }
                        else
                        {
                            materialNumber = 0;
                            type = SoundsContainer.TrackNames.hit;
                            if(victim.type == ECreatableObjects.physicalBody)
                                sys.particle.startSize = 8;
                        }
                        break;
                    case ParticleType.stationPlasma :
                        materialNumber = 1;
                        sys.particle.startSize = 8;
                        type = SoundsContainer.TrackNames.plasmaExtHit;
                        break;
                    default:
                        if (victim.type == ECreatableObjects.ship && isHaveShield((Ship)victim))
                        {
                            materialNumber = 2;
                            type = SoundsContainer.TrackNames.damageToShield;
                        }
                        else
                        {
                            materialNumber = 0;
                            type = SoundsContainer.TrackNames.hit;
                            if (victim.type == ECreatableObjects.physicalBody)
                                sys.particle.startSize = 2;
                        }
                        break;
                }
                sys.renderer.material = AutoSingletonBehaviour<FxContainer>.Current.explosion8X4[materialNumber];
                // The camera shakes only when the result is a destruction of an enemy ship.
                if (saver.type == ResultSaver.ResultType.Destruction && victim.type == ECreatableObjects.ship && ((Ship)victim).allyState == EAllyState.enemy)
                {
                    AutoSingletonBehaviour<CameraShake>.Current.Shake(shakeDuration, shakePower);
                }
                // The track is looked up by its enum name; each name chosen above is in the set
                // that SetTracks loads for the remote pool.
                sys.soundController.PlayTrack(type.ToString());
                sys.particle.Play();

                // The position is reapplied at the end of each frame so the explosion follows a
                // moving victim until the particle system stops playing.
                while (sys.particle.isPlaying)
                {
                    sys.transform.position = victim.vector;
                    yield return new WaitForEndOfFrame();
                }
                sys.particle.Stop();
                yield return shotStatusCoroutine;
            }
            sys.free = true;
        }

        /// <summary>
        /// Large explosion taken from pool 0, with the same flow as Play8X4Explosion. Start size is
        /// set only inside the cases, and every caller in this class passes one of the four handled
        /// types.
        /// </summary>
        IEnumerator Play8X8Explosion(PhysicalBody victim, ParticleType weaponType, ResultSaver saver)
        {
            ParticleScript sys = localExplosionSystem;
            sys.free = false;
            SoundsContainer.TrackNames type = SoundsContainer.TrackNames.shipDestroyed;
            sys.transform.position = victim.vector;
            var shotStatusCoroutine = StartCoroutine(MoveShotStatusText(sys.shotStatusText, saver));
            if (saver.type == ResultSaver.ResultType.TargetShot && ((TargetShotSaver)saver).damage == 0)
            {
                yield return shotStatusCoroutine;
            }
            else
            {
                int materialNumber = 0;

                switch (weaponType)
                {
                    case ParticleType.collapsarShot:
                        materialNumber = 1;
                        sys.particle.startSize = 15;
                        type = SoundsContainer.TrackNames.collapsarHit;
                        break;
                    case ParticleType.infernoLineShot:
                        materialNumber = 0;
                        type = SoundsContainer.TrackNames.infernoShot;
                        sys.particle.startSize = 15;
                        break;
                    case ParticleType.deathShip:
                        materialNumber = 3;
                        type = SoundsContainer.TrackNames.shipDestroyed;
                        sys.particle.startSize = 15;
                        break;
                    case ParticleType.deadHand:
                        materialNumber = 2;
                        type = SoundsContainer.TrackNames.nuclearExplosion;
                        sys.particle.startSize = 45;
                        break;
                }
                // materialNumber indexes FxContainer.explosion8X8 with values 0 to 3. Each track
                // chosen above is in the local pool's sound set.
                sys.renderer.material = AutoSingletonBehaviour<FxContainer>.Current.explosion8X8[materialNumber];
                if (saver.type == ResultSaver.ResultType.Destruction && victim.type == ECreatableObjects.ship && ((Ship)victim).allyState == EAllyState.enemy)
                {
                    // With the default values of 1 and 5, a large explosion shakes for 3 with
                    // power 15.
                    AutoSingletonBehaviour<CameraShake>.Current.Shake(shakeDuration*3, shakePower*3);
                }
                sys.soundController.PlayTrack(type.ToString());
                sys.particle.Play();

                while (sys.particle.isPlaying)
                {
                    sys.transform.position = victim.vector;
                    yield return new WaitForEndOfFrame();
                }

                sys.particle.Stop();
                yield return shotStatusCoroutine;
            }
            sys.free = true;
        }

        /// <summary>
        /// Resets the pooled text to its parent's origin, then picks the wording and colour from
        /// the result type. It fades alpha by 0.01 per frame while drifting by DELTA_POSITION, and
        /// hides the text once alpha reaches zero.
        /// </summary>
        IEnumerator MoveShotStatusText(TextMesh text, ResultSaver saver)
        {
            text.gameObject.SetActive(true);
            text.transform.localPosition = new Vector3(0, 0, 0);
            Color color = Color.white;
            switch (saver.type)
            {
                case ResultSaver.ResultType.TargetShot:
                    TargetShotSaver tSaver = (TargetShotSaver) saver;
                    // A damage of -1 shows a localized string in white; any other value is shown
                    // as the number in yellow, and string.Empty + damage turns the int into text.
                    color = tSaver.damage == -1 ? Color.white : Color.yellow;
                    text.text = (tSaver.damage == -1 ? DontDestroy.GetLoc(474) : string.Empty + tSaver.damage);
                    break;
                case ResultSaver.ResultType.HexShot:
                    HexShotSaver hSaver = (HexShotSaver)saver;
                    // The text is empty when creatableObjectId is negative, but it still runs the
                    // full green fade, so the caller waits just as long.
                    text.text = hSaver.creatableObjectId >= 0 ? DontDestroy.GetLoc(475) : string.Empty;
                    color = Color.green;
                    break;
                case ResultSaver.ResultType.Destruction:
                    DestructionSaver dSaver = (DestructionSaver)saver;
                    // isModule chooses between two localized strings, both shown in red.
                    text.text = !dSaver.isModule ? DontDestroy.GetLoc(476) : DontDestroy.GetLoc(477);
                    color = Color.red;
                    break;
                case ResultSaver.ResultType.Collision:
                    // Collision keeps the default white colour.
                    text.text = DontDestroy.GetLoc(478);
                    break;
                default:
                    text.text = string.Empty;
                    break;
            }
            text.color = color;
            // Alpha starts at 1 because every branch uses an opaque colour, so the loop runs about
            // 100 frames.
            while (text.color.a > 0)
            {
                text.color = new Color(color.r, color.g, color.b, text.color.a - 0.01f);
                text.transform.position += DELTA_POSITION;
                yield return null;
            }
            text.gameObject.SetActive(false);
        }

        /// <summary>
        /// Flies a shot from pool 2 from the shooter's transform toward the victim, then, when
        /// needExplosion is set, waits for the explosion. The shot object stays busy until that
        /// explosion and its text have ended.
        /// </summary>
        IEnumerator MoveBullet(Transform startPosition, PhysicalBody victim, ParticleType weaponType, bool needExplosion, ResultSaver saver)
        {
            ParticleScript sys = shotSystem;
            sys.free = false;
            SoundsContainer.TrackNames type = SoundsContainer.TrackNames.plasmaShot;
            int materialNumber = 0;
            // Every type that PlayParticles sends here has a case. materialNumber indexes
            // FxContainer.shotMaterials with values 0 to 4, so that array needs at least five
            // entries, and each track is in the shot pool's sound set.
            switch (weaponType)
            {
                case ParticleType.plasmaShot:
                    materialNumber = 2;
                    sys.particle.startSize = 1.5f;
                    type = SoundsContainer.TrackNames.plasmaShot;
                    break;
                case ParticleType.tahionShot:
                    materialNumber = 4;
                    sys.particle.startSize = 3;
                    type = SoundsContainer.TrackNames.taxion;
                    break;
                case ParticleType.mortarShot:
                    materialNumber = 2;
                    sys.particle.startSize = 1.5f;
                    type = SoundsContainer.TrackNames.mortarShot;
                    break;
                case ParticleType.collapsarShot:
                    materialNumber = 0;
                    sys.particle.startSize = 1.5f;
                    type = SoundsContainer.TrackNames.collapsarShot;
                    break;
                case ParticleType.railgunShot:
                    materialNumber = 3;
                    sys.particle.startSize = 3;
                    type = SoundsContainer.TrackNames.railgun;
                    break;
                case ParticleType.emi:
                    materialNumber = 1;
                    sys.particle.startSize = 1.5f;
                    type = SoundsContainer.TrackNames.emiShot;
                    break;
                case ParticleType.stationPlasma:
                    materialNumber = 2;
                    sys.particle.startSize = 6;
                    type = SoundsContainer.TrackNames.plasmaExt;
                    break;
            }
            sys.renderer.material = AutoSingletonBehaviour<FxContainer>.Current.shotMaterials[materialNumber];
            sys.transform.position = startPosition.position;
            sys.transform.rotation = startPosition.rotation;
            // Starts from the shooter's rotation, so the turn toward the victim is applied
            // relative to it.
            RotateBullet(sys, victim);
            // The target is taken once, so the shot flies to where the victim was at launch; the
            // explosion that follows tracks the victim's current position.
            Vector3 target = victim.vector;
            float pathLength = Vector3.Distance(sys.transform.position, target);
            sys.soundController.PlayTrack(type.ToString());
            sys.particle.Play();
            // The shot stops once it is within 10 units. With the default fixed timestep of 0.02,
            // it moves 4 units per frame, so a 300-unit path takes about 73 frames.
            while (Vector3.Distance(sys.transform.position, target) > 10f)
            {
                sys.transform.position = Vector3.MoveTowards(sys.transform.position, target, 200 * Time.fixedDeltaTime);
                yield return new WaitForEndOfFrame();
            }
            // The shot object is switched off and back on around Stop, so it is active again
            // before it returns to the pool.
            sys.gameObject.SetActive(false);
            sys.particle.Stop();
            sys.gameObject.SetActive(true);
            // mortarShot and the default case both use the small explosion; only collapsarShot
            // uses the large one.
            if (needExplosion)
            {
                switch (weaponType)
                {
                    case ParticleType.mortarShot:
                        yield return StartCoroutine(Play8X4Explosion(victim, weaponType, saver));
                        break;
                    case ParticleType.collapsarShot:
                        yield return StartCoroutine(Play8X8Explosion(victim, weaponType, saver));
                        break;
                    default:
                        yield return StartCoroutine(Play8X4Explosion(victim, weaponType, saver));
                        break;
                }
            }
            sys.free = true;
        }

        /// <summary>
        /// With t = 1, the Lerp yields its second rotation: forward is set along the shot's
        /// previous up axis, and up is turned toward the victim.
        /// </summary>
        void RotateBullet(ParticleScript sys, PhysicalBody victim)
        {
            Vector3 zVector = sys.transform.up;
            Vector3 victimVector = victim.vector - sys.transform.position;
            Vector3 objectVector = -sys.transform.forward;
            sys.transform.rotation = Quaternion.Lerp(Quaternion.LookRotation(zVector, objectVector), Quaternion.LookRotation(zVector, victimVector), 1);
        }

        /// <summary>
        /// Copies the template for the given pool under this transform, with worldPositionStays
        /// false, loads that pool's sound set and adds the copy to the pool. Any other index
        /// returns null and adds nothing.
        /// </summary>
        ParticleScript GetNewParticleSystem(int poolIndex)
        {
            ParticleScript script;
            switch (poolIndex)
            {
                case 0:
                    script = Instantiate(_localExplosionSystem, transform, false);
                    script.SetTracks(ParticleScript.ParticleSoundType.local);
                    break;
                case 1:
                    script = Instantiate(_remoteExplosionSystem, transform, false);
                    script.SetTracks(ParticleScript.ParticleSoundType.remote);
                    break;
                case 2:
                    script = Instantiate(_shotSystem, transform, false);
                    script.SetTracks(ParticleScript.ParticleSoundType.shot);
                    break;
                default:
                    return null;
            }
            particles[poolIndex].Add(script);
            return script;
        }

        /// <summary>
        /// Grows the beam pool the same way, by copying lineShotSystem under this transform and
        /// loading its tracks.
        /// </summary>
        UVTextureAnimator GetNewLineParticleSystem()
        {
            UVTextureAnimator script;
            script = Instantiate(lineShotSystem, transform, false);
            script.SetTracks();
            lineParticles.Add(script);
            return script;
        }

        /// <summary>
        /// Maps a weapon module to an effect. Module types with no case fall back to plasmaShot.
        /// For simpleShotWeapon, a station shooter picks between stationLaser and stationPlasma by
        /// desc, and other shooters pick laserLineShot for the listed desc values.
        /// </summary>
        static ParticleType GetParticleType(Module weapon, ECreatableObjects shooterType)
        {
            ParticleType weaponType = ParticleType.plasmaShot;
            switch (weapon.type)
            {
                case Module.ModuleType.simpleShotWeapon:
                    if (shooterType == ECreatableObjects.station)
                    {
                        if (weapon.desc == 18)
                            weaponType = ParticleType.stationLaser;
                        else
                            weaponType = ParticleType.stationPlasma;
                    }
                    else if ((weapon.desc >= 46 && weapon.desc <= 48) || weapon.desc == 68)
                    {
                        weaponType = ParticleType.laserLineShot;
                    }
                    else
                        weaponType = ParticleType.plasmaShot;
                    break;
                case Module.ModuleType.throughShotWeapon:
                    weaponType = ParticleType.railgunShot;
                    break;
                case Module.ModuleType.atomizationShotWeapon:
                    weaponType = ParticleType.tahionShot;
                    break;
                case Module.ModuleType.massDestructionWeapon:
                    weaponType = ParticleType.infernoLineShot;
                    break;
                case Module.ModuleType.mortarWeapon:
                    weaponType = ParticleType.mortarShot;
                    break;
                case Module.ModuleType.moveImpactWeapon:
                    weaponType = ParticleType.collapsarShot;
                    break;
                case Module.ModuleType.shieldImpactWeapon :
                    weaponType = ParticleType.emi;
                    break;
                case Module.ModuleType.nuclearWeapon:
                    weaponType = ParticleType.deadHand;
                    break;
            }
            return weaponType;
        }

        /// <summary>
        /// True when at least one of the ship's modules is a shield with working status.
        /// </summary>
        private static bool isHaveShield(Ship body)
        {
            return body.modules.FindAll(s => s.type == Module.ModuleType.shield && s.status == BattleScene.Bodies.Module.Status.working).Count > 0;
        }
    }
}
