/*
 * Connects the local player's mine deployer and mines to ToolAbilityHandler. Wielding a locally
 * owned, non-consumable deployer registers it, mines spawned from a non-consumable deployer are
 * tracked, and destroying a locally owned mine removes it. In mine mode, CanWield is forced true
 * for non-consumable deployers. While a mine is being moved, the deployer's Update runs with the
 * ladder prompt and best interactable cleared. The postfix then shows the indicator, enables it
 * according to the placement check, and restores both fields.
 */
using HarmonyLib;
using Player;
using UnityEngine;

namespace XpExpansions.Patches.ToolAbility;

internal static class MinePatches
{
    [HarmonyPatch(typeof(MineDeployerFirstPerson), nameof(MineDeployerFirstPerson.OnWield))]
    [HarmonyPostfix]
    [HarmonyWrapSafe]
    private static void OnDeployerSpawn(MineDeployerFirstPerson __instance)
    {
        if (__instance.Owner.IsLocallyOwned && !__instance.m_isConsumable && Information.ToolAbility.ToolAbilityHandler.Exists)
            Information.ToolAbility.ToolAbilityHandler.Instance.OnDeployerWield(__instance);
    }

    /// <summary>
    /// HarmonyAfter orders this postfix after another plugin's patch on the same method.
    /// </summary>
    [HarmonyPatch(typeof(MineDeployerFirstPerson), nameof(MineDeployerFirstPerson.OnStickyMineSpawned))]
// ReSharper disable once StringLiteralTypo
    [HarmonyAfter("Elsario.ExtraToolCustomization")]
    [HarmonyPostfix]
    [HarmonyWrapSafe]
    private static void OnMineSpawn(MineDeployerFirstPerson __instance, ISyncedItem item)
    {
        if (Information.ToolAbility.ToolAbilityHandler.Exists && !__instance.m_isConsumable)
            Information.ToolAbility.ToolAbilityHandler.Instance.OnMineSpawn(item.Cast<MineDeployerInstance>());
    }

    [HarmonyPatch(typeof(MineDeployerInstance), nameof(MineDeployerInstance.OnDestroy))]
    [HarmonyPrefix]
    [HarmonyWrapSafe]
    private static void OnMineDespawn(MineDeployerInstance __instance)
    {
        // Owner can be null at destruction; comparing to true treats a missing owner as not local.
        if (Information.ToolAbility.ToolAbilityHandler.Exists && __instance.Owner?.IsLocallyOwned == true)
            Information.ToolAbility.ToolAbilityHandler.Instance.OnMineDespawn(__instance);
    }

    [HarmonyPatch(typeof(MineDeployerFirstPerson), nameof(MineDeployerFirstPerson.CanWield), MethodType.Getter)]
    [HarmonyPrefix]
    [HarmonyWrapSafe]
    private static bool PreMineCanWield(MineDeployerFirstPerson __instance, ref bool __result)
    {
        // Returning false skips the game's getter and makes CanWield report true while mine mode
        // is on.
        if (Information.ToolAbility.ToolAbilityHandler.InMineMode && !__instance.m_isConsumable)
        {
            __result = true;
            return false;
        }

        return true;
    }

    // Normally the player cannot place while interacting with objectives.
    [HarmonyPatch(typeof(MineDeployerFirstPerson), nameof(MineDeployerFirstPerson.Update))]
    [HarmonyPrefix]
    [HarmonyWrapSafe]
    private static void OnMineUpdate(MineDeployerFirstPerson __instance, ref (IInteractable, bool) __state)
    {
        // The prefix saves both interaction fields into __state, which Harmony passes to the
        // matching postfix, then clears them before the game's Update runs.
        if (Information.ToolAbility.ToolAbilityHandler.MovingMine)
        {
            var interaction = __instance.Owner.Interaction;
            __state = (interaction.m_bestSelectedInteract, interaction.m_enterLadderVisible);
            interaction.m_enterLadderVisible = false;
            interaction.m_bestSelectedInteract = null;
        }
    }

    [HarmonyPatch(typeof(MineDeployerFirstPerson), nameof(MineDeployerFirstPerson.Update))]
    [HarmonyPostfix]
    [HarmonyWrapSafe]
    private static void OnMineUpdate(MineDeployerFirstPerson __instance, (IInteractable, bool) __state)
    {
        if (Information.ToolAbility.ToolAbilityHandler.MovingMine)
        {
            // The placement check ignores hidden state, so the indicator reflects the aimed spot
            // even while the item is hidden.
            __instance.m_placementIndicator.SetVisible(true);
            var fp = __instance.FPItemHolder;
            var origHidden = fp.ItemHiddenTrigger;
            fp.ItemHiddenTrigger = false;
            __instance.m_placementIndicator.SetPlacementEnabled(Information.ToolAbility.ToolAbilityHandler.CheckCanPlaceIgnoreHidden(__instance));
            fp.ItemHiddenTrigger = origHidden;

            var interaction = __instance.Owner.Interaction;
            // The postfix puts back the values the prefix saved.
            interaction.m_enterLadderVisible = __state.Item2;
            interaction.m_bestSelectedInteract = __state.Item1;
        }
    }
}
