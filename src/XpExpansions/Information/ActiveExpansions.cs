namespace XpExpansions.Information;

/// <summary>
/// An easy to use flag class to keep track of active expansions when the level changes.<br/>
/// Use this to see if a specific expansion(s) is active or not during a level.
/// </summary>
public class ActiveExpansions
{
    /// <summary>
    /// A flag that tells us if we are to display Starting XP during this level or not.
    /// </summary>
    public bool StartingXp { get; set; } = false;
    /// <summary>
    /// A flag that tell us if player can use Double Jump during this level.
    /// </summary>
    public bool DoubleJumpAbility { get; set; } = true;
    /// <summary>
    /// Determines if the value from the repair interaction is cached when placing an ammo pack down, for restoration on pickup.
    /// </summary>
    public bool PackConverter { get; set; } = true;
    /// <summary>
    /// A flag that tells us if we can recall Sentries or Move Mines.
    /// </summary>
    public bool ToolAbility { get; set; } = true;
    /// <summary>
    /// A flag that tells us if player can use the Dash Ability during the level.
    /// </summary>
    public bool DashAbility { get; set; } = true;

    // Disabled by default, otherwise players could still have abilities from previous Expedition, which is undesired
    public bool LivingBioAbility { get; set; } = false;
}
