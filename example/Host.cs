/*
 * The host's part, shared by the example and the tests: what the loader, the engine and the game
 * do around the plug-in. Load creates the plug-in as the loader does, Send calls a message method
 * as Unity does, Frame and Tick run a frame and a combat tick, and NewGame sets up a small game.
 */
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using EveNavD.Core;
using EveNavD.Nav;
using UnityEngine;

public static class Host
{
    public const int HiveAstroId = 1000042;
    public static readonly VectorLF3 HivePos = new VectorLF3(40000, 0, 0);
    /// <summary>Where the player starts: 2000 units from the hive.</summary>
    public static readonly VectorLF3 NearHive = new VectorLF3(38000, 0, 0);

    /// <summary>Finds the class with a BepInPlugin attribute in the plug-in's assembly, creates it
    /// with its config file in configDir and calls its Awake.</summary>
    public static BaseUnityPlugin Load(string configDir)
    {
        Paths.ConfigPath = configDir;
        Type type = typeof(NavApi).Assembly.GetTypes().Single(t => t.GetCustomAttribute<BepInPlugin>() != null);
        var plugin = (BaseUnityPlugin)Activator.CreateInstance(type);
        Send(plugin, "Awake");
        return plugin;
    }

    public static void Send(BaseUnityPlugin plugin, string message)
    {
        plugin.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(plugin, null);
    }

    /// <summary>The next frame: Update, then OnGUI on a repaint event; GUI.Drawn holds what it drew.</summary>
    public static void Frame(BaseUnityPlugin plugin)
    {
        Time.frameCount++;
        Send(plugin, "Update");
        Event.current = new Event { type = EventType.Repaint };
        GUI.Drawn.Clear();
        Send(plugin, "OnGUI");
    }

    public static void Tick()
    {
        GameMain.spaceSector.combatSpaceSystem.GameTick();
    }

    /// <summary>Puts the mouse at (x, y) in virtual units from the top left, with the left button
    /// down or up.</summary>
    public static void Mouse(float x, float y, bool down)
    {
        float scale = Screen.height / 720f;
        Input.mousePosition = new Vector3(x * scale, Screen.height - y * scale, 0f);
        Input.SetMouseButton(0, down);
    }

    /// <summary>A 1920 x 1080 screen with the overview shown; the player sailing in space 2000 units
    /// from a black fog hive, with two enemies of it in the enemy pool; three fleet slots, two
    /// enabled with fighters and one without. Returns the nav target of the hive.</summary>
    public static NavTarget NewGame()
    {
        Screen.width = 1920;
        Screen.height = 1080;
        Cursor.lockState = CursorLockMode.None;
        Input.SetMouseButton(0, false);
        Localization.language = "en-US";
        VFInput.inFullscreenGUI = false;
        GameMain.isPaused = false;
        GameMain.localPlanet = null;
        var star = new AstroData { id = 1, uPos = new VectorLF3(10000, 5000, 0), uRot = new Quaternion(0f, 0f, 0.70710678f, 0.70710678f) };
        GameMain.data = new GameData { galaxy = new GalaxyData { astrosData = new[] { default, star } } };
        var sector = new SpaceSector { astros = new AstroData[64], enemyCursor = 3 };
        sector.astros[HiveAstroId - 1000000] = new AstroData { id = HiveAstroId, uPos = HivePos, uRot = Quaternion.identity };
        sector.enemyPool[1] = new EnemyData { id = 1, astroId = HiveAstroId, originAstroId = HiveAstroId };
        sector.enemyPool[2] = new EnemyData { id = 2, originAstroId = HiveAstroId };
        GameMain.spaceSector = sector;
        var module = new CombatModuleComponent
        {
            fleetCount = 3,
            moduleFleets = new[]
            {
                new ModuleFleet { fleetEnabled = true, fighterCount = 6 },
                new ModuleFleet { fleetEnabled = true, fighterCount = 4 },
                new ModuleFleet { fleetEnabled = true },
            },
        };
        GameMain.mainPlayer = new Player
        {
            sailing = true,
            uPosition = NearHive,
            mecha = new Mecha { spaceCombatModule = module, coreEnergy = 80000, coreEnergyCap = 100000 },
        };
        OverviewApi.IsVisible = true;
        OverviewApi.PanelRect = new Rect(1000f, 60f, 260f, 300f);
        return new NavTarget { valid = true, kind = NavTargetKind.BlackFogHive, name = "Hive K-42", astroId = HiveAstroId, pos = HivePos };
    }
}
