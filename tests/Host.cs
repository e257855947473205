/*
 * The game's part for the tests: defs added once (before the categorizer builds its tables), a
 * fresh data folder, mod and game for each test, pawns, ticks and the inspect window's pass.
 * The stand-in is static state, so tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using WorkHistory.Data;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WorkHistory.Tests
{
    internal static class Host
    {
        public const string HarmonyId = "belrator.workhistory";
        private static readonly string root = Path.Combine(Path.GetTempPath(), "workhistory-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly SkillDef CookingSkill = DefDatabase<SkillDef>.Add(new SkillDef { defName = "Cooking" });
        // Mining is added first so that the categorizer's own sort puts Cooking at index 0.
        public static readonly WorkGiverDef MineGiver = Giver("Mining", "mine", 400);
        public static readonly WorkGiverDef CookGiver = Giver("Cooking", "cook", 1100, CookingSkill);
        public static readonly JobDef DoBill = NewJobDef("DoBill"), Mine = NewJobDef("Mine"), LayDown = NewJobDef("LayDown"),
            Ingest = NewJobDef("Ingest"), Relax = NewJobDef("SocialRelax"), Travel = NewJobDef("GotoTravelDestination"),
            Wander = NewJobDef("Wait_Wander"), Hunt = NewJobDef("Hunt");
        public static readonly ThingDef Human = DefDatabase<ThingDef>.Add(new ThingDef { defName = "Human", race = new RaceProperties { Humanlike = true } });
        public static readonly ThingDef Animal = DefDatabase<ThingDef>.Add(new ThingDef { defName = "Muffalo", race = new RaceProperties() });

        static Host()
        {
            LayDown.driverClass = typeof(JobDriver_LayDown);
            Relax.joyKind = DefDatabase<JoyKindDef>.Add(new JoyKindDef { defName = "Social" });
        }

        public static WorkHistorySettings Settings => WorkHistoryMod.Instance.Settings;
        public static WorkHistoryGameComponent Component => WorkHistoryGameComponent.Instance;

        /// <summary>
        /// Points the game's data at a new empty folder.
        /// </summary>
        public static void NewDataFolder() => GenFilePaths.SaveDataFolderPath = Path.Combine(root, Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The game constructing the mod; patches of an earlier construction are removed first.
        /// </summary>
        public static WorkHistoryMod LoadMod()
        {
            new Harmony(HarmonyId).UnpatchAll(HarmonyId);
            return new WorkHistoryMod(new ModContentPack("WorkHistory"));
        }

        public static Game Start()
        {
            NewDataFolder();
            LoadMod();
            DrawLog.ClickAt(new Vector2(-1000f, -1000f)); // mouse off every widget
            DrawLog.Entries.Clear();
            return Game.StartNew();
        }

        public static Pawn Spawn(string name, int id, bool player = true, bool humanlike = true)
        {
            var pawn = new Pawn { label = name, thingIDNumber = id, def = humanlike ? Human : Animal, Faction = player ? Faction.OfPlayer : null };
            Current.Game.Spawn(pawn);
            return pawn;
        }

        public static Job MakeJob(JobDef def, WorkGiverDef giver = null, Thing target = null) => new Job(def, target, giver);

        public static void Tick(int ticks)
        {
            for (int i = 0; i < ticks; i++) Find.TickManager.DoSingleTick();
        }

        public static void Select(params Pawn[] pawns)
        {
            Find.Selector.ClearSelection();
            foreach (Pawn p in pawns) Find.Selector.Select(p);
        }

        /// <summary>
        /// One pass of the inspect window; returns what it drew.
        /// </summary>
        public static List<Drawn> Pass()
        {
            DrawLog.Entries.Clear();
            new MainTabWindow_Inspect().WindowOnGUI();
            return DrawLog.Entries.ToList();
        }

        public static Rect Window(this List<Drawn> drawn) => drawn.First(d => d.Kind == "Window").Rect;

        public static List<string> Texts(this List<Drawn> drawn, string kind = "Label") =>
            drawn.Where(d => d.Kind == kind).Select(d => d.Text).ToList();

        public static void ClickOn(this List<Drawn> drawn, string labelStart)
        {
            Rect r = drawn.First(d => d.Kind != "Window" && d.Text.StartsWith(labelStart)).Rect;
            DrawLog.ClickAt(new Vector2(r.x + r.width / 2f, r.y + r.height / 2f));
        }

        private static WorkGiverDef Giver(string name, string label, int priority, SkillDef skill = null)
        {
            var type = DefDatabase<WorkTypeDef>.Add(new WorkTypeDef { defName = name, labelShort = label, naturalPriority = priority });
            if (skill != null) type.relevantSkills.Add(skill);
            return DefDatabase<WorkGiverDef>.Add(new WorkGiverDef { defName = "Do" + name, workType = type });
        }

        private static JobDef NewJobDef(string name) => DefDatabase<JobDef>.Add(new JobDef { defName = name, label = name });
    }
}
