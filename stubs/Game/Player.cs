// Stand-in for the game's players (Player): the agent, its locomotion states, damage, interaction, inventory and
// backpack with its ammo. Every method that the plug-in patches is declared on the patched type and not inlined.
using System.Runtime.CompilerServices;
using Agents;
using GameData;
using Il2CppInterop.Runtime.InteropTypes;
using SNetwork;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// In this stub each frame runs PlayerAgent.Update, which first refreshes what the player aims
    /// at and then runs the current locomotion state, and ChangeState calls the new state's Enter,
    /// which is where a jump gets its upward speed. Ground states pick the next state each frame in
    /// this order: jump, then fall when above height 0, then crouch, run or stand. Air states apply
    /// gravity, switch a rising jump to a fall once the speed turns downward, and on landing deal
    /// the speed beyond fallDamageMinVelocity as fall damage before the player stands, so a 5 m/s
    /// jump lands at about 5 m/s and deals nothing. Ammo is kept per type and clamped between 0 and
    /// that type's maximum, so a relative gift of 0.2 of standard ammo adds 60 of 300. A backpack
    /// is created on the first lookup for each network player, and a slot is wielded only while its
    /// item is in the backpack, not deployed, and able to be wielded.
    /// </summary>
    public enum InventorySlot { GearStandard, GearSpecial, GearClass, ResourcePack }
    public enum AmmoType { Standard, Special, ClassTool }
    public enum eInventoryItemStatus { Weapon, Deployed }

    public class PlayerAgent : Agent
    {
        public SNet_Player Owner = null!;
        public PlayerLocomotion Locomotion = null!;
        public PlayerInventoryBase Inventory = null!;
        public Dam_SyncedDamageBase Damage = null!;
        public PlayerInteraction Interaction = new();
        public PlayerDataBlock PlayerData = new();
        public CellSoundPlayer Sound = new();
        // Where the player's aim hits the level.
        public RaycastHit AimHit;

        public eFocusState InputFilter => eFocusState.FPS;
        public bool IsLocallyOwned => Owner.IsLocal;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GiveAmmoRel(float ammoStandardRel, float ammoSpecialRel, float ammoClassRel)
        {
            var storage = PlayerBackpackManager.GetBackpack(Owner).AmmoStorage;
            storage.AddRel(AmmoType.Standard, ammoStandardRel);
            storage.AddRel(AmmoType.Special, ammoSpecialRel);
            storage.AddRel(AmmoType.ClassTool, ammoClassRel);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GiveHealth(float amountRel) => Damage.Health = Math.Min(Damage.HealthMax, Damage.Health + amountRel * Damage.HealthMax);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GiveDisinfection(float amountRel) => Damage.Infection = Math.Max(0, Damage.Infection - amountRel);

        private void Update()
        {
            Interaction.UpdateSelection(this);
            Locomotion.Update();
        }
    }

    public class LocalPlayerAgent : PlayerAgent
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup()
        {
            Owner = SNet.LocalPlayer;
            Owner.m_playerAgent = this;
            Locomotion = new(this);
            Inventory = new(this);
            Damage = new(this, DamageBaseOwnerType.Player, PlayerData.health);
            Locomotion.ChangeState(PlayerLocomotion.PLOC_State.Stand);
        }
    }

    public class PlayerLocomotion
    {
        public enum PLOC_State { Stand, Crouch, Run, Jump, Fall }

        public PLOC_State m_currentStateEnum;
        public Vector3 VerticalVelocity;
        public Vector3 HorizontalVelocity;
        private readonly PLOC_Base[] _states = { new PLOC_Stand(), new PLOC_Crouch(), new PLOC_Run(), new PLOC_Jump(), new PLOC_Fall() };

        public PlayerLocomotion(PlayerAgent owner)
        {
            foreach (var state in _states)
                state.m_owner = owner;
        }

        public void ChangeState(PLOC_State state)
        {
            m_currentStateEnum = state;
            _states[(int)state].Enter();
        }

        internal void Update() => _states[(int)m_currentStateEnum].Update();
    }

    public abstract class PLOC_Base
    {
        private const float Gravity = 9.81f;
        public PlayerAgent m_owner = null!;

        public abstract void Enter();
        public abstract void Update();

        public void UpdateHorizontalVelocityOnGround(float speed) => m_owner.Locomotion.HorizontalVelocity = m_owner.transform.forward * speed;

        // The floor is at height 0: above it a grounded player falls.
        protected void UpdateOnGround()
        {
            var locomotion = m_owner.Locomotion;
            var next = InputMapper.GetButtonDown(InputAction.Jump, m_owner.InputFilter) ? PlayerLocomotion.PLOC_State.Jump
                : m_owner.transform.position.y > 0 ? PlayerLocomotion.PLOC_State.Fall
                : InputMapper.GetButtonKeyMouse(InputAction.Crouch, m_owner.InputFilter) ? PlayerLocomotion.PLOC_State.Crouch
                : InputMapper.GetButtonKeyMouse(InputAction.Run, m_owner.InputFilter) ? PlayerLocomotion.PLOC_State.Run
                : PlayerLocomotion.PLOC_State.Stand;
            if (next != locomotion.m_currentStateEnum)
                locomotion.ChangeState(next);
        }

        protected void UpdateInAir()
        {
            var locomotion = m_owner.Locomotion;
            var transform = m_owner.transform;
            locomotion.VerticalVelocity += Vector3.up * (-Gravity * Clock.Delta);
            transform.position += (locomotion.VerticalVelocity + locomotion.HorizontalVelocity) * Clock.Delta;
            if (transform.position.y <= 0)
            {
                // Landing: the damage is dealt in the air state, before the player stands.
                var impact = -locomotion.VerticalVelocity.y;
                transform.position = new(transform.position.x, 0, transform.position.z);
                locomotion.VerticalVelocity = Vector3.zero;
                locomotion.HorizontalVelocity = Vector3.zero;
                if (impact > m_owner.PlayerData.fallDamageMinVelocity)
                    m_owner.Damage.FallDamage(impact - m_owner.PlayerData.fallDamageMinVelocity);
                locomotion.ChangeState(PlayerLocomotion.PLOC_State.Stand);
            }
            else if (locomotion.VerticalVelocity.y < 0 && locomotion.m_currentStateEnum == PlayerLocomotion.PLOC_State.Jump)
                locomotion.ChangeState(PlayerLocomotion.PLOC_State.Fall);
        }
    }

    public class PLOC_Stand : PLOC_Base
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Update() => UpdateOnGround();
    }

    public class PLOC_Crouch : PLOC_Base
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Update() => UpdateOnGround();
    }

    public class PLOC_Run : PLOC_Base
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Update() => UpdateOnGround();
    }

    public class PLOC_Jump : PLOC_Base
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter() => m_owner.Locomotion.VerticalVelocity = Vector3.up * m_owner.PlayerData.jumpVelocity;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Update() => UpdateInAir();
    }

    public class PLOC_Fall : PLOC_Base
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Update() => UpdateInAir();
    }

    // What the player looks at: the nearest pickup at the aimed point within reach.
    public class PlayerInteraction
    {
        private const float Reach = 3f;
        public bool m_enterLadderVisible;
        public IInteractable? m_bestSelectedInteract;
        private Interact_Timed? _selected;

        internal void UpdateSelection(PlayerAgent player)
        {
            var best = UnityEngine.Object.FindObjectsOfType<Interact_Timed>()
                .Where(i => i.isActiveAndEnabled && Vector3.Distance(i.transform.position, player.AimHit.point) < 0.5f
                    && Vector3.Distance(i.transform.position, player.transform.position) <= Reach)
                .MinBy(i => Vector3.Distance(i.transform.position, player.AimHit.point));
            if (ReferenceEquals(best, _selected))
                return;
            _selected?.OnInteractionSelected?.Invoke(player, false);
            m_bestSelectedInteract = _selected = best;
            best?.OnInteractionSelected?.Invoke(player, true);
        }
    }

    public class PlayerInventoryBase : Il2CppObjectBase
    {
        private readonly PlayerAgent _owner;
        public InventorySlot WieldedSlot { get; private set; }
        public ItemEquippable? WieldedItem { get; private set; }

        public PlayerInventoryBase(PlayerAgent owner) => _owner = owner;

        // Takes the slot's tool in hand if it is in the backpack and can be wielded.
        public bool Wield(InventorySlot slot)
        {
            if (!PlayerBackpackManager.GetBackpack(_owner.Owner).TryGetBackpackItem(slot, out var item)
                || item.Status != eInventoryItemStatus.Weapon || !item.Instance.CanWield)
                return false;
            WieldedItem?.gameObject.SetActive(false);
            WieldedSlot = slot;
            WieldedItem = item.Instance;
            WieldedItem.gameObject.SetActive(true);
            WieldedItem.OnWield();
            return true;
        }
    }

    public class PlayerInventorySynced : PlayerInventoryBase
    {
        public PlayerInventorySynced(PlayerAgent owner) : base(owner) { }

        public void PlaceBackpackItem(BackpackItem item, InventorySlot slot) { }
    }

    public class BackpackItem
    {
        public eInventoryItemStatus Status;
        public ItemEquippable Instance = null!;
    }

    public class PlayerAmmoStorage
    {
        private readonly Dictionary<AmmoType, float> _ammo = new();
        internal readonly Dictionary<AmmoType, float> m_max = new() { [AmmoType.Standard] = 300, [AmmoType.Special] = 100, [AmmoType.ClassTool] = 0 };

        public float GetAmmo(AmmoType type) => _ammo.GetValueOrDefault(type);

        public void UpdateAmmoInPack(AmmoType type, float ammo) => _ammo[type] = Math.Clamp(ammo, 0, m_max[type]);

        internal void AddRel(AmmoType type, float amountRel) => UpdateAmmoInPack(type, GetAmmo(type) + amountRel * m_max[type]);
    }

    public class PlayerBackpack
    {
        internal readonly Dictionary<InventorySlot, BackpackItem> m_items = new();
        public PlayerAmmoStorage AmmoStorage { get; } = new();

        public bool TryGetBackpackItem(InventorySlot slot, out BackpackItem item) => m_items.TryGetValue(slot, out item!);

        public void ShowHideInstance(BackpackItem item, bool show) { }
    }

    public struct pInventoryItemStatus
    {
        public SNetStructs.pPlayer sourcePlayer;
        public InventorySlot slot;
        public eInventoryItemStatus status;
    }

    public static class PlayerBackpackManager
    {
        internal static readonly Dictionary<SNet_Player, PlayerBackpack> s_backpacks = new();

        public static PlayerBackpack GetBackpack(SNet_Player player)
        {
            if (!s_backpacks.TryGetValue(player, out var backpack))
                s_backpacks.Add(player, backpack = new());
            return backpack;
        }

        public static void InventoryItemStatusChange(pInventoryItemStatus status)
        {
            if (status.sourcePlayer.TryGetPlayer(out var player) && GetBackpack(player).TryGetBackpackItem(status.slot, out var item))
                item.Status = status.status;
        }
    }
}

public enum DamageBaseOwnerType { Player, Enemy }

public class Dam_SyncedDamageBase
{
    private readonly Agent _owner;
    public DamageBaseOwnerType DamageBaseOwner { get; }
    public float HealthMax { get; }
    public float Health;
    public float Infection;

    public Dam_SyncedDamageBase(Agent owner, DamageBaseOwnerType ownerType, float healthMax)
    {
        _owner = owner;
        DamageBaseOwner = ownerType;
        Health = HealthMax = healthMax;
    }

    public Agent GetBaseAgent() => _owner;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FallDamage(float damage) => Health = Math.Max(0, Health - damage);
}
