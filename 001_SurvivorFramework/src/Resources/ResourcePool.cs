/*
 * Keeps a per-body resource meter whose capacity, regen and reservation come from swappable
 * delegates. Only the machine with authority over the body changes current: FixedUpdate fills it
 * on the first tick, then adds regen plus any pending rate, clamps it between 0 and usableMax and
 * raises onEmpty when it drops to zero. TrySpend and Add adjust it directly, while TryReserve and
 * Release shift capacity.
 */
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SurvivorFramework.Resources
{
    [DisallowMultipleComponent]
    public class ResourcePool : MonoBehaviour
    {
        public string displayName = "Resource";
        public Color barColor = new Color(0.25f, 0.55f, 1f);

        public float current { get; private set; }

        /// <summary>Locked amount. Unusable, not removed.</summary>
        public float reserved { get; private set; }

        public float max => Mathf.Max(0f, maxProvider());
        public float usableMax => Mathf.Max(0f, max - reserved);
        /// <summary>
        /// Measured against max, not usableMax, so with max 100 and 30 reserved a full pool of 70
        /// shows 0.7.
        /// </summary>
        public float fraction => max > 0f ? current / max : 0f;

        public Func<float> maxProvider = () => 100f;
        public Func<float> regenProvider = () => 1f;
        public Func<bool> glowProvider;
        public Func<float> reserveProvider;

        // summed extra rate for the next tick; applied once and reset
        [NonSerialized] public float pendingRateThisTick;

        // while true, regen is skipped and only direct deltas apply
        [NonSerialized] public bool regenPaused;
        public event Action onEmpty;

        private CharacterBody body;
        private bool initialized;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        private bool HasAuthority => body && body.hasEffectiveAuthority;

        private void FixedUpdate()
        {
            if (!HasAuthority)
            {
                return;
            }
            if (reserveProvider != null)
            {
                // When a provider is set it overwrites reserved every tick, replacing anything
                // TryReserve or Release changed.
                reserved = Mathf.Clamp(reserveProvider(), 0f, max);
            }
            // Runs after reserved is refreshed so the first fill already excludes locked capacity.
            if (!initialized)
            {
                current = usableMax;
                initialized = true;
            }

            float rate = (regenPaused ? 0f : regenProvider()) + pendingRateThisTick;
            pendingRateThisTick = 0f;
            float prev = current;
            // Example: current 50, rate 10 and a fixed step of 0.02 give 50.2; with usableMax 70,
            // any result above 70 clamps to 70.
            current = Mathf.Clamp(current + rate * Time.fixedDeltaTime, 0f, usableMax);
            // Fires only on the tick that crosses from positive to zero, not on every tick spent
            // empty.
            if (prev > 0f && current <= 0f)
            {
                onEmpty?.Invoke();
            }
        }

        public bool CanAfford(float amount)
        {
            return current >= amount;
        }

        public bool TrySpend(float amount)
        {
            // Callers on machines without authority get false and nothing is deducted.
            if (!HasAuthority || amount < 0f || current < amount)
            {
                return false;
            }
            current -= amount;
            if (current <= 0f)
            {
                onEmpty?.Invoke();
            }
            return true;
        }

        public void Add(float amount)
        {
            if (!HasAuthority)
            {
                return;
            }
            current = Mathf.Clamp(current + amount, 0f, usableMax);
        }

        /// <summary>Locks capacity. Reserved amount counts against max.</summary>
        public bool TryReserve(float amount)
        {
            if (amount < 0f || reserved + amount > max)
            {
                return false;
            }
            reserved += amount;
            // Example: with max 100, raising reserved from 20 to 50 drops a current of 80 to the
            // new usableMax of 50.
            current = Mathf.Min(current, usableMax);
            return true;
        }

        public void Release(float amount)
        {
            reserved = Mathf.Max(0f, reserved - amount);
        }
    }
}
