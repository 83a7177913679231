/*
 * Tells ToolAbilityHandler when a locally owned sentry finishes spawning and when it is destroyed,
 * so the handler enters and leaves sentry mode. The spawn postfix runs after another plugin's
 * patch. Both patches skip sentries with a null or non-local owner, and both do nothing when no
 * handler exists.
 */
using HarmonyLib;

namespace XpExpansions.Patches.ToolAbility;

internal static class SentryPatches
{
    [HarmonyPatch(typeof(SentryGunInstance), nameof(SentryGunInstance.OnGearSpawnComplete))]
    // ReSharper disable once StringLiteralTypo
    [HarmonyAfter("Elsario.ExtraToolCustomization")]
    [HarmonyPostfix]
    [HarmonyWrapSafe]
    private static void OnSentrySpawn(SentryGunInstance __instance)
    {
        if (Information.ToolAbility.ToolAbilityHandler.Exists && __instance.Owner?.IsLocallyOwned == true)
            Information.ToolAbility.ToolAbilityHandler.Instance.OnSentrySpawn(__instance);
    }

    [HarmonyPatch(typeof(SentryGunInstance), nameof(SentryGunInstance.OnDestroy))]
    [HarmonyPrefix]
    [HarmonyWrapSafe]
    private static void OnSentryDespawn(SentryGunInstance __instance)
    {
        if (Information.ToolAbility.ToolAbilityHandler.Exists && __instance.Owner?.IsLocallyOwned == true)
            Information.ToolAbility.ToolAbilityHandler.Instance.OnSentryDespawn();
    }
}
