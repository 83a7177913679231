using System.Reflection;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using Player;
using Xunit;

// Harmony patches and the stand-in game are process-wide: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XpExpansions.Tests;

/// <summary>
/// Loads the plug-in once, as the mod loader does, into a config folder of its own where the tool ability and pack
/// converter files already stand and the double jump file is left for the plug-in to write.
/// </summary>
public static class Game
{
    public const uint Layout = 7;
    public const string ToolAbilityJson = """
        [{ "LevelLayoutID": 7, "DataChanges": [
            { "Level": 5, "SentryRecall": true, "SentryRecallSpeed": 2, "MoveMines": true, "MineRecall": true, "MineRecallSpeed": 2 },
            { "Level": 2, "SentryRecall": true } ] }]
        """;
    public const string PackConverterJson = """
        [{ "LevelLayoutID": 7, "DataChanges": [
            { "Level": 0, "Conversions": [ { "ReceiveType": "Ammo", "ConvertType": "Tool", "Value": 0.5 } ] },
            { "Level": 10, "Conversions": [ { "ReceiveType": "Health", "ConvertType": "Disinfect", "Value": 1 },
                                            { "ReceiveType": "Ammo", "ConvertType": "Standard", "Value": 1 } ] } ] }]
        """;

    static Game()
    {
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(ConfigFile(""));
        File.WriteAllText(ConfigFile("ToolAbilityExpansion.json"), ToolAbilityJson);
        File.WriteAllText(ConfigFile("PackConverterExpansion.json"), PackConverterJson);
        IL2CPPChainloader.LoadPlugins(Assembly.Load("XpExpansions"));
    }

    public static string ConfigFile(string name) => Path.Combine(Paths.ConfigPath, "XpExpansions", name);

    /// <summary>
    /// A new level on the layout, with the local player spawned and at the XP level.
    /// </summary>
    public static LocalPlayerAgent Start(uint layoutId, int level, bool asMaster = true)
    {
        GameSession.CleanupLevel();
        var player = GameSession.StartLevel(layoutId, asMaster);
        GameSession.ReachLevel(player, level);
        return player;
    }

    public static BackpackItem Tool(PlayerAgent player)
    {
        PlayerBackpackManager.GetBackpack(player.Owner).TryGetBackpackItem(InventorySlot.GearClass, out var item);
        return item;
    }

    public static float Ammo(PlayerAgent player, AmmoType type) => PlayerBackpackManager.GetBackpack(player.Owner).AmmoStorage.GetAmmo(type);
}
