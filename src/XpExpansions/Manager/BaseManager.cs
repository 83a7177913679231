using BepInEx;
using GTFuckingXP.Extensions;
using GTFuckingXP.Information.Level;
using Player;
using XpExpansions.Information;

namespace XpExpansions.Manager;

public abstract class BaseManager
{
    public static string FolderPath => Path.Combine(Paths.ConfigPath, "XpExpansions");

    public abstract void Initialize();

    public abstract void LevelReached(PlayerAgent player, Level level);

    public abstract void LevelCleanup();

    /// <summary>
    /// Writes the template where the file is missing, then reads the file.
    /// </summary>
    protected static List<T> ReadJsonBlocks<T>(string fileName, T[] template)
    {
        Directory.CreateDirectory(FolderPath);
        var filePath = Path.Combine(FolderPath, fileName);

        if (!File.Exists(filePath))
            File.WriteAllText(filePath, ExpJson.Serialize(template));

        return ExpJson.Deserialize<List<T>>(File.ReadAllText(filePath)) ?? new();
    }

    /// <summary>
    /// The entry with the highest level at or below the reached level, of the datablock of the active level layout.
    /// </summary>
    protected static TLevelData? FindLevelData<TLevelData>(PlayerAgent player, Level level,
        Func<uint, List<TLevelData>?> dataChangesOfLayout, Func<TLevelData, int> levelOf)
    {
        if (!player.TryGetFullActiveLevel(out var fullLevel))
            return default;

        return (dataChangesOfLayout(fullLevel.Layout.PersistentId) ?? new())
            .Where(it => levelOf(it) <= level.LevelNumber)
            .MaxBy(levelOf);
    }
}
