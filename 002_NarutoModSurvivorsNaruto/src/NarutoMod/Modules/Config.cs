/*
 * Binds the mod's settings in the plug-in's config file. The plug-in hands its ConfigFile over
 * before anything binds. Numeric settings carry their bounds as the entry's acceptable range, so
 * values set from the file or from outside are kept inside them. restartRequired and debugMode
 * steered the in-game options menu, which this build does not have: every entry is bound to the
 * file alike.
 */
using System;
using BepInEx.Configuration;

namespace NarutoMod.Modules
{
    public static class Config
    {
        public static ConfigFile MyConfig;

        // toggles and key bindings
        public static ConfigEntry<T> BindAndOptions<T>(string section, string name, T defaultValue, string description = "", bool restartRequired = false, bool debugMode = true)
        {
            return MyConfig.Bind(section, name, defaultValue, description);
        }

        // numbers, bounded by min and max
        public static ConfigEntry<T> BindAndOptions<T>(string section, string name, T defaultValue, T min, T max, string description = "", bool restartRequired = false, bool debugMode = true) where T : IComparable
        {
            return MyConfig.Bind(section, name, defaultValue, new ConfigDescription(description, new AcceptableValueRange<T>(min, max)));
        }
    }
}
