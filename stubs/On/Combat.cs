// Stand-in for MMHOOK (On.RoR2 hook events for skills and the HUD), written for this project from its callers.
using System.Collections.Generic;

namespace On.RoR2
{
    public static partial class GenericSkill
    {
        public delegate bool orig_CanExecute(global::RoR2.GenericSkill self);
        public delegate bool hook_CanExecute(orig_CanExecute orig, global::RoR2.GenericSkill self);

        static readonly List<hook_CanExecute> canExecuteHooks = new List<hook_CanExecute>();

        public static event hook_CanExecute CanExecute { add => canExecuteHooks.Add(value); remove => canExecuteHooks.Remove(value); }

        /// <summary>
        /// Hooks run only when this method is called. In MMHOOK, adding to the event detours the
        /// game method itself, so every call to it passes through the hooks.
        /// </summary>
        internal static bool Call_CanExecute(orig_CanExecute body, global::RoR2.GenericSkill self)
        {
            orig_CanExecute f = body;
            foreach (hook_CanExecute h in canExecuteHooks.ToArray())
            {
                orig_CanExecute inner = f;
                f = s => h(inner, s);
            }
            return f(self);
        }
    }
}

namespace On.RoR2.UI
{
    public static partial class HUD
    {
        public delegate void orig_Awake(global::RoR2.UI.HUD self);
        public delegate void hook_Awake(orig_Awake orig, global::RoR2.UI.HUD self);

        static readonly List<hook_Awake> awakeHooks = new List<hook_Awake>();

        public static event hook_Awake Awake { add => awakeHooks.Add(value); remove => awakeHooks.Remove(value); }

        internal static void Call_Awake(orig_Awake body, global::RoR2.UI.HUD self)
        {
            orig_Awake f = body;
            foreach (hook_Awake h in awakeHooks.ToArray())
            {
                orig_Awake inner = f;
                f = s => h(inner, s);
            }
            f(self);
        }
    }
}

namespace On.RoR2.Skills
{
    public static partial class SkillCatalog
    {
    }
}
