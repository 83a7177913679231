/*
 * Loads per-layout tool ability settings from a JSON file and syncs sentry pickups and mine moves
 * over the network. The constructor applies the Harmony patches, registers the handler type with
 * IL2CPP and registers both network events. Initialize writes a template file when none exists,
 * then loads it and sorts each layout's changes by level; LevelReached picks the active entry and
 * LevelCleanup resets it to defaults. Sentry pickups are requested from the master, which
 * validates the sentry, adds its ammo and rebroadcasts before despawning it, while mine moves are
 * broadcast and applied locally at once.
 */
using AK;
using GameData;
using GTFO.API;
using GTFuckingXP.Extensions;
using GTFuckingXP.Information.Level;
using Player;
using SNetwork;
using System.IO;
using UnityEngine;
using XpExpansions.Information;
using XpExpansions.Information.ToolAbility;
using XpExpansions.Patches.ToolAbility;
using XpExpansions.Util;

namespace XpExpansions.Manager;

public class ToolAbilityManager : BaseManager
{
    public const string ExpansionID = "Landalio.ToolAbility";
    private const string _expansionFileName = "ToolAbilityExpansion.json";

    /// <summary>
    /// A default-constructed entry has both recalls and mine moving off, with speeds of 1.
    /// </summary>
    public static ToolAbilityData.LevelData ActiveAbility { get; private set; } = new();
    private static List<ToolAbilityData> JsonData = new();
    public static event Action<Item>? OnSentryPickup;

    private const string PickupNetworkID = "ToolAbilityPickup";
    private const string MoveMineNetworkID = "ToolAbilityMoveMine";

    public ToolAbilityManager()
    {
        var harmony = new HarmonyLib.Harmony(ExpansionID);
        harmony.PatchAll(typeof(PlayerPatches));
        harmony.PatchAll(typeof(SentryPatches));
        harmony.PatchAll(typeof(MinePatches));

        Il2CppInterop.Runtime.Injection.ClassInjector.RegisterTypeInIl2Cpp<ToolAbilityHandler>();

        NetworkAPI.RegisterEvent<PickupSentryData>(PickupNetworkID, ReceivePickupSentry);
        NetworkAPI.RegisterEvent<MoveMineData>(MoveMineNetworkID, MoveMine);
    }

    public override void Initialize()
    {
        this.WriteDefaultJsonBlocks();
        this.UpdateEverything();
    }

    public override void LevelCleanup()
    {
        ActiveAbility = new();
    }

    public override void LevelReached(PlayerAgent player, Level level)
    {
        if (player.TryGetFullActiveLevel(out var fullLevel))
        {
            var levelLayoutID = fullLevel.Layout.PersistentId;
            var datablock = JsonData.Find(it => it.LevelLayoutID == levelLayoutID);

            if (datablock != null)
            {
                // We backwards iterate to more quickly access the go-to expansion data
                for (var i = datablock.DataChanges.Count - 1; i >= 0; i--)
                {
                    var element = datablock.DataChanges[i];

                    // Changes are sorted ascending on load, so the first match from the end is the
                    // highest Level not above the current one: with entries 0, 5 and 10 at level
                    // 7, entry 5 wins. With no match, or no block for the layout, ActiveAbility
                    // keeps its previous value.
                    if (element.Level <= level.LevelNumber)
                    {
                        ActiveAbility = element;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates the folder and template file only when missing, so an edited file is not
    /// overwritten.
    /// </summary>
    private void WriteDefaultJsonBlocks()
    {
        if (!Directory.Exists(FolderPath))
            Directory.CreateDirectory(FolderPath);

        var expansionFilePath = Path.Combine(FolderPath, _expansionFileName);

        if (!File.Exists(expansionFilePath))
        {
            File.WriteAllText(expansionFilePath, ExpJson.Serialize(ToolAbilityData.Template));
        }
    }

    /// <summary>
    /// Sorting by Level here is what the backward scan in LevelReached depends on.
    /// </summary>
    private void UpdateEverything()
    {
        JsonData = ExpJson.Deserialize<List<ToolAbilityData>>(File.ReadAllText(Path.Combine(FolderPath, _expansionFileName)));

        foreach (var datablock in JsonData)
        {
            datablock.DataChanges.Sort((x, y) => x.Level.CompareTo(y.Level));
        }
    }

    /// <summary>
    /// Sends only the player and the sentry's replicator to the master; the ammo is filled in
    /// there.
    /// </summary>
    public static void DoSentryPickup(PlayerAgent player, SentryGunInstance sentry)
    {
        PickupSentryData data = new();
        data.player.Set(player);
        data.sentry.SetID(sentry.Replicator);
        NetworkAPI.InvokeEvent(PickupNetworkID, data, SNet.Master, SNet_ChannelType.GameNonCritical);
    }
    /// <summary>
    /// The packet carries the new pose and a course node for the new position; it is sent out, then
    /// MoveMine applies it locally with a sender of 0, which it does not use.
    /// </summary>
    public static void DoMineMove(MineDeployerInstance mine, UnityEngine.Vector3 newPos, UnityEngine.Quaternion rotation)
    {
        MoveMineData data = new();
        data.mine.SetID(mine.Replicator);
        data.position = newPos;
        data.rotation = rotation;
        data.courseNode.Set(Util.DoorUtil.GetCorrectNode(newPos, ((Agents.Agent)mine.Owner).CourseNode));
        NetworkAPI.InvokeEvent(MoveMineNetworkID, data, SNet_ChannelType.GameNonCritical);
        MoveMine(0, data);
    }

    /// <summary>
    /// Non-master clients receive the master's rebroadcast and apply it with the ammo it carries.
    /// The master drops requests for unknown or dead sentries; otherwise it copies the sentry's
    /// remaining ammo into the packet, rebroadcasts it, applies it itself and then despawns the
    /// sentry.
    /// </summary>
    private static void ReceivePickupSentry(ulong _, PickupSentryData packet)
    {
        if (!packet.player.TryGet(out var player))
            return;

        if (!SNet.IsMaster)
        {
            PickupSentry(player, packet.ammo);
            return;
        }

        if (!packet.sentry.TryGetID(out var replicator) || replicator == null)
            return;
        
        var sentry = replicator.ReplicatorSupplier.Cast<SentryGunInstance>();
        if (!sentry.Alive)
            return;

        packet.ammo = sentry.Ammo;
        NetworkAPI.InvokeEvent(PickupNetworkID, packet, SNet_ChannelType.GameNonCritical);
        PickupSentry(player, packet.ammo);
        ItemReplicationManager.DeSpawn(replicator);
    }
    private static void PickupSentry(PlayerAgent player, float ammo)
    {
        var playerOwner = player.Owner;
        // && binds tighter than ||, so this is true for the local player, or for a bot while this
        // machine is master.
        var isBotOrLocal = playerOwner.IsLocal || playerOwner.IsBot && SNet.IsMaster;
        var backpack = PlayerBackpackManager.GetBackpack(playerOwner);
        bool hasBackpack = backpack.TryGetBackpackItem(InventorySlot.GearClass, out var item);

        // A gear-class item not in Weapon status is switched back; the local player, or a bot on
        // the master, sends the synced status change, while other players only have the instance
        // shown.
        if (hasBackpack && item.Status != eInventoryItemStatus.Weapon)
        {
            item.Status = eInventoryItemStatus.Weapon;

            if (isBotOrLocal)
            {
                var pInventoryItemStatus = new pInventoryItemStatus();
                pInventoryItemStatus.sourcePlayer.SetPlayer(playerOwner);
                pInventoryItemStatus.slot = InventorySlot.GearClass;
                pInventoryItemStatus.status = eInventoryItemStatus.Weapon;
                PlayerBackpackManager.InventoryItemStatusChange(pInventoryItemStatus);
            }
            else
            {
                backpack.ShowHideInstance(item, true);
            }

            // The local player refreshes the HUD slot; for remote players the item is placed back
            // into their synced inventory.
            if(playerOwner.IsLocal)
            {
                GuiManager.PlayerLayer.Inventory.UpdateItemUI(item, player.Inventory.WieldedSlot);
            }
            else
            {
                player.Inventory.Cast<PlayerInventorySynced>().PlaceBackpackItem(item, InventorySlot.GearClass);
            }

            if (playerOwner.IsInSlot)
            {
                GuiManager.MainMenuLayer.PageMap.m_inventory[playerOwner.PlayerSlotIndex()].UpdateItemUI(item);
            }
        }

        // Only the machine controlling the player writes the returned ammo into the class tool
        // pack; the event fires whenever the gear item exists.
        if (isBotOrLocal)
        {
            backpack.AmmoStorage.UpdateAmmoInPack(AmmoType.ClassTool, ammo);
        }

        if(hasBackpack)
        {
            OnSentryPickup?.Invoke(item.Instance);
        }
    }
    /// <summary>
    /// Unknown replicators are ignored; otherwise the pose is set directly, and the course node is
    /// updated when it resolves.
    /// </summary>
    private static void MoveMine(ulong _, MoveMineData data)
    {
        if (!data.mine.TryGetID(out var replicator) || replicator == null)
            return;

        var mine = replicator.ReplicatorSupplier.Cast<MineDeployerInstance>();
        var transform = mine.transform;
        transform.position = data.position;
        transform.rotation = data.rotation;

        if (data.courseNode.TryGet(out var courseNode))
            mine.m_courseNode = courseNode;

        // No detection, it isn't on the floor anymore
        mine.m_detection.DetectionRange = 0;
        mine.Sound.Post(EVENTS.STICKYMINEATTACH, data.position);

    }

    /// <summary>
    /// Network payload for a pickup; ammo is left unset on the request and filled in by the master.
    /// </summary>
    private struct PickupSentryData
    {
        public Agents.pPlayerAgent player;
        public SNetStructs.pReplicator sentry;
        public float ammo;
    }
    private struct MoveMineData
    {
        public SNetStructs.pReplicator mine;
        public AIGraph.pCourseNode courseNode;
        public UnityEngine.Vector3 position;
        public UnityEngine.Quaternion rotation;
    }
}
