/*
 * What the overview publishes to other plug-ins and reads back from them.
 */
using System;
using UnityEngine;

namespace EveNavD.Core
{
    public static class OverviewApi
    {
        /// <summary>Whether the overview is shown; set by the overview.</summary>
        public static bool IsVisible;

        /// <summary>The overview's rect in UI units; width 0 while it has none. Set by the overview.</summary>
        public static Rect PanelRect;

        /// <summary>Rects of other plug-ins' panels, which the overview reads to keep its menus clear of them.</summary>
        public static Func<Rect>[] ForeignPanels = new Func<Rect>[0];
    }
}
