/*
 * Maps each pawn's current activity to a small integer category index and holds the label and
 * colour for every index. The tables are built lazily on first use: all work types first, sorted
 * by natural priority, then the fixed synthetic categories. An unknown key gets a new index on
 * demand. CategorizeNow checks the pawn in a fixed order: state (dead, mental, downed, drafted),
 * then the work giver's work type, then job-def rules for sleep, meals, joy, travel and idling,
 * and Other when nothing matches. The settings switches decide which synthetic categories can be
 * chosen.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace WorkHistory.Data
{
    public static class Categorizer
    {
        /// <summary>
        /// Every synthetic key starts with "__", which is what IsSynthetic tests.
        /// </summary>
        public const string CatSleep    = "__Sleep";
        public const string CatJoy      = "__Joy";
        public const string CatMeal     = "__Meal";
        public const string CatDrafted  = "__Drafted";
        public const string CatMental   = "__Mental";
        public const string CatDowned   = "__Downed";
        public const string CatIdle     = "__Idle";
        public const string CatMedical  = "__Medical";
        public const string CatTravel   = "__Travel";
        public const string CatOther    = "__Other";
        public const string CatNone     = "__None";

        /// <summary>
        /// Four parallel tables share one index space: the dictionary maps a key to a position in
        /// each list, and the index is also what the aggregated totals are keyed by.
        /// </summary>
        private static Dictionary<string, int> _keyToIdx;
        private static List<string> _idxToKey;
        private static List<Color> _idxToColor;
        private static List<string> _idxToLabel;

        private static void Register(string key, string label, Color color)
        {
            // A key that is already registered keeps its first index, label and colour; later
            // calls for it do nothing.
            if (_keyToIdx.ContainsKey(key)) return;
            int idx = _idxToKey.Count;
            _keyToIdx[key] = idx;
            _idxToKey.Add(key);
            _idxToColor.Add(color);
            _idxToLabel.Add(label);
        }

        public static void EnsureBuilt()
        {
            // Built once per session; work types added to the def database afterwards enter only
            // through GetOrCreateIdx, with a gray colour and the raw defName as label.
            if (_keyToIdx != null) return;
            _keyToIdx   = new Dictionary<string, int>();
            _idxToKey   = new List<string>();
            _idxToColor = new List<Color>();
            _idxToLabel = new List<string>();

            // Work types first, in descending naturalPriority order, then the
            // synthetic categories.
            var allWork = new List<WorkTypeDef>(DefDatabase<WorkTypeDef>.AllDefs);
            // Sorted by descending naturalPriority, so work types take indices 0..n−1 and the
            // synthetic categories follow from n onward.
            allWork.Sort((a, b) => b.naturalPriority.CompareTo(a.naturalPriority));
            foreach (var w in allWork)
            {
                Register(w.defName,
                    GenText.CapitalizeFirst(w.labelShort),
                    ColorForWorkType(w));
            }

            Register(CatSleep,   "Sleep",   new Color(0.20f, 0.25f, 0.45f));
            Register(CatJoy,     "Joy",     new Color(0.95f, 0.60f, 0.20f));
            Register(CatMeal,    "Meal",    new Color(0.85f, 0.80f, 0.35f));
            Register(CatDrafted, "Drafted", new Color(0.75f, 0.20f, 0.20f));
            Register(CatMental,  "Mental",  new Color(0.65f, 0.10f, 0.55f));
            Register(CatDowned,  "Downed",  new Color(0.35f, 0.10f, 0.10f));
            Register(CatIdle,    "Idle",    new Color(0.35f, 0.35f, 0.35f));
            Register(CatMedical, "Medical", new Color(0.30f, 0.65f, 0.70f));
            Register(CatTravel,  "Travel",  new Color(0.50f, 0.45f, 0.30f));
            Register(CatOther,   "Other",   new Color(0.25f, 0.25f, 0.25f));
            // None is registered last, and KeyOf returns it for any index outside the tables.
            Register(CatNone,    "—",       new Color(0.15f, 0.15f, 0.15f));
        }

        public static int GetOrCreateIdx(string key)
        {
            EnsureBuilt();
            int idx;
            if (_keyToIdx.TryGetValue(key, out idx)) return idx;
            // Unknown key — create on demand (shouldn't happen in normal flow,
            // but keeps the runtime cheap and robust against mid-save def mods).
            Register(key, key, new Color(0.4f, 0.4f, 0.4f));
            return _keyToIdx[key];
        }

        public static string KeyOf(int idx)
        {
            EnsureBuilt();
            // Out-of-range indices fall back to None, Color.gray and "?" in these three lookups,
            // so a stale saved index still draws.
            return (idx >= 0 && idx < _idxToKey.Count) ? _idxToKey[idx] : CatNone;
        }

        public static Color ColorOf(int idx)
        {
            EnsureBuilt();
            return (idx >= 0 && idx < _idxToColor.Count) ? _idxToColor[idx] : Color.gray;
        }

        public static string LabelOf(int idx)
        {
            EnsureBuilt();
            return (idx >= 0 && idx < _idxToLabel.Count) ? _idxToLabel[idx] : "?";
        }

        public static int Count
        {
            get { EnsureBuilt(); return _idxToKey.Count; }
        }

        public static IEnumerable<int> AllIndices()
        {
            EnsureBuilt();
            for (int i = 0; i < _idxToKey.Count; i++) yield return i;
        }

        public static bool IsSynthetic(int idx) => KeyOf(idx).StartsWith("__");

        public static int CategorizeNow(Pawn pawn)
        {
            EnsureBuilt();
            var s = WorkHistoryMod.Instance.Settings;

            if (pawn == null || pawn.Destroyed || pawn.Dead) return GetOrCreateIdx(CatNone);

            // Mental state is checked before downed, and both before drafted, so a downed pawn in
            // a mental state counts as Mental.
            if (s.trackMental && pawn.InMentalState) return GetOrCreateIdx(CatMental);
            if (s.trackDowned && pawn.Downed)        return GetOrCreateIdx(CatDowned);

            var job = pawn.CurJob;
            // A drafted pawn running a job from a work giver is filed under that work type, not
            // Drafted.
            if (s.trackDrafted && pawn.Drafted && (job == null || job.workGiverDef == null))
                return GetOrCreateIdx(CatDrafted);

            // No job always means Idle, even with trackIdle off. A drafted pawn with no job also
            // lands here when trackDrafted is off.
            if (job == null) return GetOrCreateIdx(CatIdle);

            // A work giver's work type wins over every job-def rule below, so a lay-down or ingest
            // job issued by a work giver counts as that work.
            if (job.workGiverDef?.workType != null)
                return GetOrCreateIdx(job.workGiverDef.workType.defName);

            string jobDef = job.def.defName;
            // Only trackSleep gates this branch: an awake pawn lying down counts as Medical
            // whatever trackMedical is set to. With trackSleep off, these jobs fall through to the
            // later checks.
            if (s.trackSleep && (jobDef == "LayDown" || jobDef == "LayDownResting" || jobDef == "LayDownAwake"))
                return GetOrCreateIdx(IsSleepingNow(pawn) ? CatSleep : CatMedical);
            if (s.trackMeal && jobDef == "Ingest") return GetOrCreateIdx(CatMeal);

            // Joy: any job linked to a JoyKindDef
            if (s.trackJoy && IsJoyJob(job.def)) return GetOrCreateIdx(CatJoy);

            // Travel: caravan, world nav, prepare-caravan jobs
            if (s.trackTravel && IsTravelJob(job.def)) return GetOrCreateIdx(CatTravel);

            // Idle: pure wait/wander jobs
            if (s.trackIdle && IsIdleJob(job.def)) return GetOrCreateIdx(CatIdle);

            // Reached by any job that no enabled rule claims, including rules whose switches are
            // off.
            return GetOrCreateIdx(CatOther);
        }

        private static bool IsSleepingNow(Pawn pawn)
        {
            // The asleep flag is read from the lay-down driver; any other driver, or no job
            // tracker at all, counts as awake.
            var driver = pawn.jobs?.curDriver as JobDriver_LayDown;
            return driver != null && driver.asleep;
        }

        private static bool IsJoyJob(JobDef def)
        {
            return def.joyKind != null;
        }

        private static bool IsTravelJob(JobDef def)
        {
            switch (def.defName)
            {
                case "GotoTravelDestination":
                case "PrepareCaravan_GatherItems":
                case "PrepareCaravan_GatherPawns":
                case "PrepareCaravan_GatherDownedPawns":
                case "PrepareCaravan_GatherAnimals":
                case "PrepareCaravan_GatherAnimalCart":
                case "PrepareCaravan_Pack":
                case "ExitMapAndJoinOrCreateCaravan":
                    return true;
                default:
                    return false;
            }
        }

        private static bool IsIdleJob(JobDef def)
        {
            switch (def.defName)
            {
                case "Wait":
                case "Wait_Wander":
                case "Wait_MaintainPosture":
                case "Wait_Combat":
                case "Wait_SafeTemperature":
                case "GotoWander":
                case "Goto":
                    return true;
                default:
                    return false;
            }
        }

        private static Color ColorForWorkType(WorkTypeDef wt)
        {
            // Per-workType color derived from the defName hash, so the same
            // workType renders with the same color.
            int hash = wt.defName.GetHashCode();
            // The low 16 bits of the string hash are scaled to a hue from 0 to 1; for example, low
            // bits of 0x8000 give a hue of about 0.5. Two work types can end up with nearly the
            // same hue.
            float hue = (hash & 0xFFFF) / 65535f;
            return Color.HSVToRGB(hue, 0.55f, 0.85f);
        }
    }
}
