/*
 * One test per job of the add-on, each started where the game starts it: the mod constructed, the
 * settings page drawn and clicked, a game started and ticked, jobs started, the inspect window's
 * pass with clicks, a game saved and loaded, histories cleared.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using WorkHistory.Data;
using WorkHistory.Patches;
using WorkHistory.UI;
using Xunit;
using static WorkHistory.Tests.Host;

namespace WorkHistory.Tests
{
    /// <summary>
    /// Every test but the first begins with Host.Start, which gives a fresh data folder, a newly
    /// built mod, the mouse parked off every widget, an empty draw log and a new game. The first
    /// builds only the mod, so it can catch what the load prints. The mod instance, game component
    /// and draw log are static, which is why the assembly runs these tests one at a time.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void Job01_ModLoadSetsInstanceDefaultsAndAllPatches()
        {
            // With an empty data folder there is no settings file to read, so the 60 and 8
            // asserted below are the defaults.
            NewDataFolder();
            var output = new StringWriter();
            TextWriter console = Console.Out;
            // Console output is redirected only around the load, and the finally puts the real
            // writer back even if loading throws, so later tests still print normally.
            Console.SetOut(output);
            WorkHistoryMod mod;
            try { mod = LoadMod(); }
            finally { Console.SetOut(console); }

            Assert.Same(mod, WorkHistoryMod.Instance);
            Assert.Equal(60, mod.Settings.sampleCadenceTicks);
            Assert.Equal(8, mod.Settings.visibleCategoryRows);
            // Harmony.GetPatchInfo gives null for a method nobody patched, so a missing patch
            // fails this test with an exception rather than at Contains.
            MethodBase[] targets =
            {
                AccessTools.PropertyGetter(typeof(MainTabWindow_Inspect), "RequestedTabSize"),
                AccessTools.PropertyGetter(typeof(MainTabWindow_Inspect), "PaneTopY"),
                AccessTools.Method(typeof(MainTabWindow_Inspect), "DoWindowContents"),
                AccessTools.Method(typeof(InspectPaneFiller), "DoPaneContentsFor"),
                AccessTools.Method(typeof(Pawn_JobTracker), "StartJob"),
            };
            foreach (MethodBase target in targets)
                Assert.Contains(HarmonyId, Harmony.GetPatchInfo(target).Owners);
            // The message is read from the redirected writer, so it has to be printed while the
            // mod is being constructed.
            Assert.Contains("[Work History] loaded.", output.ToString());
        }

        [Fact]
        public void Job02_SettingsPageDrawsEveryControlAndTakesClicks()
        {
            Start();
            // A 600 by 700 page, large enough that every control is drawn and logged.
            var page = new Rect(0f, 0f, 600f, 700f);
            WorkHistoryMod.Instance.DoSettingsWindowContents(page);
            var drawn = DrawLog.Entries.ToList();

            Assert.Equal("Work History", WorkHistoryMod.Instance.SettingsCategory());
            // StartsWith leaves room for whatever the label adds after the cadence and its rate.
            Assert.Contains(drawn.Texts(), t => t.StartsWith("Sample cadence: every 60 ticks (1 samples/sec)"));
            Assert.Contains(drawn.Texts(), t => t.StartsWith("High-resolution window: 30 days"));
            Assert.Contains("Max runs stored per pawn: 5000", drawn.Texts());
            Assert.Contains("Categories visible before “+N more”: 8", drawn.Texts());
            // Each slider is logged as its value and its range, so the four defaults and bounds
            // are checked in drawing order.
            Assert.Equal(new[] { "60 of 15..1000", "30 of 1..60", "5000 of 500..50000", "8 of 3..25" }, drawn.Texts("Slider"));
            Assert.Single(drawn.Texts("GapLine"));
            // Nine checkboxes are on by default; clicking Sleep below turns one of them off.
            Assert.Equal(9, drawn.Texts("Checkbox").Count(t => t.EndsWith(": on")));

            Rect cadence = drawn.First(d => d.Kind == "Slider").Rect;
            // The click lands at the slider's horizontal middle, one pixel inside its top, and
            // only counts when the page is drawn again, which is why the page is redrawn before
            // the value is read.
            DrawLog.ClickAt(new Vector2(cadence.x + cadence.width / 2f, cadence.y + 1f));
            WorkHistoryMod.Instance.DoSettingsWindowContents(page);
            Assert.Equal(508, Settings.sampleCadenceTicks); // 15 + 985 / 2 = 507.5, rounded
            // The rect comes from the first drawing, where the Sleep checkbox still showed on; the
            // redraw below applies the click.
            drawn.ClickOn("Sleep");
            WorkHistoryMod.Instance.DoSettingsWindowContents(page);
            Assert.False(Settings.trackSleep);
        }

        [Fact]
        public void Job03_SettingsAreWrittenAndReadBackWithDefaultsForMissingKeys()
        {
            Start();
            // Both values differ from the defaults (30 days, joy tracked), so reading them back
            // proves they were written.
            Settings.highResDays = 12.5f;
            Settings.trackJoy = false;
            WorkHistoryMod.Instance.WriteSettings();
            // Constructing the mod again reads the settings file written just above.
            WorkHistorySettings read = LoadMod().Settings;
            Assert.Equal(12.5f, read.highResDays);
            Assert.False(read.trackJoy);

            // The fresh data folder holds only the file just written, so Single both finds it and
            // checks that one file is used.
            string file = Directory.GetFiles(GenFilePaths.ConfigFolderPath).Single();
            XDocument doc = XDocument.Load(file);
            // One key is removed and one rewritten: the missing key must fall back to its default
            // of 30 while the present one is still read.
            doc.Root.Element("highResDays").Remove();
            doc.Root.Element("maxRunsPerPawn").Value = "900";
            doc.Save(file);
            read = LoadMod().Settings;
            Assert.Equal(30f, read.highResDays);
            Assert.Equal(900, read.maxRunsPerPawn);
        }

        [Fact]
        public void Job04_EachCadenceSamplesSpawnedColonistsAndPrisoners()
        {
            Start();
            // Ada is a colonist and Cy a prisoner; Muffy, an animal, and Guest, of no faction and
            // not held, are spawned so the sampler has pawns to skip.
            Pawn ada = Spawn("Ada", 1), cy = Spawn("Cy", 2, player: false);
            cy.IsPrisonerOfColony = true;
            Spawn("Muffy", 3, humanlike: false);
            Spawn("Guest", 4, player: false);
            ada.jobs.StartJob(MakeJob(DoBill, CookGiver));
            // 120 ticks cover two sampling cadences of 60 ticks.
            Tick(120);

            Assert.Equal(new[] { "Ada", "Cy" }, Component.Histories.Keys.Select(p => p.label).OrderBy(n => n));
            WorkRun open = Component.Histories[ada].OpenRun.Value;
            // The run opens at the first sample, tick 60, not when the job started at tick 0.
            Assert.Equal((60, 121), (open.tickStart, open.tickEnd));
            // Downing Ada changes her category at the next sample, which closes the cooking run
            // with its end still 121 and opens a Downed run.
            ada.Downed = true;
            Tick(60);
            Assert.Equal(121, Component.Histories[ada].Runs.Single().tickEnd);
            Assert.Equal(Categorizer.CatDowned, Categorizer.KeyOf(Component.Histories[ada].OpenRun.Value.categoryIdx));
        }

        [Fact]
        public void Job05_CategorizeNowFilesStatesAndJobsInOrder()
        {
            Start();
            Pawn p = Spawn("Ada", 1);
            // Categorizes the pawn's current state and returns the category's key, so each assert
            // below compares names rather than indices.
            string Cat() => Categorizer.KeyOf(Categorizer.CategorizeNow(p));
            p.jobs.StartJob(MakeJob(Host.Wander));
            // All three states are set and then cleared one at a time, which checks the order
            // mental, then downed, then drafted, ahead of any job.
            p.InMentalState = p.Downed = p.Drafted = true;
            Assert.Equal(Categorizer.CatMental, Cat());
            p.InMentalState = false;
            Assert.Equal(Categorizer.CatDowned, Cat());
            p.Downed = false;
            Assert.Equal(Categorizer.CatDrafted, Cat());
            p.Drafted = false;
            Assert.Equal(Categorizer.CatIdle, Cat());
            // A work giver decides the category even for a lay-down job: its work type, Cooking,
            // wins.
            p.jobs.StartJob(MakeJob(LayDown, CookGiver));
            Assert.Equal("Cooking", Cat());
            // Without a giver, a lay-down job files as Medical until its driver reports sleep; the
            // driver is a JobDriver_LayDown because Host gives LayDown that driver class.
            p.jobs.StartJob(MakeJob(LayDown));
            Assert.Equal(Categorizer.CatMedical, Cat());
            ((JobDriver_LayDown)p.jobs.curDriver).asleep = true;
            Assert.Equal(Categorizer.CatSleep, Cat());
            (JobDef job, string cat)[] rules =
            {
                (Ingest, Categorizer.CatMeal), (Relax, Categorizer.CatJoy), (Travel, Categorizer.CatTravel),
                (Host.Wander, Categorizer.CatIdle), (Hunt, Categorizer.CatOther),
            };
            // Each of these jobs is started without a giver, so only the job def decides; Hunt
            // matches no rule and falls to Other.
            foreach (var (job, cat) in rules)
            {
                p.jobs.StartJob(MakeJob(job));
                Assert.Equal(cat, Cat());
            }
            // With no job at all the pawn counts as idle, but death below overrides everything and
            // gives no category.
            p.jobs.curJob = null;
            Assert.Equal(Categorizer.CatIdle, Cat());
            p.Dead = true;
            Assert.Equal(Categorizer.CatNone, Cat());
        }

        [Fact]
        public void Job06_StartJobClosesTrackedRunsOnly()
        {
            Start();
            // Muffy is an animal and so must not be tracked.
            Pawn ada = Spawn("Ada", 1), muffy = Spawn("Muffy", 2, humanlike: false);
            Tick(100);
            // Starting a job closes Ada's open run at the current tick, 100, instead of waiting
            // for the next sample at 120, and leaves no run open.
            ada.jobs.StartJob(MakeJob(Hunt));
            muffy.jobs.StartJob(MakeJob(Hunt));

            PawnHistory h = Component.Histories[ada];
            Assert.False(h.HasOpenRun);
            Assert.Equal((60, 100), (h.Runs.Single().tickStart, h.Runs.Single().tickEnd));
            // Muffy's job start creates no history, so StartJob only closes runs of pawns already
            // tracked.
            Assert.False(Component.Histories.ContainsKey(muffy));
        }

        [Fact]
        public void Job07_ClosingRunsFoldsOverTheCapAndOlderThanHighResDays()
        {
            Game game = Start();
            // A cap of 8, so that nine runs go one over it.
            Settings.maxRunsPerPawn = 8;
            Pawn ada = Spawn("Ada", 1);
            PawnHistory h = Component.GetOrCreate(ada);
            // Each pass alternates cooking and mining, samples at i * 100 and flushes 50 ticks
            // later, so nine separate 50-tick runs end at 50, 150 and so on up to 850.
            for (int i = 0; i < 9; i++)
            {
                ada.jobs.curJob = MakeJob(i % 2 == 0 ? DoBill : Mine, i % 2 == 0 ? CookGiver : MineGiver);
                h.Sample(i * 100);
                h.FlushNow(i * 100 + 50);
            }
            Assert.Equal(7, h.Runs.Count); // 9 over a cap of 8 folds 8 / 4 = 2
            // The two folded runs move 2 × 50 = 100 ticks into the lifetime totals.
            Assert.Equal(100, h.LifetimeTicks.Values.Sum());

            Settings.highResDays = 1f;
            // With one day of high resolution and the clock set to a day plus 450, the cutoff
            // falls at tick 450.
            game.tickManager.ticksGame = GenDate.TicksPerDay + 450;
            // This adds an eighth run, at the cap but not over it, so only the age fold acts: 7 +
            // 1 - 2 = 6 runs, and the lifetime total grows by two more 50-tick runs to 200.
            h.Sample(70000);
            h.FlushNow(70050);
            Assert.Equal(6, h.Runs.Count); // runs ending at 250 and 350 fold, 450 stays
            Assert.Equal(200, h.LifetimeTicks.Values.Sum());
        }

        [Fact]
        public void Job08_AggregateClipsToTheWindowSumsPawnsAndAddsFoldedLifetime()
        {
            Game game = Start();
            Pawn ada = Spawn("Ada", 1), bo = Spawn("Bo", 2);
            PawnHistory a = Component.GetOrCreate(ada), b = Component.GetOrCreate(bo);
            // Both pawns cook under the same giver, so their runs share the Cooking category.
            ada.jobs.curJob = bo.jobs.curJob = MakeJob(DoBill, CookGiver);
            // Ada's two samples and flush give one cooking run 10000..50000; Bo's give
            // 39000..41000.
            a.Sample(10000); a.Sample(49999); a.FlushNow(50000);
            b.Sample(39000); b.FlushNow(41000);
            ada.jobs.curJob = MakeJob(Mine, MineGiver);
            // The mining run opened here is left open.
            a.Sample(90000);
            game.tickManager.ticksGame = 100000;
            int cook = Categorizer.GetOrCreateIdx("Cooking"), mine = Categorizer.GetOrCreateIdx("Mining");
            var totals = new System.Collections.Generic.Dictionary<int, long>();

            // A day is 60000 ticks, so at tick 100000 the window starts at 40000 and cuts the
            // earlier ticks off both cooking runs.
            Assert.Equal(21000, Component.Aggregate(new[] { ada, bo }, OverlayRange.Day, totals));
            Assert.Equal(11000, totals[cook]); // 40000..50000 of Ada's and 40000..41000 of Bo's
            Assert.Equal(10000, totals[mine]); // the open run stretched to now

            // A half day puts the high-resolution cutoff at 100000 - 30000 = 70000.
            Settings.highResDays = 0.5f;
            a.FlushNow(100000); // folds Ada's cooking, which ended before 70000
            Assert.DoesNotContain(a.Runs, r => r.categoryIdx == cook);
            // Lifetime counts Ada's folded 40000 cooking ticks, Bo's 2000 and the open 10000 of
            // mining: 42000 cooking, 52000 in all.
            Assert.Equal(52000, Component.Aggregate(new[] { ada, bo }, OverlayRange.Lifetime, totals));
            Assert.Equal(42000, totals[cook]);
        }

        [Fact]
        public void Job09_InspectPaneGrowsForTheStripAndLiftsItsTop()
        {
            Start();
            // Muffy, an animal, is selected later to show the pane without the strip.
            Pawn ada = Spawn("Ada", 1), muffy = Spawn("Muffy", 2, humanlike: false);
            ada.jobs.StartJob(MakeJob(DoBill, CookGiver));
            Tick(120);
            Select(ada);
            var drawn = Pass();

            // Content 21 + (22 + 6) + 26 = 75, one row strip 56 + 4, margin 14: 149, growth -16.
            Assert.Equal(56f, InspectPaneOverlayState.ActiveStripHeight);
            // The pane keeps its bottom edge at 1045 (896 + 149 here, 880 + 165 below), so it
            // changes height upward.
            Assert.Equal(new Rect(0f, 896f, 432f, 149f), drawn.Window());
            // The pane's own contents lose the 24 they lose for any pawn, plus 60 for the strip
            // and its 4-pixel gap.
            Assert.Equal(149f - 24f - 60f, drawn.First(d => d.Kind == "PaneContents").Rect.height);
            Assert.Contains(drawn, d => d.Kind == "Box" && d.Rect.y == 149f - 12f - 56f + 6f);

            Select(muffy);
            drawn = Pass();
            // An untracked pawn leaves the pane at 165 with no strip, so Ada's 149 is the growth
            // of -16 from the comment above.
            Assert.Equal(new Rect(0f, 880f, 432f, 165f), drawn.Window());
            Assert.Equal(165f - 24f, drawn.First(d => d.Kind == "PaneContents").Rect.height);
            // No range buttons are drawn for an untracked pawn.
            Assert.DoesNotContain(drawn, d => d.Text == "Week");
        }

        [Fact]
        public void Job10_OverlayDrawsRangeButtonsAndRowsSortedByTotal()
        {
            Start();
            Pawn ada = Spawn("Ada", 1);
            ada.jobs.StartJob(MakeJob(DoBill, CookGiver));
            // Cooking runs from the first sample at 60 until the job change at 5000; mining opens
            // at the next sample, 5040.
            Tick(5000);
            ada.jobs.StartJob(MakeJob(Mine, MineGiver));
            Tick(2500);
            Select(ada);
            var drawn = Pass();

            var labels = drawn.Texts();
            // The first two labels come before the five range buttons, which are drawn in this
            // order.
            Assert.Equal(new[] { "Day", "Week", "Month", "Quadrum", "Lifetime" }, labels.Skip(2).Take(5));
            // Cooking 60..5000 and mining 5040..7500 (open, stretched to now).
            Assert.Equal(new[] { "Cook", "66.8%", "2.0h", "Mine", "33.2%", "59m" }, labels.Skip(7));
            // The rows asserted above: 4940 of the 7400 tracked ticks is 66.8% and 1.98 hours at
            // 2500 ticks an hour, shown as 2.0h; 2460 ticks is 33.2% and 59 minutes.
            Rect week = drawn.First(d => d.Text == "Week").Rect;
            // The current range, Week by default, is marked by a solid fill drawn 3 pixels outside
            // its button; Single checks there is exactly one such fill.
            Drawn fill = drawn.Single(d => d.Kind == "BoxSolid" && d.Rect.x == week.x - 3f && d.Rect.y == week.y - 3f);
            Assert.Equal(new Color(0.32f, 0.50f, 0.36f, 0.55f), fill.Color);

            // Clearing leaves histories with no runs, so the overlay shows its empty message
            // instead of rows.
            Component.ClearAll();
            Assert.Contains("No data in this range yet.", Pass().Texts());
        }

        [Fact]
        public void Job11_RangeButtonClickChangesRangeForBarsAndNextHeight()
        {
            Game game = Start();
            Pawn ada = Spawn("Ada", 1);
            ada.jobs.StartJob(MakeJob(DoBill, CookGiver));
            Tick(120);
            ada.jobs.StartJob(MakeJob(Mine, MineGiver));
            // Jumping a hundred thousand ticks puts the cooking run more than a day back but still
            // inside the week.
            game.tickManager.ticksGame += 100000;
            Tick(120);
            Select(ada);
            var drawn = Pass();
            // Two rows in the week make the pane 18 taller than the one-row 149 of Job09.
            Assert.Equal(165f + 18f - 16f, drawn.Window().height); // two rows in the week

            // The click is taken by the next pass, which switches the range and plays the tiny
            // tick sound.
            drawn.ClickOn("Day");
            drawn = Pass();
            Assert.Equal(OverlayRange.Day, Component.CurrentRange);
            Assert.Contains(drawn, d => d.Kind == "Sound" && d.Text == "Tick_Tiny");
            // In the day range only mining remains, at 100%.
            Assert.Equal(new[] { "Mine", "100.0%" }, drawn.Texts().Skip(7).Take(2));
            // Only the pass after the one that took the click is checked for the one-row height,
            // 165 - 16 = 149.
            Assert.Equal(165f - 16f, Pass().Window().height);
        }

        [Fact]
        public void Job12_ToggleRowExpandsAndCollapses()
        {
            Start();
            // Only three category rows show before the expand toggle.
            Settings.visibleCategoryRows = 3;
            Pawn ada = Spawn("Ada", 1);
            // Five jobs of five categories, 120 ticks each, so each one gets sampled.
            foreach (Job job in new[] { MakeJob(DoBill, CookGiver), MakeJob(Mine, MineGiver), MakeJob(Ingest), MakeJob(Relax), MakeJob(Host.Wander) })
            {
                ada.jobs.StartJob(job);
                Tick(120);
            }
            Select(ada);
            var drawn = Pass();
            // Five categories over a limit of three leave 2 behind the toggle.
            Assert.Contains("+2 more categories — click to expand", drawn.Texts());
            // Each row prints one percentage, so counting texts ending in % counts rows.
            Assert.Equal(3, drawn.Count(d => d.Text.EndsWith("%")));

            drawn.ClickOn("+2 more");
            // This pass takes the click; the pass after it draws the expanded list.
            Pass();
            Assert.True(Component.OverlayExpanded);
            drawn = Pass();
            Assert.Equal(5, drawn.Count(d => d.Text.EndsWith("%")));
            Assert.Contains("show less ↑", drawn.Texts());

            // The rect comes from the expanded pass, where the toggle reads show less.
            drawn.ClickOn("show less");
            Pass();
            Assert.False(Component.OverlayExpanded);
            Assert.Equal(3, Pass().Count(d => d.Text.EndsWith("%")));
        }

        [Fact]
        public void Job13_OnlyColonyHumanlikesOrPawnsWithHistoryAreTracked()
        {
            Start();
            // Prisoner, slave and guest have no faction; gone is destroyed before the checks.
            Pawn ada = Spawn("Ada", 1), prisoner = Spawn("Cy", 2, player: false), slave = Spawn("Di", 3, player: false);
            Pawn guest = Spawn("Ed", 4, player: false), muffy = Spawn("Muffy", 5, humanlike: false), gone = Spawn("Fi", 6);
            prisoner.IsPrisonerOfColony = true;
            slave.IsSlaveOfColony = true;
            gone.Destroy();

            Assert.True(InspectPaneOverlay.IsTracked(ada));
            Assert.True(InspectPaneOverlay.IsTracked(prisoner));
            Assert.True(InspectPaneOverlay.IsTracked(slave));
            Assert.False(InspectPaneOverlay.IsTracked(guest));
            // Having a history makes even a non-colony humanlike tracked.
            Component.GetOrCreate(guest);
            Assert.True(InspectPaneOverlay.IsTracked(guest));
            // An animal stays untracked even with a history, as does the destroyed pawn.
            Component.GetOrCreate(muffy);
            Assert.False(InspectPaneOverlay.IsTracked(muffy));
            Assert.False(InspectPaneOverlay.IsTracked(gone));
            Select(muffy, gone, ada);
            var selected = new System.Collections.Generic.List<Pawn>();
            // ShouldShowFor fills the list with the tracked pawns of the selection, dropping the
            // animal and the destroyed pawn.
            Assert.True(InspectPaneOverlay.ShouldShowFor(selected));
            Assert.Equal(new[] { ada }, selected);
        }

        [Fact]
        public void Job14_SavedGameLoadsTheSameHistoriesAndRange()
        {
            Game game = Start();
            Pawn ada = Spawn("Ada", 1), bo = Spawn("Bo", 2), cy = Spawn("Cy", 3);
            // Ada's cooking level of 7 is expected on her cooking run below.
            ada.skills.skills.Add(new SkillRecord { def = CookingSkill, Level = 7 });
            // The stove is never spawned; only its id, 50, has to reach the run as its target.
            var stove = new Thing { thingIDNumber = 50 };
            ada.jobs.StartJob(MakeJob(Hunt));
            bo.jobs.StartJob(MakeJob(Mine, MineGiver));
            Tick(120);
            ada.jobs.StartJob(MakeJob(DoBill, CookGiver, stove));
            Settings.highResDays = 1f;
            // The jump and one day of high resolution make the early hunting run old enough to
            // fold when Ada's next job starts.
            game.tickManager.ticksGame += 100000;
            Tick(120);
            bo.jobs.StartJob(MakeJob(Hunt));
            ada.jobs.StartJob(MakeJob(Relax)); // folds the hunting run, which ended at 120
            // Cy has a history from the ticks above; destroying her keeps it out of the loaded
            // game, as the key check below shows.
            cy.Destroy();
            Component.CurrentRange = OverlayRange.Month;
            // The snapshot is keyed by label, since after loading the keys are the loaded pawn
            // objects.
            var before = Component.Histories.ToDictionary(kv => kv.Key.label, kv => kv.Value);
            game.Save("test");

            Game loaded = Game.Load("test");
            Assert.Equal(OverlayRange.Month, Component.CurrentRange);
            Assert.Equal(new[] { "Ada", "Bo" }, Component.Histories.Keys.Select(p => p.label).OrderBy(n => n));
            foreach (var kv in Component.Histories)
            {
                Assert.Contains(kv.Key, loaded.pawns);
                // Each history's pawn must be the very object found in the loaded game, not just
                // one with the same id.
                Assert.Same(kv.Key, kv.Value.pawn);
                // Runs and lifetime totals are compared element by element with the snapshot, so
                // every field has to survive the save.
                Assert.Equal(before[kv.Key.label].Runs, kv.Value.Runs);
                Assert.Equal(before[kv.Key.label].LifetimeTicks, kv.Value.LifetimeTicks);
            }
            // The snapshot's runs equal the loaded ones, so this also checks that the loaded
            // cooking run carries its target, skill level and job def index.
            Assert.Contains(before["Ada"].Runs, r => r.targetThingId == 50 && r.skillLevel == 7 && r.jobDefIdx == DoBill.index);
            // The fold at Ada's Relax start left lifetime ticks to compare.
            Assert.NotEmpty(before["Ada"].LifetimeTicks);

            string file = Path.Combine(GenFilePaths.SavedGamesFolderPath, "test.rws");
            XDocument doc = XDocument.Load(file);
            // With the saved range removed, loading must fall back to Week.
            doc.Descendants("currentRange").Single().Remove();
            doc.Save(file);
            Game.Load("test");
            Assert.Equal(OverlayRange.Week, Component.CurrentRange);
        }

        [Fact]
        public void Job15_ClearingEmptiesHistoriesButKeepsEntries()
        {
            Start();
            Pawn ada = Spawn("Ada", 1), bo = Spawn("Bo", 2);
            // Both are sampled during these ticks; Ada's job start then closes her open run and
            // the next sample opens another.
            Tick(120);
            ada.jobs.StartJob(MakeJob(Hunt));
            Tick(60);

            // Clearing one pawn empties its runs and its open run but leaves Bo's untouched.
            Component.ClearForPawn(ada);
            Assert.Empty(Component.Histories[ada].Runs);
            Assert.False(Component.Histories[ada].HasOpenRun);
            Assert.True(Component.Histories[bo].HasOpenRun);
            Component.ClearAll();
            Assert.False(Component.Histories[bo].HasOpenRun);
            // Clearing keeps both entries in the dictionary; only their contents go.
            Assert.Equal(2, Component.Histories.Count);
        }
    }
}
