/*
 * The mod's log, writing through the plug-in's BepInEx logger.
 */
using BepInEx.Logging;

namespace NarutoMod
{
    internal static class Log
    {
        private static ManualLogSource logSource;

        /// <summary>
        /// Must run before Info or Warning; until then logSource is null and those calls throw a
        /// NullReferenceException.
        /// </summary>
        internal static void Init(ManualLogSource source)
        {
            logSource = source;
        }

        internal static void Info(string message)
        {
            logSource.LogInfo(message);
        }

        internal static void Warning(string message)
        {
            logSource.LogWarning(message);
        }
    }
}
