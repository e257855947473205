/*
 * Records a pawn's activity as a list of closed runs plus one open run, each holding a tick span,
 * a category index, a job def index, a target thing id and a skill level. Sample extends the open
 * run while category, job and target stay the same, and closes it otherwise. Closing appends the
 * run to the list, then folds the oldest runs into lifetime tick totals keyed by category string,
 * either when the list passes a size cap or when runs ended before a recent-days cutoff.
 * AggregateWindow clips runs to a tick window and sums them per category index, and
 * AggregateLifetime adds the folded totals to the runs still held. ExposeData saves runs with
 * category keys and job def names and turns them back into indices on load.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

namespace WorkHistory.Data
{
    /// <summary>
    /// One unbroken span of the same activity. tickEnd is exclusive, so a run made from a single
    /// sample at tick 100 spans 100 to 101 and lasts one tick.
    /// </summary>
    public struct WorkRun
    {
        public int tickStart;
        public int tickEnd;
        /// <summary>
        /// Categorizer index. It becomes a string key through Categorizer.KeyOf whenever it is
        /// saved or folded into the lifetime totals.
        /// </summary>
        public int categoryIdx;
        /// <summary>
        /// Holds -1 when the pawn had no job def. It is saved as the def name and looked up again
        /// by name on load.
        /// </summary>
        public int jobDefIdx;
        /// <summary>
        /// Holds -1 when neither targetA nor targetB holds a thing. targetA is used when both do.
        /// </summary>
        public int targetThingId;
        /// <summary>
        /// Level of the first relevant skill of the job's work type at the run's first sample, or
        /// -1. Later samples in the same run do not update it.
        /// </summary>
        public int skillLevel;

        public int Duration => tickEnd - tickStart;
    }

    public class PawnHistory : IExposable
    {
        public Pawn pawn;
        /// <summary>
        /// Closed runs in the order they were closed, oldest first. The front-only folding in
        /// CloseCurrent and the early break in AggregateWindow rely on this order.
        /// </summary>
        private List<WorkRun> _runs = new List<WorkRun>(256);
        /// <summary>
        /// The open run. It is meaningful only while _hasCurrent is true, and it is not in _runs
        /// until it is closed.
        /// </summary>
        private WorkRun _current;
        private bool _hasCurrent;
        /// <summary>
        /// Ticks of runs already removed from _runs, keyed by category key string rather than by
        /// index.
        /// </summary>
        private Dictionary<string, long> _lifetimeTicks = new Dictionary<string, long>();

        public IReadOnlyList<WorkRun> Runs => _runs;
        public IReadOnlyDictionary<string, long> LifetimeTicks => _lifetimeTicks;
        public bool HasOpenRun => _hasCurrent;
        public WorkRun? OpenRun => _hasCurrent ? _current : null;

        // Saveload scratch
        private List<string> _scribeKeys;
        private List<string> _scribeJobNames;
        private List<int> _scribeTickStart;
        private List<int> _scribeTickEnd;
        private List<int> _scribeTargets;
        private List<int> _scribeSkills;
        private List<string> _scribeLifetimeKeys;
        private List<long> _scribeLifetimeTicks;

        public PawnHistory() { }
        public PawnHistory(Pawn p) { pawn = p; }

        /// <summary>
        /// A matching sample moves the open run's end to tick + 1, so the gap between samples
        /// counts toward the run. For example, matching samples at ticks 0 and 60 give a run from 0
        /// to 61.
        /// </summary>
        public void Sample(int tick)
        {
            // Dead or destroyed pawns add no sample and leave any open run unchanged.
            if (pawn == null || pawn.Destroyed || pawn.Dead) return;

            int cat = Categorizer.CategorizeNow(pawn);
            int jobIdx = pawn.CurJobDef?.index ?? -1;
            int targetId = -1;
            int skillLevel = -1;
            Job job = pawn.CurJob;
            if (job != null)
            {
                if (job.targetA.HasThing) targetId = job.targetA.Thing.thingIDNumber;
                else if (job.targetB.HasThing) targetId = job.targetB.Thing.thingIDNumber;

                WorkGiverDef wgd = job.workGiverDef;
                // A skill level is taken only for jobs from a work giver whose work type lists
                // relevant skills, and only from the first of those skills.
                if (wgd?.workType?.relevantSkills != null && wgd.workType.relevantSkills.Count > 0 && pawn.skills != null)
                {
                    SkillDef skill = wgd.workType.relevantSkills[0];
                    SkillRecord sr = pawn.skills.GetSkill(skill);
                    if (sr != null) skillLevel = sr.Level;
                }
            }

            // A run continues only when category, job def and target all match. A change in skill
            // level alone does not start a new run.
            if (_hasCurrent && _current.categoryIdx == cat && _current.jobDefIdx == jobIdx && _current.targetThingId == targetId)
            {
                _current.tickEnd = tick + 1;
                return;
            }

            // A different activity closes the open run first, which may trim or fold old runs
            // before the new run starts.
            if (_hasCurrent) CloseCurrent();
            _current = new WorkRun
            {
                tickStart = tick,
                tickEnd = tick + 1,
                categoryIdx = cat,
                jobDefIdx = jobIdx,
                targetThingId = targetId,
                skillLevel = skillLevel,
            };
            _hasCurrent = true;
        }

        /// <summary>
        /// Closes the open run at tick, raising its end to tick if it ended earlier but never
        /// shortening it. The next Sample then starts a fresh run even for the same activity.
        /// </summary>
        public void FlushNow(int tick)
        {
            if (!_hasCurrent) return;
            if (_current.tickEnd < tick) _current.tickEnd = tick;
            CloseCurrent();
        }

        private void CloseCurrent()
        {
            _runs.Add(_current);
            _hasCurrent = false;

            int maxRuns = WorkHistoryMod.Instance.Settings.maxRunsPerPawn;
            if (_runs.Count > maxRuns)
            {
                // Over the cap, a quarter of the cap is folded into lifetime and removed from the
                // front. For example, cap 2000 reached with 2001 runs folds the oldest 500 and
                // leaves 1501. A cap below 4 gives a quarter of zero, so nothing is removed.
                int overflow = maxRuns / 4;
                AccumulateLifetimeForRange(0, overflow);
                _runs.RemoveRange(0, overflow);
            }

            float highResDays = WorkHistoryMod.Instance.Settings.highResDays;
            // The cutoff is now minus highResDays worth of ticks. For example, highResDays 15 at
            // 60000 ticks per day puts it 900000 ticks before now.
            int lifeCutoff = Find.TickManager.TicksGame - Mathf.RoundToInt(highResDays * GenDate.TicksPerDay);
            int folded = 0;
            // The scan runs from the oldest run and stops at the first run still inside the
            // cutoff, so only a leading block is folded.
            for (int i = 0; i < _runs.Count; i++)
            {
                if (_runs[i].tickEnd < lifeCutoff) folded = i + 1;
                else break;
            }
            if (folded > 0)
            {
                AccumulateLifetimeForRange(0, folded);
                _runs.RemoveRange(0, folded);
            }
        }

        /// <summary>
        /// Adds the durations of _runs from start up to, but not including, endExclusive to the
        /// lifetime totals by category key. Runs with zero or negative duration are skipped.
        /// </summary>
        private void AccumulateLifetimeForRange(int start, int endExclusive)
        {
            for (int i = start; i < endExclusive; i++)
            {
                WorkRun r = _runs[i];
                int dur = r.tickEnd - r.tickStart;
                if (dur <= 0) continue;
                string key = Categorizer.KeyOf(r.categoryIdx);
                _lifetimeTicks.TryGetValue(key, out long have);
                _lifetimeTicks[key] = have + dur;
            }
        }

        /// <summary>
        /// Adds each run's overlap with [windowStart, windowEnd) to totals by category index,
        /// including the open run stretched to nowTick. totals is not cleared here, so several
        /// pawns can be summed into it. For example, a run from 100 to 400 in a window from 300 to
        /// 1000 adds 100 ticks.
        /// </summary>
        public void AggregateWindow(int windowStart, int windowEnd, int nowTick, Dictionary<int, long> totals)
        {
            foreach (WorkRun r in Snapshot(nowTick))
            {
                if (r.tickEnd <= windowStart) continue;
                // Breaking here assumes that runs come in start-tick order, with the open run
                // last.
                if (r.tickStart >= windowEnd) break;

                int s = r.tickStart < windowStart ? windowStart : r.tickStart;
                int e = r.tickEnd > windowEnd ? windowEnd : r.tickEnd;
                int dur = e - s;
                if (dur <= 0) continue;

                totals.TryGetValue(r.categoryIdx, out long have);
                totals[r.categoryIdx] = have + dur;
            }
        }

        /// <summary>
        /// Lifetime is the folded totals plus every run still held. int.MinValue / 2 lies before
        /// any run's start, so the window takes in all of them.
        /// </summary>
        public void AggregateLifetime(int nowTick, Dictionary<int, long> totals)
        {
            foreach (KeyValuePair<string, long> kv in _lifetimeTicks)
            {
                // Each lifetime key is mapped back to an index, and an index is created for a key
                // not yet known.
                int idx = Categorizer.GetOrCreateIdx(kv.Key);
                totals.TryGetValue(idx, out long have);
                totals[idx] = have + kv.Value;
            }
            AggregateWindow(int.MinValue / 2, nowTick, nowTick, totals);
        }

        public void ExposeData()
        {
            Scribe_References.Look(ref pawn, "pawn");

            // Only closed runs and lifetime totals are written, each field as its own parallel
            // list. The open run is not written, so its ticks are absent after a load.
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                _scribeKeys = new List<string>(_runs.Count);
                _scribeJobNames = new List<string>(_runs.Count);
                _scribeTickStart = new List<int>(_runs.Count);
                _scribeTickEnd = new List<int>(_runs.Count);
                _scribeTargets = new List<int>(_runs.Count);
                _scribeSkills = new List<int>(_runs.Count);

                for (int i = 0; i < _runs.Count; i++)
                {
                    WorkRun r = _runs[i];
                    _scribeKeys.Add(Categorizer.KeyOf(r.categoryIdx));
                    string jobName = "";
                    // A job index of -1, or one outside the def list, is saved as an empty name.
                    if (r.jobDefIdx >= 0 && r.jobDefIdx < DefDatabase<JobDef>.DefCount)
                    {
                        JobDef jd = DefDatabase<JobDef>.AllDefsListForReading[r.jobDefIdx];
                        if (jd != null) jobName = jd.defName;
                    }
                    _scribeJobNames.Add(jobName);
                    _scribeTickStart.Add(r.tickStart);
                    _scribeTickEnd.Add(r.tickEnd);
                    _scribeTargets.Add(r.targetThingId);
                    _scribeSkills.Add(r.skillLevel);
                }
            }

            if (Scribe.mode == LoadSaveMode.Saving)
            {
                _scribeLifetimeKeys = new List<string>(_lifetimeTicks.Count);
                _scribeLifetimeTicks = new List<long>(_lifetimeTicks.Count);
                foreach (KeyValuePair<string, long> kv in _lifetimeTicks)
                {
                    _scribeLifetimeKeys.Add(kv.Key);
                    _scribeLifetimeTicks.Add(kv.Value);
                }
            }

            // These calls run in every scribe mode, writing the lists when saving and filling them
            // when loading.
            Scribe_Collections.Look(ref _scribeKeys, "runKeys", LookMode.Value);
            Scribe_Collections.Look(ref _scribeJobNames, "runJobs", LookMode.Value);
            Scribe_Collections.Look(ref _scribeTickStart, "runStart", LookMode.Value);
            Scribe_Collections.Look(ref _scribeTickEnd, "runEnd", LookMode.Value);
            Scribe_Collections.Look(ref _scribeTargets, "runTargets", LookMode.Value);
            Scribe_Collections.Look(ref _scribeSkills, "runSkills", LookMode.Value);
            Scribe_Collections.Look(ref _scribeLifetimeKeys, "lifetimeKeys", LookMode.Value);
            Scribe_Collections.Look(ref _scribeLifetimeTicks, "lifetimeTicks", LookMode.Value);

            // Runs are rebuilt by position from the parallel lists, so index i must exist in every
            // list. A missing runKeys list yields no runs.
            if (Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                _runs.Clear();
                int n = _scribeKeys?.Count ?? 0;
                for (int i = 0; i < n; i++)
                {
                    WorkRun r = new WorkRun
                    {
                        tickStart = _scribeTickStart[i],
                        tickEnd = _scribeTickEnd[i],
                        categoryIdx = Categorizer.GetOrCreateIdx(_scribeKeys[i]),
                        targetThingId = _scribeTargets[i],
                        skillLevel = _scribeSkills[i],
                    };
                    // A job name that is empty or no longer resolves becomes -1.
                    JobDef jd = string.IsNullOrEmpty(_scribeJobNames[i]) ? null : DefDatabase<JobDef>.GetNamedSilentFail(_scribeJobNames[i]);
                    r.jobDefIdx = jd?.index ?? -1;
                    _runs.Add(r);
                }
                _scribeKeys = null; _scribeJobNames = null;
                _scribeTickStart = null; _scribeTickEnd = null;
                _scribeTargets = null; _scribeSkills = null;

                _lifetimeTicks.Clear();
                int nl = _scribeLifetimeKeys?.Count ?? 0;
                for (int i = 0; i < nl; i++)
                {
                    _lifetimeTicks[_scribeLifetimeKeys[i]] = _scribeLifetimeTicks[i];
                }
                _scribeLifetimeKeys = null; _scribeLifetimeTicks = null;
            }
        }

        /// <summary>
        /// Yields the closed runs, then a copy of the open run with its end raised to nowTick,
        /// leaving the stored open run unchanged. Enumeration is lazy, so _runs must not change
        /// while the sequence is read.
        /// </summary>
        public IEnumerable<WorkRun> Snapshot(int nowTick)
        {
            for (int i = 0; i < _runs.Count; i++) yield return _runs[i];
            if (_hasCurrent)
            {
                WorkRun r = _current;
                if (r.tickEnd < nowTick) r.tickEnd = nowTick;
                yield return r;
            }
        }

        /// <summary>
        /// Drops the closed runs, the open run and the lifetime totals, while the pawn reference
        /// stays.
        /// </summary>
        public void Clear()
        {
            _runs.Clear();
            _hasCurrent = false;
            _lifetimeTicks.Clear();
        }
    }
}
