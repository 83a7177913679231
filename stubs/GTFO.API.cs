// Stand-in for GTFO-API: named network events between the players, and the level cleanup event. A send to the
// local player is delivered at once; what goes to the other players is kept in Sent, and Receive delivers a
// packet that another player sent.
using SNetwork;

namespace GTFO.API;

public static class NetworkAPI
{
    private static readonly Dictionary<string, Delegate> s_events = new();
    public static readonly List<(string EventName, object Packet, SNet_Player? Target)> Sent = new();

    public static void RegisterEvent<T>(string eventName, Action<ulong, T> onReceive) where T : struct
        => s_events.Add(eventName, onReceive);

    public static void InvokeEvent<T>(string eventName, T packet, SNet_ChannelType channel) where T : struct
        => Sent.Add((eventName, packet, null));

    public static void InvokeEvent<T>(string eventName, T packet, SNet_Player target, SNet_ChannelType channel) where T : struct
    {
        if (target.IsLocal)
            Receive(target.Lookup, eventName, packet);
        else
            Sent.Add((eventName, packet, target));
    }

    public static void Receive(ulong sender, string eventName, object packet) => s_events[eventName].DynamicInvoke(sender, packet);
}

public static class LevelAPI
{
    public static event Action? OnLevelCleanup;

    internal static void LevelCleanup() => OnLevelCleanup?.Invoke();
}
