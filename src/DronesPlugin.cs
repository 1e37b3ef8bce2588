/*
 * Sets up fleet command when the plugin loads: it binds settings, lists the fleet panel's rect
 * with the overview, patches the space combat tick and adds the "Launch drones" nav entry. A menu
 * click runs FleetCommand, which only stores a result message, and Update passes that message to
 * Ui.Tip on a later frame. OnGUI draws the panel on repaint events only. The Harmony prefix runs
 * fleet cleanup and order upkeep before each combat tick. Per-frame and per-tick work is wrapped
 * so exceptions are logged or swallowed and never reach the game.
 */
using BepInEx;
using BepInEx.Configuration;
using EveNavD.Core;
using EveNavD.Nav;
using HarmonyLib;
using UnityEngine;

namespace EveNavD.Drones
{
    /// <summary>Space fleet command: a nav menu entry that sends the space fleets at a hive,
    /// a Harmony prefix on the space combat tick that keeps those orders up to date, and the
    /// fleet status panel.</summary>
    [BepInPlugin(Guid, "EVE-NAV-D Drones", Version)]
    [BepInDependency("com.prilavel.eve-nav-d", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.prilavel.eve-nav-d.nav", BepInDependency.DependencyFlags.HardDependency)]
    public class DronesPlugin : BaseUnityPlugin
    {
        public const string Guid = "com.prilavel.eve-nav-d.drones";
        public const string Version = "1.0.0";

        private Harmony _harmony;

        private void Awake()
        {
            Log.Add(Logger);
            DroneCfg.Bind(Config);

            // Keep the drone / fleet panel clear of every menu.
            OverviewApi.ForeignPanels = new[] { (System.Func<Rect>)GetPanelRect };

            // If patching fails, the error is logged and loading continues, so the menu entry and
            // the panel still appear but standing orders are never kept up to date.
            try
            {
                _harmony = new Harmony(Guid);
                _harmony.PatchAll(typeof(Patch_CombatSpaceTick));
            }
            catch (System.Exception e)
            {
                Log.Error("Failed to apply drone Harmony patch: " + e);
            }

            // The entry shows only for a valid black fog hive while the overview is visible. It is
            // disabled when FleetCommand.CanLaunch finds no enabled fleet with fighters.
            NavApi.AddMenuItem(new NavMenuItem
            {
                Key = "drones",
                Label = () => L10n.T("使用无人机", "Launch drones"),
                Visible = t => t != null && t.valid && t.kind == NavTargetKind.BlackFogHive && OverviewApi.IsVisible,
                Enabled = t => FleetCommand.CanLaunch(),
                Invoke = t => FleetCommand.LaunchFromMenu(t),
            });

            Logger.LogInfo("EVE-NAV-D Drones loaded.");
        }

        private static Rect GetPanelRect()
        {
            // Any exception becomes an empty rect. FleetPanel.Rect is zero-sized until the first
            // draw and keeps its last drawn value once the panel stops drawing.
            try { return FleetPanel.Rect; } catch { return new Rect(0f, 0f, 0f, 0f); }
        }

        private void Update()
        {
            // Drain the pending tip captured in LaunchFleetsAt (menu pathway).
            try
            {
                string tip = FleetCommand.TakePendingTip();
                if (tip != null)
                {
                    Ui.Tip(tip);
                }
            }
            catch (System.Exception e)
            {
                Log.Error("Drone tip failed: " + e);
            }
        }

        private void OnGUI()
        {
            try
            {
                // Layout and input events return early, so the panel draws once per frame. Drag
                // handling reads Input directly and does not need those events.
                if (Event.current != null && Event.current.type != EventType.Repaint)
                {
                    return;
                }
                float s = Ui.CurrentScale();
                Ui.PrepareDraw(s);
                FleetPanel.Draw(s);
            }
            catch (System.Exception e)
            {
                Log.Error("FleetPanel.OnGUI failed: " + e);
            }
        }

        private void OnDestroy()
        {
            if (_harmony != null)
            {
                try { _harmony.UnpatchSelf(); } catch { /* ignore */ }
            }
        }

        /// <summary>Runs before every space combat tick: cancels fleet orders that have no target but
        /// still point at a sector astro id, then keeps the standing hive orders up to date.</summary>
        [HarmonyPatch(typeof(CombatSpaceSystem), "GameTick")]
        internal static class Patch_CombatSpaceTick
        {
            /// <summary>
            /// Sanitizing runs first so broken orders are cancelled before the game's tick runs.
            /// Each call has its own guard, so a failure in one still lets the other run.
            /// </summary>
            private static void Prefix(CombatSpaceSystem __instance)
            {
                try { FleetCommand.SanitizeFleets(__instance); } catch { }
                try { FleetCommand.TickOrders(); } catch { }
            }
        }
    }
}
