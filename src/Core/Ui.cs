/*
 * Drawing helpers shared by the plug-ins' panels. Panels lay out in virtual units: the screen is
 * 720 units high whatever its pixel size, so CurrentScale is pixels per unit, PrepareDraw sets
 * GUI to draw in units, and MouseToVirtual turns the mouse's pixel position into units.
 */
using UnityEngine;

namespace EveNavD.Core
{
    public static class Ui
    {
        private const float VirtualHeight = 720f;
        private const float Border = 2f;

        public static GUIStyle StyleTitle;
        public static GUIStyle StyleLabel;
        public static GUIStyle StyleLabelRight;

        /// <summary>The frame in which a panel last took a mouse click.</summary>
        public static int LastClickFrame = -1;

        /// <summary>True while the game camera does not hold the cursor.</summary>
        public static bool CursorFree => Cursor.lockState == CursorLockMode.None;

        /// <summary>Shows the game's realtime tip.</summary>
        public static void Tip(string text)
        {
            RealtimeTip.Popup(text);
        }

        /// <summary>Screen pixels per virtual unit. Example: 1080 pixels high gives 1.5.</summary>
        public static float CurrentScale()
        {
            return Screen.height / VirtualHeight;
        }

        /// <summary>Makes GUI draw in virtual units and creates the styles on first use (GUI
        /// styles can only be made while GUI draws).</summary>
        public static void PrepareDraw(float scale)
        {
            GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
            if (StyleTitle == null)
            {
                StyleTitle = new GUIStyle { fontSize = 14, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft };
                StyleLabel = new GUIStyle { fontSize = 13, alignment = TextAnchor.MiddleLeft };
                StyleLabelRight = new GUIStyle { fontSize = 13, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleRight };
            }
        }

        /// <summary>The mouse in virtual units, origin top left (Input's is in pixels, origin bottom left).</summary>
        public static Vector2 MouseToVirtual(float scale)
        {
            Vector3 m = Input.mousePosition;
            return new Vector2(m.x / scale, (Screen.height - m.y) / scale);
        }

        /// <summary>Moves r so that an edge within snapDist of a screen edge sits margin inside it,
        /// and an edge within snapDist of the facing edge of one of others sits gap from it. An
        /// other rect counts only when the two rects' spans along that edge come within reach of
        /// each other.</summary>
        public static Rect SnapRect(Rect r, float sw, float sh, Rect[] others, float snapDist, float margin, float gap, float reach)
        {
            if (Mathf.Abs(r.x) <= snapDist)
            {
                r.x = margin;
            }
            else if (Mathf.Abs(sw - r.xMax) <= snapDist)
            {
                r.x = sw - margin - r.width;
            }
            if (Mathf.Abs(r.y) <= snapDist)
            {
                r.y = margin;
            }
            else if (Mathf.Abs(sh - r.yMax) <= snapDist)
            {
                r.y = sh - margin - r.height;
            }
            if (others == null)
            {
                return r;
            }
            foreach (Rect o in others)
            {
                if (r.x < o.xMax + reach && r.xMax > o.x - reach)
                {
                    if (Mathf.Abs(r.y - o.yMax) <= snapDist)
                    {
                        r.y = o.yMax + gap;
                    }
                    else if (Mathf.Abs(o.y - r.yMax) <= snapDist)
                    {
                        r.y = o.y - gap - r.height;
                    }
                }
                if (r.y < o.yMax + reach && r.yMax > o.y - reach)
                {
                    if (Mathf.Abs(r.x - o.xMax) <= snapDist)
                    {
                        r.x = o.xMax + gap;
                    }
                    else if (Mathf.Abs(o.x - r.xMax) <= snapDist)
                    {
                        r.x = o.x - gap - r.width;
                    }
                }
            }
            return r;
        }

        public static void Fill(Rect r, Color color)
        {
            Color previous = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(r, Texture2D.whiteTexture);
            GUI.color = previous;
        }

        /// <summary>A frame two units thick just inside r.</summary>
        public static void BorderThick(Rect r, Color color)
        {
            Fill(new Rect(r.x, r.y, r.width, Border), color);
            Fill(new Rect(r.x, r.yMax - Border, r.width, Border), color);
            Fill(new Rect(r.x, r.y + Border, Border, r.height - 2f * Border), color);
            Fill(new Rect(r.xMax - Border, r.y + Border, Border, r.height - 2f * Border), color);
        }

        public static void Lbl(Rect r, string text, GUIStyle style)
        {
            GUI.Label(r, text, style);
        }
    }
}
