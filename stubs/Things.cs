/*
 * Stand-in for the game's things and pawns (not the game's code): a pawn is plain state that the
 * host sets (dead, downed, mental state, drafted, faction, prisoner, slave, spawned, skills) plus
 * a job tracker whose StartJob makes a job current. Pawns save that state, not their jobs, and are
 * found again on load by their load id.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RimWorld;
using Verse.AI;

namespace Verse
{
    public interface IExposable
    {
        void ExposeData();
    }

    public interface ILoadReferenceable
    {
        string GetUniqueLoadID();
    }

    public interface ISelectable
    {
        string GetInspectString();
    }

    public class Thing : ISelectable, ILoadReferenceable
    {
        public ThingDef def;
        public int thingIDNumber;
        public string label;

        public bool Destroyed { get; protected set; }
        public bool Spawned { get; set; }

        /// <summary>
        /// Only flips the two flags; the game's Destroy also takes a destroy mode and removes the
        /// thing from its map and from the world.
        /// </summary>
        public void Destroy()
        {
            Destroyed = true;
            Spawned = false;
        }

        public virtual string GetInspectString() => "";

        public string GetInspectStringLowPriority() => "";

        public string GetUniqueLoadID() => "Thing_" + thingIDNumber;
    }

    public struct LocalTargetInfo
    {
        public Thing Thing;

        public bool HasThing => Thing != null;

        public static implicit operator LocalTargetInfo(Thing t) => new LocalTargetInfo { Thing = t };
    }

    public class Pawn : Thing, IExposable
    {
        public Pawn_JobTracker jobs;
        public Pawn_SkillTracker skills = new Pawn_SkillTracker();

        public Faction Faction { get; set; }
        public bool Dead { get; set; }
        public bool Downed { get; set; }
        public bool InMentalState { get; set; }
        public bool Drafted { get; set; }
        public bool IsPrisonerOfColony { get; set; }
        public bool IsSlaveOfColony { get; set; }

        public Pawn() { jobs = new Pawn_JobTracker(this); }

        public RaceProperties RaceProps => def?.race;
        public Job CurJob => jobs?.curJob;
        public JobDef CurJobDef => CurJob?.def;

        public override string GetInspectString() => CurJob == null ? "Idle." : CurJob.def.label + ".";

        /// <summary>
        /// Saves the pawn's state, its def by name; the current job is not saved.
        /// </summary>
        public void ExposeData()
        {
            // Only whether the faction is the player's is written, and the def by name, so any
            // other faction loads as null; the game's pawn saves its faction as a reference along
            // with far more state.
            string defName = def?.defName;
            bool ofPlayer = Faction == Faction.OfPlayer, spawned = Spawned, destroyed = Destroyed;
            bool dead = Dead, downed = Downed, mental = InMentalState, prisoner = IsPrisonerOfColony, slave = IsSlaveOfColony;
            Scribe_Values.Look(ref thingIDNumber, "id", 0);
            Scribe_Values.Look(ref label, "label", null);
            Scribe_Values.Look(ref defName, "def", null);
            Scribe_Values.Look(ref ofPlayer, "ofPlayer", false);
            Scribe_Values.Look(ref spawned, "spawned", false);
            Scribe_Values.Look(ref destroyed, "destroyed", false);
            Scribe_Values.Look(ref dead, "dead", false);
            Scribe_Values.Look(ref downed, "downed", false);
            Scribe_Values.Look(ref mental, "mental", false);
            Scribe_Values.Look(ref prisoner, "prisoner", false);
            Scribe_Values.Look(ref slave, "slave", false);
            if (Scribe.mode != LoadSaveMode.LoadingVars) return;
            def = DefDatabase<ThingDef>.GetNamedSilentFail(defName ?? "");
            Faction = ofPlayer ? Faction.OfPlayer : null;
            Spawned = spawned; Destroyed = destroyed; Dead = dead; Downed = downed;
            InMentalState = mental; IsPrisonerOfColony = prisoner; IsSlaveOfColony = slave;
        }
    }
}

namespace Verse.AI
{
    public class Job
    {
        public JobDef def;
        public WorkGiverDef workGiverDef;
        public LocalTargetInfo targetA;
        public LocalTargetInfo targetB;

        public Job(JobDef def, LocalTargetInfo targetA = default, WorkGiverDef workGiverDef = null)
        {
            this.def = def;
            this.targetA = targetA;
            this.workGiverDef = workGiverDef;
        }
    }

    public class JobDriver
    {
    }

    public class Pawn_JobTracker
    {
        private Pawn pawn;
        public Job curJob;
        public JobDriver curDriver;

        public Pawn_JobTracker(Pawn pawn) { this.pawn = pawn; }

        /// <summary>
        /// Makes the job current with a fresh driver of its def's driver class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartJob(Job newJob)
        {
            // Replaces the current job outright: unlike the game's StartJob, the job it interrupts
            // is not ended first and the new driver gets no setup.
            curJob = newJob;
            curDriver = newJob?.def.driverClass != null
                ? (JobDriver)System.Activator.CreateInstance(newJob.def.driverClass)
                : new JobDriver();
        }
    }
}

namespace RimWorld
{
    public class Faction
    {
        public static Faction OfPlayer { get; } = new Faction();
    }

    public class SkillRecord
    {
        public SkillDef def;
        public int Level { get; set; }
    }

    public class Pawn_SkillTracker
    {
        public List<SkillRecord> skills = new List<SkillRecord>();

        public SkillRecord GetSkill(SkillDef def) => skills.Find(s => s.def == def);
    }

    public class JobDriver_LayDown : JobDriver
    {
        public bool asleep;
    }
}
