// Stand-in for BepInEx (plug-in base, attributes, paths), written for this project from its callers.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [Flags]
    public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out var v) ? v : new Version(0, 0);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public partial class BepInDependency : Attribute
    {
        /// <summary>
        /// Both arguments are dropped, while BepInEx keeps them as the DependencyGUID and Flags
        /// properties.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
    }

    public static partial class Paths
    {
        /// <summary>
        /// Defaults to a folder under the working directory here, while BepInEx sets it from its
        /// install root.
        /// </summary>
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    // Config and Logger are made on first use from the class's [BepInPlugin], so the plug-in's Awake finds them ready.
    public abstract partial class BaseUnityPlugin : MonoBehaviour
    {
        ConfigFile config;
        ManualLogSource logger;

        BepInPlugin Metadata => (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin))
            ?? throw new InvalidOperationException(GetType().FullName + " has no BepInPlugin attribute");

        public ConfigFile Config => config ?? (config = new ConfigFile(Path.Combine(Paths.ConfigPath, Metadata.GUID + ".cfg"), false, Metadata));
        protected ManualLogSource Logger => logger ?? (logger = Logging.Logger.CreateLogSource(Metadata.Name));
    }
}
