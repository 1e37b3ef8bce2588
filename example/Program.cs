/*
 * Plays the host around the drones plug-in: loads it, opens the nav menu on a hive, launches the
 * fleets, runs frames and combat ticks, drags the panel, flies away, and prints what comes back.
 */
using System;
using System.IO;
using System.Linq;
using EveNavD.Core;
using EveNavD.Nav;
using UnityEngine;

// Runs one scripted session against the shared game state set up by Host: each step changes that
// state or sends a message, then prints what the plug-in left in the fleet slots, GUI.Drawn,
// ForeignPanels and the config file. Deleting the old directory first makes the config file start
// empty, so Bind hands back defaults.
string configDir = Path.Combine(Path.GetTempPath(), "drones-example-config");
if (Directory.Exists(configDir))
{
    Directory.Delete(configDir, true);
}
NavTarget hive = Host.NewGame();
var plugin = Host.Load(configDir);
CombatModuleComponent module = GameMain.mainPlayer.mecha.spaceCombatModule;

Console.WriteLine("== overview: ForeignPanels before the first draw");
foreach (Func<Rect> panel in OverviewApi.ForeignPanels)
{
    Console.WriteLine("  " + panel());
}

Console.WriteLine("== nav menu for " + hive.name);
foreach (NavMenuItem item in NavApi.MenuItems.Where(i => i.Visible(hive)))
{
    Console.WriteLine($"  [{item.Key}] {item.Label()} (enabled: {item.Enabled(hive)})");
}
Console.WriteLine("== click 'drones', then a frame");
NavApi.MenuItems.First(i => i.Key == "drones").Invoke(hive);
Host.Frame(plugin);
PrintPanel();
PrintOrders();

for (int tick = 1; tick <= 3; tick++)
{
    Host.Tick();
    Console.WriteLine($"== combat tick {tick}");
    PrintOrders();
}

Console.WriteLine("== overview: ForeignPanels after the draw");
Console.WriteLine("  " + OverviewApi.ForeignPanels[0]());

Console.WriteLine("== drag the panel by its title, 100 left and 5 up; it snaps under the overview");
Rect start = OverviewApi.ForeignPanels[0]();
// Input marks a press as down in the frame after it is set, so the Frame that follows sees the
// button go down at the title; the next two frames move it 100 left and 5 up, then release it.
Host.Mouse(start.x + 100f, start.y + 10f, true);
Host.Frame(plugin);
Host.Mouse(start.x, start.y + 5f, true);
Host.Frame(plugin);
Host.Mouse(start.x, start.y + 5f, false);
Host.Frame(plugin);
Console.WriteLine("  panel: " + OverviewApi.ForeignPanels[0]());

Console.WriteLine("== the player flies out of command range");
// At x −60000 the player is 100000 units from the hive at x 40000.
GameMain.mainPlayer.uPosition = new VectorLF3(-60000, 0, 0);
Host.Tick();
Host.Frame(plugin);
PrintOrders();
PrintPanel();

Host.Send(plugin, "OnDestroy");
Console.WriteLine("== config file " + plugin.Config.ConfigFilePath);
Console.WriteLine(File.ReadAllText(plugin.Config.ConfigFilePath));

void PrintOrders()
{
    for (int s = 0; s < module.fleetCount; s++)
    {
        ModuleFleet slot = module.moduleFleets[s];
        // A slot with fleetId 0 reads the pool's unused entry 0, which does no harm because that
        // case is printed as no fleet out first.
        FleetComponent fc = GameMain.spaceSector.combatSpaceSystem.fleets.buffer[slot.fleetId];
        string order = slot.fleetId == 0 ? "no fleet out"
            : fc.target.type == ETargetType.Enemy ? $"fleet {fc.id}: attack enemy {fc.target.id}"
            : fc.hasPosOrder ? $"fleet {fc.id}: attack position {fc.orderPos}"
            : $"fleet {fc.id}: no order";
        Console.WriteLine($"  slot {s}: {order}");
    }
}

void PrintPanel()
{
    // Labels carry Text and fills do not; Frame clears Drawn before OnGUI, so only the last frame
    // shows.
    var labels = GUI.Drawn.Where(d => d.Text != null).Select(d => d.Text).ToList();
    Console.WriteLine(labels.Count == 0 ? "  panel: not drawn" : "  panel: " + string.Join(" | ", labels));
}
