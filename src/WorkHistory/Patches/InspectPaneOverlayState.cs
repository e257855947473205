/*
 * Holds three static float values as shared mutable state, with no logic of their own.
 */
namespace WorkHistory.Patches
{
    internal static class InspectPaneOverlayState
    {
        public static float ActiveStripHeight;
        public static float ActiveExtraHeight;
        public static float ActivePaneGrowth;
    }
}
