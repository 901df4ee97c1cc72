/*
 * Listed in declaration order, so Sunny is 0 and Windy is 5.
 */
namespace Framwork
{
    /// <summary>
    /// 天气
    /// </summary>
    public enum Weather
    {
        Sunny,
        Rain,
        GreenRain,
        Snow,
        Lightning,
        Windy,
    }
}
