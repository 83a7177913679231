/*
 * After a local player's Setup, attaches a ToolAbilityHandler to that player's object unless one
 * is already present, so repeated Setup calls never add a second one.
 */
using HarmonyLib;
using Player;
using UnityEngine;

namespace XpExpansions.Patches.ToolAbility;

internal static class PlayerPatches
{
    [HarmonyPatch(typeof(LocalPlayerAgent), nameof(LocalPlayerAgent.Setup))]
    [HarmonyPostfix]
    [HarmonyWrapSafe]
    private static void OnPlayerSpawn(LocalPlayerAgent __instance)
    {
        var comp = __instance.GetComponent<Information.ToolAbility.ToolAbilityHandler>();
        if (comp == null)
            __instance.gameObject.AddComponent<Information.ToolAbility.ToolAbilityHandler>();
    }
}
