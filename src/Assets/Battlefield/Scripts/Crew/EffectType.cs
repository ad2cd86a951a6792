/*
 * Lists the four kinds of effect a crew member can carry.
 */
namespace Assets.Battlefield.Scripts.Crew
{
    public enum EffectType { blackmark, discharge, injury, mf_enemy_captain }
}
