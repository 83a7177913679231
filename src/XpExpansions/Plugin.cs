/*
 * The BepInEx entry point builds the three expansion managers, lets each read its JSON config, and
 * then forwards the XP mod's level-reached event and the level cleanup event to every manager in
 * list order. Each manager's constructor applies its Harmony patches before Initialize runs.
 */
using BepInEx;
using BepInEx.Unity.IL2CPP;
using GTFO.API;
using GTFuckingXP.Extensions;
using XpExpansions.Manager;

namespace XpExpansions;

[BepInPlugin(GUID, "XpExpansions", "1.0.0")]
public class Plugin : BasePlugin
{
    public const string GUID = "Landalio.XpExpansions";

    private readonly List<BaseManager> _managers = new();

    public override void Load()
    {
        _managers.Add(new ToolAbilityManager());
        _managers.Add(new DoubleJumpManager());
        _managers.Add(new PackConverterManager());

        foreach (var manager in _managers)
            manager.Initialize();

        LevelExtensions.OnLevelReached += (player, level) => _managers.ForEach(it => it.LevelReached(player, level));
        LevelAPI.OnLevelCleanup += () => _managers.ForEach(it => it.LevelCleanup());
    }
}
