/*
 * The nav plug-in's menu: other plug-ins add entries, and the nav menu lists those that are
 * visible for the target it shows and runs the one that is clicked.
 */
using System;
using System.Collections.Generic;

namespace EveNavD.Nav
{
    public static class NavApi
    {
        private static readonly List<NavMenuItem> _items = new List<NavMenuItem>();

        /// <summary>The added entries, in the order the menu shows them.</summary>
        public static IReadOnlyList<NavMenuItem> MenuItems => _items;

        /// <summary>Adds an entry; one with the same key is replaced, so a plug-in that loads again
        /// is not listed twice.</summary>
        public static void AddMenuItem(NavMenuItem item)
        {
            _items.RemoveAll(i => i.Key == item.Key);
            _items.Add(item);
        }
    }

    /// <summary>A nav menu entry.</summary>
    public class NavMenuItem
    {
        public string Key;
        public Func<string> Label;
        public Func<NavTarget, bool> Visible;
        public Func<NavTarget, bool> Enabled;
        public Action<NavTarget> Invoke;
    }
}
