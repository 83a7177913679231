/*
 * Checks how the plug-in loads its config files and picks an entry for each level. On load, it
 * writes only the double jump file, which Game leaves absent, and keeps both prewritten files byte
 * for byte. The second test raises the XP level on layout 7, whose entries are at levels 2 and 5.
 */
using Xunit;
using XpExpansions.Manager;

namespace XpExpansions.Tests;

public class LoadTests
{
    [Fact]
    public void Load_WritesTheMissingTemplate_AndLeavesExistingFiles()
    {
        // Game's static constructor loads the plug-in on first use, so by the time this test reads
        // the files they have been written.
        Game.Start(0, 0);

        Assert.Equal(Game.ToolAbilityJson, File.ReadAllText(Game.ConfigFile("ToolAbilityExpansion.json")));
        Assert.Equal(Game.PackConverterJson, File.ReadAllText(Game.ConfigFile("PackConverterExpansion.json")));
        Assert.Contains("\"DebugName\": \"Template\"", File.ReadAllText(Game.ConfigFile("DoubleJumpExpansion.json")));
    }

    [Fact]
    public void LevelReached_TakesTheHighestEntryAtOrBelowTheLevel_AndCleanupRestoresTheDefaults()
    {
        var player = Game.Start(Game.Layout, 1);
        Assert.False(ToolAbilityManager.ActiveAbility.SentryRecall);

        // Level 4 takes the level 2 entry, which turns on SentryRecall but not MineRecall; level 9
        // takes the level 5 entry.
        GameSession.ReachLevel(player, 4);
        Assert.True(ToolAbilityManager.ActiveAbility.SentryRecall);
        Assert.False(ToolAbilityManager.ActiveAbility.MineRecall);

        GameSession.ReachLevel(player, 9);
        Assert.True(ToolAbilityManager.ActiveAbility.MineRecall);
        Assert.Equal(2, ToolAbilityManager.ActiveAbility.SentryRecallSpeed);

        // Cleanup puts SentryRecallSpeed back to 1 and turns MineRecall off.
        GameSession.CleanupLevel();
        Assert.False(ToolAbilityManager.ActiveAbility.MineRecall);
        Assert.Equal(1, ToolAbilityManager.ActiveAbility.SentryRecallSpeed);

        // Layouts 0 and 8 have no tool ability entries, so SentryRecall stays off even at level 9.
        Game.Start(0, 3);
        Assert.True(DoubleJumpManager.DoubleJumpUnlocked);
        Assert.False(ToolAbilityManager.ActiveAbility.SentryRecall);

        Game.Start(8, 9);
        Assert.False(DoubleJumpManager.DoubleJumpUnlocked);
        Assert.False(ToolAbilityManager.ActiveAbility.SentryRecall);
    }
}
