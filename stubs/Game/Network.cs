// Stand-in for the game's networking, replication and course graph (SNetwork, Agents, AIGraph): players, the
// master, replicated items and the packet structs that name them by id.
using AIGraph;
using Il2CppInterop.Runtime.InteropTypes;
using Player;
using SNetwork;
using UnityEngine;

namespace SNetwork
{
    public enum SNet_ChannelType { GameNonCritical }

    public class SNet_Player
    {
        public ulong Lookup { get; init; }
        public bool IsBot { get; init; }
        public int m_slot;
        internal PlayerAgent? m_playerAgent;

        public bool IsLocal => this == SNet.LocalPlayer;
        public bool IsInSlot => m_slot >= 0;

        public int PlayerSlotIndex() => m_slot;
    }

    public static class SNet
    {
        public static SNet_Player LocalPlayer { get; internal set; } = new();
        public static SNet_Player Master { get; internal set; } = LocalPlayer;
        public static bool IsMaster => Master == LocalPlayer;

        internal static SNet_Player? Find(ulong lookup) => new[] { LocalPlayer, Master }.FirstOrDefault(p => p.Lookup == lookup);
    }

    public class SNet_Replicator
    {
        internal static readonly Dictionary<ushort, SNet_Replicator> s_replicators = new();
        private static ushort s_lastKey;

        public ushort Key { get; }
        public Il2CppObjectBase ReplicatorSupplier { get; }

        internal SNet_Replicator(Il2CppObjectBase supplier)
        {
            Key = ++s_lastKey;
            ReplicatorSupplier = supplier;
            s_replicators.Add(Key, this);
        }
    }

    public static class SNetStructs
    {
        public struct pReplicator
        {
            public ushort keyPlusOne;

            public void SetID(SNet_Replicator replicator) => keyPlusOne = (ushort)(replicator.Key + 1);

            public bool TryGetID(out SNet_Replicator replicator)
                => SNet_Replicator.s_replicators.TryGetValue((ushort)(keyPlusOne - 1), out replicator!);
        }

        public struct pPlayer
        {
            public ulong lookup;

            public void SetPlayer(SNet_Player player) => lookup = player.Lookup;

            /// <summary>
            /// Only the local player and the master can be found here, so any other lookup fails,
            /// whereas the game finds every player in the session.
            /// </summary>
            public bool TryGetPlayer(out SNet_Player player) => (player = SNet.Find(lookup)!) != null;
        }
    }
}

namespace Agents
{
    public class Agent : MonoBehaviour
    {
        public AIG_CourseNode CourseNode = null!;
    }

    public struct pPlayerAgent
    {
        public ulong lookup;

        public void Set(PlayerAgent player) => lookup = player.Owner.Lookup;

        public bool TryGet(out PlayerAgent player)
        {
            player = SNet.Find(lookup)?.m_playerAgent!;
            return player != null;
        }
    }
}

namespace AIGraph
{
    public enum eDimensionIndex { Reality, Dimension_1 }

    // A course node is an area of the level: here a box between two corners.
    public class AIG_CourseNode
    {
        internal static readonly List<AIG_CourseNode> s_nodes = new();

        public int NodeID { get; }
        public eDimensionIndex m_dimension;
        private readonly Vector3 _min, _max;

        internal AIG_CourseNode(eDimensionIndex dimension, Vector3 min, Vector3 max)
        {
            NodeID = s_nodes.Count + 1;
            m_dimension = dimension;
            _min = min;
            _max = max;
            s_nodes.Add(this);
        }

        public static bool TryGetCourseNode(eDimensionIndex dimension, Vector3 position, float distance, out AIG_CourseNode node)
        {
            node = s_nodes.FirstOrDefault(n => n.m_dimension == dimension
                && position.x >= n._min.x - distance && position.x <= n._max.x + distance
                && position.y >= n._min.y - distance && position.y <= n._max.y + distance
                && position.z >= n._min.z - distance && position.z <= n._max.z + distance)!;
            return node != null;
        }
    }

    public struct pCourseNode
    {
        public int nodeID;

        public void Set(AIG_CourseNode node) => nodeID = node.NodeID;

        public bool TryGet(out AIG_CourseNode node)
        {
            var id = nodeID;
            node = AIG_CourseNode.s_nodes.Find(n => n.NodeID == id)!;
            return node != null;
        }
    }
}

public static class ItemReplicationManager
{
    public static void DeSpawn(SNet_Replicator replicator)
    {
        SNet_Replicator.s_replicators.Remove(replicator.Key);
        UnityEngine.Object.Destroy(replicator.ReplicatorSupplier.Cast<Component>().gameObject);
    }
}
