/*
 * Sets up the add-on when the game loads it: stores the single mod instance, loads the saved
 * settings and applies every Harmony patch in the assembly. The settings object holds the
 * sampling, retention and display limits plus one switch per synthetic category. Other code reads
 * these values through WorkHistoryMod.Instance.Settings. The same settings object both saves and
 * loads its fields and draws the settings page that edits them.
 */
using UnityEngine;
using Verse;
using HarmonyLib;

namespace WorkHistory
{
    public class WorkHistoryMod : Mod
    {
        /// <summary>
        /// Static handle used by the overlay and the categorizer to reach Settings; it is null
        /// until the game constructs this mod.
        /// </summary>
        public static WorkHistoryMod Instance;
        public WorkHistorySettings Settings;

        public WorkHistoryMod(ModContentPack content) : base(content)
        {
            Instance = this;
            // Settings must be loaded before PatchAll, because patched methods read
            // Instance.Settings as soon as they run.
            Settings = GetSettings<WorkHistorySettings>();
            var harmony = new Harmony("belrator.workhistory");
            // PatchAll scans this assembly for [HarmonyPatch] classes and applies them all under
            // the one Harmony id.
            harmony.PatchAll();
            Log.Message("[Work History] loaded.");
        }

        public override string SettingsCategory() => "Work History";

        public override void DoSettingsWindowContents(Rect inRect)
        {
            Settings.DoWindowContents(inRect);
        }
    }

    public class WorkHistorySettings : ModSettings
    {
        /// <summary>
        /// Game ticks between samples; the settings label assumes 60 ticks per second, so 60 means
        /// one sample a second and the slider floor of 15 means four.
        /// </summary>
        public int   sampleCadenceTicks = 60;
        public float highResDays        = 30;
        public int   maxRunsPerPawn     = 5000;
        /// <summary>
        /// Read by both the height calculation and the bar drawing, so both agree on how many rows
        /// fit before the toggle row.
        /// </summary>
        public int   visibleCategoryRows = 8; // inspect-pane breakdown cap before "+N more"

        public bool trackSleep   = true;
        public bool trackJoy     = true;
        public bool trackMeal    = true;
        public bool trackDrafted = true;
        public bool trackMental  = true;
        public bool trackDowned  = true;
        public bool trackIdle    = true;
        public bool trackMedical = true;
        public bool trackTravel  = true;

        /// <summary>
        /// Each key's default matches the field initializer, so a saved file missing a key loads
        /// the same value a fresh install would.
        /// </summary>
        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref sampleCadenceTicks, "sampleCadenceTicks", 60);
            Scribe_Values.Look(ref highResDays,        "highResDays",        30f);
            Scribe_Values.Look(ref maxRunsPerPawn,     "maxRunsPerPawn",     5000);
            Scribe_Values.Look(ref visibleCategoryRows,"visibleCategoryRows",8);
            Scribe_Values.Look(ref trackSleep,    "trackSleep",    true);
            Scribe_Values.Look(ref trackJoy,      "trackJoy",      true);
            Scribe_Values.Look(ref trackMeal,     "trackMeal",     true);
            Scribe_Values.Look(ref trackDrafted,  "trackDrafted",  true);
            Scribe_Values.Look(ref trackMental,   "trackMental",   true);
            Scribe_Values.Look(ref trackDowned,   "trackDowned",   true);
            Scribe_Values.Look(ref trackIdle,     "trackIdle",     true);
            Scribe_Values.Look(ref trackMedical,  "trackMedical",  true);
            Scribe_Values.Look(ref trackTravel,   "trackTravel",   true);
        }

        public void DoWindowContents(Rect inRect)
        {
            var list = new Listing_Standard();
            list.Begin(inRect);

            list.Label($"Sample cadence: every {sampleCadenceTicks} ticks ({60f / sampleCadenceTicks:0.##} samples/sec)");
            // The slider returns a float, so it is rounded back to whole ticks each frame; the
            // range 15..1000 keeps the divisor in the label above from ever being zero.
            sampleCadenceTicks = Mathf.RoundToInt(list.Slider(sampleCadenceTicks, 15, 1000));

            list.Label($"High-resolution window: {highResDays:0.#} days  (older data is summed into Lifetime)");
            highResDays = list.Slider(highResDays, 1f, 60f);

            list.Label($"Max runs stored per pawn: {maxRunsPerPawn}");
            maxRunsPerPawn = Mathf.RoundToInt(list.Slider(maxRunsPerPawn, 500, 50000));

            list.Label($"Categories visible before “+N more”: {visibleCategoryRows}");
            visibleCategoryRows = Mathf.RoundToInt(list.Slider(visibleCategoryRows, 3, 25));

            list.GapLine();
            // These switches are checked in Categorizer.CategorizeNow at sampling time, so turning
            // one off changes how new samples are filed, not what was already recorded.
            list.Label("Track these synthetic categories:");
            list.CheckboxLabeled("Sleep",         ref trackSleep);
            list.CheckboxLabeled("Joy / recreation", ref trackJoy);
            list.CheckboxLabeled("Meals",         ref trackMeal);
            list.CheckboxLabeled("Drafted",       ref trackDrafted);
            list.CheckboxLabeled("Mental states", ref trackMental);
            list.CheckboxLabeled("Downed",        ref trackDowned);
            list.CheckboxLabeled("Idle / wandering", ref trackIdle);
            list.CheckboxLabeled("Medical (lying down for treatment)", ref trackMedical);
            list.CheckboxLabeled("Travel / caravan", ref trackTravel);

            list.End();
        }
    }
}
