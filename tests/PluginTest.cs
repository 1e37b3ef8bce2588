using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using EveNavD.Drones;
using EveNavD.Nav;
using Xunit;

// The plug-in, the engine and the game keep their state in statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts on Host.NewGame with the plug-in freshly loaded, and unloads it at the end.</summary>
public abstract class PluginTest : IDisposable
{
    protected readonly string ConfigDir = Path.Combine(Path.GetTempPath(), "drones-test-" + Guid.NewGuid().ToString("N"));
    protected readonly NavTarget Hive;
    protected BaseUnityPlugin Plugin;

    protected PluginTest()
    {
        // The plug-in's statics outlive a plug-in instance, as they do in the game.
        foreach (Type type in new[] { typeof(FleetCommand), typeof(FleetPanel) })
        {
            foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic).Where(f => !f.IsLiteral))
            {
                if (f.GetValue(null) is Array array)
                {
                    Array.Clear(array);
                }
                else if (!f.IsInitOnly)
                {
                    f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                }
            }
        }
        RealtimeTip.Shown.Clear();
        ManualLogSource.Lines.Clear();
        Hive = Host.NewGame();
        Plugin = Host.Load(ConfigDir);
    }

    public void Dispose()
    {
        Host.Send(Plugin, "OnDestroy");
        Directory.Delete(ConfigDir, true);
    }

    protected static CombatModuleComponent Module => GameMain.mainPlayer.mecha.spaceCombatModule;

    protected static ref FleetComponent Fleet(int slot) =>
        ref GameMain.spaceSector.combatSpaceSystem.fleets.buffer[Module.moduleFleets[slot].fleetId];

    protected static NavMenuItem Entry => NavApi.MenuItems.Single(i => i.Key == "drones");

    /// <summary>Clicks the entry and runs the frame whose Update shows the outcome; returns the tips shown.</summary>
    protected string[] Launch()
    {
        Entry.Invoke(Hive);
        Host.Frame(Plugin);
        return RealtimeTip.Shown.ToArray();
    }

    /// <summary>"E" for an enemy order, "P" for a position order, "-" for none, per slot with a fleet.</summary>
    protected static string Orders()
    {
        return string.Concat(Enumerable.Range(0, Module.fleetCount)
            .Where(s => Module.moduleFleets[s].fleetId > 0)
            .Select(s => Fleet(s).target.type == ETargetType.Enemy ? "E" : Fleet(s).hasPosOrder ? "P" : "-"));
    }

    /// <summary>Adds a fleet whose order points at a sector astro id but has no target type or id.</summary>
    protected static int AddBrokenFleet(int astroId)
    {
        var fleets = GameMain.spaceSector.combatSpaceSystem.fleets;
        int id = fleets.Add(new FleetComponent { target = new SkillTarget { astroId = astroId }, hasPosOrder = true });
        fleets.buffer[id].id = id;
        return id;
    }
}
