/*
 * Stand-in for the game's definitions (not the game's code): defs with a defName and an index
 * (their position in DefDatabase<T>), and the def fields that the add-on reads. The host adds its
 * defs with DefDatabase<T>.Add before a game starts.
 */
using System;
using System.Collections.Generic;
using RimWorld;

namespace Verse
{
    public class Def
    {
        public string defName;
        public string label;
        public int index = -1;
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly List<T> defs = new List<T>();
        private static readonly Dictionary<string, T> byName = new Dictionary<string, T>();

        public static IEnumerable<T> AllDefs => defs;
        public static List<T> AllDefsListForReading => defs;
        public static int DefCount => defs.Count;

        public static T GetNamedSilentFail(string defName) => byName.TryGetValue(defName, out T def) ? def : null;

        /// <summary>
        /// Host side: adds a def at the next index and returns it.
        /// </summary>
        public static T Add(T def)
        {
            def.index = defs.Count;
            defs.Add(def);
            byName[def.defName] = def;
            return def;
        }
    }

    public class RaceProperties
    {
        public bool Humanlike;
    }

    public class ThingDef : Def
    {
        public bool onlyShowInspectString;
        public RaceProperties race;
    }

    public class JobDef : Def
    {
        public JoyKindDef joyKind;
        /// <summary>
        /// Driver made when a job of this def starts; JobDriver when null.
        /// </summary>
        public Type driverClass;
    }

    public class WorkTypeDef : Def
    {
        public int naturalPriority;
        public string labelShort;
        public List<SkillDef> relevantSkills = new List<SkillDef>();
    }

    public class WorkGiverDef : Def
    {
        public WorkTypeDef workType;
    }

    public class SoundDef : Def
    {
    }
}

namespace RimWorld
{
    public class SkillDef : Verse.Def
    {
    }

    public class JoyKindDef : Verse.Def
    {
    }
}
