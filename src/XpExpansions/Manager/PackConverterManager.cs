/*
 * Converts resource gains into further gains by the active level's conversion list.
 * ResourcePatches feeds pack gains into ApplyConversions, and each conversion matching the
 * received type gives its ConvertType scaled by the amount. s_activeData is chosen on LevelReached
 * and cleared on cleanup; while it is null no conversion happens. s_converting keeps the extra
 * gives from being converted in turn.
 */
using Expansions.Information.PackConverter;
using Expansions.Patches.PackConverter;
using GTFuckingXP.Information.Level;
using Player;

namespace XpExpansions.Manager;

public class PackConverterManager : BaseManager
{
    public const string ExpansionID = "Landalio.PackConverter";
    private const string _expansionFileName = "PackConverterExpansion.json";

    private static List<PackConverterData> JsonData = new();
    private static PackConverterData.LevelData? s_activeData;
    /// <summary>
    /// Set while the converter gives, so that its own gives are not converted again.
    /// </summary>
    private static bool s_converting;

    public PackConverterManager()
    {
        var harmony = new HarmonyLib.Harmony(ExpansionID);
        harmony.PatchAll(typeof(ResourcePatches));
    }

    public override void Initialize()
    {
        JsonData = ReadJsonBlocks(_expansionFileName, PackConverterData.Template);
    }

    public override void LevelCleanup()
    {
        s_activeData = null;
    }

    public override void LevelReached(PlayerAgent player, Level level)
    {
        // When nothing matches, the entry from an earlier level stays active instead of being
        // cleared.
        s_activeData = FindLevelData(player, level, id => JsonData.Find(it => it.LevelLayoutID == id)?.DataChanges, it => it.Level) ?? s_activeData;
    }

    /// <summary>
    /// For example, standard 0.2 and special 0.4 apply conversions of Ammo at 0.3, Standard at 0.2,
    /// Special at 0.4 and Tool at 0.
    /// </summary>
    public static void ApplyConversions(PlayerAgent player, float standardRel, float specialRel, float classRel)
    {
        // An ammo pack gives standard and special together: Ammo is their mean.
        ApplyConversions(player, ResourceType.Ammo, (standardRel + specialRel) / 2);
        ApplyConversions(player, ResourceType.Standard, standardRel);
        ApplyConversions(player, ResourceType.Special, specialRel);
        ApplyConversions(player, ResourceType.Tool, classRel);
    }

    public static void ApplyConversions(PlayerAgent player, ResourceType type, float amountRel)
    {
        // A zero or negative amount gives nothing, so unused channels such as classRel 0 are
        // skipped.
        if (s_activeData == null || s_converting || amountRel <= 0)
            return;

        s_converting = true;
        // Each matching conversion gives Value times the amount: Value 0.5 on a 0.2 gain gives
        // 0.1. Several conversions for one type all apply.
        foreach (var conversion in s_activeData.Conversions.Where(it => it.ReceiveType == type))
            Give(player, conversion.ConvertType, conversion.Value * amountRel);
        s_converting = false;
    }

    private static void Give(PlayerAgent player, ResourceType type, float amountRel)
    {
        // Ammo gives standard and special at the same amount; Health and Disinfect go to the
        // player's health and disinfection gives.
        switch (type)
        {
            case ResourceType.Ammo:
                player.GiveAmmoRel(amountRel, amountRel, 0);
                break;
            case ResourceType.Standard:
                player.GiveAmmoRel(amountRel, 0, 0);
                break;
            case ResourceType.Special:
                player.GiveAmmoRel(0, amountRel, 0);
                break;
            case ResourceType.Tool:
                player.GiveAmmoRel(0, 0, amountRel);
                break;
            case ResourceType.Health:
                player.GiveHealth(amountRel);
                break;
            case ResourceType.Disinfect:
                player.GiveDisinfection(amountRel);
                break;
        }
    }
}
