// Stand-in for Unity (UnityEngine.Animator), written for this project from its callers.
// No clips: every state lasts one second. States, cross-fades, layers and parameters are kept and advanced each frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

    public partial class RuntimeAnimatorController : Object
    {
    }

    public partial class Avatar : Object
    {
    }

    public partial class AnimatorControllerParameter
    {
        public string name;
        public int nameHash => Animator.StringToHash(name);
    }

    public partial struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length => Animator.StateLength;
        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h == shortNameHash || h == fullPathHash;
        }
    }

    public partial class Animator : Behaviour
    {
        internal const float StateLength = 1f;

        class Layer
        {
            public string name;
            public int state, full, next, nextFull;
            public bool fading;
            public float time, nextTime, fadeLeft;

            public void Set(int hash, bool toNext)
            {
                int s = shortOfFull.TryGetValue(hash, out int x) ? x : hash;
                int f = s == hash ? Full(name, hash) : hash;
                if (toNext) { next = s; nextFull = f; } else { state = s; full = f; }
            }
        }

        static readonly Dictionary<int, int> shortOfFull = new Dictionary<int, int>();
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();

        static int Full(string layer, int state)
        {
            int f = names.TryGetValue(state, out string n) ? StringToHash(layer + "." + n) : state;
            shortOfFull[f] = state;
            return f;
        }

        [NonSerialized] readonly List<Layer> layers = new List<Layer> { new Layer { name = "Base Layer" } };
        [NonSerialized] readonly Dictionary<int, object> values = new Dictionary<int, object>();
        [NonSerialized] readonly Dictionary<int, string> known = new Dictionary<int, string>();

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public bool fireEvents { get; set; } = true;
        public AnimatorCullingMode cullingMode { get; set; }
        public Avatar avatar { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public int layerCount => layers.Count;
        /// <summary>
        /// Only parameters that have been set, and whose hash StringToHash has seen as a name,
        /// appear here; Unity lists every parameter the controller defines, set or not.
        /// </summary>
        public AnimatorControllerParameter[] parameters => known.Values.Select(n => new AnimatorControllerParameter { name = n }).ToArray();

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            names[(int)~crc] = name;
            return (int)~crc;
        }

        /// <summary>
        /// A name that matches no layer adds a new layer here and returns its index; Unity returns
        /// -1 instead.
        /// </summary>
        public int GetLayerIndex(string layerName)
        {
            int i = layers.FindIndex(l => l.name == layerName);
            if (i >= 0) return i;
            layers.Add(new Layer { name = layerName });
            return layers.Count - 1;
        }

        /// <summary>
        /// Layer indices are clamped here, so the default -1 of Play and CrossFade always means the
        /// base layer; Unity treats -1 as the first layer holding the named state.
        /// </summary>
        Layer L(int layer) => layers[Mathf.Clamp(layer, 0, layers.Count - 1)];

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
            => Play(StringToHash(stateName), layer, normalizedTime);

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
            => PlayInFixedTime(stateNameHash, layer, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * StateLength);

        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity)
            => PlayInFixedTime(StringToHash(stateName), layer, fixedTime);

        public void PlayInFixedTime(int stateNameHash, int layer = -1, float fixedTime = float.NegativeInfinity)
        {
            Layer l = L(layer);
            l.Set(stateNameHash, false);
            l.time = float.IsNegativeInfinity(fixedTime) ? 0f : fixedTime;
            l.fading = false;
        }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            if (fixedTransitionDuration <= 0f) { PlayInFixedTime(stateName, layer, fixedTimeOffset); return; }
            Layer l = L(layer);
            l.Set(StringToHash(stateName), true);
            l.nextTime = fixedTimeOffset;
            l.fadeLeft = fixedTransitionDuration;
            l.fading = true;
        }

        public bool IsInTransition(int layerIndex) => L(layerIndex).fading;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Layer l = L(layerIndex);
            return Info(l.state, l.full, l.time);
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            Layer l = L(layerIndex);
            return l.fading ? Info(l.next, l.nextFull, l.nextTime) : default;
        }

        static AnimatorStateInfo Info(int state, int full, float time)
            => new AnimatorStateInfo { shortNameHash = state, fullPathHash = full, normalizedTime = time / StateLength };

        void Update()
        {
            float dt = Time.deltaTime * speed;
            foreach (Layer l in layers)
            {
                l.time += dt;
                if (!l.fading) continue;
                l.nextTime += dt;
                if ((l.fadeLeft -= dt) > 0f) continue;
                l.state = l.next;
                l.full = l.nextFull;
                l.time = l.nextTime;
                l.fading = false;
            }
        }

        /// <summary>
        /// Any hash is stored, so a parameter the controller does not define still reads back;
        /// Unity warns and ignores it.
        /// </summary>
        void Set(int hash, object value)
        {
            if (!known.ContainsKey(hash) && names.TryGetValue(hash, out string n)) known[hash] = n;
            values[hash] = value;
        }

        public void SetFloat(string name, float value) => Set(StringToHash(name), value);
        public void SetFloat(int id, float value) => Set(id, value);
        public float GetFloat(string name) => values.TryGetValue(StringToHash(name), out object v) && v is float f ? f : 0f;
        public void SetBool(int id, bool value) => Set(id, value);
    }
}
