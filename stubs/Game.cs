/*
 * Stand-in for the game's own types (global namespace): the player and mecha, the space combat
 * module and its fleet slots, the space sector with its fleet, enemy, craft and astro tables, fleet
 * orders, the realtime tip and the game's language. Plain data that the host fills in; the few
 * methods record what they were asked (a launch, an order, a tip) and do no simulation. The
 * combat tick is the method the plug-in patches and does nothing of its own.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class GameMain
{
    public static Player mainPlayer;
    public static PlanetData localPlanet;
    public static SpaceSector spaceSector;
    public static GameData data;
    public static bool isPaused;
}

public class GameData
{
    public GalaxyData galaxy;
}

public class GalaxyData
{
    public AstroData[] astrosData;
}

public class PlanetData
{
    public string displayName;
}

public class Player
{
    public Mecha mecha;
    public bool isAlive = true;
    public bool sailing;
    public bool fastTravelling;
    public VectorLF3 uPosition;
    public Quaternion uRotation = Quaternion.identity;
}

public class Mecha
{
    public CombatModuleComponent spaceCombatModule;
    public double coreEnergy;
    public double coreEnergyCap;

    /// <summary>Below a tenth of the core's capacity.</summary>
    public bool EnergyNearEmpty() => coreEnergy < coreEnergyCap * 0.1;
}

/// <summary>One fleet slot of a combat module.</summary>
public struct ModuleFleet
{
    public bool fleetEnabled;
    public int fighterCount;
    public int fleetId;
    public bool inCommand;
}

public class CombatModuleComponent
{
    public ModuleFleet[] moduleFleets;
    public int fleetCount;
    public bool attackBuilding;

    public bool FleetHasFighter(int index) => moduleFleets[index].fighterCount > 0;

    /// <summary>Puts the slot's fleet into space at the player: a fleet in the sector's fleet pool,
    /// its craft in the craft pool (placed relative to the galaxy astro nearest the player), and
    /// the fleet's id in the slot.</summary>
    public void LaunchFleet(int index, object factory, Player player)
    {
        SpaceSector sector = GameMain.spaceSector;
        var craft = new CraftData { astroId = 0, pos = player.uPosition };
        AstroData[] astros = GameMain.data?.galaxy?.astrosData;
        double best = double.MaxValue;
        for (int i = 1; astros != null && i < astros.Length; i++)
        {
            double d = (astros[i].uPos - player.uPosition).magnitude;
            if (astros[i].id > 0 && d < best)
            {
                best = d;
                Quaternion r = astros[i].uRot;
                craft.astroId = i;
                craft.pos = Maths.QRotateLF(new Quaternion(-r.x, -r.y, -r.z, r.w), player.uPosition - astros[i].uPos);
            }
        }
        if (sector.craftCursor >= sector.craftPool.Length)
        {
            Array.Resize(ref sector.craftPool, sector.craftPool.Length * 2);
        }
        craft.id = sector.craftCursor++;
        sector.craftPool[craft.id] = craft;
        int fleetId = sector.combatSpaceSystem.fleets.Add(new FleetComponent { craftId = craft.id });
        sector.combatSpaceSystem.fleets.buffer[fleetId].id = fleetId;
        moduleFleets[index].fleetId = fleetId;
    }
}

public class SpaceSector
{
    public CombatSpaceSystem combatSpaceSystem = new CombatSpaceSystem();
    public EnemyData[] enemyPool = new EnemyData[8];
    public int enemyCursor = 1;
    public CraftData[] craftPool = new CraftData[64];
    public int craftCursor = 1;
    /// <summary>The sector's own astros (hives among them), indexed by sector astro id − 1000000.</summary>
    public AstroData[] astros = new AstroData[8];
}

public class CombatSpaceSystem
{
    public DataPool<FleetComponent> fleets = new DataPool<FleetComponent>();

    /// <summary>The space combat tick. Not inlined, so the plug-in's Harmony prefix runs on every call.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GameTick()
    {
    }
}

/// <summary>Entries live at their id; id 0 is never used, and cursor is the next id.</summary>
public class DataPool<T> where T : struct
{
    public T[] buffer = new T[64];
    public int cursor = 1;

    public int Add(T item)
    {
        if (cursor >= buffer.Length)
        {
            Array.Resize(ref buffer, buffer.Length * 2);
        }
        buffer[cursor] = item;
        return cursor++;
    }
}

/// <summary>A fleet in space. An attack order sets target; a position order empties target and
/// records where it sends the fleet.</summary>
public struct FleetComponent
{
    public int id;
    public int craftId;
    public SkillTarget target;
    public bool hasPosOrder;
    public VectorLF3 orderPos;

    public void GiveAttackTargetOrder(ref SkillTarget skillTarget)
    {
        target = skillTarget;
        hasPosOrder = false;
    }

    public void GiveAttackPosOrder(ref VectorLF3 fromPos, ref Quaternion fromRot, VectorLF3 toPos, bool attack)
    {
        target = default;
        hasPosOrder = true;
        orderPos = toPos;
    }

    public void CancelOrder()
    {
        target = default;
        hasPosOrder = false;
    }
}

public struct SkillTarget
{
    public ETargetType type;
    public int id;
    public int astroId;
}

public enum ETargetType
{
    None = 0,
    Enemy = 1,
}

public struct EnemyData
{
    public int id;
    public int astroId;
    public int originAstroId;
    public bool isInvincible;
}

public struct CraftData
{
    public int id;
    public int astroId;
    /// <summary>Local to the astro: rotated by its uRot and offset by its uPos.</summary>
    public VectorLF3 pos;
}

public struct AstroData
{
    public int id;
    public VectorLF3 uPos;
    public Quaternion uRot;
}

public struct VectorLF3
{
    public double x;
    public double y;
    public double z;

    public VectorLF3(double x, double y, double z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public double magnitude => Math.Sqrt(x * x + y * y + z * z);

    public static VectorLF3 operator +(VectorLF3 a, VectorLF3 b) => new VectorLF3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static VectorLF3 operator -(VectorLF3 a, VectorLF3 b) => new VectorLF3(a.x - b.x, a.y - b.y, a.z - b.z);

    public override string ToString() => FormattableString.Invariant($"({x:0.#}, {y:0.#}, {z:0.#})");
}

public static class Maths
{
    /// <summary>Rotates v by the unit quaternion q (v + 2w(u×v) + 2u×(u×v), u the vector part).</summary>
    public static VectorLF3 QRotateLF(Quaternion q, VectorLF3 v)
    {
        double tx = 2.0 * (q.y * v.z - q.z * v.y);
        double ty = 2.0 * (q.z * v.x - q.x * v.z);
        double tz = 2.0 * (q.x * v.y - q.y * v.x);
        return new VectorLF3(
            v.x + q.w * tx + (q.y * tz - q.z * ty),
            v.y + q.w * ty + (q.z * tx - q.x * tz),
            v.z + q.w * tz + (q.x * ty - q.y * tx));
    }
}

public static class VFInput
{
    public static bool inFullscreenGUI;
}

/// <summary>The game's language, as a culture name such as "zh-CN" or "en-US".</summary>
public static class Localization
{
    public static string language = "en-US";
}

/// <summary>The game's short message at the top of the screen: printed, and kept in Shown.</summary>
public static class RealtimeTip
{
    /// <summary>Host side: every tip shown.</summary>
    public static readonly List<string> Shown = new List<string>();

    public static void Popup(string message)
    {
        Shown.Add(message);
        Console.WriteLine("[tip] " + message);
    }
}
