/*
 * Stand-in for the game's Scribe (not the game's code): saves and loads IExposable objects as plain
 * XML files. A save runs ExposeData once in Saving, building one node per label; a load reads the
 * file and runs ExposeData in LoadingVars, ResolvingCrossRefs and PostLoadInit, each pass walking
 * the same nodes. Values are read in LoadingVars (a missing node gives the default); references
 * are written as load ids and resolved in ResolvingCrossRefs against the objects the loader
 * names; deep items are created with their parameterless constructor in LoadingVars and exposed
 * again inside their own node in the later passes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Verse
{
    /// <summary>
    /// Keeps the mode and the current XML node as static state that every Look call reads. An
    /// EnterNode that returns true must be paired with ExitNode, and each deep item swaps in its
    /// own element and puts the parent back even when ExposeData throws.
    /// </summary>
    public enum LoadSaveMode { Inactive, Saving, LoadingVars, ResolvingCrossRefs, PostLoadInit }

    public enum LookMode { Undefined, Value, Deep, Reference }

    public static class Scribe
    {
        public static LoadSaveMode mode = LoadSaveMode.Inactive;
        internal static XElement node;
        private static Dictionary<string, ILoadReferenceable> loadables;

        public static void SaveToFile(string path, string rootName, Action expose)
        {
            node = new XElement(rootName);
            mode = LoadSaveMode.Saving;
            try
            {
                expose();
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                new XDocument(node).Save(path);
            }
            finally { mode = LoadSaveMode.Inactive; node = null; }
        }

        /// <summary>
        /// Runs the three load passes over the file; referenceables is asked for the objects that
        /// references resolve to once LoadingVars has made them.
        /// </summary>
        public static void LoadFromFile(string path, Action expose, Func<IEnumerable<ILoadReferenceable>> referenceables)
        {
            XElement root = XDocument.Load(path).Root;
            try
            {
                mode = LoadSaveMode.LoadingVars; node = root; expose();
                loadables = new Dictionary<string, ILoadReferenceable>();
                foreach (ILoadReferenceable r in referenceables()) loadables[r.GetUniqueLoadID()] = r;
                mode = LoadSaveMode.ResolvingCrossRefs; node = root; expose();
                mode = LoadSaveMode.PostLoadInit; node = root; expose();
            }
            finally { mode = LoadSaveMode.Inactive; node = null; loadables = null; }
        }

        public static bool EnterNode(string name)
        {
            XElement child;
            if (mode == LoadSaveMode.Saving) node.Add(child = new XElement(name));
            else if ((child = node.Element(name)) == null) return false;
            node = child;
            return true;
        }

        public static void ExitNode() => node = node.Parent;

        internal static string Format(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);

        internal static T Parse<T>(string text) => typeof(T).IsEnum
            ? (T)Enum.Parse(typeof(T), text)
            : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);

        internal static object Resolve(string id) => id != null && loadables.TryGetValue(id, out ILoadReferenceable r) ? r : null;
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                // This stub writes any non-null value, even one equal to defaultValue. The game's
                // Scribe_Values leaves out a value equal to its default unless it is forced.
                if (value != null) Scribe.node.Add(new XElement(label, Scribe.Format(value)));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement e = Scribe.node.Element(label);
                value = e == null ? defaultValue : Scribe.Parse<T>(e.Value);
            }
        }
    }

    public static class Scribe_References
    {
        public static void Look<T>(ref T refee, string label) where T : class, ILoadReferenceable
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (refee != null) Scribe.node.Add(new XElement(label, refee.GetUniqueLoadID()));
            }
            else if (Scribe.mode == LoadSaveMode.ResolvingCrossRefs)
            {
                refee = Scribe.Resolve(Scribe.node.Element(label)?.Value) as T;
            }
        }
    }

    public static class Scribe_Collections
    {
        public static void Look<T>(ref List<T> list, string label, LookMode lookMode)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (list == null) return;
                var listNode = new XElement(label);
                Scribe.node.Add(listNode);
                foreach (T item in list)
                {
                    var li = new XElement("li");
                    listNode.Add(li);
                    if (lookMode == LookMode.Value) li.Value = Scribe.Format(item);
                    else if (lookMode == LookMode.Reference) li.Value = ((ILoadReferenceable)item)?.GetUniqueLoadID() ?? "null";
                    else ExposeInside(li, (IExposable)item);
                }
                return;
            }

            XElement[] items = Scribe.node.Element(label)?.Elements("li").ToArray();
            if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                list = items == null ? null : new List<T>();
                if (items == null) return;
                foreach (XElement li in items)
                {
                    if (lookMode == LookMode.Value) list.Add(Scribe.Parse<T>(li.Value));
                    else if (lookMode == LookMode.Reference) list.Add(default);
                    else
                    {
                        var item = (T)Activator.CreateInstance(typeof(T), true);
                        ExposeInside(li, (IExposable)item);
                        list.Add(item);
                    }
                }
                return;
            }

            if (items == null || list == null) return;
            for (int i = 0; i < items.Length && i < list.Count; i++)
            {
                if (lookMode == LookMode.Reference && Scribe.mode == LoadSaveMode.ResolvingCrossRefs)
                    list[i] = (T)Scribe.Resolve(items[i].Value);
                else if (lookMode == LookMode.Deep && list[i] != null)
                    ExposeInside(items[i], (IExposable)list[i]);
            }
        }

        private static void ExposeInside(XElement li, IExposable item)
        {
            XElement parent = Scribe.node;
            Scribe.node = li;
            try { item.ExposeData(); }
            finally { Scribe.node = parent; }
        }
    }
}
