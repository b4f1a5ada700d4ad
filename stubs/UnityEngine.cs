// Stand-in for the host game's engine types (UnityEngine): plain math, colours, rects and a
// simulated input event. Nothing is drawn.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public override string ToString() => $"({x:F1}, {y:F1})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float len = axis.magnitude;
            if (len < 1e-6f) return identity;
            double half = angle * Math.PI / 360.0;
            float s = (float)Math.Sin(half) / len;
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }

        /// <summary>Euler angles in degrees (0..360), rotation order Z, X, Y.</summary>
        public Vector3 eulerAngles
        {
            get
            {
                double sinX = 2.0 * (w * x - y * z);
                double ex = Math.Abs(sinX) >= 1 ? Math.PI / 2 * Math.Sign(sinX) : Math.Asin(sinX);
                double ey = Math.Atan2(2.0 * (w * y + x * z), 1 - 2.0 * (x * x + y * y));
                double ez = Math.Atan2(2.0 * (w * z + x * y), 1 - 2.0 * (x * x + z * z));
                return new Vector3(Deg(ex), Deg(ey), Deg(ez));
            }
        }

        private static float Deg(double rad)
        {
            double d = rad * 180.0 / Math.PI % 360.0;
            return (float)(d < 0 ? d + 360.0 : d);
        }
    }

    /// <summary>
    /// Holds position, rotation and scale as separate fields, and SetTRS only stores them; Unity's
    /// Matrix4x4 is sixteen floats, m00 to m33, which SetTRS fills with the composed transform.
    /// </summary>
    public struct Matrix4x4
    {
        public Vector3 position, scale;
        public Quaternion rotation;
        public void SetTRS(Vector3 pos, Quaternion q, Vector3 s) { position = pos; rotation = q; scale = s; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f);
        public static Color grey => new Color(0.5f, 0.5f, 0.5f);
        public static Color cyan => new Color(0f, 1f, 1f);
        public static Color yellow => new Color(1f, 0.92f, 0.016f);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
        public bool Contains(Vector2 p) => p.x >= x && p.x < xMax && p.y >= y && p.y < yMax;
        public override string ToString() => $"({x:F0}, {y:F0}, {width:F0}, {height:F0})";
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Log(float f, float p) => (float)Math.Log(f, p);
        public static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int Max(int a, int b) => Math.Max(a, b);
        /// <summary>
        /// Halves round away from zero in this stub, so 2.5 gives 3, whereas Unity's RoundToInt
        /// returns the even neighbour and gives 2.
        /// </summary>
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.AwayFromZero);
    }

    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter }

    public enum EventType { MouseDown, Repaint, Used }

    /// <summary>The current input event; a run sets a MouseDown at a screen position to click.</summary>
    public class Event
    {
        public static Event current;
        public EventType type = EventType.Repaint;
        public Vector2 mousePosition;
        public void Use() => type = EventType.Used;
    }

    public static class GUI
    {
        public static Color color = Color.white;
    }

    public class Texture2D
    {
        public string name;
        /// <summary>
        /// Takes only a name, whereas Unity's Texture2D has no such constructor and is built from a
        /// width and a height.
        /// </summary>
        public Texture2D(string name = null) { this.name = name; }
    }

    public class Material
    {
        public string name;
    }

    public class Mesh { }

    public class Shader { }

    /// <summary>Drawing is a no-op in the stand-in.</summary>
    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
    }
}
