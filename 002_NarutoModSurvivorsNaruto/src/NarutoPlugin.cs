/*
 * The plug-in BepInEx loads: the start of the mod. Awake hands the plug-in's logger and config
 * file to the mod, starts the survivor framework, builds Naruto (tuning, hooks, network messages,
 * body, states, tokens, assets, buffs, skills, skins, AI master, clones) and registers the content
 * pack that hands all of it to the game.
 */
using BepInEx;
using NarutoMod.Survivors.Naruto;

namespace NarutoMod
{
    [BepInDependency("com.bepis.r2api.networking")]
    [BepInDependency("com.bepis.r2api.prefab")]
    [BepInDependency("com.bepis.r2api.recalculatestats")]
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class NarutoPlugin : BaseUnityPlugin
    {
        public const string MODUID = "com.brilerel.NarutoMod";
        public const string MODNAME = "NarutoMod";
        public const string MODVERSION = "1.0.0";

        private void Awake()
        {
            Log.Init(Logger);
            // NarutoTuning binds its settings in this file, first thing in NarutoSurvivor.Initialize
            Modules.Config.MyConfig = Config;

            SurvivorFramework.Framework.Init();
            new NarutoSurvivor().Initialize();

            new Modules.ContentPacks().Initialize();
        }
    }
}
