/*
 * Double-jump settings read from JSON: each block names a level layout and lists entries that
 * apply from their XP Level upward. Template (layout 0, one entry at level 0 with the default
 * velocity) is written to the file when the file is missing.
 */
namespace XpExpansions.Information.DoubleJump;

public class DoubleJumpData
{
    public int LevelLayoutID { get; set; }
    public string DebugName { get; set; } = string.Empty;
    public List<LevelData> DataChanges { get; set; } = new();

    public static readonly DoubleJumpData[] Template = new DoubleJumpData[]
    {
        new()
        {
            DebugName = "Template",
            DataChanges = new List<LevelData>
            {
                new()
            }
        }
    };

    public class LevelData
    {
        public int Level { get; set; }
        /// <summary>
        /// Added upward when crouch is held as a jump starts.
        /// </summary>
        public float SuperJumpVelocity { get; set; } = 5f;
    }
}
