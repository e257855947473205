/*
 * Example start: does the game's part with the stand-in in stubs/. It loads the mod, draws and
 * clicks its settings page, starts a game with a few defs and pawns, gives them jobs while ticking
 * a few game hours, runs the inspect window's pass with clicks on the overlay, saves and loads the
 * game, and clears the histories, printing what each step draws.
 */
using System;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using WorkHistory.Data;

namespace WorkHistory.Example
{
    public static class Program
    {
        /// <summary>
        /// Hours(n) runs n × 2500 single ticks, so the 3 + 2 + 2 + 1 + 1 hours below make 22500
        /// ticks, each calling GameComponentTick on every component.
        /// </summary>
        private const int TicksPerHour = 2500;

        public static void Main()
        {
            Console.WriteLine("Game data folder: " + GenFilePaths.SaveDataFolderPath);
            // DefDatabase gives each def the next index as it is added, so Cooking, Plants and
            // Mining get 0, 1 and 2.
            var cooking = DefDatabase<SkillDef>.Add(new SkillDef { defName = "Cooking" });
            var plants = DefDatabase<SkillDef>.Add(new SkillDef { defName = "Plants" });
            var mining = DefDatabase<SkillDef>.Add(new SkillDef { defName = "Mining" });
            // Adds WorkTypeDef Cooking with naturalPriority 1100 and relevant skill Cooking, then
            // WorkGiverDef DoCooking pointing at it.
            var cook = WorkGiver("Cooking", "cook", 1100, cooking);
            var grow = WorkGiver("Growing", "grow", 500, plants);
            var mine = WorkGiver("Mining", "mine", 400, mining);
            JobDef doBill = Job("DoBill"), sow = Job("Sow"), mineJob = Job("Mine"), ingest = Job("Ingest");
            JobDef layDown = Job("LayDown"), wander = Job("Wait_Wander"), combat = Job("Wait_Combat");
            JobDef travel = Job("GotoTravelDestination");
            JobDef relax = Job("SocialRelax");
            // StartJob makes a driver of this class; without it the driver is a plain JobDriver,
            // and the cast at 73 would throw InvalidCastException.
            layDown.driverClass = typeof(JobDriver_LayDown);
            relax.joyKind = DefDatabase<JoyKindDef>.Add(new JoyKindDef { defName = "Social" });
            var human = DefDatabase<ThingDef>.Add(new ThingDef { defName = "Human", race = new RaceProperties { Humanlike = true } });
            // With Humanlike left false, Muffy is not in
            // PawnsFinder.AllMaps_FreeColonistsAndPrisonersSpawned, even though it belongs to the
            // player.
            var muffalo = DefDatabase<ThingDef>.Add(new ThingDef { defName = "Muffalo", race = new RaceProperties() });
            var stove = new Thing { def = DefDatabase<ThingDef>.Add(new ThingDef { defName = "Stove" }), thingIDNumber = 90 };
            var rock = new Thing { def = DefDatabase<ThingDef>.Add(new ThingDef { defName = "Granite" }), thingIDNumber = 91 };

            // 1-3: the game loads the mod, lists and draws its settings page, a click on the
            // fourth slider and on the Meals switch, and the window closes.
            var mod = new WorkHistoryMod(new ModContentPack("WorkHistory"));
            Console.WriteLine("\n== Settings page: " + mod.SettingsCategory());
            var page = new Rect(0f, 0f, 600f, 700f);
            mod.DoSettingsWindowContents(page);
            Print("first draw");
            // Takes the fourth slider of the first draw, which throws if fewer than four are
            // drawn. The click lands a tenth of the way along, so Listing_Standard.Slider sets the
            // value to min + 0.1 × (max − min).
            Rect rowsSlider = DrawLog.Entries.Where(e => e.Kind == "Slider").ElementAt(3).Rect;
            Rect meals = DrawLog.Entries.First(e => e.Text.StartsWith("Meals")).Rect;
            // Clears the log so that each later lookup and print sees only the next pass. The
            // click set by ClickAt is taken by the first widget under it during that pass.
            DrawLog.Entries.Clear();
            DrawLog.ClickAt(new Vector2(rowsSlider.x + rowsSlider.width * 0.1f, rowsSlider.y + 5f));
            mod.DoSettingsWindowContents(page);
            DrawLog.Entries.Clear();
            // Uses the Meals rect from the first draw, so it assumes the slider change does not
            // move that row.
            DrawLog.ClickAt(new Vector2(meals.x + 5f, meals.y + 5f));
            mod.DoSettingsWindowContents(page);
            Print("after clicking the rows slider at 10%, then the Meals switch");
            // Writes Mod_WorkHistory_<settings type>.xml under the Config folder, but only if
            // GetSettings has made the settings.
            mod.WriteSettings();

            // 4-7: a game with two colonists, a prisoner and an animal, jobs started between hours.
            Game game = Game.StartNew();
            Pawn ada = Spawn(game, "Ada", 1, human, Faction.OfPlayer, cooking, 8, plants, 5);
            Pawn bo = Spawn(game, "Bo", 2, human, Faction.OfPlayer, mining, 6);
            Pawn cy = Spawn(game, "Cy", 3, human, null);
            // Cy has no faction; being a prisoner of the colony is what puts him in PawnsFinder's
            // list.
            cy.IsPrisonerOfColony = true;
            Pawn muffy = Spawn(game, "Muffy", 4, muffalo, Faction.OfPlayer);
            ada.jobs.StartJob(new Job(doBill, stove, cook));
            bo.jobs.StartJob(new Job(mineJob, rock, mine));
            cy.jobs.StartJob(new Job(wander));
            Hours(3);
            ada.jobs.StartJob(new Job(ingest));
            bo.jobs.StartJob(new Job(layDown));
            ((JobDriver_LayDown)bo.jobs.curDriver).asleep = true;
            cy.jobs.StartJob(new Job(relax));
            Hours(2);
            ada.jobs.StartJob(new Job(sow, null, grow));
            bo.Drafted = true;
            bo.jobs.StartJob(new Job(combat));
            Hours(2);
            ada.jobs.StartJob(new Job(layDown));
            bo.Drafted = false;
            bo.Downed = true;
            Hours(1);
            ada.jobs.StartJob(new Job(travel));
            bo.Downed = false;
            bo.InMentalState = true;
            Hours(1);
            // A new game starts at tick 0, so this prints tick 22500.
            Console.WriteLine($"\nTick {Find.TickManager.TicksGame}: histories for "
                + string.Join(", ", WorkHistoryGameComponent.Instance.Histories.Keys.Select(p => p.label)));

            // 9-12: the inspect window with both colonists and the animal selected.
            var window = new MainTabWindow_Inspect();
            // The selector keeps this order, and the pane draws FirstSelectedObject, so Ada's
            // label and inspect string fill the pane.
            Find.Selector.Select(ada);
            Find.Selector.Select(bo);
            Find.Selector.Select(muffy);
            Pass(window, "Ada, Bo and Muffy selected");
            // Finds the first label starting with Day in the last pass's log and clicks its
            // centre. The click is taken during the next Pass, and First throws if no such label
            // was drawn.
            ClickOn("Day");
            Pass(window, "clicking Day");
            Pass(window, "the next pass");
            ClickOn("+");
            Pass(window, "clicking the +N more row");
            Pass(window, "the next pass, expanded");
            ClickOn("show less");
            Pass(window, "clicking show less");

            // 14: the prisoner is destroyed; the game is saved and loaded into a new game.
            cy.Destroy();
            game.Save("example");
            // The loaded game has its own components, pawns and empty Selector. Find now returns
            // these, which is why the pawns are selected again below.
            game = Game.Load("example");
            Console.WriteLine($"\n== Loaded tick {Find.TickManager.TicksGame}, histories for "
                + string.Join(", ", WorkHistoryGameComponent.Instance.Histories.Keys.Select(p => p.label)));
            // Deep loading makes new Pawn objects, so the earlier ada and bo references are not
            // these, and the pawns are found by label.
            foreach (Pawn p in game.pawns.Where(p => p.label == "Ada" || p.label == "Bo")) Find.Selector.Select(p);
            Pass(window, "Ada and Bo selected in the loaded game");

            // 15: clearing one pawn, then all.
            WorkHistoryGameComponent.Instance.ClearForPawn(game.pawns.First(p => p.label == "Ada"));
            Pass(window, "ClearForPawn(Ada)");
            WorkHistoryGameComponent.Instance.ClearAll();
            Pass(window, "ClearAll()");
            // With no selection, ShouldShowPaneContents is false and the stub's DoWindowContents
            // does not call InspectPaneFiller.
            Find.Selector.ClearSelection();
            Pass(window, "nothing selected");
        }

        private static WorkGiverDef WorkGiver(string name, string label, int priority, SkillDef skill)
        {
            var type = DefDatabase<WorkTypeDef>.Add(new WorkTypeDef { defName = name, labelShort = label, naturalPriority = priority });
            type.relevantSkills.Add(skill);
            return DefDatabase<WorkGiverDef>.Add(new WorkGiverDef { defName = "Do" + name, workType = type });
        }

        private static JobDef Job(string name) => DefDatabase<JobDef>.Add(new JobDef { defName = name, label = name });

        /// <summary>
        /// Adds up to two skill records, then marks the pawn spawned and adds it to the game's
        /// pawns once.
        /// </summary>
        private static Pawn Spawn(Game game, string name, int id, ThingDef def, Faction faction,
            SkillDef skill = null, int level = 0, SkillDef skill2 = null, int level2 = 0)
        {
            var pawn = new Pawn { label = name, thingIDNumber = id, def = def, Faction = faction };
            if (skill != null) pawn.skills.skills.Add(new SkillRecord { def = skill, Level = level });
            if (skill2 != null) pawn.skills.skills.Add(new SkillRecord { def = skill2, Level = level2 });
            game.Spawn(pawn);
            return pawn;
        }

        private static void Hours(int hours)
        {
            for (int i = 0; i < hours * TicksPerHour; i++) Find.TickManager.DoSingleTick();
        }

        /// <summary>
        /// Matches only Label entries from the most recent pass.
        /// </summary>
        private static void ClickOn(string labelStart)
        {
            Rect r = DrawLog.Entries.First(e => e.Kind == "Label" && e.Text.StartsWith(labelStart)).Rect;
            DrawLog.ClickAt(new Vector2(r.x + r.width / 2f, r.y + r.height / 2f));
        }

        /// <summary>
        /// One frame of the inspect window from an empty log, followed by the game component's
        /// current range and expanded flag.
        /// </summary>
        private static void Pass(MainTabWindow_Inspect window, string what)
        {
            DrawLog.Entries.Clear();
            window.WindowOnGUI();
            Print(what);
            var gc = WorkHistoryGameComponent.Instance;
            Console.WriteLine($"  range {gc.CurrentRange}, expanded {gc.OverlayExpanded}");
        }

        private static void Print(string what)
        {
            Console.WriteLine("\n== " + what);
            foreach (Drawn d in DrawLog.Entries) Console.WriteLine("  " + d);
        }
    }
}
