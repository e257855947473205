/*
 * Draws the time breakdown strip at the bottom of the inspect pane and works out how tall that
 * strip and the pane's own content need to be. The selected pawns are filtered to tracked
 * humanlike pawns in a shared list, and the game component totals their time per category index
 * for the current range into a shared dictionary. ComputeStripHeight and Draw each repeat that
 * filtering and totalling, and they must use the same row and toggle rules, or the drawn rows
 * would not fit the space reserved for them. Clicks on the range buttons or the "+N more" row
 * write straight back to the game component's range and expanded flags.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;
using WorkHistory.Data;

namespace WorkHistory.UI
{
    public static class InspectPaneOverlay
    {
        // Visual constants.
        public const float HeaderH       = 22f;  // range-button row at the top
        public const float HeaderGap     = 4f;   // gap between buttons and bars
        public const float RowH          = 18f;  // one per visible category bar
        public const float InnerPad      = 6f;
        public const float OverlayPad    = 4f;
        public const float MoreToggleH   = 16f;  // "+N more" / "show less" row when expanded

        /// <summary>
        /// Category index to total ticks, refilled by Aggregate on every call; shared by the height
        /// pass and the draw pass, so neither may rely on what the other left in it.
        /// </summary>
        private static readonly Dictionary<int, long> _totals = new Dictionary<int, long>();
        /// <summary>
        /// Reused list that DrawBars sorts, so no new list is allocated each frame.
        /// </summary>
        private static readonly List<KeyValuePair<int, long>> _ordered = new List<KeyValuePair<int, long>>();
        /// <summary>
        /// Default target of ShouldShowFor; whatever call ran last decides its contents.
        /// </summary>
        private static readonly List<Pawn> _selectedPawns = new List<Pawn>();

        private static readonly Color RangeBtnBorder    = new Color(1f, 1f, 1f, 0.10f);
        private static readonly Color RangeBtnActiveFill = new Color(0.32f, 0.50f, 0.36f, 0.55f);
        private static readonly Color RangeBtnHoverFill  = new Color(1f, 1f, 1f, 0.06f);

        // === Sizing hooks ===

        // Returns the vertical space the strip needs to occupy at the bottom
        // of the inspect pane (in addition to whatever the pane's content
        // would otherwise measure). 0 when the overlay shouldn't be shown.
        public static float ComputeStripHeight()
        {
            // Header 22 + gap 4 + two inner pads of 6 gives a 38px base. Empty data adds one 18px
            // row, so the strip is 56. For 12 categories with a cap of 8, collapsed: 38 + 8·18 +
            // 16 = 198. Expanded: 38 + 12·18 + 16 = 270.
            var gc = WorkHistoryGameComponent.Instance;
            if (gc == null) return 0f;
            if (!ShouldShowFor()) return 0f;

            long grand = gc.Aggregate(_selectedPawns, gc.CurrentRange, _totals);
            float h = HeaderH + HeaderGap + InnerPad * 2f;
            if (grand <= 0) { h += RowH; return h; } // empty-state row

            int cap = WorkHistoryMod.Instance.Settings.visibleCategoryRows;
            int shown = gc.OverlayExpanded ? _totals.Count : Mathf.Min(_totals.Count, cap);
            h += shown * RowH;
            // These two toggle conditions mirror hiddenAny and collapsible in DrawBars; if they
            // differ, the toggle row is drawn outside the reserved space.
            if (_totals.Count > shown) h += MoreToggleH;            // toggle to expand
            else if (gc.OverlayExpanded && _totals.Count > cap) h += MoreToggleH; // toggle to collapse
            return h;
        }

        // Estimates the height of the pane's own content (label row plus the
        // inspect string) for the first selected object; never less than 50.
        public static float ComputeVanillaContentHeight(MainTabWindow_Inspect pane)
        {
            var selector = Find.Selector;
            // 50 is the floor in every early exit and in the final result, so the pane never
            // measures shorter than that.
            if (selector == null || selector.NumSelected == 0) return 50f;
            if (!pane.ShouldShowPaneContents) return 50f;

            var selectable = selector.FirstSelectedObject as ISelectable;
            if (selectable == null) return 50f;

            float labelH = 0f;
            var thing = selectable as Thing;
            // Things drawn with only an inspect string have no label row, and non-Thing
            // selectables also get none.
            if (thing != null && !thing.def.onlyShowInspectString) labelH = 21f;

            string inspect = "";
            // An inspect string that throws is measured as empty instead of breaking the pane
            // layout.
            try { inspect = selectable.GetInspectString() ?? ""; }
            catch { }

            if (thing != null)
            {
                try
                {
                    string lowPriority = thing.GetInspectStringLowPriority();
                    if (!lowPriority.NullOrEmpty())
                    {
                        // Trailing newlines are trimmed before the join so the two parts are
                        // separated by exactly one line break.
                        if (!string.IsNullOrEmpty(inspect)) inspect = inspect.TrimEndNewlines() + "\n";
                        inspect += lowPriority;
                    }
                }
                catch { }
            }

            float textH = 0f;
            if (!string.IsNullOrEmpty(inspect))
            {
                // CalcHeight measures with the current global font, so Small is set for the
                // measurement and the caller's font is put back afterwards.
                GameFont oldFont = Text.Font;
                Text.Font = GameFont.Small;
                float textW = InspectPaneUtility.PaneWidthFor(pane) - 24f - 16f;
                textH = Text.CalcHeight(inspect, textW);
                textH += 6f;
                Text.Font = oldFont;
            }
            // For example, a label row of 21 plus 40px of text (+6 = 46) gives 26 + 21 + 46 = 93.
            // With no label and 18px of text, 26 + 24 = 50, which the floor keeps.
            return Mathf.Max(50f, 26f + labelH + textH);
        }

        // === Draw call ===

        public static void Draw(Rect rect)
        {
            Categorizer.EnsureBuilt();
            var gc = WorkHistoryGameComponent.Instance;
            if (gc == null) return;
            // Refills _selectedPawns so the Aggregate below totals the current selection.
            if (!ShouldShowFor()) return;

            Rect inner = rect.ContractedBy(InnerPad);

            // Range buttons right-aligned in the header row, at most 320px wide.
            float headerX = Mathf.Max(inner.x, inner.xMax - 320f);
            Rect headerRow = new Rect(headerX, inner.y, inner.xMax - headerX, HeaderH);
            DrawRangeButtons(headerRow, gc);

            // Breakdown bars
            long grand = gc.Aggregate(_selectedPawns, gc.CurrentRange, _totals);
            float barsTop = inner.y + HeaderH + HeaderGap;
            // The bars area runs from under the header to the bottom of the inner rect, so its
            // height is whatever ComputeStripHeight reserved minus the header.
            Rect barsRect = new Rect(inner.x, barsTop, inner.width, inner.yMax - barsTop);

            if (grand <= 0)
            {
                // Anchor and colour are global GUI state, so they are reset right after the label
                // or every later widget would inherit them.
                Text.Anchor = TextAnchor.MiddleCenter;
                GUI.color = new Color(1f, 1f, 1f, 0.65f);
                Widgets.Label(barsRect, "No data in this range yet.");
                GUI.color = Color.white;
                Text.Anchor = TextAnchor.UpperLeft;
            }
            else
            {
                DrawBars(barsRect, grand);
            }
        }

        private static void DrawRangeButtons(Rect r, WorkHistoryGameComponent gc)
        {
            var ranges = new OverlayRange[] {
                OverlayRange.Day, OverlayRange.Week, OverlayRange.Month,
                OverlayRange.Quadrum, OverlayRange.Lifetime
            };
            // The header is split evenly among the five ranges; at the full 320px each slot is
            // 64px, and the button inside it is 62px with 1px clear on each side.
            float btnW = r.width / ranges.Length;
            for (int i = 0; i < ranges.Length; i++)
            {
                Rect btn = new Rect(r.x + i * btnW + 1f, r.y, btnW - 2f, r.height);
                bool active = gc.CurrentRange == ranges[i];

                if (active) Widgets.DrawBoxSolid(btn, RangeBtnActiveFill);
                // The hover fill is drawn over the active fill, so hovering the active button
                // makes it brighter.
                if (Mouse.IsOver(btn)) Widgets.DrawBoxSolid(btn, RangeBtnHoverFill);

                Color prev = GUI.color; GUI.color = RangeBtnBorder;
                Widgets.DrawBox(btn, 1);
                GUI.color = prev;

                Text.Font = GameFont.Tiny;
                Text.Anchor = TextAnchor.MiddleCenter;
                // Wrapping is disabled so a long range label is clipped on one line instead of
                // spilling into a second line in the 22px row.
                bool oldWW = Text.WordWrap; Text.WordWrap = false;
                Widgets.Label(btn.ContractedBy(3f), WorkHistoryGameComponent.LabelForRange(ranges[i]));
                Text.WordWrap = oldWW;
                Text.Anchor = TextAnchor.UpperLeft;
                Text.Font = GameFont.Small;

                if (Widgets.ButtonInvisible(btn))
                {
                    // The change takes effect at once for the bars, because Draw aggregates after
                    // drawing these buttons; the strip height comes from ComputeStripHeight, which
                    // runs separately.
                    gc.CurrentRange = ranges[i];
                    SoundDefOf.Tick_Tiny.PlayOneShotOnCamera();
                }
            }
        }

        private static void DrawBars(Rect rect, long grand)
        {
            // Sort categories by total descending.
            _ordered.Clear();
            foreach (var kv in _totals) _ordered.Add(kv);
            // Largest total first, so the cap hides the smallest categories; List.Sort is not
            // stable, so equal totals can swap order.
            _ordered.Sort((a, b) => b.Value.CompareTo(a.Value));

            const float LabelW = 110f;
            float barX = rect.x + LabelW + 6f;
            // Columns are label 110, gap 6, bar, percent 44, gap 4 and duration 64. A 400px rect
            // therefore leaves 400 − 110 − 6 − 44 − 4 − 64 = 172px for the bar.
            float barMaxW = rect.width - LabelW - 6f - 44f /* pct */ - 4f - 64f /* tick */;

            var gc  = WorkHistoryGameComponent.Instance;
            int cap = WorkHistoryMod.Instance.Settings.visibleCategoryRows;
            int shown = gc.OverlayExpanded ? _ordered.Count : Mathf.Min(_ordered.Count, cap);

            // Bars
            Text.Font = GameFont.Tiny;
            for (int i = 0; i < shown; i++)
            {
                var kv    = _ordered[i];
                // The share is of the grand total for all selected pawns, so the shown rows add to
                // 100% only when nothing is hidden.
                float pct = (float)kv.Value / grand;
                float y   = rect.y + i * RowH;
                Rect rowR = new Rect(rect.x, y, rect.width, RowH);
                if (Mouse.IsOver(rowR)) Widgets.DrawBoxSolid(rowR, new Color(1f, 1f, 1f, 0.05f));

                Rect swatch = new Rect(rect.x, y + 4f, 10f, 10f);
                Widgets.DrawBoxSolid(swatch, Categorizer.ColorOf(kv.Key));

                Text.Anchor = TextAnchor.MiddleLeft;
                Widgets.Label(new Rect(rect.x + 14f, y, LabelW - 14f, RowH), Categorizer.LabelOf(kv.Key));

                Rect barBg = new Rect(barX, y + 3f, barMaxW, RowH - 6f);
                Widgets.DrawBoxSolid(barBg, new Color(0.1f, 0.1f, 0.12f, 0.9f));
                // The fill width scales with the share: 25% of a 172px bar is 43px, drawn over the
                // dark full-width background.
                Rect barFill = new Rect(barX, y + 3f, barMaxW * pct, RowH - 6f);
                Widgets.DrawBoxSolid(barFill, Categorizer.ColorOf(kv.Key));

                Text.Anchor = TextAnchor.MiddleRight;
                Widgets.Label(new Rect(barX + barMaxW + 2f, y, 44f, RowH), (pct * 100f).ToString("0.0") + "%");
                // The duration column is pinned to the right edge, independent of the bar width.
                Widgets.Label(new Rect(rect.xMax - 64f, y, 64f, RowH), FormatDuration(kv.Value));
                Text.Anchor = TextAnchor.UpperLeft;
            }
            Text.Font = GameFont.Small;

            // Expand / collapse toggle
            bool hiddenAny = shown < _ordered.Count;   // categories not currently shown
            // The collapse row appears only when expanded and the category count actually exceeds
            // the cap; with 5 categories and a cap of 8, expanding shows no toggle at all.
            bool collapsible = gc.OverlayExpanded && _ordered.Count > cap;
            if (hiddenAny || collapsible)
            {
                Rect toggleR = new Rect(rect.x, rect.y + shown * RowH, rect.width, MoreToggleH);
                if (Mouse.IsOver(toggleR)) Widgets.DrawBoxSolid(toggleR, new Color(1f, 1f, 1f, 0.07f));
                Text.Font = GameFont.Tiny;
                GUI.color = new Color(1f, 1f, 1f, 0.65f);
                Text.Anchor = TextAnchor.MiddleRight;
                string label = hiddenAny
                    ? $"+{_ordered.Count - shown} more categories — click to expand"
                    : "show less ↑";
                Widgets.Label(toggleR, label);
                Text.Anchor = TextAnchor.UpperLeft;
                GUI.color = Color.white;
                Text.Font = GameFont.Small;

                if (Widgets.ButtonInvisible(toggleR))
                {
                    // OverlayExpanded lives on the game component, so the choice carries over to
                    // whatever pawn is selected next.
                    gc.OverlayExpanded = !gc.OverlayExpanded;
                    SoundDefOf.Tick_Tiny.PlayOneShotOnCamera();
                }
            }
        }

        private static string FormatDuration(long ticks)
        {
            // Compact human-readable: hours for sub-day, days for >= 1 day.
            if (ticks >= GenDate.TicksPerDay)
            {
                // 60000 ticks make one game day: 150000 shows "2.5d", and 720000 shows "12d" with
                // no decimal.
                float days = (float)ticks / GenDate.TicksPerDay;
                return days >= 10f ? $"{days:0}d" : $"{days:0.0}d";
            }
            // 2500 ticks = 1h game time at normal speed; real-time equivalent = 2500/60 = ~42s.
            // For readability show in "Xh" or "Ym".
            float hours = ticks / 2500f;
            // Anything under a full day lands here, so 59999 ticks shows "24.0h" instead of
            // "1.0d".
            if (hours >= 1f) return $"{hours:0.0}h";
            // Less than an hour: show minutes (1m..59m).
            float mins = hours * 60f;
            return $"{mins:0}m";
        }

        // === Filter ===
        //
        // Populates `pawns` (the shared selection list when null) with the
        // tracked pawns currently selected and returns true if there's at
        // least one.
        //
        // Tracked = humanlike and player faction, prisoner or slave of the
        // colony, or has an explicit Histories entry.
        public static bool ShouldShowFor(List<Pawn> pawns = null)
        {
            // Called without an argument, this overwrites the shared list that the next Aggregate
            // call reads.
            if (pawns == null) pawns = _selectedPawns;
            pawns.Clear();
            var sel = Find.Selector?.SelectedObjects;
            // The list has already been cleared, so a missing selector leaves it empty as well as
            // returning false.
            if (sel == null) return false;
            for (int i = 0; i < sel.Count; i++)
            {
                var p = sel[i] as Pawn;
                if (p != null && IsTracked(p)) pawns.Add(p);
            }
            return pawns.Count > 0;
        }

        public static bool IsTracked(Pawn p)
        {
            if (p == null || p.Destroyed) return false;
            // Non-humanlike pawns are excluded before the Histories check, so even an animal with
            // a recorded history is never shown.
            if (p.RaceProps == null || !p.RaceProps.Humanlike) return false;
            if (p.Faction == Faction.OfPlayer) return true;
            if (p.IsPrisonerOfColony) return true;
            if (p.IsSlaveOfColony) return true;
            var gc = WorkHistoryGameComponent.Instance;
            // Humanlike pawns outside the colony still count when the game component already holds
            // a history for them.
            return gc != null && gc.Histories.ContainsKey(p);
        }
    }
}
