/*
 * Sends the player's space combat fleets at a hive and keeps those orders alive between ticks.
 * LaunchFromMenu calls LaunchFleetsAt, which launches and orders each eligible slot and records
 * the hive's astro id for that slot in _assignedHive. TickOrders runs before each combat tick and
 * reads that array to re-aim or release each slot, and GetCounts and CollectAssignedCrafts read it
 * for display. Messages wait in _pendingTip until the plugin's Update collects them with
 * TakePendingTip. SanitizeFleets is independent and scans every fleet in the sector, not only the
 * player's.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EveNavD.Core;
using EveNavD.Nav;

namespace EveNavD.Drones
{
    /// <summary>Issues space-fleet strike orders against a hive and keeps them standing.
    ///
    /// Each launched squad gets an attack order on an enemy that belongs to the hive when one is
    /// found in the sector's enemy pool, otherwise an attack-position order at the hive. Every
    /// tick the orders are re-checked: the squad is released when the hive is gone, when the hive
    /// is out of command range, or when the squad drifts too far from the player.</summary>
    internal static class FleetCommand
    {
        /// <summary>Base of the sector astro-id range.</summary>
        private const int SectorAstroIdBase = 1000000;

        /// <summary>Command leash: the hive must be this close to the player to launch, and the
        /// standing order survives only while the hive stays this close.</summary>
        private const double LeashRange = 75000.0;

        /// <summary>Squad drift leash: a fleet farther than this from the player is released.</summary>
        private const double SquadLeash = 78000.0;
        /// <summary>
        /// Only the first eight module slots are launched, tracked or counted here.
        /// </summary>
        private const int MaxSlots = 8;
        /// <summary>
        /// Holds a single message, so a second Tip before the next Update replaces the first.
        /// </summary>
        private static string _pendingTip;

        /// <summary>
        /// Indexed by module slot, not by fleet id: the hive astro id the slot is ordered against,
        /// or 0 when the slot has no standing order.
        /// </summary>
        private static readonly int[] _assignedHive = new int[MaxSlots];
        /// <summary>
        /// Indexed by module slot: ticks left before TickOrders may give that squad an enemy order
        /// again.
        /// </summary>
        private static readonly int[] _reissueCooldown = new int[MaxSlots];

        /// <summary>Can some fleet slot with fighters be launched right now?</summary>
        public static bool CanLaunch()
        {
            // Requires the player to be sailing with no local planet and at least one enabled
            // fleet with fighters. Energy and range are checked only at launch, so the entry can
            // be enabled and still report LowEnergy or TooFar.
            Player player = GameMain.mainPlayer;
            if (player == null || player.mecha == null || !player.sailing)
            {
                return false;
            }
            if (GameMain.localPlanet != null)
            {
                return false;
            }
            CombatModuleComponent cm = player.mecha.spaceCombatModule;
            if (cm == null || cm.moduleFleets == null)
            {
                return false;
            }
            for (int i = 0; i < cm.fleetCount; i++)
            {
                if (cm.moduleFleets[i].fleetEnabled && cm.FleetHasFighter(i))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Menu hook: launch fleets with fighters and attack the hive; publish the outcome as a
        /// pending tip the plugin's Update() forwards to Ui.Tip().</summary>
        public static void LaunchFromMenu(NavTarget hive)
        {
            // An invalid target returns without setting any tip.
            if (hive == null || !hive.valid)
            {
                return;
            }
            int count;
            // Example: two eligible slots that both receive orders give Ok with count 2 and a tip
            // naming the hive. NoModule and NoCraft fall through to the generic message.
            FleetResult result = LaunchFleetsAt(hive, out count);
            switch (result)
            {
                case FleetResult.Ok:
                    Tip(L10n.T("已派出 " + count + " 支太空舰队攻击 " + hive.name,
                        "Launched " + count + " fleet(s) at " + hive.name));
                    break;
                case FleetResult.NoFighters:
                    Tip(L10n.T("没有可用的太空舰队", "No space fleet with fighters"));
                    break;
                case FleetResult.LowEnergy:
                    Tip(L10n.T("机体能量过低，无法释放舰队", "Energy too low to launch the fleet"));
                    break;
                case FleetResult.OnPlanet:
                    Tip(L10n.T("只能在太空中释放舰队", "Fleets can only launch in space"));
                    break;
                case FleetResult.TooFar:
                    Tip(L10n.T("距离过远，需要靠近巢穴才能指挥舰队", "Too far: move closer to command the fleet"));
                    break;
                default:
                    Tip(L10n.T("无法释放太空舰队", "Cannot launch the space fleet"));
                    break;
            }
        }

        /// <summary>Launch every enabled fleet that has fighters and point a standing order at the
        /// hive. Returns the outcome and the number of squads that received the order.</summary>
        private static FleetResult LaunchFleetsAt(NavTarget hive, out int ordered)
        {
            ordered = 0;
            if (hive == null)
            {
                return FleetResult.NoCraft;
            }
            // The target is refreshed before its validity, position and astro id are read.
            hive.Refresh();
            if (!hive.valid)
            {
                return FleetResult.NoCraft;
            }

            Player player = GameMain.mainPlayer;
            if (player == null || player.mecha == null)
            {
                return FleetResult.NoModule;
            }
            CombatModuleComponent cm = player.mecha.spaceCombatModule;
            if (cm == null || cm.moduleFleets == null || cm.fleetCount <= 0)
            {
                return FleetResult.NoModule;
            }
            if (GameMain.localPlanet != null)
            {
                return FleetResult.OnPlanet;
            }

            // TickOrders later treats this id as a sector astro id and subtracts SectorAstroIdBase
            // to find the hive.
            int hiveAstroId = hive.astroId;
            if (hiveAstroId <= 0)
            {
                return FleetResult.NoCraft;
            }

            // Leash: we must be close enough to command the fleet.
            if ((hive.pos - player.uPosition).magnitude > LeashRange)
            {
                return FleetResult.TooFar;
            }

            SpaceSector sector = GameMain.spaceSector;
            if (sector == null || sector.combatSpaceSystem == null)
            {
                return FleetResult.NoModule;
            }
            // Module fleet ids index this buffer directly. An entry whose id differs from its
            // index is rejected.
            FleetComponent[] fleets = sector.combatSpaceSystem.fleets.buffer;
            if (fleets == null)
            {
                return FleetResult.NoModule;
            }

            // Fighters are checked before energy, so a player with neither sees NoFighters.
            bool anyFighters = false;
            for (int i = 0; i < cm.fleetCount; i++)
            {
                if (cm.moduleFleets[i].fleetEnabled && cm.FleetHasFighter(i))
                {
                    anyFighters = true;
                    break;
                }
            }
            if (!anyFighters)
            {
                return FleetResult.NoFighters;
            }

            // Do not launch while the mecha's energy is near empty.
            if (player.mecha.EnergyNearEmpty())
            {
                return FleetResult.LowEnergy;
            }
            // Set once per launch and not cleared here, even if no slot ends up with an order.
            cm.attackBuilding = true;
            int total = Math.Min(cm.fleetCount, MaxSlots);
            for (int s = 0; s < total; s++)
            {
                if (!cm.moduleFleets[s].fleetEnabled || !cm.FleetHasFighter(s))
                {
                    continue;
                }
                // A slot that already has a fleet out keeps it, and only a slot with fleetId 0 is
                // launched. fleetId is read again below, so a fleet launched here gets its order
                // in the same pass.
                if (cm.moduleFleets[s].fleetId == 0)
                {
                    cm.LaunchFleet(s, null, player);
                }
                cm.moduleFleets[s].inCommand = true;
                int fleetId = cm.moduleFleets[s].fleetId;
                // A slot with no usable fleet after launch is skipped: it gets no assignment and
                // is not counted in ordered.
                if (fleetId <= 0 || fleetId >= fleets.Length)
                {
                    continue;
                }
                ref FleetComponent fc = ref fleets[fleetId];
                if (fc.id != fleetId)
                {
                    continue;
                }
                // Attack an enemy of the hive if one is known, otherwise attack the hive's position.
                int enemyId = FindHiveEnemy(sector, hiveAstroId);
                if (enemyId > 0)
                {
                    IssueEnemyOrder(sector, ref fc, enemyId);
                }
                else
                {
                    IssuePosOrder(ref fc, hive.pos, player);
                }
                // Recording the hive here is what makes TickOrders take over this slot from the
                // next tick on.
                _assignedHive[s] = hiveAstroId;
                ordered++;
            }
            // Example: fighters were found but no slot produced a live fleet, so ordered stays 0
            // and NoCraft is returned.
            if (ordered <= 0)
            {
                return FleetResult.NoCraft;
            }
            return FleetResult.Ok;
        }

        /// <summary>Cancel the order of every fleet whose target has no type and no id but still
        /// carries an astro id in the sector range, so the space tick does not throw on it.</summary>
        public static void SanitizeFleets(CombatSpaceSystem system)
        {
            if (system == null)
            {
                return;
            }
            DataPool<FleetComponent> fleets = system.fleets;
            if (fleets == null)
            {
                return;
            }
            FleetComponent[] buf = fleets.buffer;
            if (buf == null)
            {
                return;
            }
            // Only ids below the pool cursor are scanned, capped at the buffer length. Index 0 is
            // skipped, and entries whose id differs from their index are ignored.
            int cursor = fleets.cursor;
            if (cursor > buf.Length)
            {
                cursor = buf.Length;
            }
            int cancelled = 0;
            for (int i = 1; i < cursor; i++)
            {
                ref FleetComponent fc = ref buf[i];
                if (fc.id != i)
                {
                    continue;
                }
                // The same empty target with astroId 0 is left alone; that is the state TickOrders
                // reads as a fleet with no order of its own.
                if (fc.target.type == ETargetType.None &&
                    fc.target.id == 0 &&
                    fc.target.astroId >= SectorAstroIdBase)
                {
                    fc.CancelOrder();
                    cancelled++;
                }
            }
            if (cancelled > 0)
            {
                Log.Warn("Cancelled " + cancelled + " invalid fleet order(s) that would crash the space tick.");
            }
        }

        /// <summary>Every tick, squads that are holding a standing hive order are tracked:
        /// <list type="bullet">
        /// <item>hive gone                                     → release, fleets return;</item>
        /// <item>hive or squad past the command leash          → release;</item>
        /// <item>otherwise keep them on the hive.</item>
        /// </list></summary>
        public static void TickOrders()
        {
            // Returns without touching any assignment when the player, combat module, sector or
            // fleet buffer is missing.
            Player player = GameMain.mainPlayer;
            if (player == null || player.mecha == null)
            {
                return;
            }
            CombatModuleComponent cm = player.mecha.spaceCombatModule;
            if (cm == null || cm.moduleFleets == null)
            {
                return;
            }
            SpaceSector sector = GameMain.spaceSector;
            if (sector == null || sector.combatSpaceSystem == null)
            {
                return;
            }
            FleetComponent[] fleets = sector.combatSpaceSystem.fleets.buffer;
            if (fleets == null)
            {
                return;
            }
            int total = Math.Min(cm.fleetCount, MaxSlots);
            for (int s = 0; s < total; s++)
            {
                // Slots with no standing hive order are skipped, so fleets the player directs by
                // other means are not changed here.
                int hiveAstroId = _assignedHive[s];
                if (hiveAstroId <= 0)
                {
                    continue;
                }
                int fleetId = cm.moduleFleets[s].fleetId;
                // A slot whose fleet is gone or recycled loses its assignment, and no order call
                // is made.
                if (fleetId <= 0 || fleetId >= fleets.Length)
                {
                    _assignedHive[s] = 0;
                    continue;
                }
                ref FleetComponent fc = ref fleets[fleetId];
                if (fc.id != fleetId)
                {
                    _assignedHive[s] = 0;
                    continue;
                }
                // Hive still alive?
                VectorLF3 hivePos;
                // The hive counts as gone when its sector astro entry is out of range or has id 0.
                // The order is cancelled and inCommand cleared before the slot is dropped.
                if (!TryGetHivePos(sector, hiveAstroId, out hivePos))
                {
                    _assignedHive[s] = 0;
                    fc.CancelOrder();
                    cm.moduleFleets[s].inCommand = false;
                    Tip("目标黑雾巢穴已消失，舰队返航");
                    continue;
                }
                // Leash — release and return home.
                if ((hivePos - player.uPosition).magnitude > LeashRange)
                {
                    // The leash uses the hive's current position against the player's, so the
                    // player flying away releases the squad even when the squad itself is near the
                    // hive.
                    _assignedHive[s] = 0;
                    fc.CancelOrder();
                    cm.moduleFleets[s].inCommand = false;
                    Tip("舰队已超出指挥距离，自动返航");
                    Log.Warn("Fleet released: hive is out of command range.");
                    continue;
                }
                VectorLF3 squadPos;
                // The drift check runs only when the craft's position resolves; otherwise it is
                // skipped and the slot stays assigned. SquadLeash allows 3000 units more than
                // LeashRange (78000 against 75000).
                bool squadPosKnown = TryGetSquadPos(sector, fc.craftId, out squadPos);
                if (squadPosKnown)
                {
                    if ((squadPos - player.uPosition).magnitude > SquadLeash)
                    {
                        _assignedHive[s] = 0;
                        fc.CancelOrder();
                        cm.moduleFleets[s].inCommand = false;
                        Tip("舰队已超出指挥距离，自动返航");
                        Log.Warn("Fleet released: squad drifted out of command range.");
                        continue;
                    }
                }
                // Keep them pointed at the hive.
                if (_reissueCooldown[s] > 0)
                {
                    // Decremented once for each tick that reaches this step.
                    _reissueCooldown[s]--;
                }
                cm.moduleFleets[s].inCommand = true;
                // Looked up again every tick, so when the first matching enemy dies the next live
                // one in pool order is used.
                int enemyId = FindHiveEnemy(sector, hiveAstroId);
                // True only when the fleet's target is completely empty, with no type, id or astro
                // id. Only in that state may an enemy order replace the position order.
                bool targetEmpty =
                    fc.target.type == ETargetType.None &&
                    fc.target.id == 0 &&
                    fc.target.astroId == 0;
                if (enemyId > 0 && targetEmpty && _reissueCooldown[s] <= 0)
                {
                    // Example: a squad 2500 units from the hive gets the enemy order; at 3500
                    // units, or with no resolved position, it falls through to the position order.
                    if (squadPosKnown && (squadPos - hivePos).magnitude < 3000.0)
                    {
                        // Close to the hive: attack its enemy and hold off for a few ticks.
                        IssueEnemyOrder(sector, ref fc, enemyId);
                        _reissueCooldown[s] = 6;
                        continue;
                    }
                }
                // A squad already attacking the hive's current enemy keeps that order.
                if (enemyId > 0 && fc.target.type == ETargetType.Enemy && fc.target.id == enemyId)
                {
                    continue;
                }
                // Otherwise push an attack-position order at the hive. The cooldown is left to run
                // down, so no enemy order follows until it reaches 0.
                IssuePosOrder(ref fc, hivePos, player);
            }
        }

        /// <summary>The craftId of every assigned fleet squad (for the mission ring). Empty when idle.</summary>
        public static void CollectAssignedCrafts(List<int> into)
        {
            // A null list returns unchanged. Otherwise the list is cleared first, so every early
            // return leaves it empty.
            if (into == null)
            {
                return;
            }
            into.Clear();
            Player player = GameMain.mainPlayer;
            if (player == null || player.mecha == null || player.mecha.spaceCombatModule == null)
            {
                return;
            }
            CombatModuleComponent cm = player.mecha.spaceCombatModule;
            if (cm.moduleFleets == null)
            {
                return;
            }
            SpaceSector sector = GameMain.spaceSector;
            if (sector == null || sector.combatSpaceSystem == null)
            {
                return;
            }
            FleetComponent[] fleets = sector.combatSpaceSystem.fleets.buffer;
            if (fleets == null)
            {
                return;
            }
            int total = Math.Min(cm.fleetCount, MaxSlots);
            for (int s = 0; s < total; s++)
            {
                // Only slots with a standing hive order and a live craft add an id, at most one
                // per slot.
                if (_assignedHive[s] <= 0)
                {
                    continue;
                }
                int fleetId = cm.moduleFleets[s].fleetId;
                if (fleetId <= 0 || fleetId >= fleets.Length)
                {
                    continue;
                }
                ref FleetComponent fc = ref fleets[fleetId];
                if (fc.id == fleetId && fc.craftId > 0)
                {
                    into.Add(fc.craftId);
                }
            }
        }

        /// <summary>Counts for the status row: total squads with fighters, idle, engaged.</summary>
        public static void GetCounts(out int total, out int idle, out int engaged)
        {
            // Example: three enabled slots with fighters, one assigned, one out with no assignment
            // and one with fleetId 0, give total 3, engaged 1 and idle 1. Engaged takes priority
            // over idle, and a slot with no fleet out counts only in total.
            total = 0;
            idle = 0;
            engaged = 0;
            Player player = GameMain.mainPlayer;
            if (player == null || player.mecha == null)
            {
                return;
            }
            CombatModuleComponent cm = player.mecha.spaceCombatModule;
            if (cm == null || cm.moduleFleets == null)
            {
                return;
            }
            int n = Math.Min(cm.fleetCount, MaxSlots);
            for (int i = 0; i < n; i++)
            {
                if (!cm.moduleFleets[i].fleetEnabled || !cm.FleetHasFighter(i))
                {
                    continue;
                }
                total++;
                if (_assignedHive[i] > 0)
                {
                    engaged++;
                }
                else if (cm.moduleFleets[i].fleetId > 0)
                {
                    idle++;
                }
            }
        }

        /// <summary>Returns the pending tip once and clears it.</summary>
        public static string TakePendingTip()
        {
            // Read-and-clear, so each message is shown at most once.
            string tip = _pendingTip;
            _pendingTip = null;
            return tip;
        }

        /// <summary>Order the fleet to attack the given enemy.</summary>
        private static void IssueEnemyOrder(SpaceSector sector, ref FleetComponent fc, int enemyId)
        {
            SkillTarget t = new SkillTarget();
            t.type = ETargetType.Enemy;
            t.id = enemyId;
            // The order's astro id is the enemy's originAstroId, even when the match was made on
            // its current astroId.
            t.astroId = sector.enemyPool[enemyId].originAstroId;
            fc.GiveAttackTargetOrder(ref t);
        }

        /// <summary>Order the fleet to attack the hive's position, seen from the player.</summary>
        private static void IssuePosOrder(ref FleetComponent fc, VectorLF3 hivePos, Player player)
        {
            // The order is built from the player's current position and rotation, with the hive
            // position as the destination.
            Quaternion rot = player.uRotation;
            VectorLF3 playerPos = player.uPosition;
            fc.GiveAttackPosOrder(ref playerPos, ref rot, hivePos, true);
        }

        /// <summary>Find a live, non-invincible enemy pool entry whose astroId or originAstroId
        /// matches the hive. Returns 0 when there is none.</summary>
        private static int FindHiveEnemy(SpaceSector sector, int hiveAstroId)
        {
            EnemyData[] pool = sector.enemyPool;
            if (pool == null)
            {
                return 0;
            }
            // The scan is bounded by both the array length and the sector's enemy cursor. Index 0
            // and entries whose id differs from their index are skipped, and the lowest matching
            // index wins.
            int cursor = Math.Min(pool.Length, sector.enemyCursor);
            for (int i = 1; i < cursor; i++)
            {
                ref EnemyData ed = ref pool[i];
                if (ed.id != i)
                {
                    continue;
                }
                if (ed.isInvincible)
                {
                    continue;
                }
                if (ed.astroId == hiveAstroId || ed.originAstroId == hiveAstroId)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>The squad root's position in the player uPos frame, for the leash.</summary>
        private static bool TryGetSquadPos(SpaceSector sector, int craftId, out VectorLF3 uPos)
        {
            // Fails when the galaxy is missing, the craft id is out of range or recycled, or the
            // craft's astro id is outside the galaxy table or unused.
            uPos = default;
            GameData data = GameMain.data;
            if (data == null || data.galaxy == null || sector == null)
            {
                return false;
            }
            CraftData[] pool = sector.craftPool;
            if (pool == null || craftId <= 0 || craftId >= pool.Length)
            {
                return false;
            }
            ref CraftData cd = ref pool[craftId];
            if (cd.id != craftId)
            {
                return false;
            }
            AstroData[] astros = data.galaxy.astrosData;
            if (astros == null || cd.astroId <= 0 || cd.astroId >= astros.Length)
            {
                return false;
            }
            ref AstroData ad = ref astros[cd.astroId];
            if (ad.id <= 0)
            {
                return false;
            }
            // The craft's position is local to its astro, so it is rotated by the astro's rotation
            // and then offset by the astro's universe position.
            uPos = ad.uPos + Maths.QRotateLF(ad.uRot, cd.pos);
            return true;
        }

        /// <summary>Position of an astro from the sector's local tables, in the player uPos frame.</summary>
        private static bool TryGetHivePos(SpaceSector sector, int astroId, out VectorLF3 pos)
        {
            // Unlike TryGetSquadPos, this reads the sector's own astro table, indexed by astroId
            // minus SectorAstroIdBase. Example: astro id 1000042 reads entry 42, and any id below
            // the base gives a negative index and fails.
            pos = default;
            AstroData[] astros = sector.astros;
            if (astros == null)
            {
                return false;
            }
            int localId = astroId - SectorAstroIdBase;
            if (localId < 0 || localId >= astros.Length)
            {
                return false;
            }
            ref AstroData ad = ref astros[localId];
            // An entry with id 0 is treated as a hive that is gone, which makes TickOrders release
            // the squad.
            if (ad.id == 0)
            {
                return false;
            }
            pos = ad.uPos;
            return true;
        }

        /// <summary>
        /// Only stores the message; nothing is shown until the plugin's Update takes it.
        /// </summary>
        private static void Tip(string message)
        {
            _pendingTip = message;
        }
    }

    /// <summary>
    /// NoModule and NoCraft have no message of their own in LaunchFromMenu and share the generic
    /// tip.
    /// </summary>
    internal enum FleetResult
    {
        Ok = 0,
        NoModule = 1,
        OnPlanet = 2,
        NoFighters = 3,
        LowEnergy = 4,
        NoCraft = 5,
        TooFar = 6,
    }
}
