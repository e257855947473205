/*
 * Stand-in for the game's immediate-mode UI (not the game's code). Nothing is rendered: every
 * widget writes what it draws to DrawLog (kind, rect, text, GUI.color), a sound its name. A
 * click set with DrawLog.ClickAt before a pass is taken by the first widget under it (a button
 * returns true, a slider takes the value at the click's place along it, a checkbox flips).
 * Text.CalcHeight is a plain line-count estimate. The inspect window runs its pass in the game's
 * order: size, top, then its contents through InspectPaneFiller.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;

namespace Verse
{
    /// <summary>
    /// One thing drawn: its kind, rect, text and the GUI colour it was drawn with.
    /// </summary>
    public struct Drawn
    {
        public string Kind;
        public Rect Rect;
        public string Text;
        public Color Color;

        public override string ToString() => $"{Kind} {Rect} \"{Text}\" {Color}";
    }

    public static class DrawLog
    {
        public static readonly List<Drawn> Entries = new List<Drawn>();
        private static Vector2? click;
        private static Vector2 mouse = new Vector2(-1f, -1f);
        internal static Vector2 lastClick;

        /// <summary>
        /// Puts the mouse at p and clicks there during the next pass.
        /// </summary>
        public static void ClickAt(Vector2 p) { click = p; mouse = p; }

        public static void Add(string kind, Rect rect, string text) =>
            Entries.Add(new Drawn { Kind = kind, Rect = rect, Text = text, Color = GUI.color });

        internal static bool IsOver(Rect rect) => rect.Contains(mouse);

        internal static bool TakeClick(Rect rect)
        {
            if (click == null || !rect.Contains(click.Value)) return false;
            lastClick = click.Value;
            click = null;
            return true;
        }
    }

    public enum GameFont { Tiny, Small, Medium }

    public static class Text
    {
        public static GameFont Font = GameFont.Small;
        public static TextAnchor Anchor = TextAnchor.UpperLeft;
        public static bool WordWrap = true;

        /// <summary>
        /// Lines times line height, a line holding width / character width characters.
        /// </summary>
        public static float CalcHeight(string text, float width)
        {
            float charW = Font == GameFont.Tiny ? 6f : Font == GameFont.Small ? 7f : 9f;
            float lineH = Font == GameFont.Tiny ? 18f : Font == GameFont.Small ? 22f : 29f;
            int lines = 0;
            foreach (string line in (text ?? "").Split('\n'))
                lines += Math.Max(1, (int)Math.Ceiling(line.Length * charW / Math.Max(width, 1f)));
            return lines * lineH;
        }
    }

    public static class Mouse
    {
        public static bool IsOver(Rect rect) => DrawLog.IsOver(rect);
    }

    public static class Widgets
    {
        public static void Label(Rect rect, string label) => DrawLog.Add("Label", rect, label);

        public static void DrawBoxSolid(Rect rect, Color color)
        {
            Color prev = GUI.color;
            GUI.color = color;
            DrawLog.Add("BoxSolid", rect, "");
            GUI.color = prev;
        }

        public static void DrawBox(Rect rect, int thickness = 1) => DrawLog.Add("Box", rect, thickness + "px");

        public static bool ButtonInvisible(Rect butRect) => DrawLog.TakeClick(butRect);
    }

    public class Listing_Standard
    {
        private Rect rect;
        private float curY;

        public void Begin(Rect rect) { this.rect = rect; curY = rect.y; }

        public void End() { }

        public void Label(string label) => Widgets.Label(Next(Text.CalcHeight(label, rect.width)), label);

        public float Slider(float val, float min, float max)
        {
            Rect r = Next(22f);
            if (DrawLog.TakeClick(r)) val = min + (DrawLog.lastClick.x - r.x) / r.width * (max - min);
            DrawLog.Add("Slider", r, $"{val:0.##} of {min:0.##}..{max:0.##}");
            return val;
        }

        public void GapLine()
        {
            DrawLog.Add("GapLine", new Rect(rect.x, curY + 6f, rect.width, 1f), "");
            curY += 12f;
        }

        public void CheckboxLabeled(string label, ref bool checkOn)
        {
            Rect r = Next(24f);
            if (DrawLog.TakeClick(r)) checkOn = !checkOn;
            DrawLog.Add("Checkbox", r, label + ": " + (checkOn ? "on" : "off"));
        }

        private Rect Next(float height)
        {
            var r = new Rect(rect.x, curY, rect.width, height);
            curY += height + 2f;
            return r;
        }
    }

    public static class GenUI
    {
        public static Rect ContractedBy(this Rect rect, float margin) =>
            new Rect(rect.x + margin, rect.y + margin, rect.width - margin * 2f, rect.height - margin * 2f);
    }

    public static class GenText
    {
        public static string CapitalizeFirst(this string str) =>
            string.IsNullOrEmpty(str) ? str : char.ToUpperInvariant(str[0]) + str.Substring(1);

        public static string TrimEndNewlines(this string s) => s.TrimEnd('\r', '\n');

        public static bool NullOrEmpty(this string str) => string.IsNullOrEmpty(str);
    }
}

namespace Verse.Sound
{
    public static class SoundStarter
    {
        public static void PlayOneShotOnCamera(this SoundDef soundDef) => DrawLog.Add("Sound", default, soundDef.defName);
    }
}

namespace RimWorld
{
    public static class SoundDefOf
    {
        public static SoundDef Tick_Tiny = new SoundDef { defName = "Tick_Tiny" };
    }

    public static class InspectPaneUtility
    {
        public static float PaneWidthFor(MainTabWindow_Inspect pane) => 432f;
    }

    public static class InspectPaneFiller
    {
        /// <summary>
        /// Draws the selection's label row (unless its def shows only the inspect string) and its
        /// inspect string below it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DoPaneContentsFor(ISelectable sel, Rect rect)
        {
            DrawLog.Add("PaneContents", rect, "");
            var thing = sel as Thing;
            float y = rect.y;
            if (thing != null && thing.def?.onlyShowInspectString != true)
            {
                Widgets.Label(new Rect(rect.x, y, rect.width, 21f), thing.label);
                y += 21f;
            }
            Widgets.Label(new Rect(rect.x, y, rect.width, Math.Max(0f, rect.yMax - y)), sel?.GetInspectString());
        }
    }

    public class MainTabWindow_Inspect
    {
        public const float ScreenHeight = 1080f;

        public Vector2 RequestedTabSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new Vector2(InspectPaneUtility.PaneWidthFor(this), 165f); }
        }

        /// <summary>
        /// Top of the pane on screen, for the vanilla height over the 35px bottom bar.
        /// </summary>
        public float PaneTopY
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ScreenHeight - 165f - 35f; }
        }

        public bool ShouldShowPaneContents => Find.Selector.NumSelected > 0;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DoWindowContents(Rect inRect)
        {
            if (ShouldShowPaneContents)
                InspectPaneFiller.DoPaneContentsFor(Find.Selector.FirstSelectedObject as ISelectable, inRect.ContractedBy(12f));
        }

        /// <summary>
        /// Host side: one pass of the window, as the game runs it each frame. Contents are drawn
        /// in window coordinates (0, 0 at the pane's top left).
        /// </summary>
        public void WindowOnGUI()
        {
            Vector2 size = RequestedTabSize;
            DrawLog.Add("Window", new Rect(0f, PaneTopY, size.x, size.y), "Inspect");
            DoWindowContents(new Rect(0f, 0f, size.x, size.y));
        }
    }
}
