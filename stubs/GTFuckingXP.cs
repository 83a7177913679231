// Stand-in for the XP mod: its levels, the active level layout, and the event that tells the plug-ins that the
// local player reached a level.
using GameData;
using Player;

namespace GTFuckingXP.Information.Level
{
    public class Level
    {
        public int LevelNumber { get; }

        public Level(int levelNumber) => LevelNumber = levelNumber;
    }

    public class ActiveLevel
    {
        public LevelLayoutDataBlock Layout { get; }

        public ActiveLevel(LevelLayoutDataBlock layout) => Layout = layout;
    }
}

namespace GTFuckingXP.Information.CustomObjective
{
    public class CustomObjectiveData { }
}

namespace GTFuckingXP.Extensions
{
    using GTFuckingXP.Information.Level;

    public static class LevelExtensions
    {
        internal static ActiveLevel? s_activeLevel;

        public static event Action<PlayerAgent, Level>? OnLevelReached;

        public static bool TryGetFullActiveLevel(this PlayerAgent player, out ActiveLevel fullLevel)
        {
            fullLevel = s_activeLevel!;
            return s_activeLevel != null;
        }

        internal static void LevelReached(PlayerAgent player, int levelNumber) => OnLevelReached?.Invoke(player, new Level(levelNumber));
    }
}
