/*
 * Checks what loading the plug-in sets up: default settings written to its config file, the drones
 * menu entry, one overview panel and a load log line. It also checks that the tick patch
 * cancelling target-less fleet orders runs until OnDestroy removes it.
 */
using System.IO;
using BepInEx.Logging;
using EveNavD.Core;
using EveNavD.Nav;
using Xunit;

public class LoadTests : PluginTest
{
    [Fact]
    public void AwakeBindsSettingsAddsEntryAndPatchesTheTick_OnDestroyUnpatches()
    {
        string cfg = File.ReadAllText(Path.Combine(ConfigDir, "com.prilavel.eve-nav-d.drones.cfg"));
        Assert.Contains("[Drone]", cfg);
        Assert.Contains("PanelX = -1", cfg);
        Assert.Contains("PanelTop = -1", cfg);
        Assert.Contains("ShowPanel = true", cfg);
        Assert.Contains(NavApi.MenuItems, i => i.Key == "drones" && i.Label() == "Launch drones");
        Assert.Single(OverviewApi.ForeignPanels);
        Assert.Contains("[Info: EVE-NAV-D Drones] EVE-NAV-D Drones loaded.", ManualLogSource.Lines);

        int broken = AddBrokenFleet(Host.HiveAstroId);
        Host.Tick();
        // The cancelled order has its astro id reset to 0.
        Assert.Equal(0, GameMain.spaceSector.combatSpaceSystem.fleets.buffer[broken].target.astroId);

        Host.Send(Plugin, "OnDestroy");
        broken = AddBrokenFleet(Host.HiveAstroId);
        Host.Tick();
        // After OnDestroy, nothing cancels the order, so the hive's astro id stays.
        Assert.Equal(Host.HiveAstroId, GameMain.spaceSector.combatSpaceSystem.fleets.buffer[broken].target.astroId);
    }
}
