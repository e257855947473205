/*
 * Tests of the rules that the jobs rest on: what each categorizer switch turns off, when a run is
 * extended or split, how durations are written, and when the toggle row is drawn within the
 * height reserved for the strip.
 */
using System.Linq;
using RimWorld;
using Verse;
using WorkHistory.Data;
using Xunit;
using static WorkHistory.Tests.Host;

namespace WorkHistory.Tests
{
    /// <summary>
    /// Each test calls Start first and then sets Settings, because the settings are shared and read
    /// when categorizing or drawing. It then spawns a pawn and gives it jobs, either through
    /// StartJob and Tick or by setting curJob and calling Sample and FlushNow on its PawnHistory.
    /// Results are read back as Categorizer keys, as the Runs and OpenRun of that history, or as
    /// the items drawn by Pass.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void SwitchesTurnOffTheirCategoriesAndWorkTypesComeFirstByPriority()
        {
            Start();
            Pawn p = Spawn("Ada", 1);
            string Cat() => Categorizer.KeyOf(Categorizer.CategorizeNow(p));
            // Category indices 0 to 2 map to the two work types and then Sleep.
            Assert.Equal(new[] { "Cooking", "Mining", Categorizer.CatSleep }, Enumerable.Range(0, 3).Select(Categorizer.KeyOf));

            p.Drafted = true;
            p.jobs.StartJob(MakeJob(Hunt, MineGiver));
            // The work giver decides the category, so a Hunt job given by MineGiver counts as
            // Mining while drafted.
            Assert.Equal("Mining", Cat());
            p.jobs.curJob = null;
            Settings.trackDrafted = false;
            // With no job and trackDrafted off, the drafted pawn falls through to Idle.
            Assert.Equal(Categorizer.CatIdle, Cat());
            p.Drafted = false;
            p.Downed = p.InMentalState = true;
            Settings.trackMental = false;
            // The pawn is both downed and in a mental state, so turning trackMental off leaves
            // Downed.
            Assert.Equal(Categorizer.CatDowned, Cat());
            Settings.trackDowned = false;
            Settings.trackIdle = false;
            Assert.Equal(Categorizer.CatIdle, Cat()); // no job is Idle whatever the switch

            p.Downed = p.InMentalState = false;
            p.jobs.StartJob(MakeJob(LayDown));
            Settings.trackMedical = false;
            Assert.Equal(Categorizer.CatMedical, Cat()); // only trackSleep gates lying down
            Settings.trackSleep = false;
            Settings.trackMeal = false;
            Settings.trackJoy = false;
            Settings.trackTravel = false;
            // With every remaining switch off, each of these five jobs falls through to Other.
            foreach (JobDef job in new[] { LayDown, Ingest, Relax, Travel, Host.Wander })
            {
                p.jobs.StartJob(MakeJob(job));
                Assert.Equal(Categorizer.CatOther, Cat());
            }
        }

        [Fact]
        public void RunsExtendWhileCategoryJobAndTargetMatch()
        {
            Start();
            Pawn p = Spawn("Ada", 1);
            var skill = new SkillRecord { def = CookingSkill, Level = 3 };
            p.skills.skills.Add(skill);
            Thing stove = new Thing { thingIDNumber = 7 }, other = new Thing { thingIDNumber = 8 };
            PawnHistory h = Component.GetOrCreate(p);
            p.jobs.curJob = MakeJob(DoBill, CookGiver, stove);
            // Two samples with the same category, job and target make one open run. Its end is the
            // last sample plus one (61), and it keeps the skill level from its start (3), not the
            // later 9.
            h.Sample(0);
            skill.Level = 9;
            h.Sample(60);
            Assert.Empty(h.Runs);
            Assert.Equal((0, 61, 3), (h.OpenRun.Value.tickStart, h.OpenRun.Value.tickEnd, h.OpenRun.Value.skillLevel));

            // A new target at 120 closes run (0, 61). The change of job def at 180 then closes
            // (120, 121).
            p.jobs.curJob = MakeJob(DoBill, CookGiver, other);
            h.Sample(120);
            p.jobs.curJob = MakeJob(Hunt, CookGiver, other);
            h.Sample(180);
            Assert.Equal(new[] { (0, 61), (120, 121) }, h.Runs.Select(r => (r.tickStart, r.tickEnd)));
            // The open run stays Cooking because CookGiver sets the category, even though the job
            // def is Hunt.
            Assert.Equal((Categorizer.GetOrCreateIdx("Cooking"), Hunt.index), (h.OpenRun.Value.categoryIdx, h.OpenRun.Value.jobDefIdx));

            // The sample at 400 extends the open run to 401, so the flush at 300 keeps 401 and
            // leaves no open run.
            h.Sample(400);
            h.FlushNow(300); // never shortens
            Assert.Equal(401, h.Runs.Last().tickEnd);
            Assert.False(h.HasOpenRun);
        }

        [Fact]
        public void DurationsAreWrittenAsMinutesHoursAndDays()
        {
            Game game = Start();
            Settings.highResDays = 60f;
            Pawn p = Spawn("Ada", 1);
            PawnHistory h = Component.GetOrCreate(p);
            (JobDef job, WorkGiverDef giver, int end)[] runs =
            {
                (DoBill, CookGiver, 150000), (Mine, MineGiver, 870000), (Ingest, null, 929999), (Relax, null, 931499),
            };
            int start = 0;
            // Each run is recorded by sampling at the previous end and flushing at its own end.
            // This gives runs of 150000, 720000, 59999 and 1500 ticks.
            foreach (var (job, giver, end) in runs)
            {
                p.jobs.curJob = MakeJob(job, giver);
                h.Sample(start);
                h.FlushNow(end);
                start = end;
            }
            // The game clock is set to the last run's end so the lifetime range covers every run.
            game.tickManager.ticksGame = start;
            Component.CurrentRange = OverlayRange.Lifetime;
            Select(p);
            var texts = Pass().Texts();
            // At 60000 ticks a day and 2500 an hour, these runs read 2.5d, 12d, 24.0h and 36m. The
            // run just under a day stays in hours. The assertion expects the labels longest first.
            Assert.Equal(new[] { "12d", "2.5d", "24.0h", "36m" }, texts.Where(t => t.EndsWith("d") || t.EndsWith("h") || t.EndsWith("m")).Where(t => char.IsDigit(t[0])));
        }

        [Fact]
        public void ToggleRowShowsOnlyPastTheCapAndFitsTheReservedStrip()
        {
            Start();
            Settings.visibleCategoryRows = 3;
            Pawn p = Spawn("Ada", 1);
            foreach (JobDef job in new[] { Hunt, Ingest })
            {
                p.jobs.StartJob(MakeJob(job));
                Tick(120);
            }
            Select(p);
            Component.OverlayExpanded = true;
            var drawn = Pass();
            // Two categories fit under the cap of three, so no toggle row is drawn.
            Assert.Equal(2, drawn.Count(d => d.Text.EndsWith("%")));
            Assert.DoesNotContain(drawn, d => d.Text == "show less ↑");

            foreach (JobDef job in new[] { Relax, Travel })
            {
                p.jobs.StartJob(MakeJob(job));
                Tick(120);
            }
            // Four categories exceed the cap by one. This gives "+1 more" when collapsed and "show
            // less ↑" when expanded, and both must end at the same strip bottom.
            foreach (bool expanded in new[] { true, false })
            {
                Component.OverlayExpanded = expanded;
                drawn = Pass();
                float stripBottom = drawn.Window().height - 12f - 6f; // contents' bottom less the strip's bottom gap
                Drawn toggle = drawn.Single(d => d.Text == "show less ↑" || d.Text.StartsWith("+1 more"));
                Assert.Equal(stripBottom, toggle.Rect.yMax);
            }
        }
    }
}
