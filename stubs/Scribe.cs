// Stand-in for the host game's saving: the Scribe writes an XML tree and reads it back in three
// passes (values, cross-references, post-load init), as the mod's ExposeData methods expect.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using RimWorld;

namespace Verse
{
    public interface IExposable { void ExposeData(); }

    public interface ILoadReferenceable { string GetUniqueLoadID(); }

    public enum LoadSaveMode { Inactive, Saving, LoadingVars, ResolvingCrossRefs, PostLoadInit }

    public enum LookMode { Undefined, Value, Deep, Reference, Def }

    public static class Scribe
    {
        public static LoadSaveMode mode = LoadSaveMode.Inactive;
        internal static XElement curNode;
        private static readonly Dictionary<string, ILoadReferenceable> loadedRefs = new Dictionary<string, ILoadReferenceable>();

        public static void SaveFile(string path, string rootName, Action expose)
        {
            var root = new XElement(rootName);
            mode = LoadSaveMode.Saving;
            curNode = root;
            try { expose(); }
            finally { mode = LoadSaveMode.Inactive; curNode = null; }
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
            root.Save(path);
        }

        /// <summary>Runs expose over the file's root in each load pass; known holds objects that saves refer to.</summary>
        public static void LoadFile(string path, IEnumerable<ILoadReferenceable> known, Action expose)
        {
            XElement root = XElement.Load(path);
            loadedRefs.Clear();
            foreach (ILoadReferenceable r in known ?? Enumerable.Empty<ILoadReferenceable>()) loadedRefs[r.GetUniqueLoadID()] = r;
            try
            {
                foreach (LoadSaveMode m in new[] { LoadSaveMode.LoadingVars, LoadSaveMode.ResolvingCrossRefs, LoadSaveMode.PostLoadInit })
                {
                    mode = m;
                    curNode = root;
                    expose();
                }
            }
            finally { mode = LoadSaveMode.Inactive; curNode = null; loadedRefs.Clear(); }
        }

        internal static bool Loading => mode == LoadSaveMode.LoadingVars || mode == LoadSaveMode.ResolvingCrossRefs || mode == LoadSaveMode.PostLoadInit;

        internal static void InNode(XElement node, Action a)
        {
            XElement prev = curNode;
            curNode = node;
            try { a(); }
            finally { curNode = prev; }
        }

        internal static ILoadReferenceable Resolve(string id) =>
            id != null && loadedRefs.TryGetValue(id, out ILoadReferenceable r) ? r : null;

        internal static void Register(object obj)
        {
            if (obj is ILoadReferenceable r && !(obj is Faction)) loadedRefs[r.GetUniqueLoadID()] = r;
        }

        /// <summary>Makes a deep-saved object of the node's Class and reads it.</summary>
        internal static object MakeAndLoad(XElement node, Type baseType, object[] ctorArgs)
        {
            string cls = node.Attribute("Class")?.Value;
            Type type = cls != null ? GenTypes.GetTypeInAnyAssembly(cls) : baseType;
            object obj = ctorArgs != null && ctorArgs.Length > 0
                ? Activator.CreateInstance(type, ctorArgs)
                : Activator.CreateInstance(type, true);
            InNode(node, ((IExposable)obj).ExposeData);
            Register(obj);
            return obj;
        }

        internal static XElement Write(string label, object value, LookMode lookMode)
        {
            var el = new XElement(label);
            switch (lookMode)
            {
                case LookMode.Deep:
                    // Every deep-saved object gets a Class attribute with its full type name here,
                    // while the game writes that attribute only when the object's type differs
                    // from the declared type.
                    el.SetAttributeValue("Class", value.GetType().FullName);
                    InNode(el, ((IExposable)value).ExposeData);
                    break;
                case LookMode.Def:
                    el.Value = ((Def)value).defName;
                    break;
                case LookMode.Reference:
                    el.Value = ((ILoadReferenceable)value).GetUniqueLoadID();
                    break;
                default:
                    el.Value = ParseHelper.ToSaveString(value);
                    break;
            }
            return el;
        }

        internal static LookMode ModeFor(Type t, LookMode given)
        {
            if (given != LookMode.Undefined) return given;
            if (typeof(Def).IsAssignableFrom(t)) return LookMode.Def;
            if (typeof(IExposable).IsAssignableFrom(t)) return LookMode.Deep;
            return LookMode.Value;
        }
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default, bool forceSave = false)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (forceSave || !EqualityComparer<T>.Default.Equals(value, defaultValue))
                    Scribe.curNode.Add(Scribe.Write(label, value, LookMode.Value));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement el = Scribe.curNode.Element(label);
                value = el == null ? defaultValue : (T)ParseHelper.FromString(el.Value, typeof(T));
            }
        }
    }

    public static class Scribe_Defs
    {
        public static void Look<T>(ref T value, string label) where T : Def
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (value != null) Scribe.curNode.Add(Scribe.Write(label, value, LookMode.Def));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement el = Scribe.curNode.Element(label);
                value = el == null ? null : DefDatabase<T>.GetNamedSilentFail(el.Value);
            }
        }
    }

    public static class Scribe_References
    {
        public static void Look<T>(ref T refee, string label) where T : ILoadReferenceable
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (refee != null) Scribe.curNode.Add(Scribe.Write(label, refee, LookMode.Reference));
            }
            else if (Scribe.mode == LoadSaveMode.ResolvingCrossRefs)
            {
                refee = (T)Scribe.Resolve(Scribe.curNode.Element(label)?.Value);
            }
        }
    }

    public static class Scribe_Deep
    {
        public static void Look<T>(ref T target, string label, params object[] ctorArgs)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (target != null) Scribe.curNode.Add(Scribe.Write(label, target, LookMode.Deep));
                return;
            }
            if (!Scribe.Loading) return;
            XElement el = Scribe.curNode.Element(label);
            if (Scribe.mode == LoadSaveMode.LoadingVars)
                target = el == null ? default : (T)Scribe.MakeAndLoad(el, typeof(T), ctorArgs);
            else if (el != null && target != null)
                Scribe.InNode(el, ((IExposable)target).ExposeData);
        }
    }

    public static class Scribe_Collections
    {
        public static void Look<T>(ref List<T> list, string label, LookMode lookMode = LookMode.Undefined, params object[] ctorArgs)
        {
            LookMode lm = Scribe.ModeFor(typeof(T), lookMode);
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (list == null) return;
                var el = new XElement(label);
                foreach (T item in list) el.Add(Scribe.Write("li", item, lm));
                Scribe.curNode.Add(el);
                return;
            }
            if (!Scribe.Loading) return;
            XElement node = Scribe.curNode.Element(label);
            if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                if (node == null) { list = null; return; }
                list = new List<T>();
                foreach (XElement li in node.Elements("li"))
                {
                    switch (lm)
                    {
                        case LookMode.Deep: list.Add((T)Scribe.MakeAndLoad(li, typeof(T), ctorArgs)); break;
                        case LookMode.Def: list.Add((T)(object)GenDefDatabase.GetDefSilentFail(typeof(T), li.Value)); break;
                        case LookMode.Reference: list.Add(default); break;
                        default: list.Add((T)ParseHelper.FromString(li.Value, typeof(T))); break;
                    }
                }
                return;
            }
            if (node == null || list == null) return;
            List<XElement> lis = node.Elements("li").ToList();
            for (int i = 0; i < lis.Count && i < list.Count; i++)
            {
                if (lm == LookMode.Deep) Scribe.InNode(lis[i], ((IExposable)list[i]).ExposeData);
                else if (lm == LookMode.Reference && Scribe.mode == LoadSaveMode.ResolvingCrossRefs) list[i] = (T)Scribe.Resolve(lis[i].Value);
            }
        }

        public static void Look<K, V>(ref Dictionary<K, V> dict, string label, LookMode keyLookMode, LookMode valueLookMode)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (dict == null) return;
                var el = new XElement(label);
                foreach (KeyValuePair<K, V> kv in dict)
                    el.Add(new XElement("li", Scribe.Write("key", kv.Key, keyLookMode), Scribe.Write("value", kv.Value, valueLookMode)));
                Scribe.curNode.Add(el);
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement node = Scribe.curNode.Element(label);
                if (node == null) { dict = null; return; }
                dict = new Dictionary<K, V>();
                // On load, keys and values are always parsed as plain values, whatever keyLookMode
                // and valueLookMode say, and the cross-reference pass never touches the
                // dictionary. The game also rebuilds deep, def and reference keys and values.
                foreach (XElement li in node.Elements("li"))
                    dict[(K)ParseHelper.FromString(li.Element("key").Value, typeof(K))] = (V)ParseHelper.FromString(li.Element("value").Value, typeof(V));
            }
        }
    }

    public static class Scribe_TargetInfo
    {
        public static void Look(ref LocalTargetInfo value, string label)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (value.HasThing) Scribe.curNode.Add(new XElement(label, value.Thing.GetUniqueLoadID()));
                else if (value.IsValid) Scribe.curNode.Add(new XElement(label, value.Cell.ToString()));
                return;
            }
            string text = Scribe.curNode?.Element(label)?.Value;
            if (Scribe.mode == LoadSaveMode.LoadingVars)
                value = text != null && text.StartsWith("(") ? new LocalTargetInfo(IntVec3.FromString(text)) : LocalTargetInfo.Invalid;
            else if (Scribe.mode == LoadSaveMode.ResolvingCrossRefs && text != null && !text.StartsWith("("))
                value = Scribe.Resolve(text) is Thing t ? new LocalTargetInfo(t) : LocalTargetInfo.Invalid;
        }
    }

    public static class ParseHelper
    {
        public static bool CanParse(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(IntRange) || t == typeof(IntVec3) || t == typeof(Rot4);

        public static object FromString(string s, Type t)
        {
            s = s.Trim();
            if (t == typeof(string)) return s;
            if (t == typeof(int)) return int.Parse(s, CultureInfo.InvariantCulture);
            if (t == typeof(float)) return float.Parse(s, CultureInfo.InvariantCulture);
            if (t == typeof(bool)) return bool.Parse(s);
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(IntRange)) return IntRange.FromString(s);
            if (t == typeof(IntVec3)) return IntVec3.FromString(s);
            if (t == typeof(Rot4)) return new Rot4(int.Parse(s));
            return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        public static string ToSaveString(object value) => value switch
        {
            float f => f.ToString("R", CultureInfo.InvariantCulture),
            bool b => b ? "True" : "False",
            Rot4 r => r.AsInt.ToString(),
            IFormattable fm => fm.ToString(null, CultureInfo.InvariantCulture),
            _ => value?.ToString()
        };
    }

    /// <summary>Saves the current game's maps and things to a file, and loads one into a fresh game.</summary>
    public static class GameDataSaveLoader
    {
        public static void SaveGame(string path) => Scribe.SaveFile(path, "savegame", Current.Game.ExposeData);

        public static Game LoadGame(string path)
        {
            var game = new Game();
            Current.Game = game;
            Messages.liveMessages.Clear();
            Scribe.LoadFile(path, game.factionManager.allFactions, game.ExposeData);
            foreach (Map map in game.maps) map.FinalizeLoading();
            return game;
        }
    }
}
