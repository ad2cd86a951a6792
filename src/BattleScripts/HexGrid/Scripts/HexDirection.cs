/*
 * Six hex directions in clockwise order; Next2 steps two ahead and wraps, so W gives NE.
 */
namespace BattleGrid
{
    public enum HexDirection { NE, E, SE, SW, W, NW }

    public static class HexDirectionExtensions
    {
        public static HexDirection Next2(this HexDirection direction)
        {
            return (HexDirection)(((int)direction + 2) % 6);
        }
    }
}
