/*
 * Tests the double jump, the super jump and the fall damage skip. Each test starts a level with
 * Game.Start, then feeds input taps, holds and frames through GameSession, and finally reads the
 * player's locomotion state, vertical velocity or health. In these tests, layout 0 is where the
 * double jump is unlocked and layout 8 is where it stays locked.
 */
using Player;
using Xunit;
using XpExpansions.Manager;

namespace XpExpansions.Tests;

public class DoubleJumpTests
{
    /// <summary>
    /// Vertical speed that a plain jump sets; the super jump test expects
    /// DoubleJumpManager.ActiveConfig.SuperJumpVelocity added on top of it.
    /// </summary>
    private const float JumpVelocity = 5f;

    /// <summary>
    /// Runs, which arms the double jump, then jumps and lets the player rise and start falling.
    /// </summary>
    private static PlayerLocomotion RunAndJump(uint layoutId)
    {
        var player = Game.Start(layoutId, 0);
        GameSession.Hold(InputAction.Run, 2);
        GameSession.Tap(InputAction.Jump);
        // Ten frames after the tap carry the player past the top of the jump, which the first two
        // tests need: they expect the Fall state before their next tap.
        GameSession.Frames(10);
        return player.Locomotion;
    }

    [Fact]
    public void DoubleJump_Unlocked_JumpsOnceMoreInTheAir_UntilLanding()
    {
        var locomotion = RunAndJump(0);
        Assert.Equal(PlayerLocomotion.PLOC_State.Fall, locomotion.m_currentStateEnum);

        // The first air tap must set the velocity to exactly JumpVelocity, and a second air tap
        // must not do so again, so only one air jump is allowed per airtime.
        GameSession.Tap(InputAction.Jump);
        Assert.Equal(JumpVelocity, locomotion.VerticalVelocity.y);
        GameSession.Tap(InputAction.Jump);
        Assert.True(locomotion.VerticalVelocity.y < JumpVelocity);

        // Forty frames of running land the player; the jump and air jump that follow show that
        // landing arms the double jump again.
        GameSession.Hold(InputAction.Run, 40);
        GameSession.Tap(InputAction.Jump);
        GameSession.Frames(2);
        GameSession.Tap(InputAction.Jump);
        Assert.Equal(JumpVelocity, locomotion.VerticalVelocity.y);
    }

    [Fact]
    public void DoubleJump_Locked_DoesNotJumpInTheAir()
    {
        var locomotion = RunAndJump(8);

        GameSession.Tap(InputAction.Jump);

        // With the jump locked, the air tap changes nothing: the player stays in Fall with the
        // velocity still below zero.
        Assert.Equal(PlayerLocomotion.PLOC_State.Fall, locomotion.m_currentStateEnum);
        Assert.True(locomotion.VerticalVelocity.y < 0);
    }

    [Fact]
    public void SuperJump_AddsItsVelocity_OnlyWhileCrouchIsHeld()
    {
        var locomotion = Game.Start(0, 0).Locomotion;

        // Crouch is held for a frame before the tap and released after it, so the jump velocity is
        // JumpVelocity plus the super jump velocity.
        InputMapper.Press(InputAction.Crouch);
        GameSession.Frames();
        GameSession.Tap(InputAction.Jump);
        InputMapper.Release(InputAction.Crouch);
        Assert.Equal(JumpVelocity + DoubleJumpManager.ActiveConfig.SuperJumpVelocity, locomotion.VerticalVelocity.y);

        // Sixty frames of running without crouch end the jump, and the next jump gets only
        // JumpVelocity.
        GameSession.Hold(InputAction.Run, 60);
        GameSession.Tap(InputAction.Jump);
        Assert.Equal(JumpVelocity, locomotion.VerticalVelocity.y);
    }

    /// <summary>
    /// Health starts at 25, and a fall of 5 leaves 20 unless the double jump is unlocked and the
    /// state is Jump or Fall; layout 8 in Fall still takes the 5.
    /// </summary>
    [Theory]
    [InlineData(0, PlayerLocomotion.PLOC_State.Jump, 25)]
    [InlineData(0, PlayerLocomotion.PLOC_State.Fall, 25)]
    [InlineData(0, PlayerLocomotion.PLOC_State.Stand, 20)]
    [InlineData(8, PlayerLocomotion.PLOC_State.Fall, 20)]
    public void FallDamage_IsSkippedForPlayersInTheJumpAndFallStates_OnceUnlocked(uint layoutId, PlayerLocomotion.PLOC_State state, float health)
    {
        var player = Game.Start(layoutId, 0);
        // The state is set directly, so movement plays no part and only the state check decides
        // whether damage applies.
        player.Locomotion.m_currentStateEnum = state;

        player.Damage.FallDamage(5);

        Assert.Equal(health, player.Damage.Health);
    }

    [Fact]
    public void FallDamage_LandingAFall_HurtsNoPlayer_AndKeepsHurtingOthers()
    {
        var player = Game.Start(0, 0);
        player.transform.position = new(0, 12, 0);
        GameSession.Hold(InputAction.Run, 40);
        Assert.Equal(PlayerLocomotion.PLOC_State.Run, player.Locomotion.m_currentStateEnum);
        Assert.Equal(25, player.Damage.Health);

        // A damage base of the Enemy owner type with 10 health still loses 4 to a fall of 4,
        // leaving 6; the skip holds only for the player.
        var enemy = new Dam_SyncedDamageBase(player, DamageBaseOwnerType.Enemy, 10);
        enemy.FallDamage(4);
        Assert.Equal(6, enemy.Health);
    }
}
