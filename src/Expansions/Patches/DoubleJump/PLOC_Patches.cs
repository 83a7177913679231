/*
 * Adds one extra jump in the air. Entering the crouch, run or stand state arms a static flag when
 * double jump is unlocked. Each Jump or Fall update then checks for a new Jump press. A press
 * while armed plays a sound, sets horizontal velocity from run speed, switches to Jump and disarms
 * the flag.
 */
using HarmonyLib;
using Player;
using UnityEngine;
using XpExpansions.Manager;

namespace Expansions.Patches.DoubleJump;

[HarmonyPatch]
internal static class PLOC_Patches
{
    [HarmonyPostfix]
    [HarmonyPatch(typeof(PLOC_Crouch), nameof(PLOC_Crouch.Enter))]
    [HarmonyPatch(typeof(PLOC_Run), nameof(PLOC_Run.Enter))]
    [HarmonyPatch(typeof(PLOC_Stand), nameof(PLOC_Stand.Enter))]
    public static void Enter()
    {
        _canDoubleJump = DoubleJumpManager.DoubleJumpUnlocked;
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(PLOC_Fall), nameof(PLOC_Fall.Update))]
    public static void Update(PLOC_Fall __instance)
    {
        TryDoubleJump(__instance);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(PLOC_Jump), nameof(PLOC_Jump.Update))]
    public static void Update(PLOC_Jump __instance)
    {
        TryDoubleJump(__instance);
    }

    private static void TryDoubleJump(PLOC_Base state)
    {
        var player = state.m_owner;
        if (_canDoubleJump && InputMapper.GetButtonDown(InputAction.Jump, player.InputFilter))
        {
            player.Sound.Post(AK.EVENTS.FLAMERFIREBURST);
            state.UpdateHorizontalVelocityOnGround(player.PlayerData.runMoveSpeed);
            // Re-entering Jump restarts the jump from the air, and clearing the flag stops a third
            // jump.
            player.Locomotion.ChangeState(PlayerLocomotion.PLOC_State.Jump);
            _canDoubleJump = false;
        }
    }

    private static bool _canDoubleJump = true;
}
