// Stand-in for BepInEx (BepInEx.Logging), written for this project from its callers. Log lines go to standard error.
using System;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = 63 }

    public partial class ManualLogSource
    {
        readonly string sourceName;

        public ManualLogSource(string sourceName) { this.sourceName = sourceName; }

        /// <summary>
        /// Writes straight to standard error, while BepInEx raises a log event for registered
        /// listeners.
        /// </summary>
        void Log(LogLevel level, object data) => Console.Error.WriteLine($"[{level,-7}:{sourceName,10}] {data}");
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }

    public static partial class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }
}
