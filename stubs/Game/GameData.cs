// Stand-in for the game's datablocks (GameData) and its platform layer (Platform).
namespace GameData
{
    public class LevelLayoutDataBlock
    {
        public uint PersistentId { get; init; }
    }

    public class PlayerDataBlock
    {
        public float runMoveSpeed = 6f;
        public float jumpVelocity = 5f;
        public float health = 25f;
        // Landing faster than this hurts, the more the faster.
        public float fallDamageMinVelocity = 9f;
    }
}

namespace Platform
{
    public enum PlatformType { Steam }
}
