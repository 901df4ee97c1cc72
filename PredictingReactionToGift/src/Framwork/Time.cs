/*
 * Exposes total game time in seconds as a float.
 */
using StardewValley;

namespace Framwork
{
    public static class Time
    {
        public static float currentGameTime { get { return (float)Game1.currentGameTime.TotalGameTime.TotalSeconds; } }
    }
}
