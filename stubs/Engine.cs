/*
 * Stand-in for the Unity engine (UnityEngine): only the types and members that the plug-in and
 * its core classes use. The host sets what the engine would (screen size, mouse, frame, the
 * current GUI event, the cursor lock) and calls Awake, Update, OnGUI and OnDestroy itself. GUI
 * draws nothing: each call is recorded in GUI.Drawn so a host can print or check it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>Base of a script component; the host calls its message methods by name.</summary>
    public class MonoBehaviour
    {
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMax => x + width;
        public float yMax => y + height;

        public bool Contains(Vector2 p) => p.x >= x && p.x < xMax && p.y >= y && p.y < yMax;

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "(x:{0:0.##}, y:{1:0.##}, width:{2:0.##}, height:{3:0.##})", x, y, width, height);
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
    }

    /// <summary>Only the diagonal, which is all a scale matrix holds.</summary>
    public struct Matrix4x4
    {
        public float m00;
        public float m11;
        public float m22;
        public float m33;

        public static Matrix4x4 identity => Scale(new Vector3(1f, 1f, 1f));

        public static Matrix4x4 Scale(Vector3 v) => new Matrix4x4 { m00 = v.x, m11 = v.y, m22 = v.z, m33 = 1f };
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Abs(float f) => Math.Abs(f);
    }

    /// <summary>Screen size in pixels, set by the host.</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    /// <summary>Mouse state, set by the host: position in pixels with the origin at the bottom left.</summary>
    public static class Input
    {
        private static readonly bool[] _held = new bool[3];
        private static readonly int[] _downFrame = { -1, -1, -1 };

        public static Vector3 mousePosition { get; set; }

        /// <summary>Host side: presses or releases a button between frames; a press shows as
        /// down in the next frame.</summary>
        public static void SetMouseButton(int button, bool down)
        {
            if (down && !_held[button])
            {
                _downFrame[button] = Time.frameCount + 1;
            }
            _held[button] = down;
        }

        public static bool GetMouseButton(int button) => _held[button];

        public static bool GetMouseButtonDown(int button) => _held[button] && _downFrame[button] == Time.frameCount;
    }

    public static class Time
    {
        public static int frameCount { get; set; }
    }

    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        Repaint = 7,
        Layout = 8,
    }

    public class Event
    {
        public EventType type;

        public static Event current { get; set; }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2,
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public enum TextAnchor
    {
        MiddleLeft = 3,
        MiddleRight = 5,
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
    }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
    }

    public class Texture
    {
    }

    public class Texture2D : Texture
    {
        public static Texture2D whiteTexture { get; } = new Texture2D();
    }

    /// <summary>Records each draw call, with the colour and matrix in force, in Drawn.</summary>
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        /// <summary>Host side: what was drawn, in call order, until the host clears it.</summary>
        public static readonly List<DrawCall> Drawn = new List<DrawCall>();

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Drawn.Add(new DrawCall(position, text, color, matrix.m00));
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            Drawn.Add(new DrawCall(position, null, color, matrix.m00));
        }
    }

    /// <summary>One recorded draw call: a label when Text is set, else a filled texture.</summary>
    public sealed class DrawCall
    {
        public readonly Rect Rect;
        public readonly string Text;
        public readonly Color Color;
        public readonly float Scale;

        public DrawCall(Rect rect, string text, Color color, float scale)
        {
            Rect = rect;
            Text = text;
            Color = color;
            Scale = scale;
        }
    }
}
