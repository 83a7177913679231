/*
 * Registers the double-jump, super-jump and fall-damage Harmony patches and keeps the state they
 * read. DoubleJumpUnlocked and ActiveConfig are set when a reached level matches an entry for the
 * active layout, and are reset on cleanup. Initialize must run before LevelReached, or JsonData is
 * empty and nothing unlocks.
 */
using Expansions.Patches.DoubleJump;
using GTFuckingXP.Information.Level;
using Player;
using XpExpansions.Information.DoubleJump;

namespace XpExpansions.Manager;

public class DoubleJumpManager : BaseManager
{
    public const string ExpansionID = "Landalio.DoubleJump";
    private const string _expansionFileName = "DoubleJumpExpansion.json";

    public static bool DoubleJumpUnlocked { get; private set; }
    public static DoubleJumpData.LevelData ActiveConfig { get; private set; } = new();
    private static List<DoubleJumpData> JsonData = new();

    public DoubleJumpManager()
    {
        var harmony = new HarmonyLib.Harmony(ExpansionID);
        harmony.PatchAll(typeof(PLOC_Patches));
        harmony.PatchAll(typeof(SuperJumpPatches));
        harmony.PatchAll(typeof(FallDamagePatches));
    }

    public override void Initialize()
    {
        JsonData = ReadJsonBlocks(_expansionFileName, DoubleJumpData.Template);
    }

    public override void LevelCleanup()
    {
        DoubleJumpUnlocked = false;
        ActiveConfig = new();
    }

    public override void LevelReached(PlayerAgent player, Level level)
    {
        // Null when no layout is active, when no block has this layout id, or when every entry's
        // Level is above the reached one. For example, with entries at 0 and 10, reaching level 5
        // picks the entry at 0.
        var config = FindLevelData(player, level, id => JsonData.Find(it => it.LevelLayoutID == id)?.DataChanges, it => it.Level);
        // On no match, an unlock from an earlier level of the same run is kept.
        if (config == null)
            return;

        ActiveConfig = config;
        DoubleJumpUnlocked = true;
    }
}
