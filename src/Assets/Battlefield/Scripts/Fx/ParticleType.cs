/*
 * Effect kinds; UVTextureAnimator.SetShot picks one sound for stationLaser, one for
 * infernoLineShot and the laser sound for the rest.
 */
namespace Assets.Battlefield.Scripts.Fx
{
    public enum ParticleType
    {
        plasmaShot,
        laserLineShot,
        infernoLineShot,
        railgunShot,
        tahionShot,
        mortarShot,
        collapsarShot,
        emi,
        deadHand,
        deathShip,
        moduleDestruction,
        stationLaser,
        stationPlasma
    }
}
