// Stand-in for the game's tools and resource packs (Gear): held tools, the sentry gun and mine deployer that place
// what the player aims at, placed sentries and mines with their pickups, and resource packs.
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.InteropTypes;
using Player;
using SNetwork;
using UnityEngine;

public interface IInteractable { }

public interface ISyncedItem
{
    T Cast<T>() where T : Il2CppObjectBase;
}

public enum SyncedItemAction_New { GearStow, Interact_Timed_Hold }

public class Interact_Timed : MonoBehaviour, IInteractable
{
    public float InteractDuration = 1f;
    public Action<PlayerAgent, bool>? OnInteractionSelected;
}

public class Item : MonoBehaviour
{
    public PlayerAgent Owner = null!;
}

public class FirstPersonItemHolder
{
    public bool ItemHiddenTrigger;
}

// A tool held in first person.
public class ItemEquippable : Item
{
    protected const float PlacementRange = 3f;
    public FirstPersonItemHolder FPItemHolder = new();

    public virtual bool CanWield => true;

    public virtual void OnWield() { }

    protected PlayerAmmoStorage AmmoStorage => PlayerBackpackManager.GetBackpack(Owner.Owner).AmmoStorage;

    protected bool AimInRange => Vector3.Distance(Owner.transform.position, Owner.AimHit.point) <= PlacementRange;
}

// A tool placed in the level, replicated to every player, with a pickup interaction on a child.
public class ItemInLevel : Item
{
    public SNet_Replicator Replicator = null!;
    public Interact_Timed PickupInteraction = null!;
    public CellSoundPlayer Sound = new();

    internal static T Spawn<T>(string name, PlayerAgent owner, RaycastHit hit, float pickupDuration) where T : ItemInLevel
    {
        var go = new GameObject(name);
        go.transform.position = hit.point;
        go.transform.rotation = Quaternion.LookRotation(hit.normal * -1, owner.transform.forward);
        var item = go.AddComponent<T>();
        item.Owner = owner;
        item.Replicator = new(item);
        var pickup = new GameObject("Pickup");
        pickup.transform.SetParent(go.transform, false);
        item.PickupInteraction = pickup.AddComponent<Interact_Timed>();
        item.PickupInteraction.InteractDuration = pickupDuration;
        return item;
    }
}

public class SentryGunFirstPerson : ItemEquippable
{
    // Fire places the sentry with all the tool ammo in the backpack; the tool stays deployed until picked up.
    private void Update()
    {
        if (!InputMapper.GetButtonDownKeyMouse(InputAction.Fire, Owner.InputFilter) || !AimInRange)
            return;
        var sentry = ItemInLevel.Spawn<SentryGunInstance>("SentryGun", Owner, Owner.AimHit, 2f);
        sentry.Ammo = AmmoStorage.GetAmmo(AmmoType.ClassTool);
        AmmoStorage.UpdateAmmoInPack(AmmoType.ClassTool, 0);
        var status = new pInventoryItemStatus { slot = InventorySlot.GearClass, status = eInventoryItemStatus.Deployed };
        status.sourcePlayer.SetPlayer(Owner.Owner);
        PlayerBackpackManager.InventoryItemStatusChange(status);
        Owner.Inventory.Wield(InventorySlot.GearStandard);
        sentry.OnGearSpawnComplete();
    }
}

public class SentryGunInstance : ItemInLevel
{
    public float Ammo;

    public bool Alive => this != null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnGearSpawnComplete() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroy() { }
}

public class PlacementIndicator
{
    public Color m_colorEnabled = new(1, 0.5f, 0);
    public Light m_cookieLight = new();
    public bool m_visible;
    public bool m_placementEnabled;

    public void SetVisible(bool visible) => m_visible = visible;
    public void SetPlacementEnabled(bool enabled) => m_placementEnabled = enabled;
}

public class MineDeployerFirstPerson : ItemEquippable
{
    public bool m_isConsumable;
    public PlacementIndicator m_placementIndicator = new();
    public RaycastHit m_lastRayHit;

    private bool HasMine => AmmoStorage.GetAmmo(AmmoType.ClassTool) >= 1;

    public override bool CanWield
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => HasMine;
    }

    // A mine can't be placed out of reach, while the tool is hidden, or while the player looks at something to use.
    public bool CheckCanPlace() => !FPItemHolder.ItemHiddenTrigger && AimInRange
        && Owner.Interaction.m_bestSelectedInteract == null && !Owner.Interaction.m_enterLadderVisible;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnWield() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnStickyMineSpawned(ISyncedItem item) => item.Cast<MineDeployerInstance>().m_courseNode = Owner.CourseNode;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        m_lastRayHit = Owner.AimHit;
        m_placementIndicator.SetVisible(HasMine && !FPItemHolder.ItemHiddenTrigger);
        m_placementIndicator.SetPlacementEnabled(HasMine && CheckCanPlace());
        if (!m_placementIndicator.m_placementEnabled || !InputMapper.GetButtonDownKeyMouse(InputAction.Fire, Owner.InputFilter))
            return;
        AmmoStorage.UpdateAmmoInPack(AmmoType.ClassTool, AmmoStorage.GetAmmo(AmmoType.ClassTool) - 1);
        OnStickyMineSpawned(ItemInLevel.Spawn<MineDeployerInstance>("Mine", Owner, m_lastRayHit, 1f));
    }
}

public class MineDeployerDetection
{
    public float DetectionRange = 3f;
}

public class MineDeployerInstance : ItemInLevel, ISyncedItem
{
    public AIGraph.AIG_CourseNode m_courseNode = null!;
    public MineDeployerDetection m_detection = new();
    private readonly List<(PlayerAgent Source, SyncedItemAction_New Action, int Frame)> _wantedActions = new();

    public void WantItemAction(PlayerAgent source, SyncedItemAction_New action) => _wantedActions.Add((source, action, Engine.s_frame));

    // Wanted actions are carried out on a later frame, as if they came back over the network.
    private void Update()
    {
        foreach (var wanted in _wantedActions.Where(w => w.Frame < Engine.s_frame).ToArray())
        {
            _wantedActions.Remove(wanted);
            if (wanted.Action != SyncedItemAction_New.Interact_Timed_Hold || this == null)
                continue;
            var storage = PlayerBackpackManager.GetBackpack(wanted.Source.Owner).AmmoStorage;
            storage.UpdateAmmoInPack(AmmoType.ClassTool, storage.GetAmmo(AmmoType.ClassTool) + 1);
            ItemReplicationManager.DeSpawn(Replicator);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroy() { }
}

namespace Gear
{
    public enum eResourceContainerSpawnType { AmmoWeapon, AmmoTool, Health, Disinfection }

    public class ResourcePackFirstPerson : ItemEquippable
    {
        public eResourceContainerSpawnType m_packType;
        public float m_amountRel = 0.2f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyPack()
        {
            switch (m_packType)
            {
                case eResourceContainerSpawnType.AmmoWeapon: Owner.GiveAmmoRel(m_amountRel, m_amountRel, 0); break;
                case eResourceContainerSpawnType.AmmoTool: Owner.GiveAmmoRel(0, 0, m_amountRel); break;
                case eResourceContainerSpawnType.Health: Owner.GiveHealth(m_amountRel); break;
                case eResourceContainerSpawnType.Disinfection: Owner.GiveDisinfection(m_amountRel); break;
            }
        }
    }
}
