/*
 * Tests sentry recall, mine recall and mine moving on layout 7, whose level 5 entry turns these
 * on. Each test places gear by aiming and tapping Fire, then holds or taps input over frames. It
 * checks the scene objects, the tool's status and ammo, and the network events that were sent.
 */
using GTFO.API;
using Player;
using SNetwork;
using UnityEngine;
using Xunit;
using XpExpansions.Manager;
using Object = UnityEngine.Object;

namespace XpExpansions.Tests;

public class ToolAbilityTests
{
    private static void Aim(PlayerAgent player, Vector3 point, Vector3 normal) => player.AimHit = new() { point = point, normal = normal };

    /// <summary>
    /// Game.Start clears the previous level first, so Single finds just this test's sentry.
    /// </summary>
    private static SentryGunInstance PlaceSentry(PlayerAgent player)
    {
        player.Inventory.Wield(InventorySlot.GearClass);
        Aim(player, new(0, 0, 2), Vector3.up);
        GameSession.Tap(InputAction.Fire);
        return Object.FindObjectsOfType<SentryGunInstance>().Single();
    }

    private static (PlayerAgent, MineDeployerInstance[]) PlaceTwoMines()
    {
        // Level 9 takes the level 5 entry, which enables both MoveMines and MineRecall.
        var player = Game.Start(Game.Layout, 9);
        GameSession.EquipClassTool(player, mineDeployer: true);
        player.transform.position = new(9, 0, 0);
        player.Inventory.Wield(InventorySlot.GearClass);
        Aim(player, new(8, 0, 2), Vector3.up);
        GameSession.Tap(InputAction.Fire);
        Aim(player, new(7, 0, -1), Vector3.up);
        GameSession.Tap(InputAction.Fire);
        return (player, Object.FindObjectsOfType<MineDeployerInstance>());
    }

    [Fact]
    public void SentryRecall_HoldingUse_ReturnsTheToolWithTheSentrysAmmo()
    {
        var player = Game.Start(Game.Layout, 9);
        var sentry = PlaceSentry(player);
        Item? pickedUp = null;
        Action<Item> onPickup = item => pickedUp = item;
        // The handler is removed before the assertions.
        ToolAbilityManager.OnSentryPickup += onPickup;

        // 0.5 s to start, then the 2 s pickup at speed 2, in frames of 1/16 s.
        InputMapper.Press(InputAction.Use);
        // The 23 frames stop short of 1 + 8 + 16 = 25, so the sentry still stands; the two frames
        // that follow reach 25 and complete the pickup.
        GameSession.Frames(1 + 8 + 14);
        Assert.True(sentry != null);
        GameSession.Frames(2);
        InputMapper.Release(InputAction.Use);
        ToolAbilityManager.OnSentryPickup -= onPickup;

        Assert.True(sentry == null);
        Assert.Equal(eInventoryItemStatus.Weapon, Game.Tool(player).Status);
        // The tool gets its ammo back from the sentry: 100 rounds.
        Assert.Equal(100, Game.Ammo(player, AmmoType.ClassTool));
        Assert.Same(Game.Tool(player).Instance, pickedUp);
    }

    [Fact]
    public void SentryRecall_PressingUseAgain_Cancels()
    {
        var player = Game.Start(Game.Layout, 9);
        var sentry = PlaceSentry(player);

        // Twelve frames of holding start the recall, and the tap that follows cancels it, so the
        // sentry remains and the interaction prompt is hidden.
        GameSession.Hold(InputAction.Use, 12);
        GameSession.Tap(InputAction.Use);
        GameSession.Frames(40);

        Assert.True(sentry != null);
        Assert.False(Object.FindObjectsOfType<PUI_InteractionPrompt>().Single().m_visible);
    }

    [Fact]
    public void SentryRecall_DoesNothing_WithTheAbilityOff_AndWaitsOutOfFpsFocus()
    {
        // Level 1 is below the level 2 entry, so SentryRecall is off and sixty frames of holding
        // do nothing.
        var sentry = PlaceSentry(Game.Start(Game.Layout, 1));
        GameSession.Hold(InputAction.Use, 60);
        Assert.True(sentry != null);

        sentry = PlaceSentry(Game.Start(Game.Layout, 9));
        // While the focus is Map, holding Use does nothing; once back in FPS focus, thirty frames
        // are enough, as they exceed the 25 frames the pickup takes.
        FocusStateManager.CurrentState = eFocusState.Map;
        GameSession.Hold(InputAction.Use, 60);
        Assert.True(sentry != null);

        FocusStateManager.CurrentState = eFocusState.FPS;
        GameSession.Hold(InputAction.Use, 30);
        Assert.True(sentry == null);
    }

    [Fact]
    public void SentryRecall_OnAClient_AsksTheMaster_AndTakesTheToolBackFromItsAnswer()
    {
        var player = Game.Start(Game.Layout, 9, asMaster: false);
        var sentry = PlaceSentry(player);

        GameSession.Hold(InputAction.Use, 30);
        // A client sends exactly one event, to the master, and keeps the tool Deployed with the
        // sentry in place until the answer arrives.
        var (eventName, packet, target) = NetworkAPI.Sent.Single();
        Assert.Same(SNet.Master, target);
        Assert.True(sentry != null);
        Assert.Equal(eInventoryItemStatus.Deployed, Game.Tool(player).Status);

        // The master answers with the sentry's ammo.
        packet.GetType().GetField("ammo")!.SetValue(packet, 80f);
        NetworkAPI.Receive(SNet.Master.Lookup, eventName, packet);

        Assert.Equal(eInventoryItemStatus.Weapon, Game.Tool(player).Status);
        Assert.Equal(80, Game.Ammo(player, AmmoType.ClassTool));
    }

    [Fact]
    public void MineRecall_HoldingGearSync_PicksUpEveryMine_WithTheEmptyDeployerWieldable()
    {
        var (player, mines) = PlaceTwoMines();
        Assert.Equal(2, mines.Length);
        // Placing two mines empties the deployer.
        Assert.Equal(0, Game.Ammo(player, AmmoType.ClassTool));

        // Both wields must succeed even with zero ammo.
        Assert.True(player.Inventory.Wield(InventorySlot.GearStandard));
        Assert.True(player.Inventory.Wield(InventorySlot.GearClass));
        // Each recalled mine gives one round back, so recalling two mines raises the ammo from 0
        // to 2.
        GameSession.Hold(InputAction.GearSync, 30);

        Assert.All(mines, mine => Assert.True(mine == null));
        Assert.Equal(2, Game.Ammo(player, AmmoType.ClassTool));
    }

    [Fact]
    public void MineMove_PlacesTheMineAtTheAimedPoint_OnlyWhereItCanBePlaced()
    {
        var (player, mines) = PlaceTwoMines();
        var mine = mines.Single(it => it.transform.position.x == 8);

        // Aims at the mine, presses Interact, aims at the target with the given normal, waits two
        // frames and then releases.
        void Move(Vector3 from, Vector3 to, Vector3 normal)
        {
            Aim(player, from, Vector3.up);
            GameSession.Frames();
            InputMapper.Press(InputAction.Interact);
            GameSession.Frames();
            Aim(player, to, normal);
            GameSession.Frames(2);
            InputMapper.Release(InputAction.Interact);
            GameSession.Frames();
        }

        // After the move, the mine sits at the aimed point with its forward along +x, belongs to
        // GameSession.Nodes[1] and has a detection range of 0. A ToolAbilityMoveMine event was
        // also sent with no single target.
        Move(new(8, 0, 2), new(11.5f, 1, 0), new(-1, 0, 0));
        Assert.Equal(new Vector3(11.5f, 1, 0), mine.transform.position);
        Assert.Equal(1, mine.transform.forward.x, 3);
        Assert.Same(GameSession.Nodes[1], mine.m_courseNode);
        Assert.Equal(0, mine.m_detection.DetectionRange);
        Assert.Contains(NetworkAPI.Sent, sent => sent.EventName == "ToolAbilityMoveMine" && sent.Target == null);

        // Aiming at (20, 0, 0) is refused, so the mine stays where the last move put it.
        Move(new(11.5f, 1, 0), new(20, 0, 0), Vector3.up);
        Assert.Equal(new Vector3(11.5f, 1, 0), mine.transform.position);
    }
}
