/*
 * Binds the three "Drone" settings that FleetPanel reads on every draw and writes back after a
 * drag. Bind must run before the panel draws, because the fields stay null until then.
 */
using BepInEx.Configuration;

namespace EveNavD.Drones
{
    /// <summary>Drone / fleet-panel settings.</summary>
    internal static class DroneCfg
    {
        public static ConfigEntry<bool> ShowPanel;
        public static ConfigEntry<float> PanelX;
        public static ConfigEntry<float> PanelTop;

        public static void Bind(ConfigFile cfg)
        {
            // A negative value in either coordinate makes the panel dock instead, so the -1
            // defaults mean there is no saved position.
            PanelX = cfg.Bind("Drone", "PanelX", -1f,
                "Saved left edge of the space fleet panel in UI units (negative = dock under the overview).");
            PanelTop = cfg.Bind("Drone", "PanelTop", -1f,
                "Saved top edge of the space fleet panel in UI units (negative = dock under the overview).");
            ShowPanel = cfg.Bind("Drone", "ShowPanel", true,
                "Show the space fleet panel (engaged / idle / available squads) while flying in space.");
        }
    }
}
