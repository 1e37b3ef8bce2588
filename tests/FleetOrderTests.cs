/*
 * Runs the drones menu entry and the plug-in's tick against the game state that Host.NewGame sets
 * up. Each test changes that state, then clicks the entry or runs Host.Tick, and checks three
 * things: the tips shown, the per-slot order letters from Orders, and the counts from
 * FleetCommand.GetCounts. A click only queues its outcome, and the tip shows during the next
 * Host.Frame, so most tests go through Launch, which does both. Ticks cover standing orders, their
 * release, the pace of re-orders near the hive, and cancelling fleet orders that have no target.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using EveNavD.Core;
using EveNavD.Drones;
using EveNavD.Nav;
using Xunit;

public class FleetOrderTests : PluginTest
{
    [Fact]
    public void EntryClickLaunchesFleetsAtTheHiveAndTipsOnTheNextUpdate()
    {
        Assert.True(Entry.Visible(Hive));
        Assert.True(Entry.Enabled(Hive));
        // Invoke only queues the result; nothing is shown until Host.Frame runs the plug-in's
        // Update.
        Entry.Invoke(Hive);
        Assert.Empty(RealtimeTip.Shown);
        Host.Frame(Plugin);
        Assert.Equal(new[] { "Launched 2 fleet(s) at Hive K-42" }, RealtimeTip.Shown);
        // Two slots launched, so Orders returns one letter for each, and both letters are enemy
        // orders.
        Assert.Equal("EE", Orders());
        Assert.Equal(1, Fleet(0).target.id);
        // Only the first two slots are eligible in the Host.NewGame setup, so the third slot gets
        // no fleet.
        Assert.Equal(0, Module.moduleFleets[2].fleetId);
    }

    [Fact]
    public void EntryIsHiddenOffHivesAndWhileTheOverviewIsHidden()
    {
        // The kind and astro id match the hive, but valid is left false, and that alone hides the
        // entry.
        Assert.False(Entry.Visible(new NavTarget { kind = NavTargetKind.BlackFogHive, astroId = Host.HiveAstroId }));
        Assert.False(Entry.Visible(new NavTarget { valid = true, kind = NavTargetKind.None }));
        Assert.False(Entry.Visible(null));
        // Hiding the overview hides the entry even on the real hive.
        OverviewApi.IsVisible = false;
        Assert.False(Entry.Visible(Hive));
    }

    [Fact]
    public void EntryIsDisabledWhenNotSailingOnAPlanetOrWithoutAnEnabledFleetWithFighters()
    {
        GameMain.mainPlayer.sailing = false;
        Assert.False(Entry.Enabled(Hive));
        GameMain.mainPlayer.sailing = true;
        GameMain.localPlanet = new PlanetData();
        Assert.False(Entry.Enabled(Hive));
        // The planet is cleared again so that only the fleet conditions below disable the entry.
        GameMain.localPlanet = null;
        // After these three lines, no slot is both enabled and holding fighters: slot 0 is
        // disabled, slot 1 has none, and slot 2 is disabled despite its 5 fighters.
        Module.moduleFleets[0].fleetEnabled = false;
        Module.moduleFleets[1].fighterCount = 0;
        Module.moduleFleets[2] = new ModuleFleet { fleetEnabled = false, fighterCount = 5 };
        Assert.False(Entry.Enabled(Hive));
    }

    [Theory]
    [InlineData("no fighters", "No space fleet with fighters")]
    [InlineData("low energy", "Energy too low to launch the fleet")]
    [InlineData("on a planet", "Fleets can only launch in space")]
    [InlineData("too far", "Too far: move closer to command the fleet")]
    [InlineData("no fleet", "Cannot launch the space fleet")]
    [InlineData("hive gone", "Cannot launch the space fleet")]
    public void ClickOutcomeTips(string state, string tip)
    {
        // Each case breaks one launch condition; the last two share the generic message.
        switch (state)
        {
            case "no fighters": Module.moduleFleets[0].fighterCount = Module.moduleFleets[1].fighterCount = 0; break;
            case "low energy": GameMain.mainPlayer.mecha.coreEnergy = 5000; break;
            case "on a planet": GameMain.localPlanet = new PlanetData(); break;
            // This is 6000 units further from the hive than the -30000 that TickReleasesTheSquads
            // launches from successfully, so the command range ends between the two distances.
            case "too far": GameMain.mainPlayer.uPosition = new VectorLF3(-36000, 0, 0); break;
            // Both slots hold a fleet id whose pool entry was recycled.
            case "no fleet": Module.moduleFleets[0].fleetId = 5; Module.moduleFleets[1].fleetId = 6; break;
            case "hive gone": GameMain.spaceSector.astros[42].id = 0; break;
        }
        Assert.Equal(new[] { tip }, Launch());
        // LaunchedFleets counts pool entries added, so 0 means a failed click creates no fleet.
        Assert.Equal(0, LaunchedFleets(out _, out _));
    }

    [Fact]
    public void TipIsShownOnceAndInChineseWhenTheGameIsInChinese()
    {
        Localization.language = "zh-CN";
        Assert.Equal("使用无人机", Entry.Label());
        // The launch tip is localized too, and the hive name inside it stays as it is.
        Assert.Equal(new[] { "已派出 2 支太空舰队攻击 Hive K-42" }, Launch());
        Host.Frame(Plugin);
        // A second frame does not repeat the tip, so each click shows its tip once.
        Assert.Single(RealtimeTip.Shown);
    }

    [Fact]
    public void OrdersGoAtALiveNonInvincibleEnemyOfTheHiveElseAtItsPosition()
    {
        GameMain.spaceSector.enemyPool[1].isInvincible = true;
        GameMain.spaceSector.enemyPool[2].astroId = 1000007;
        Launch();
        // Enemy 1 is invincible, so the order goes to enemy 2, and the order still carries the
        // hive's astro id.
        Assert.Equal(2, Fleet(0).target.id);
        Assert.Equal(Host.HiveAstroId, Fleet(0).target.astroId);

        // With enemy 2 dead as well, no enemy qualifies, so the relaunch falls back to position
        // orders at the hive.
        GameMain.spaceSector.enemyPool[2].id = 0;
        int[] fleetIds = { Module.moduleFleets[0].fleetId, Module.moduleFleets[1].fleetId };
        Launch();
        // Relaunching re-orders the fleets already in space instead of taking new pool entries.
        Assert.Equal(fleetIds, new[] { Module.moduleFleets[0].fleetId, Module.moduleFleets[1].fleetId });
        Assert.Equal("PP", Orders());
        Assert.Equal(Host.HivePos, Fleet(1).orderPos);
    }

    [Fact]
    public void OnlyTheFirstEightSlotsLaunch()
    {
        Module.fleetCount = 10;
        // Ten slots each have one fighter, but the tip, the empty fleetId in slot 8, and the pool
        // count of 8 show that the last two never launch.
        Module.moduleFleets = Enumerable.Repeat(new ModuleFleet { fleetEnabled = true, fighterCount = 1 }, 10).ToArray();
        Assert.Equal("Launched 8 fleet(s) at Hive K-42", Launch().Single());
        Assert.Equal(0, Module.moduleFleets[8].fleetId);
        Assert.Equal(8, LaunchedFleets(out int engaged, out _));
        Assert.Equal(8, engaged);
    }

    [Fact]
    public void EachTickKeepsTheOrdersStanding()
    {
        Launch();
        // One tick must keep the launch orders in place rather than clearing them.
        Host.Tick();
        Assert.Equal("EE", Orders());
        Assert.True(Module.moduleFleets[0].inCommand);
        LaunchedFleets(out int engaged, out _);
        Assert.Equal(2, engaged);
    }

    [Theory]
    [InlineData("hive gone", "目标黑雾巢穴已消失，舰队返航", null)]
    [InlineData("hive out of range", "舰队已超出指挥距离，自动返航", "hive is out of command range")]
    [InlineData("squad drifted", "舰队已超出指挥距离，自动返航", "squad drifted out of command range")]
    public void TickReleasesTheSquads(string state, string tip, string warning)
    {
        // 70000 units the other side of the hive: the squads stay there, 140000 from the player.
        GameMain.mainPlayer.uPosition = new VectorLF3(-30000, 0, 0);
        // The launch succeeds from here, and the tip it shows is cleared so that only the release
        // tip is checked.
        Launch();
        RealtimeTip.Shown.Clear();
        switch (state)
        {
            case "hive gone": GameMain.spaceSector.astros[42].id = 0; break;
            case "hive out of range": GameMain.mainPlayer.uPosition = new VectorLF3(-36000, 0, 0); break;
            case "squad drifted": GameMain.mainPlayer.uPosition = new VectorLF3(110000, 0, 0); break;
        }
        // The tick releases the squads and queues the tip, and the frame after it shows the tip.
        Host.Tick();
        Host.Frame(Plugin);
        Assert.Equal(new[] { tip }, RealtimeTip.Shown);
        Assert.Equal("--", Orders());
        Assert.False(Module.moduleFleets[1].inCommand);
        LaunchedFleets(out int engaged, out _);
        Assert.Equal(0, engaged);
        // Both range cases expect their warning in two log lines. For "hive gone" the warning is
        // null, so the predicate matches no line and the count is 0.
        Assert.Equal(warning == null ? 0 : 2, ManualLogSource.Lines.Count(l => warning != null && l.Contains(warning)));
    }

    [Fact]
    public void SquadKeepsAttackingTheHiveEnemyAndGetsANewOneOnlyNearTheHiveWithAnEmptyTargetAfterItsCooldown()
    {
        // Launched 5000 units from the hive, the squads keep the enemy order they got at launch;
        // when that enemy dies they go on the position order and stay on it.
        GameMain.mainPlayer.uPosition = new VectorLF3(35000, 0, 0);
        // Launching 5000 units from the hive gives enemy orders on the first tick.
        Launch();
        var seen = new List<string>();
        Host.Tick();
        seen.Add(Orders());
        // Killing enemy 1 leaves the squads only their position order, and at this distance no new
        // enemy is assigned, so the next three ticks all read PP.
        GameMain.spaceSector.enemyPool[1].id = 0;
        for (int tick = 0; tick < 3; tick++)
        {
            Host.Tick();
            seen.Add(Orders());
        }
        Assert.Equal(new[] { "EE", "PP", "PP", "PP" }, seen);

        // Launched 2000 units from the hive; each time the game empties the targets, the squads
        // get the next enemy order only once the cooldown of the last one has run down.
        Module.moduleFleets[0].fleetId = Module.moduleFleets[1].fleetId = 0;
        GameMain.mainPlayer.uPosition = Host.NearHive;
        Launch();
        seen.Clear();
        // The targets are emptied at ticks 0 and 2. The first emptying is re-filled with an enemy
        // order on the same tick. After the second, the squads stay on position orders from tick 2
        // through tick 5 and get an enemy again only at tick 6, once the cooldown has run down.
        for (int tick = 0; tick < 8; tick++)
        {
            if (tick == 0 || tick == 2)
            {
                // Fleet returns a ref, so this clears the targets inside the pool itself.
                Fleet(0).target = Fleet(1).target = default;
            }
            Host.Tick();
            seen.Add(Orders());
        }
        Assert.Equal(new[] { "EE", "EE", "PP", "PP", "PP", "PP", "EE", "EE" }, seen);
    }

    [Fact]
    public void CleanupCancelsOrdersAtASectorAstroIdWithNoTargetAndLogsTheCount()
    {
        // Both of these point at an astro id in the sector with no target, so the tick cancels
        // their position order.
        int[] broken = { AddBrokenFleet(Host.HiveAstroId), AddBrokenFleet(1000003) };
        // Astro id 0 is not cancelled, and it is not part of the logged count of 2.
        int plain = AddBrokenFleet(0);
        Host.Tick();
        var fleets = GameMain.spaceSector.combatSpaceSystem.fleets.buffer;
        Assert.All(broken, id => Assert.False(fleets[id].hasPosOrder));
        Assert.True(fleets[plain].hasPosOrder);
        Assert.Contains("[Warning: EVE-NAV-D Drones] Cancelled 2 invalid fleet order(s) that would crash the space tick.", ManualLogSource.Lines);
    }

    [Fact]
    public void CollectAssignedCraftsListsTheCraftsOfTheAssignedSquads()
    {
        var crafts = new List<int> { 99 };
        FleetCommand.CollectAssignedCrafts(crafts);
        // The list starts with 99 and comes back empty, so the method clears it before filling it.
        Assert.Empty(crafts);
        Launch();
        FleetCommand.CollectAssignedCrafts(crafts);
        // Crafts are listed in slot order, one for each assigned squad.
        Assert.Equal(new[] { Fleet(0).craftId, Fleet(1).craftId }, crafts);
    }

    /// <summary>
    /// The total is dropped. The pool cursor is 1 while nothing has been added (a failed click
    /// expects 0 here), so cursor minus 1 counts fleets added to the pool.
    /// </summary>
    private static int LaunchedFleets(out int engaged, out int idle)
    {
        FleetCommand.GetCounts(out int total, out idle, out engaged);
        return GameMain.spaceSector.combatSpaceSystem.fleets.cursor - 1;
    }
}
