// Stand-in for Unity: the math value types (Vector2, Vector3, Quaternion, Color, Rect, Bounds) and Mathf.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>A 2D vector.</summary>
    public struct Vector2
    {
        /// <summary>Components.</summary>
        public float x, y;

        /// <summary>Creates the vector.</summary>
        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>A 3D vector.</summary>
    public struct Vector3
    {
        /// <summary>Components.</summary>
        public float x, y, z;

        /// <summary>Creates the vector.</summary>
        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>(0, 1, 0).</summary>
        public static Vector3 up
        {
            get => new Vector3(0f, 1f, 0f);
        }

        /// <summary>Length.</summary>
        public float magnitude
        {
            get => (float)Math.Sqrt(sqrMagnitude);
        }

        /// <summary>Squared length.</summary>
        public float sqrMagnitude
        {
            get => x * x + y * y + z * z;
        }

        /// <summary>This direction with length 1 (zero when too short).</summary>
        public Vector3 normalized
        {
            get
            {
                var length = magnitude;
                return length > 1e-5f ? this / length : default;
            }
        }

        /// <summary>Makes this vector length 1 (zero when too short).</summary>
        public void Normalize()
        {
            this = normalized;
        }

        /// <summary>Distance between two points.</summary>
        public static float Distance(Vector3 a, Vector3 b)
        {
            return (a - b).magnitude;
        }

        internal static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        /// <summary>Sum.</summary>
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        /// <summary>Difference.</summary>
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        /// <summary>Negation.</summary>
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);

        /// <summary>Scaling.</summary>
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        /// <summary>Division by a number.</summary>
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        /// <summary>"(x, y, z)" with two decimals.</summary>
        public override string ToString()
        {
            return ToString("F2");
        }

        /// <summary>"(x, y, z)" with each number in the given format.</summary>
        public string ToString(string format)
        {
            var c = CultureInfo.InvariantCulture;
            return "(" + x.ToString(format, c) + ", " + y.ToString(format, c) + ", " + z.ToString(format, c) + ")";
        }
    }

    /// <summary>A rotation (unit quaternion).</summary>
    public struct Quaternion
    {
        /// <summary>Components; (0, 0, 0, 1) is no rotation.</summary>
        public float x, y, z, w;

        /// <summary>Creates the quaternion from its components.</summary>
        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        /// <summary>Rotation by z, then x, then y degrees about the world axes (Unity's order).</summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            return Axis(0f, y, 0f) * Axis(x, 0f, 0f) * Axis(0f, 0f, z);
        }

        private static Quaternion Axis(float x, float y, float z)
        {
            var half = (x + y + z) * (float)Math.PI / 360f;
            var s = (float)Math.Sin(half);
            return new Quaternion(x != 0f ? s : 0f, y != 0f ? s : 0f, z != 0f ? s : 0f, (float)Math.Cos(half));
        }

        /// <summary>Rotation whose +Z looks along forward with +Y as near up as possible.</summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 up)
        {
            var f = forward.normalized;
            var r = Vector3.Cross(up, f).normalized;
            var u = Vector3.Cross(f, r);
            float trace = r.x + u.y + f.z;
            if (trace > 0f)
            {
                var s = (float)Math.Sqrt(trace + 1f) * 2f;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4f);
            }

            if (r.x > u.y && r.x > f.z)
            {
                var s = (float)Math.Sqrt(1f + r.x - u.y - f.z) * 2f;
                return new Quaternion(s / 4f, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }

            if (u.y > f.z)
            {
                var s = (float)Math.Sqrt(1f + u.y - r.x - f.z) * 2f;
                return new Quaternion((u.x + r.y) / s, s / 4f, (f.y + u.z) / s, (f.x - r.z) / s);
            }

            var t = (float)Math.Sqrt(1f + f.z - r.x - u.y) * 2f;
            return new Quaternion((f.x + r.z) / t, (f.y + u.z) / t, t / 4f, (r.y - u.x) / t);
        }

        /// <summary>The opposite rotation.</summary>
        internal Quaternion Inverse()
        {
            return new Quaternion(-x, -y, -z, w);
        }

        /// <summary>Rotation b followed by rotation a.</summary>
        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        /// <summary>The vector rotated by q.</summary>
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var axis = new Vector3(q.x, q.y, q.z);
            var t = Vector3.Cross(axis, v) * 2f;
            return v + t * q.w + Vector3.Cross(axis, t);
        }
    }

    /// <summary>An RGBA colour with float channels.</summary>
    public struct Color
    {
        /// <summary>Channels, 0..1.</summary>
        public float r, g, b, a;

        /// <summary>Opaque colour.</summary>
        public Color(float r, float g, float b) : this(r, g, b, 1f)
        {
        }

        /// <summary>Colour with alpha.</summary>
        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>"RGBA(r, g, b, a)" with three decimals.</summary>
        public override string ToString()
        {
            var c = CultureInfo.InvariantCulture;
            return "RGBA(" + r.ToString("F3", c) + ", " + g.ToString("F3", c) + ", " + b.ToString("F3", c) + ", "
                + a.ToString("F3", c) + ")";
        }
    }

    /// <summary>A rectangle: position and size.</summary>
    public struct Rect
    {
        /// <summary>Creates the rectangle.</summary>
        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        /// <summary>Left edge.</summary>
        public float x { get; }

        /// <summary>Lower edge (in screen pixels, origin bottom-left).</summary>
        public float y { get; }

        /// <summary>Width.</summary>
        public float width { get; }

        /// <summary>Height.</summary>
        public float height { get; }
    }

    /// <summary>An axis-aligned box.</summary>
    public struct Bounds
    {
        /// <summary>Creates the box from its centre and full size.</summary>
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        /// <summary>Centre.</summary>
        public Vector3 center { get; }

        /// <summary>Full size.</summary>
        public Vector3 size { get; }

        /// <summary>Lowest corner.</summary>
        public Vector3 min
        {
            get => center - size / 2f;
        }

        /// <summary>Highest corner.</summary>
        public Vector3 max
        {
            get => center + size / 2f;
        }
    }

    /// <summary>Float helpers.</summary>
    public static class Mathf
    {
        /// <summary>Smaller value.</summary>
        public static float Min(float a, float b) => a < b ? a : b;

        /// <summary>Larger value.</summary>
        public static float Max(float a, float b) => a > b ? a : b;

        /// <summary>Larger value.</summary>
        public static int Max(int a, int b) => a > b ? a : b;

        /// <summary>Nearest whole number (halves to even).</summary>
        public static float Round(float f) => (float)Math.Round(f);

        /// <summary>Nearest int (halves to even).</summary>
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }
}
