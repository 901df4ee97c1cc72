/*
 * Forwards log messages to whatever handler is in onLogInvoke, and until one is set, messages are
 * dropped.
 */
using StardewValley.Buffs;
using StardewModdingAPI;

namespace Framwork
{
    static class Debug
    {
        /// <summary>
        /// Set in Mod.Entry to write through SMAPI's monitor.
        /// </summary>
        public static Action<string, LogLevel>? onLogInvoke;
        public static void Log(object message, LogLevel logLevel = LogLevel.Debug)
        {
            onLogInvoke?.Invoke(message.ToString()!, logLevel);
        }
        public static void LogWarning(object message)
        {
            onLogInvoke?.Invoke(message.ToString()!, LogLevel.Warn);
        }
        public static void LogError(object message)
        {
            onLogInvoke?.Invoke(message.ToString()!, LogLevel.Error);
        }
    }
}
