/*
 * Keeps one history per pawn and drives sampling from the game tick. Every sampleCadenceTicks
 * ticks (at least 1), each spawned humanlike free colonist or prisoner on any map gets a history
 * if it has none and is sampled. Notify_JobStarted closes a tracked pawn's open run right away.
 * Aggregate clears the caller's totals, sums the chosen range across the given pawns, and returns
 * the grand total. The pawn-to-history map is saved as two parallel lists that skip destroyed
 * pawns, and the selected range is saved with it.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace WorkHistory.Data
{
    public enum OverlayRange { Day, Week, Month, Quadrum, Lifetime }

    public class WorkHistoryGameComponent : GameComponent
    {
        /// <summary>
        /// Set both in the constructor and in FinalizeInit.
        /// </summary>
        public static WorkHistoryGameComponent Instance;

        private Dictionary<Pawn, PawnHistory> _histories = new Dictionary<Pawn, PawnHistory>();

        public OverlayRange CurrentRange = OverlayRange.Week;
        public bool OverlayExpanded = false;

        // Saveload scratch
        private List<Pawn> _scribePawns;
        private List<PawnHistory> _scribeHistories;

        public WorkHistoryGameComponent(Game g) { Instance = this; }

        /// <summary>
        /// Window length in ticks per range. Lifetime returns int.MaxValue, but Aggregate takes a
        /// separate branch for Lifetime and never uses it as a window.
        /// </summary>
        public static int TicksForRange(OverlayRange r)
        {
            switch (r)
            {
                case OverlayRange.Day: return GenDate.TicksPerDay;
                case OverlayRange.Week: return 420000;
                case OverlayRange.Month: return 1800000;
                case OverlayRange.Quadrum: return 900000;
                case OverlayRange.Lifetime: return int.MaxValue;
                default: return GenDate.TicksPerDay;
            }
        }

        public static string LabelForRange(OverlayRange r)
        {
            switch (r)
            {
                case OverlayRange.Day: return "Day";
                case OverlayRange.Week: return "Week";
                case OverlayRange.Month: return "Month";
                case OverlayRange.Quadrum: return "Quadrum";
                case OverlayRange.Lifetime: return "Lifetime";
                default: return r.ToString();
            }
        }

        /// <summary>
        /// Skips null pawns and pawns with no history. It returns the sum of every value left in
        /// totals.
        /// </summary>
        public long Aggregate(IEnumerable<Pawn> pawns, OverlayRange range, Dictionary<int, long> totals)
        {
            totals.Clear();
            int now = Find.TickManager.TicksGame;

            if (range == OverlayRange.Lifetime)
            {
                foreach (Pawn p in pawns)
                {
                    if (p == null) continue;
                    if (!_histories.TryGetValue(p, out PawnHistory h)) continue;
                    h.AggregateLifetime(now, totals);
                }
            }
            else
            {
                int len = TicksForRange(range);
                // The window ends at now. For example, Day at tick 100000 covers 40000 up to
                // 100000.
                int winStart = now - len;
                foreach (Pawn p in pawns)
                {
                    if (p == null) continue;
                    if (!_histories.TryGetValue(p, out PawnHistory h)) continue;
                    h.AggregateWindow(winStart, now, now, totals);
                }
            }

            long total = 0;
            foreach (long v in totals.Values) total += v;
            return total;
        }

        public IReadOnlyDictionary<Pawn, PawnHistory> Histories => _histories;

        /// <summary>
        /// A pawn enters the map only through this method, so pawns that were never sampled have no
        /// history.
        /// </summary>
        public PawnHistory GetOrCreate(Pawn pawn)
        {
            if (!_histories.TryGetValue(pawn, out PawnHistory h))
            {
                h = new PawnHistory(pawn);
                _histories[pawn] = h;
            }
            return h;
        }

        public override void FinalizeInit()
        {
            base.FinalizeInit();
            Instance = this;
            Categorizer.EnsureBuilt();
        }

        public override void GameComponentTick()
        {
            int now = Find.TickManager.TicksGame;
            int cadence = WorkHistoryMod.Instance.Settings.sampleCadenceTicks;
            if (cadence < 1) cadence = 1;
            // With a cadence of 60, sampling happens on ticks 0, 60, 120 and so on.
            if (now % cadence != 0) return;

            foreach (Pawn p in PawnsFinder.AllMaps_FreeColonistsAndPrisonersSpawned)
            {
                // A missing RaceProps counts as not humanlike.
                if (p.RaceProps?.Humanlike != true) continue;
                GetOrCreate(p).Sample(now);
            }
        }

        /// <summary>
        /// Untracked pawns are ignored and get no history. For a tracked pawn, the next sample
        /// starts a new run even when category, job and target match.
        /// </summary>
        public void Notify_JobStarted(Pawn pawn)
        {
            if (pawn == null) return;
            if (!_histories.TryGetValue(pawn, out PawnHistory h)) return;
            int now = Find.TickManager.TicksGame;
            h.FlushNow(now);
        }

        /// <summary>
        /// Empties every history but keeps the entries in the map.
        /// </summary>
        public void ClearAll()
        {
            foreach (var h in _histories.Values) h.Clear();
        }

        public void ClearForPawn(Pawn pawn)
        {
            if (_histories.TryGetValue(pawn, out PawnHistory h)) h.Clear();
        }

        public override void ExposeData()
        {
            base.ExposeData();
            // CurrentRange falls back to Week when the save has no value for it.
            Scribe_Values.Look(ref CurrentRange, "currentRange", OverlayRange.Week);

            if (Scribe.mode == LoadSaveMode.Saving)
            {
                _scribePawns = new List<Pawn>(_histories.Count);
                _scribeHistories = new List<PawnHistory>(_histories.Count);
                foreach (KeyValuePair<Pawn, PawnHistory> kv in _histories)
                {
                    // Null or destroyed pawns are left out of the save.
                    if (kv.Key == null || kv.Key.Destroyed) continue;
                    _scribePawns.Add(kv.Key);
                    _scribeHistories.Add(kv.Value);
                }
            }

            Scribe_Collections.Look(ref _scribePawns, "histPawns", LookMode.Reference);
            // Pawns are saved by reference and histories deeply, and the two lists are matched by
            // position on load.
            Scribe_Collections.Look(ref _scribeHistories, "histData", LookMode.Deep);

            if (Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                _histories.Clear();
                int n = _scribePawns?.Count ?? 0;
                for (int i = 0; i < n; i++)
                {
                    Pawn p = _scribePawns[i];
                    PawnHistory h = _scribeHistories[i];
                    // Entries that lack a pawn or a history are dropped, and each kept history
                    // gets its pawn set again from the list.
                    if (p == null || h == null) continue;
                    h.pawn = p;
                    _histories[p] = h;
                }
                _scribePawns = null;
                _scribeHistories = null;
            }
        }
    }
}
