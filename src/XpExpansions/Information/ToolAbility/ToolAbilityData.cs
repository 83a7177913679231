/*
 * Describes, per level layout, how the sentry and mine tool abilities change as levels are
 * reached; each DataChanges entry applies from its Level onward, and the manager picks the highest
 * entry not above the current level.
 */
using System.Diagnostics.CodeAnalysis;

namespace XpExpansions.Information.ToolAbility;

[SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility", Justification = "Json Target for Polymorphic Deserialization")]
public class ToolAbilityData
{
    public int LevelLayoutID { get; set; }
    public string DebugName { get; set; } = string.Empty;
    public List<LevelData> DataChanges { get; set; } = new();

    /// <summary>
    /// Default content written to a new config file: one layout with a single change entry holding
    /// default values.
    /// </summary>
    public static readonly ToolAbilityData[] Template = new ToolAbilityData[]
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
        public bool SentryRecall { get; set; }
        public float SentryRecallSpeed { get; set; } = 1f;
        public bool MoveMines { get; set; }
        public bool MineRecall { get; set; }
        public float MineRecallSpeed { get; set; } = 1f;
    }
}
