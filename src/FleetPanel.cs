/*
 * Draws the fleet count panel and lets the player drag it by its title bar using raw mouse input.
 * The position comes from config when both saved values are non-negative, otherwise from below the
 * overview's rect, and is clamped to the virtual screen. While dragging, the panel follows the
 * cursor and snaps to the screen edges and the overview, and on release the position is written
 * back to config. The final rect is kept in _rect, which the plugin reports to the overview as a
 * foreign panel.
 */
using UnityEngine;
using EveNavD.Core;

namespace EveNavD.Drones
{
    /// <summary>Space-fleet panel: engaged / idle / available squad counts. Docks under the
    /// overview until dragged by its title bar; the dragged position is saved.
    /// Draws only while sailing in space.</summary>
    internal static class FleetPanel
    {

        private const float Width = 220f;
        private const float TitleH = 26f;
        private const float RowH = 22f;
        private const float Pad = 8f;
        private const float SnapDist = 12f;
        private const float SnapMargin = 4f;
        private const float SnapGap = 2f;

        /// <summary>
        /// _grab is the cursor's offset inside the panel at press time. _live is the drag position
        /// after clamping and snapping, as drawn, and it is saved on release.
        /// </summary>
        private static bool _dragging;
        private static Vector2 _grab;
        private static Vector2 _live;
        private static Rect _rect;

        public static Rect Rect => _rect;

        private static readonly Color EngagedColor = new Color(1.00f, 0.55f, 0.35f, 1f);
        private static readonly Color IdleColor = new Color(0.70f, 0.96f, 1.00f, 1f);
        private static readonly Color TotalColor = new Color(0.93f, 0.96f, 1.00f, 1f);

        public static void Draw(float scale)
        {
            Player player = GameMain.mainPlayer;
            // Nothing is drawn, and _rect keeps its last value, while the player is dead, not
            // sailing or fast travelling.
            if (GameMain.data == null || player == null || !player.isAlive || !player.sailing ||
                player.fastTravelling)
            {
                return;
            }
            if (DroneCfg.ShowPanel == null || !DroneCfg.ShowPanel.Value)
            {
                return;
            }
            bool unavailable = false;
            // Read under its own try, so an exception here leaves the panel showing.
            try { unavailable = VFInput.inFullscreenGUI; } catch { /* ignore */ }
            if (unavailable || GameMain.isPaused)
            {
                return;
            }

            int total;
            int engaged;
            int idle;
            FleetCommand.GetCounts(out total, out idle, out engaged);

            // Layout uses virtual units, which are screen pixels divided by the UI scale. Example:
            // a 1920-pixel-wide screen at scale 1.5 is 1280 units wide.
            float sw = Screen.width / scale;
            float sh = Screen.height / scale;
            // Example: 26 + 8 + 3 × 22 + 8 = 108 units tall.
            float h = TitleH + Pad + RowH + RowH + RowH + Pad;
            // Without a saved position, dock under the overview; if the overview has no rect
            // (width < 1), fall back to the right edge of the screen.
            float x;
            float top;
            if (DroneCfg.PanelX != null && DroneCfg.PanelTop != null &&
                DroneCfg.PanelX.Value >= 0f && DroneCfg.PanelTop.Value >= 0f)
            {
                x = DroneCfg.PanelX.Value;
                top = DroneCfg.PanelTop.Value;
            }
            else
            {
                x = sw - Width - 12f;
                top = 104f;
                Rect ov = OverviewApi.PanelRect;
                if (ov.width > 1f)
                {
                    x = ov.x;
                    top = ov.yMax + 10f;
                }
            }
            // Max(4, ...) keeps the clamp range valid on a screen narrower or shorter than the
            // panel, which then sits at 4.
            x = Mathf.Clamp(x, 4f, Mathf.Max(4f, sw - Width - 4f));
            top = Mathf.Clamp(top, 4f, Mathf.Max(4f, sh - h - 4f));
            Rect panel = new Rect(x, top, Width, h);

            if (Ui.CursorFree)
            {
                Vector2 vp = Ui.MouseToVirtual(scale);
                if (Input.GetMouseButtonDown(0))
                {
                    // Only a press inside the title band starts a drag. The grab offset keeps the
                    // same point of the panel under the cursor while it moves.
                    Rect title = new Rect(panel.x, panel.y, panel.width, TitleH);
                    if (title.Contains(vp))
                    {
                        _dragging = true;
                        _grab = vp - new Vector2(panel.x, panel.y);
                        _live = new Vector2(panel.x, panel.y);
                        Ui.LastClickFrame = Time.frameCount;
                    }
                }
                if (_dragging)
                {
                    if (Input.GetMouseButton(0))
                    {
                        _live = new Vector2(vp.x - _grab.x, vp.y - _grab.y);
                        panel = new Rect(_live.x, _live.y, panel.width, panel.height);
                        panel.x = Mathf.Clamp(panel.x, 4f, Mathf.Max(4f, sw - panel.width - 4f));
                        panel.y = Mathf.Clamp(panel.y, 4f, Mathf.Max(4f, sh - panel.height - 4f));
                        Rect ov = OverviewApi.PanelRect;
                        Rect[] others = ov.width > 1f ? new[] { ov } : null;
                        // The overview is passed as a snap target only when it has a real rect.
                        panel = Ui.SnapRect(panel, sw, sh, others, SnapDist, SnapMargin, SnapGap, 64f);
                        _live = new Vector2(panel.x, panel.y);
                    }
                    else
                    {
                        // Releasing the button ends the drag and saves the position, so this
                        // frame and later ones use it instead of docking.
                        _dragging = false;
                        panel = new Rect(_live.x, _live.y, panel.width, panel.height);
                        if (DroneCfg.PanelX != null && DroneCfg.PanelTop != null)
                        {
                            DroneCfg.PanelX.Value = _live.x;
                            DroneCfg.PanelTop.Value = _live.y;
                        }
                    }
                }
            }
            // Stored after drag handling, so the rect reported to the overview matches what is
            // drawn this frame.
            _rect = panel;

            Ui.Fill(panel, new Color(0.02f, 0.04f, 0.06f, 0.82f));
            Ui.BorderThick(panel,
                _dragging ? new Color(0.70f, 0.92f, 1.0f, 0.98f) : new Color(0.50f, 0.78f, 0.98f, 0.85f));
            Ui.Lbl(new Rect(panel.x + Pad + 2f, panel.y + 3f, panel.width - 20f, TitleH),
                L10n.T("太空舰队", "SPACE FLEETS"), Ui.StyleTitle);
            Ui.Fill(new Rect(panel.x + 1f, panel.y + TitleH, panel.width - 2f, 1f), new Color(1f, 1f, 1f, 0.10f));
            Ui.Fill(new Rect(panel.x + 8f, panel.y + TitleH + 1f, panel.width - 16f, 1f),
                new Color(1f, 1f, 1f, 0.10f));

            // Rows start 8 units below the title divider. Example: with the panel at y 100, the
            // first row is at 135.
            float y = panel.y + Pad + TitleH + 1f;
            Row(panel, y, L10n.T("交战中", "Engaged"), engaged, EngagedColor); y += RowH;
            Row(panel, y, L10n.T("空闲", "Idle"), idle, IdleColor); y += RowH;
            Row(panel, y, L10n.T("可用编队", "Available"), total, TotalColor);
        }

        private static void Row(Rect panel, float y, string label, int value, Color tint)
        {
            Ui.Lbl(new Rect(panel.x + 12f, y, panel.width - 80f, RowH), label, Ui.StyleLabel);
            // GUI.color is restored after the tinted value is drawn, so the tint does not carry
            // over to later labels.
            Color previous = GUI.color;
            GUI.color = tint;
            Ui.Lbl(new Rect(panel.x + panel.width - 68f, y, 56f, RowH), value.ToString(), Ui.StyleLabelRight);
            GUI.color = previous;
        }
    }
}
