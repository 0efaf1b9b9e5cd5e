/*
 * Keeps experience progress per form on a Unity component, mapping an integer form key to its xp
 * and level, alongside the active form and an owning tracker.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RoR2;
using RoR2.Networking;
using R2API.Networking;
using R2API.Networking.Interfaces;

namespace SurvivorFramework.Mastery
{
    /// <summary>
    /// Per-form experience. Each form has its own level.
    /// </summary>
    public class MasteryStore : MonoBehaviour
    {
        public class FormProgress
        {
            public float xp;
            /// <summary>
            /// A new entry starts at level 1 with zero xp.
            /// </summary>
            public int level = 1;
        }

        /// <summary>
        /// Readonly fixes the dictionary instance only; entries can still be added and removed.
        /// </summary>
        public readonly Dictionary<int, FormProgress> forms = new Dictionary<int, FormProgress>();

        public int activeForm;
        /// <summary>
        /// NonSerialized keeps Unity from serializing this reference.
        /// </summary>
        [NonSerialized] public MasteryTracker owner;
    }
}
