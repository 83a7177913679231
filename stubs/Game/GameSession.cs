// Stand-in for the game's own flow, which the example and the tests drive: a level started on a layout with the
// local player spawned and armed, frames played, XP levels reached, packs used and the level cleaned up.
using AIGraph;
using Gear;
using GameData;
using GTFO.API;
using GTFuckingXP.Extensions;
using GTFuckingXP.Information.Level;
using Player;
using SNetwork;
using UnityEngine;

public static class GameSession
{
    // A power of two, so that timed progress adds up exactly.
    public const float FrameTime = 1f / 16;

    // Two rooms side by side in reality and one in another dimension, each 20 m wide along x.
    public static AIG_CourseNode[] Nodes { get; private set; } = Array.Empty<AIG_CourseNode>();

    public static LocalPlayerAgent StartLevel(uint layoutId, bool asMaster = true)
    {
        Engine.DestroyAll();
        SNet_Replicator.s_replicators.Clear();
        PlayerBackpackManager.s_backpacks.Clear();
        NetworkAPI.Sent.Clear();
        InputMapper.ReleaseAll();
        FocusStateManager.CurrentState = eFocusState.FPS;
        SNet.LocalPlayer = new() { Lookup = 1 };
        SNet.Master = asMaster ? SNet.LocalPlayer : new() { Lookup = 2, m_slot = 1 };
        AIG_CourseNode.s_nodes.Clear();
        Nodes = new AIG_CourseNode[]
        {
            new(eDimensionIndex.Reality, new(-10, 0, -10), new(10, 5, 10)),
            new(eDimensionIndex.Reality, new(10, 0, -10), new(30, 5, 10)),
            new(eDimensionIndex.Dimension_1, new(10, 0, -10), new(30, 5, 10)),
        };
        LevelExtensions.s_activeLevel = new(new LevelLayoutDataBlock { PersistentId = layoutId });
        GuiManager.Setup();

        var player = new GameObject("LocalPlayer").AddComponent<LocalPlayerAgent>();
        player.CourseNode = Nodes[0];
        player.Setup();
        var backpack = PlayerBackpackManager.GetBackpack(player.Owner);
        backpack.m_items[InventorySlot.GearStandard] = new() { Instance = NewTool<ItemEquippable>("Pistol", player) };
        foreach (var type in new[] { AmmoType.Standard, AmmoType.Special })
            backpack.AmmoStorage.UpdateAmmoInPack(type, backpack.AmmoStorage.m_max[type] / 2);
        EquipClassTool(player, mineDeployer: false);
        return player;
    }

    // The class tool in the backpack: a sentry gun with 100 of 200 rounds, or a mine deployer with 2 of 3 mines.
    public static void EquipClassTool(PlayerAgent player, bool mineDeployer)
    {
        var backpack = PlayerBackpackManager.GetBackpack(player.Owner);
        if (backpack.TryGetBackpackItem(InventorySlot.GearClass, out var old))
            UnityEngine.Object.Destroy(old.Instance.gameObject);
        backpack.m_items[InventorySlot.GearClass] = new()
        {
            Instance = mineDeployer ? NewTool<MineDeployerFirstPerson>("MineDeployer", player) : NewTool<SentryGunFirstPerson>("SentryGun", player)
        };
        backpack.AmmoStorage.m_max[AmmoType.ClassTool] = mineDeployer ? 3 : 200;
        backpack.AmmoStorage.UpdateAmmoInPack(AmmoType.ClassTool, mineDeployer ? 2 : 100);
        player.Inventory.Wield(InventorySlot.GearStandard);
    }

    private static T NewTool<T>(string name, PlayerAgent owner) where T : ItemEquippable
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var tool = go.AddComponent<T>();
        tool.Owner = owner;
        return tool;
    }

    public static void Frames(int count = 1)
    {
        for (var i = 0; i < count; i++)
        {
            Clock.Delta = FrameTime;
            Engine.Update();
        }
    }

    public static void Hold(InputAction action, int frames)
    {
        InputMapper.Press(action);
        Frames(frames);
        InputMapper.Release(action);
    }

    public static void Tap(InputAction action) => Hold(action, 1);

    public static void ReachLevel(PlayerAgent player, int levelNumber) => LevelExtensions.LevelReached(player, levelNumber);

    public static void CleanupLevel() => LevelAPI.LevelCleanup();

    public static void UsePack(PlayerAgent player, eResourceContainerSpawnType packType, float amountRel)
    {
        var pack = NewTool<ResourcePackFirstPerson>("ResourcePack", player);
        pack.m_packType = packType;
        pack.m_amountRel = amountRel;
        pack.ApplyPack();
        UnityEngine.Object.Destroy(pack.gameObject);
    }
}
