using System;
using RoR2;
using UnityEngine;

namespace SurvivorFramework.Forms
{
    /// <summary>
    /// One form of a FormController. The buff marks the form on the body; the stat values are read
    /// live, so tuning changes apply at the next stat recalculation.
    /// </summary>
    public class FormDef
    {
        public string id;
        public string displayName;
        public BuffDef buff;
        public Color color = Color.white;

        // chakra per second; the owner of the pool applies it, the FormController only holds it
        public Func<float> drainPerSecond;

        // damage, speed and attackSpeed are fractions (0.15 = +15%); armor and regen are flat
        public Func<float> damage;
        public Func<float> speed;
        public Func<float> attackSpeed;
        public Func<float> armor;
        public Func<float> regen;
    }
}
