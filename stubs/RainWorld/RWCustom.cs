// Stand-in for Rain World's RWCustom helpers (Custom, IntVector2) and its HSLColor.
using System;
using UnityEngine;

namespace RWCustom
{
    /// <summary>
    /// Gives vector, distance and easing helpers built on Unity's Vector2 and Mathf, an integer
    /// tile vector compared by value, and an HSL color that converts to RGB by picking one of six
    /// hue sectors.
    /// </summary>
    public struct IntVector2 : IEquatable<IntVector2>
    {
        public int x, y;
        public IntVector2(int x, int y) { this.x = x; this.y = y; }
        public bool Equals(IntVector2 o) => x == o.x && y == o.y;
        public override bool Equals(object o) => o is IntVector2 v && Equals(v);
        public override int GetHashCode() => x * 7919 + y;
        public static bool operator ==(IntVector2 a, IntVector2 b) => a.Equals(b);
        public static bool operator !=(IntVector2 a, IntVector2 b) => !a.Equals(b);
        public static IntVector2 operator +(IntVector2 a, IntVector2 b) => new IntVector2(a.x + b.x, a.y + b.y);
        public override string ToString() => $"({x}, {y})";
    }

    public static class Custom
    {
        public static Vector2 DirVec(Vector2 from, Vector2 to) => (to - from).normalized;
        public static bool DistLess(Vector2 a, Vector2 b, float dist) => (a - b).sqrMagnitude < dist * dist;
        public static Vector2 IntVector2ToVector2(IntVector2 v) => new Vector2(v.x, v.y);
        public static Vector2 PerpendicularVector(Vector2 v) { v = v.normalized; return new Vector2(-v.y, v.x); }
        public static float AimFromOneVectorToAnother(Vector2 a, Vector2 b) => Mathf.Atan2(b.x - a.x, b.y - a.y) * Mathf.Rad2Deg;
        public static int ManhattanDistance(WorldCoordinate a, WorldCoordinate b) => Math.Abs(a.x - b.x) + Math.Abs(a.y - b.y);
        public static int ManhattanDistance(IntVector2 a, IntVector2 b) => Math.Abs(a.x - b.x) + Math.Abs(a.y - b.y);

        /// <summary>Moves a toward b by the fraction lerp, then by at most tick more.</summary>
        public static float LerpAndTick(float a, float b, float lerp, float tick)
        {
            a = Mathf.Lerp(a, b, lerp);
            return a < b ? Mathf.Min(a + tick, b) : Mathf.Max(a - tick, b);
        }

        /// <summary>Maps val from [fromA, fromB] to [toA, toB] along t^exponent, clamped.</summary>
        public static float LerpMap(float val, float fromA, float fromB, float toA, float toB, float exponent = 1f)
        {
            return Mathf.Lerp(toA, toB, Mathf.Pow(Mathf.InverseLerp(fromA, fromB, val), exponent));
        }
    }
}

public struct HSLColor
{
    public float hue, saturation, lightness;

    public Color rgb
    {
        get
        {
            float c = (1f - Math.Abs(2f * lightness - 1f)) * saturation;
            float h = (hue - (float)Math.Floor(hue)) * 6f;
            float x = c * (1f - Math.Abs(h % 2f - 1f));
            float m = lightness - c / 2f;
            float r = 0, g = 0, b = 0;
            switch ((int)h)
            {
                case 0: r = c; g = x; break;
                case 1: r = x; g = c; break;
                case 2: g = c; b = x; break;
                case 3: g = x; b = c; break;
                case 4: r = x; b = c; break;
                default: r = c; b = x; break;
            }
            return new Color(r + m, g + m, b + m);
        }
    }
}
