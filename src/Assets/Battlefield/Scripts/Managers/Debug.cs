/*
 * Declares an empty static class named Debug with no members.
 */
namespace Assets.Battlefield.Scripts.Utils
{
    public static class Debug { }
}
