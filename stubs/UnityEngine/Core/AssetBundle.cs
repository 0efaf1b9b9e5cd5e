// Stand-in for Unity (AssetBundle), written for this project from its callers.
// A bundle here is a text file listing its prefabs, one unindented line each, children indented by two spaces:
//   NAME [: Type Type ...] [as ALIAS] [pos X Y Z] [rot X Y Z] [scale X Y Z]      ('#' starts a comment)
// Types are full type names found in the loaded assemblies; pos/rot(euler)/scale are local.
// "as ALIAS" names the transform in the prefab's ChildLocator (its transformPairs) under another name.
// Any asset not listed comes back as a blank placeholder of the asked type, named after the asset.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            var open = new List<Transform>();
            var aliases = new List<KeyValuePair<string, Transform>>();
            int lineNo = 0;
            foreach (var raw in File.ReadAllLines(path))
            {
                lineNo++;
                string line = raw.Split('#')[0].TrimEnd();
                if (line.Trim().Length == 0) continue;
                int depth = (line.Length - line.TrimStart().Length) / 2;
                if (depth > open.Count) throw new FormatException(path + ":" + lineNo + ": indented too deep");
                var go = Parse(line.Trim(), path + ":" + lineNo, aliases);
                if (depth == 0) { if (open.Count > 0) Alias(open[0].gameObject, aliases); bundle.prefabs[go.name] = go; }
                else { go.transform.SetParent(open[depth - 1], false); go.outOfScene = false; }
                open.RemoveRange(depth, open.Count - depth);
                open.Add(go.transform);
            }
            if (open.Count > 0) Alias(open[0].gameObject, aliases);
            return bundle;
        }

        static void Alias(GameObject root, List<KeyValuePair<string, Transform>> aliases)
        {
            if (aliases.Count == 0) return;
            var locator = FindType("RoR2.ChildLocator") is Type lt ? root.GetComponent(lt) : null;
            var field = locator?.GetType().GetField("transformPairs");
            if (field == null) { Debug.LogWarning(root.name + ": no ChildLocator.transformPairs for the aliases"); aliases.Clear(); return; }
            var et = field.FieldType.GetElementType();
            var pairs = Array.CreateInstance(et, aliases.Count);
            for (int i = 0; i < aliases.Count; i++)
            {
                object p = Activator.CreateInstance(et);
                et.GetField("name").SetValue(p, aliases[i].Key);
                et.GetField("transform").SetValue(p, aliases[i].Value);
                pairs.SetValue(p, i);
            }
            field.SetValue(locator, pairs);
            aliases.Clear();
        }

        static GameObject Parse(string line, string where, List<KeyValuePair<string, Transform>> aliases)
        {
            var tok = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            var go = GameObject.Bare(tok[0]);
            go.AttachNew(typeof(Transform));
            var t = go.transform;
            int i = 1;
            if (i < tok.Length && tok[i] == ":")
                for (i++; i < tok.Length && tok[i] != "as" && tok[i] != "pos" && tok[i] != "rot" && tok[i] != "scale"; i++)
                    go.AddComponent(FindType(tok[i]) ?? throw new FormatException(where + ": no type " + tok[i]));
            if (i + 1 < tok.Length && tok[i] == "as") { aliases.Add(new KeyValuePair<string, Transform>(tok[i + 1], t)); i += 2; }
            for (; i + 3 < tok.Length; i += 4)
            {
                var v = new Vector3(float.Parse(tok[i + 1], CultureInfo.InvariantCulture), float.Parse(tok[i + 2], CultureInfo.InvariantCulture), float.Parse(tok[i + 3], CultureInfo.InvariantCulture));
                if (tok[i] == "pos") t.localPosition = v;
                else if (tok[i] == "rot") t.localRotation = Quaternion.Euler(v);
                else if (tok[i] == "scale") t.localScale = v;
                else throw new FormatException(where + ": unknown " + tok[i]);
            }
            if (i != tok.Length) throw new FormatException(where + ": expected three numbers after " + tok[i]);
            return go;
        }

        static Type FindType(string fullName)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = a.GetType(fullName);
                if (t != null) return t;
            }
            return null;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            if (prefabs.TryGetValue(name, out var go))
            {
                if (typeof(T).IsAssignableFrom(typeof(GameObject))) return go as T;
                if (typeof(Component).IsAssignableFrom(typeof(T))) return go.GetComponent<T>() ?? StandInHost.Placeholder<T>(name);
            }
            // Unity's LoadAsset gives null for a name the bundle lacks. Here that name, or a
            // listed prefab without the asked component, yields a new placeholder of type T
            // instead.
            return StandInHost.Placeholder<T>(name);
        }
    }
}
