using HarmonyLib;
using Player;
using XpExpansions.Manager;

namespace Expansions.Patches.DoubleJump;

[HarmonyPatch]
internal static class FallDamagePatches
{
    [HarmonyPrefix]
    [HarmonyPatch(typeof(Dam_SyncedDamageBase), nameof(Dam_SyncedDamageBase.FallDamage))]
    private static bool FallDamage(Dam_SyncedDamageBase __instance)
    {
        // Non-player damage bases keep the game's fall damage, and so do players until double jump is unlocked.
        if (__instance.DamageBaseOwner != DamageBaseOwnerType.Player || !DoubleJumpManager.DoubleJumpUnlocked)
            return true;

        var player = __instance.GetBaseAgent().Cast<PlayerAgent>();
        // Returning false skips the original, so landing from any jump or fall deals no damage.
        if (player.Locomotion.m_currentStateEnum == PlayerLocomotion.PLOC_State.Jump ||
            player.Locomotion.m_currentStateEnum == PlayerLocomotion.PLOC_State.Fall)
            return false;
        return true;
    }
}
