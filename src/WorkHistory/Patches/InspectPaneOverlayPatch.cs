/*
 * Resizes and draws into the game's inspect pane, and feeds job starts to the history tracker.
 * When the inspect tab asks for its size, a postfix measures the overlay strip and the pane's own
 * content, grows the requested height and stores three values in shared static state. During the
 * same window pass, a prefix shrinks the vanilla contents rect by the extra height, a postfix
 * raises the pane top by the growth, and a postfix draws the strip into the freed space. Every
 * consumer reads only what the size postfix last stored, so any failure there zeroes all three
 * values and the other patches then leave the pane unchanged. A separate postfix on job start
 * passes the pawn to the game component.
 */
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using WorkHistory.Data;
using WorkHistory.UI;

namespace WorkHistory.Patches
{
    // Per-render state shared by the patch chain below. The RequestedTabSize
    // postfix sets all three before the pane contents land, and the consumers
    // run sequentially within the same window pass.
    public static class InspectPaneOverlayState
    {
        /// <summary>
        /// Height of the strip itself; zero means the draw postfix skips drawing.
        /// </summary>
        public static float ActiveStripHeight;
        /// <summary>
        /// Amount cut from the bottom of the vanilla contents rect; zero leaves the rect untouched.
        /// </summary>
        public static float ActiveExtraHeight;
        // How much the strip lifts the pane off its vanilla height. Cached
        // here so the PaneTopY postfix can apply the same delta.
        public static float ActivePaneGrowth;
    }

    [HarmonyPatch(typeof(MainTabWindow_Inspect), "RequestedTabSize", MethodType.Getter)]
    public static class GrowRequestedTabSize_Patch
    {
        [HarmonyPostfix]
        public static void Postfix(MainTabWindow_Inspect __instance, ref Vector2 __result)
        {
            try
            {
                float stripH = InspectPaneOverlay.ComputeStripHeight();
                if (stripH <= 0f)
                {
                    InspectPaneOverlayState.ActiveStripHeight = 0f;
                    InspectPaneOverlayState.ActiveExtraHeight = 0f;
                    InspectPaneOverlayState.ActivePaneGrowth = 0f;
                    return;
                }
                InspectPaneOverlayState.ActiveStripHeight = stripH;
                // The extra 4px keeps the vanilla text from touching the strip.
                InspectPaneOverlayState.ActiveExtraHeight = stripH + 4f; // header row gap

                // Pane height = measured vanilla content (capped) + strip + margin.
                float vanillaContent = Mathf.Min(InspectPaneOverlay.ComputeVanillaContentHeight(__instance), 151f);
                float paneH = vanillaContent + InspectPaneOverlayState.ActiveExtraHeight + 14f;
                __result.y = paneH;
                // For example, content 93 and strip 198 give an extra of 202 and a pane of 93 +
                // 202 + 14 = 309, so the growth is 144. Content 50 and a 56px strip give a pane of
                // 124 and a growth of −41.
                InspectPaneOverlayState.ActivePaneGrowth = paneH - 165f;
            }
            catch
            {
                // All three are zeroed together so the later patches draw nothing and leave the
                // pane at its vanilla size.
                InspectPaneOverlayState.ActiveStripHeight = 0f;
                InspectPaneOverlayState.ActiveExtraHeight = 0f;
                InspectPaneOverlayState.ActivePaneGrowth = 0f;
            }
        }
    }

    [HarmonyPatch(typeof(InspectPaneFiller), nameof(InspectPaneFiller.DoPaneContentsFor))]
    public static class ShrinkInspectStringRect_Patch
    {
        [HarmonyPrefix]
        public static void Prefix(ref Rect rect)
        {
            float extra = InspectPaneOverlayState.ActiveExtraHeight;
            if (extra > 0f)
            {
                rect.yMax -= extra;
                // With a very short pane, removing the extra height could make the height
                // negative, so it is clamped to zero.
                if (rect.height < 0f) rect.height = 0f;
            }
        }
    }

    [HarmonyPatch(typeof(MainTabWindow_Inspect), "PaneTopY", MethodType.Getter)]
    public static class LiftPaneTopY_Patch
    {
        [HarmonyPostfix]
        public static void Postfix(ref float __result)
        {
            // Lowering the top y by the growth moves the pane up on screen by the same amount its
            // height grew. A negative growth moves it down.
            __result -= InspectPaneOverlayState.ActivePaneGrowth;
        }
    }

    // DrawOverlay_Patch rides inside vanilla's own inspect window pass: patch
    // its DoWindowContents with a Postfix that fires once per rendered frame
    // while the inspect tab is open. inRect is the window's inner content
    // rect; the overlay is positioned at inRect.yMax minus a 12px bottom
    // padding minus the dynamic strip height, inset 12px on each side.
    [HarmonyPatch(typeof(MainTabWindow_Inspect), nameof(MainTabWindow_Inspect.DoWindowContents))]
    public static class DrawOverlay_Patch
    {
        [HarmonyPostfix]
        public static void Postfix(Rect inRect)
        {
            try
            {
                float stripH = InspectPaneOverlayState.ActiveStripHeight;
                if (stripH <= 0f) return;
                const float BottomPad = 12f;
                const float SidePad = 12f;
                // For a 600px-wide content rect with a 198px strip, the strip is 576px wide and
                // its top sits 12 + 198 = 210px above inRect.yMax.
                Rect r = new Rect(
                    inRect.x + SidePad,
                    inRect.yMax - BottomPad - stripH,
                    inRect.width - SidePad * 2f,
                    stripH);
                InspectPaneOverlay.Draw(r);
            }
            catch (System.Exception e)
            {
                // ErrorOnce with a fixed key logs the first exception only, so an error repeated
                // every frame does not flood the log.
                Log.ErrorOnce("[Work History] overlay draw exception: " + e, 5739811);
            }
        }
    }

    [HarmonyPatch(typeof(Pawn_JobTracker), nameof(Pawn_JobTracker.StartJob))]
    public static class Pawn_JobTracker_StartJob_Patch
    {
        [HarmonyPostfix]
        public static void Postfix(Pawn_JobTracker __instance)
        {
            try
            {
                // Traverse reads the tracker's private "pawn" field by reflection.
                var pawn = Traverse.Create(__instance).Field("pawn").GetValue<Pawn>();
                // Any exception is swallowed so a failure in the history code cannot interrupt the
                // game's job start. With no game component, the call is skipped.
                WorkHistoryGameComponent.Instance?.Notify_JobStarted(pawn);
            }
            catch { }
        }
    }
}
