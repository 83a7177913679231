/*
 * Holds per-level-layout tool ability switches: sentry recall, mine moving and mine recall, plus
 * recall speed multipliers that default to 1. The Template has a single LevelData at Level 0 with
 * every flag false and both speeds 1.
 */
using System.Collections.Generic;

namespace Expansions.Information.ToolAbility;

public class ToolAbilityData
{
    public string DebugName { get; set; } = string.Empty;
    public int LevelLayoutID { get; set; }
    public List<LevelData> DataChanges { get; set; } = new();

    public class LevelData
    {
        public int Level { get; set; }
        public bool SentryRecall { get; set; }
        public bool MoveMines { get; set; }
        public bool MineRecall { get; set; }
        public float SentryRecallSpeed { get; set; } = 1f;
        public float MineRecallSpeed { get; set; } = 1f;
    }

    public static readonly ToolAbilityData[] Template = new[]
    {
        new ToolAbilityData {
            DebugName = "Template",
            DataChanges = new List<LevelData>
            {
                new()
            }
        }
    };
}
