/*
 * Stand-in for the game engine's UnityEngine types (not the engine itself): plain vector, rect
 * and colour values, the few Mathf helpers the add-on calls, and GUI.color, which the stand-in's
 * widgets write into the draw log with every draw.
 */
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        /// <summary>
        /// Prints at most one decimal and drops a trailing zero, so (1, 2.5); Unity's own Vector2
        /// prints every component with a fixed count of decimals.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.#}, {1:0.#})", x, y);
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }

        public float xMax { get => x + width; set => width = value - x; }
        public float yMax { get => y + height; set => height = value - y; }

        public bool Contains(Vector2 p) => p.x >= x && p.x < xMax && p.y >= y && p.y < yMax;

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "(x:{0:0.#}, y:{1:0.#}, w:{2:0.#}, h:{3:0.#})", x, y, width, height);
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);

        /// <summary>
        /// Hue, saturation and value, each 0..1, to an opaque colour.
        /// </summary>
        public static Color HSVToRGB(float h, float s, float v)
        {
            float sector = (h - MathF.Floor(h)) * 6f;
            int i = (int)sector % 6;
            float f = sector - MathF.Floor(sector);
            float p = v * (1f - s), q = v * (1f - s * f), t = v * (1f - s * (1f - f));
            switch (i)
            {
                case 0: return new Color(v, t, p);
                case 1: return new Color(q, v, p);
                case 2: return new Color(p, v, t);
                case 3: return new Color(p, q, v);
                case 4: return new Color(t, p, v);
                default: return new Color(v, p, q);
            }
        }

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "RGBA({0:0.00}, {1:0.00}, {2:0.00}, {3:0.00})", r, g, b, a);
    }

    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter, MiddleRight }

    public static class Mathf
    {
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class GUI
    {
        public static Color color = Color.white;
    }
}
