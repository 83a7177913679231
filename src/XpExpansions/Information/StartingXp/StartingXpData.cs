/*
 * Pairs a level layout identifier with a starting XP amount; both are set through the constructor
 * and stay writable afterwards.
 */
using GTFuckingXP.Information.CustomObjective;
using Platform;
using System.Diagnostics.CodeAnalysis;

namespace XpExpansions.Information.StartingXp
{
    [SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility", Justification = "Json Target for Polymorphic Deserialization")]
    public class StartingXpData
    {
        public StartingXpData(uint levelLayoutData, int startingXp)
        {
            this.LevelLayoutData = levelLayoutData;
            this.StartingXp = startingXp;
        }

        public uint LevelLayoutData { get; set; }
        public int StartingXp { get; set; }
    }
}
