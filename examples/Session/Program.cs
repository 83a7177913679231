// The README's example: the mod loader's part (load the plug-in) and the game's (one short session on the
// stand-in game), printing what the game's state shows after each step.
// Usage: dotnet run -- [level layout id] [XP level]
using System.Reflection;
using BepInEx.Unity.IL2CPP;
using Gear;
using Player;
using UnityEngine;
using Object = UnityEngine.Object;

// Both arguments are optional: the layout id defaults to 1 and the XP level to 5, and a value that
// isn't a number makes Parse throw.
var layoutId = args.Length > 0 ? uint.Parse(args[0]) : 1;
var levelNumber = args.Length > 1 ? int.Parse(args[1]) : 5;

// This runs each BepInPlugin class's Load, which creates the managers, reads their JSON files and
// subscribes them to the level-reached and cleanup events, so it must come before ReachLevel or no
// manager hears the level.
IL2CPPChainloader.LoadPlugins(Assembly.Load("XpExpansions"));
var player = GameSession.StartLevel(layoutId);
// Each manager takes, from the block for this layout id, the entry with the highest level at or
// below levelNumber. A manager whose file has no block for this layout or no such entry changes
// nothing.
GameSession.ReachLevel(player, levelNumber);
Console.WriteLine($"Level layout {layoutId}, XP level {levelNumber}");
// The same storage object is read by every Show below, so the printed ammo follows each step.
var storage = PlayerBackpackManager.GetBackpack(player.Owner).AmmoStorage;
// Single throws unless exactly one interaction prompt exists at this point.
var prompt = Object.FindObjectsOfType<PUI_InteractionPrompt>().Single();

void Show(string step)
{
    Console.WriteLine($"\n{step}");
    foreach (var item in Object.FindObjectsOfType<ItemInLevel>())
    {
        // The node is null for a sentry; the else branch casts to MineDeployerInstance, so only
        // sentries and mines are expected in the level.
        var node = (item as MineDeployerInstance)?.m_courseNode;
        var detail = item is SentryGunInstance sentry ? $"ammo {sentry.Ammo}"
            : $"facing {item.transform.forward}, course node {node!.NodeID}, detection {((MineDeployerInstance)item).m_detection.DetectionRange}";
        Console.WriteLine($"  {item.name} at {item.transform.position}, {detail}");
    }
    // The GearClass slot is always filled by StartLevel or EquipClassTool, which is why tool is
    // taken as non-null.
    PlayerBackpackManager.GetBackpack(player.Owner).TryGetBackpackItem(InventorySlot.GearClass, out var tool);
    Console.WriteLine($"  player at {player.transform.position}, {player.Locomotion.m_currentStateEnum}, vertical speed {player.Locomotion.VerticalVelocity.y:0.##}"
        + $", health {player.Damage.Health:0.##}, infection {player.Damage.Infection:0.##}");
    Console.WriteLine($"  ammo: standard {storage.GetAmmo(AmmoType.Standard):0.#}, special {storage.GetAmmo(AmmoType.Special):0.#}"
        + $", tool {storage.GetAmmo(AmmoType.ClassTool):0.#} ({tool!.Instance.name} {tool.Status})");
    if (prompt != null && prompt.m_visible)
        Console.WriteLine($"  prompt: {prompt.Text}");
}

// Tools place their item at the hit point, facing into the surface given by the normal.
void Aim(Vector3 point, Vector3 normal) => player.AimHit = new() { point = point, normal = normal };

// Holds the button until the condition holds or ten seconds pass; returns the seconds held.
float HoldUntil(InputAction action, Func<bool> done)
{
    InputMapper.Press(action);
    var frames = 0;
    while (!done() && frames < 160)
    {
        GameSession.Frames();
        frames++;
    }
    InputMapper.Release(action);
    GameSession.Frames();
    return frames * GameSession.FrameTime;
}

Show("Spawned");

player.Inventory.Wield(InventorySlot.GearClass);
Aim(new(0, 0, 2), Vector3.up);
// Tap holds Fire for one frame, which is the frame on which the button is down; the extra frame
// after it lets the placement show.
GameSession.Tap(InputAction.Fire);
GameSession.Frames();
Show("Sentry placed");

// The button stays held through 16 frames (1 s). HoldUntil's own Press keeps this earlier press,
// so the hold goes on without a new press, and the 1 s is added to its result.
InputMapper.Press(InputAction.Use);
GameSession.Frames(16);
Show("Use held 1 s");
var seconds = 1 + HoldUntil(InputAction.Use, () => Object.FindObjectsOfType<SentryGunInstance>().Length == 0);
Show($"Use held {seconds} s in all");

GameSession.EquipClassTool(player, mineDeployer: true);
// From (9,0,0), both aim points below are √5, about 2.24 m away, within the 3 m placement range.
// The deployer starts with 2 mines, so these two placements use them up.
player.transform.position = new(9, 0, 0);
player.Inventory.Wield(InventorySlot.GearClass);
Aim(new(8, 0, 2), Vector3.up);
GameSession.Tap(InputAction.Fire);
Aim(new(7, 0, -1), Vector3.up);
GameSession.Tap(InputAction.Fire);
GameSession.Frames();
Show("Two mines placed");

Aim(new(8, 0, 2), Vector3.up);
GameSession.Frames();
InputMapper.Press(InputAction.Interact);
GameSession.Frames();
// x 11.5 lies in the second Reality room (x 10 to 30); the printed facing and course node show
// where the first mine ended up.
Aim(new(11.5f, 1, 0), new(-1, 0, 0));
GameSession.Frames(2);
InputMapper.Release(InputAction.Interact);
GameSession.Frames();
Show("Interact held on the first mine, aimed at the wall of the next room, released");

player.Inventory.Wield(InventorySlot.GearStandard);
player.Inventory.Wield(InventorySlot.GearClass);
seconds = HoldUntil(InputAction.GearSync, () => Object.FindObjectsOfType<MineDeployerInstance>().Length == 0);
Show($"GearSync held {seconds} s to recall the mines");

HoldUntil(InputAction.Run, () => player.Locomotion.m_currentStateEnum == PlayerLocomotion.PLOC_State.Run);
// Six frames after the jump the player is still in the air, so the next Jump is pressed mid-air.
GameSession.Tap(InputAction.Jump);
GameSession.Frames(6);
Show("Ran, jumped");
GameSession.Tap(InputAction.Jump);
Show("Jump pressed in the air");
// Being back in the Run state marks the landing.
HoldUntil(InputAction.Run, () => player.Locomotion.m_currentStateEnum == PlayerLocomotion.PLOC_State.Run);
Show("Landed");

// Crouch is already down when the jump starts, which is the case SuperJumpVelocity applies to.
InputMapper.Press(InputAction.Crouch);
GameSession.Frames();
GameSession.Tap(InputAction.Jump);
InputMapper.Release(InputAction.Crouch);
Show("Jump pressed while crouching");
HoldUntil(InputAction.Run, () => player.Locomotion.m_currentStateEnum == PlayerLocomotion.PLOC_State.Run);

// The 12 m drop lands faster than the 9 m/s fallDamageMinVelocity of PlayerDataBlock.
player.transform.position = new(0, 12, 0);
HoldUntil(InputAction.Run, () => player.Locomotion.m_currentStateEnum == PlayerLocomotion.PLOC_State.Run);
Show("Fell 12 m and landed");

// The pack gives 0.2 of standard and special, and the pack converter may add gives from its active
// entry.
GameSession.UsePack(player, eResourceContainerSpawnType.AmmoWeapon, 0.2f);
Show("Ammo pack applied");

// Health 10 is below the default 25, so the health pack's effect shows.
player.Damage.Health = 10;
player.Damage.Infection = 0.5f;
Show("Hurt and infected");
GameSession.UsePack(player, eResourceContainerSpawnType.Health, 0.2f);
Show("Health pack applied");

// Raises level cleanup, which resets each manager's state for the level.
GameSession.CleanupLevel();
