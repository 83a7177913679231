/*
 * Tests that pack use is turned into other resources according to the layout 7 conversions in
 * Game. Each test starts a level, uses a pack or gives resources directly, and checks the ammo or
 * infection that results.
 */
using Gear;
using Player;
using Xunit;

namespace XpExpansions.Tests;

public class PackConverterTests
{
    [Fact]
    public void AmmoPack_GivesTheConfiguredToolAmmo()
    {
        var player = Game.Start(Game.Layout, 0);

        GameSession.UsePack(player, eResourceContainerSpawnType.AmmoWeapon, 0.2f);

        // 0.5 of the pack's 0.2 of the sentry's 200 rounds, beside the 100 it had.
        Assert.Equal(120, Game.Ammo(player, AmmoType.ClassTool), 3);
        Assert.Equal(210, Game.Ammo(player, AmmoType.Standard), 3);
    }

    /// <summary>
    /// Level 9 still takes the level 0 entry, which converts no health, so infection stays at 0.5.
    /// Level 10 converts Health to Disinfect at 1, so the 0.2 pack takes infection from 0.5 to 0.3.
    /// </summary>
    [Theory]
    [InlineData(9, 0.5f)]
    [InlineData(10, 0.3f)]
    public void HealthPack_GivesDisinfection_FromTheLevelThatConvertsIt(int level, float infection)
    {
        var player = Game.Start(Game.Layout, level);
        player.Damage.Infection = 0.5f;

        GameSession.UsePack(player, eResourceContainerSpawnType.Health, 0.2f);

        Assert.Equal(infection, player.Damage.Infection, 3);
    }

    [Fact]
    public void Resources_GivenOutsideAPack_AreNotConverted()
    {
        var player = Game.Start(Game.Layout, 0);

        // Ammo given without a pack gives no conversion, so the tool keeps its 100 rounds.
        player.GiveAmmoRel(0.2f, 0.2f, 0);

        Assert.Equal(100, Game.Ammo(player, AmmoType.ClassTool));
    }

    [Fact]
    public void TheConvertersOwnGive_IsNotConvertedAgain()
    {
        // The level 10 entry converts Ammo to Standard at 1.
        var player = Game.Start(Game.Layout, 10);

        GameSession.UsePack(player, eResourceContainerSpawnType.AmmoWeapon, 0.2f);

        // The pack's 60 standard rounds and the 60 that converting them gives, no more.
        Assert.Equal(270, Game.Ammo(player, AmmoType.Standard), 3);
    }
}
