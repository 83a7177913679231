/*
 * Applies pack conversions only to resources given by a resource pack. A prefix and a postfix on
 * ResourcePackFirstPerson.ApplyPack raise and lower a static flag. Postfixes on the player's ammo,
 * health and disinfection gifts forward the relative amounts to PackConverterManager only while
 * that flag is raised. Gifts from any other caller pass through untouched.
 */
using Expansions.Information.PackConverter;
using Gear;
using HarmonyLib;
using Player;
using XpExpansions.Manager;

namespace Expansions.Patches.PackConverter;

internal static class ResourcePatches
{
    private static bool s_inApplyPack;

    [HarmonyPatch(typeof(ResourcePackFirstPerson), nameof(ResourcePackFirstPerson.ApplyPack))]
    [HarmonyPrefix]
    private static void Pre_ApplyPack()
    {
        s_inApplyPack = true;
    }

    [HarmonyPatch(typeof(ResourcePackFirstPerson), nameof(ResourcePackFirstPerson.ApplyPack))]
    [HarmonyPostfix]
    private static void Post_ApplyPack()
    {
        s_inApplyPack = false;
    }

    // Does not catch conversions from damage restoration (damage restores use GiveAmmoRel)
    [HarmonyPatch(typeof(PlayerAgent), nameof(PlayerAgent.GiveAmmoRel))]
    [HarmonyWrapSafe]
    [HarmonyPostfix]
    private static void Post_GiveAmmo(PlayerAgent __instance, float ammoStandardRel, float ammoSpecialRel, float ammoClassRel)
    {
        if (!s_inApplyPack)
            return;

        // All three relative ammo amounts are forwarded together as received, including zeros.
        PackConverterManager.ApplyConversions(__instance, ammoStandardRel, ammoSpecialRel, ammoClassRel);
    }

    [HarmonyPatch(typeof(PlayerAgent), nameof(PlayerAgent.GiveHealth))]
    [HarmonyWrapSafe]
    [HarmonyPostfix]
    private static void Post_GiveHealth(PlayerAgent __instance, float amountRel)
    {
        if (!s_inApplyPack)
            return;

        // Health and disinfection use the single-resource overload with the matching ResourceType.
        PackConverterManager.ApplyConversions(__instance, ResourceType.Health, amountRel);
    }

    [HarmonyPatch(typeof(PlayerAgent), nameof(PlayerAgent.GiveDisinfection))]
    [HarmonyWrapSafe]
    [HarmonyPostfix]
    private static void Post_GiveDisinfect(PlayerAgent __instance, float amountRel)
    {
        if (!s_inApplyPack)
            return;

        PackConverterManager.ApplyConversions(__instance, ResourceType.Disinfect, amountRel);
    }
}
