/*
 * Drives the recall and move abilities for a player's deployed sentry and mines. Spawn, wield and
 * despawn hooks set the tool mode and track the sentry, the mine deployer and each placed mine by
 * pointer; Update then runs the sentry or mine logic for that mode and advances any running
 * recall. A recall has two stages: holding the toggle key for half a second arms it, then progress
 * climbs to 1 at a rate set by the interaction duration and the level's speed, after which the
 * sentry is picked up or every tracked mine gets a hold action. The prompt is shared by all
 * instances, while two gradient overlays on the gear slot show the progress.
 */
using AK;
using CellMenu;
using GTFO.API;
using TMPro;
using UnityEngine;
using XpExpansions.Manager;

namespace XpExpansions.Information.ToolAbility;

public class ToolAbilityHandler : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only by the same instance; Exists guards the static
    /// mode queries when no handler is present.
    /// </summary>
    public static ToolAbilityHandler Instance { get; private set; } = null!;
    public static bool Exists { get; private set; } = false;
    private Player.PlayerAgent _player;
    private readonly CellSoundPlayer _sound = new();

    /// <summary>
    /// Created by the first Awake and reused by later instances; its children 2 and 3 are the timer
    /// bars, shown only during the arming stage.
    /// </summary>
    private static PUI_InteractionPrompt s_interactPrompt = null!;
    private static (GameObject, GameObject) s_interactPromptBars = (null!, null!);

    private ProgressGradient _slimGradient = null!;
    private ProgressGradient _selectedGradient = null!;

    private bool _initialRecallingTool = false;
    private float _initialRecallProgress; // 0 = nothing, 1 = done
    private const float InitialRecallTime = 0.5f;
    /// <summary>
    /// Copied from the InteractDuration of the most recent sentry or mine pickup interaction.
    /// </summary>
    private float _recallDuration = 1f;
    /// <summary>
    /// Progress gained per second of a running recall, set when arming completes as speed divided
    /// by _recallDuration: a duration of 2 with speed 1 gives 0.5, so the recall takes 2 seconds,
    /// and speed 2 halves that.
    /// </summary>
    private float _recallDeltaMod = 0f;
    private bool _recallingTool = false;
    private float _toolRecallProgress; // 0 = nothing, 1 = done
    /// <summary>
    /// The selected pickup interaction; for mines it follows the selection events hooked in
    /// OnMineSpawn and decides which mine a move grabs.
    /// </summary>
    private Interact_Timed? _activeInteract;

    private ToolMode _mode = ToolMode.None;
    private SentryGunInstance? _sentry;
    private MineDeployerInstance? _movingMine;
    private MineDeployerFirstPerson? _mineDeployer;

    /// <summary>
    /// Placement indicator colour captured on wield and restored when a move ends or the deployer
    /// despawns.
    /// </summary>
    private Color _origMineColor = Color.black;
    /// <summary>
    /// Placed mines keyed by native pointer, so the same mine is not tracked twice.
    /// </summary>
    private readonly Dictionary<IntPtr, MineDeployerInstance> _activeMines = new();

    public ToolAbilityHandler(IntPtr ptr) : base(ptr)
    {
    }

#nullable disable
    /// <summary>
    /// Builds the shared prompt on first use at the bottom left, 360 units down, with bars and
    /// prompt hidden until a recall begins; then registers this as Instance and wraps the slim and
    /// selected sprites of the gear-class inventory slot in progress overlays.
    /// </summary>
    private void Awake()
    {
        if (s_interactPrompt == null)
        {
            s_interactPrompt = GuiManager.InteractionLayer
            .AddRectComp("Gui/Player/PUI_InteractionPrompt_CellUI", GuiAnchor.BotLeft, new(0, 0), null)
            .Cast<PUI_InteractionPrompt>();

            s_interactPrompt.transform.localPosition = new(0, -360, 0);
            s_interactPromptBars.Item1 = s_interactPrompt.transform.GetChild(2).gameObject;
            s_interactPromptBars.Item2 = s_interactPrompt.transform.GetChild(3).gameObject;
            s_interactPromptBars.Item1.SetActive(false);
            s_interactPromptBars.Item2.SetActive(false);
            s_interactPrompt.SetVisible(false);
        }

        _player = GetComponent<Player.PlayerAgent>();

        Instance = this;
        Exists = true;

        var toolSlot = GuiManager.PlayerLayer.Inventory.m_inventorySlots[Player.InventorySlot.GearClass];
        var slimLeft = toolSlot.m_slim_root.transform.GetChild(0).GetChild(5).GetComponent<SpriteRenderer>();
        var slimRight = toolSlot.m_selected_root.transform.GetChild(0).GetChild(1).GetComponent<SpriteRenderer>();
        _slimGradient = new(slimLeft);
        _selectedGradient = new(slimRight);
    }
#nullable restore

    public static bool MovingMine => Exists && Instance._movingMine != null;
    public static bool InMineMode => Exists && Instance.DoMineUpdate;
    public static bool InSentryMode => Exists && Instance.DoSentryUpdate;
    private bool DoSentryUpdate => _mode == ToolMode.Sentry && ToolAbilityManager.ActiveAbility.SentryRecall;
    /// <summary>
    /// Mine mode counts only while at least one mine is tracked and either mine ability is on for
    /// the level; sentry mode needs SentryRecall.
    /// </summary>
    private bool DoMineUpdate => _mode == ToolMode.Mine && _activeMines.Count > 0 && (ToolAbilityManager.ActiveAbility.MineRecall || ToolAbilityManager.ActiveAbility.MoveMines);
    /// <summary>
    /// Runs CheckCanPlace with the holder's ItemHiddenTrigger forced off, then puts the previous
    /// value back, so the result does not depend on whether the item is currently hidden.
    /// </summary>
    public static bool CheckCanPlaceIgnoreHidden(MineDeployerFirstPerson deployer)
    {
        var holder = deployer.FPItemHolder;
        var holderHidden = holder.ItemHiddenTrigger;
        holder.ItemHiddenTrigger = false;
        var result = deployer.CheckCanPlace();
        holder.ItemHiddenTrigger = holderHidden;
        return result;
    }

    public float ToolRecallProgress
    {
        get
        {
            return _toolRecallProgress;
        }
        // Every write redraws both gradients; writing 0 also hides the prompt, which is how
        // StopRecall resets the display.
        set
        {
            _toolRecallProgress = value;
            _slimGradient.Update(value);
            _selectedGradient.Update(value);
            if(_toolRecallProgress == 0)
            {
                s_interactPrompt.SetVisible(false);
            }
        }
    }

    /// <summary>
    /// The mode step runs before the progress step, so a recall reaching 1 here is acted on by the
    /// next frame's UpdateSentry or UpdateMines; Math.Min caps progress at exactly 1, which their
    /// equality checks rely on.
    /// </summary>
    private void Update()
    {
        if (DoSentryUpdate)
        {
            UpdateSentry();
        }
        else if (DoMineUpdate)
        {
            UpdateMines();
        }

        if (_recallingTool)
        {
            ToolRecallProgress = Math.Min(1, ToolRecallProgress + Clock.Delta * _recallDeltaMod);
        }
    }

    /// <summary>
    /// The Use key arms and cancels the sentry recall; at full progress the recall ends as finished
    /// and a pickup request for the tracked sentry goes to the master.
    /// </summary>
    private void UpdateSentry()
    {
        CheckToggleRecall(Localization.Text.Get(1419), InputAction.Use);

        if (ToolRecallProgress == 1)
        {
            StopRecall(true);
            ToolAbilityManager.DoSentryPickup(_player, _sentry!);
        }
    }

    private void UpdateMines()
    {
        // A destroyed deployer compares equal to null, so the mine state is torn down as on
        // despawn.
        if (_mineDeployer == null)
        {
            OnDeployerDespawn();
            return;
        }
        var active = _mineDeployer.isActiveAndEnabled;

        if (ToolAbilityManager.ActiveAbility.MineRecall)
        {
            // While the deployer is out, a running recall keeps its prompt visible and GearSync
            // input is read; putting the deployer away hides the prompt and cancels arming, but a
            // running recall keeps counting.
            if (active)
            {
                if (_recallingTool)
                    s_interactPrompt.SetVisible(true);

                CheckToggleRecall(Localization.Text.Get(1420), InputAction.GearSync);
            }
            else
            {
                s_interactPrompt.SetVisible(false);
                StopInitialRecall(false);
            }
        }

        // At full progress each tracked mine is sent a timed-hold interact action on behalf of its
        // owner.
        if (_recallingTool && ToolRecallProgress == 1)
        {
            StopRecall(true);
            foreach (var item in _activeMines.Values)
            {
                item.WantItemAction(item.Owner, SyncedItemAction_New.Interact_Timed_Hold);
            }
        }

        if (ToolAbilityManager.ActiveAbility.MoveMines)
        {
            if (_movingMine != null)
            {
                // A move in progress ends when the deployer is put away or Interact is released.
                if (!active || !InputMapper.GetButtonKeyMouse(InputAction.Interact, _player.InputFilter))
                {
                    // The ladder prompt flag and best selected interaction are cleared only around
                    // the placement check and restored right after, so the player's interaction
                    // state is left as it was.
                    var interaction = _player.Interaction;
                    var originalEnterLadderVis = interaction.m_enterLadderVisible;
                    var originalInteractable = interaction.m_bestSelectedInteract;
                    interaction.m_enterLadderVisible = false;
                    interaction.m_bestSelectedInteract = null;

                    // If placement fails the mine stays where it was, but the move still ends
                    // below; the rotation points the mine's forward into the surface, opposite the
                    // hit normal, with the owner's forward as the up hint.
                    if (CheckCanPlaceIgnoreHidden(_mineDeployer))
                    {
                        ToolAbilityManager.DoMineMove(_movingMine, _mineDeployer.m_lastRayHit.point, Quaternion.LookRotation(_mineDeployer.m_lastRayHit.normal * -1, _mineDeployer.Owner.transform.forward));
                    }

                    interaction.m_enterLadderVisible = originalEnterLadderVis;
                    interaction.m_bestSelectedInteract = originalInteractable;

                    _mineDeployer.m_placementIndicator.m_colorEnabled = _origMineColor;
                    _mineDeployer.m_placementIndicator.m_cookieLight.color = _origMineColor;
                    _movingMine = null;
                }
            }
            else
            {
                // A move starts on the Interact press only when a mine pickup is selected; the
                // mine is taken from the interaction's parent and the indicator turns cyan.
                if (active && InputMapper.GetButtonDownKeyMouse(InputAction.Interact, _player.InputFilter))
                {
                    var mb = _activeInteract?.TryCast<MonoBehaviour>();
                    if (mb != null)
                    {
                        _movingMine = mb.transform.parent.GetComponent<MineDeployerInstance>();
                        _mineDeployer.m_placementIndicator.m_colorEnabled = Color.cyan;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Leaving first-person focus cancels only the arming stage. While arming, each held frame adds
    /// Delta / 0.5, so 30 frames of 1/60 s reach 1 and start the recall with a cancel prompt;
    /// releasing earlier cancels. Outside arming, a fresh press either begins arming, with start
    /// sound, prompt and bars, or cancels a running recall.
    /// </summary>
    private void CheckToggleRecall(string toolName, InputAction toggleAction)
    {
        if (FocusStateManager.CurrentState != eFocusState.FPS)
        {
            if (!_recallingTool)
                StopInitialRecall();

            return;
        }

        if (_initialRecallingTool)
        {
            if (InputMapper.GetButtonKeyMouse(toggleAction, _player.InputFilter))
            {
                _initialRecallProgress += Clock.Delta / InitialRecallTime;

                if (_initialRecallProgress >= 1)
                {
                    StopInitialRecall(true);
                    _recallingTool = true;

                    s_interactPrompt.SetPrompt("Cancel " + toolName + " Recall", Localization.Text.Format(825u, InputMapper.GetBindingName(toggleAction)));
                    // The speed is the sentry or mine setting, chosen by the current mode.
                    _recallDeltaMod = (_mode == ToolMode.Sentry ? ToolAbilityManager.ActiveAbility.SentryRecallSpeed : ToolAbilityManager.ActiveAbility.MineRecallSpeed) / _recallDuration;
                }
                else
                {
                    s_interactPrompt.SetTimerFill(_initialRecallProgress);
                }
            }
            else
            {
                StopInitialRecall();
            }

            return;
        }

        if (InputMapper.GetButtonDownKeyMouse(toggleAction, _player.InputFilter))
        {
            if (!_recallingTool)
            {
                _initialRecallingTool = true;
                _sound.Post(EVENTS.INTERACT_TOOL_START, true);
                s_interactPrompt.SetPrompt("Start " + toolName + " Recall", Localization.Text.Format(827, InputMapper.GetBindingName(toggleAction)));
                s_interactPrompt.SetVisible(true);
                s_interactPrompt.SetTimerFill(0);
                s_interactPromptBars.Item1.SetActive(true);
                s_interactPromptBars.Item2.SetActive(true);
            }
            else
            {
                StopRecall();
            }
        }
    }

    /// <summary>
    /// Does nothing when no recall runs; finished selects the finish sound over the cancel sound.
    /// </summary>
    private void StopRecall(bool finished = false)
    {
        if (_recallingTool)
        {
            _recallingTool = false;
            _sound.Post(finished ? EVENTS.INTERACT_TOOL_FINISHED : EVENTS.INTERACT_TOOL_CANCEL, true);
            ToolRecallProgress = 0;
            s_interactPrompt.SetVisible(false);
        }
    }
    /// <summary>
    /// When arming completes, finished is true, so the prompt stays up and no cancel sound plays,
    /// letting the running recall keep the prompt.
    /// </summary>
    private void StopInitialRecall(bool finished = false)
    {
        if (_initialRecallingTool)
        {
            _initialRecallingTool = false;
            _initialRecallProgress = 0;
            s_interactPromptBars.Item1.SetActive(false);
            s_interactPromptBars.Item2.SetActive(false);

            if (!finished)
            {
                s_interactPrompt.SetVisible(false);
                _sound.Post(EVENTS.INTERACT_TOOL_CANCEL, true);
            }
        }
    }

    /// <summary>
    /// Enters sentry mode and takes the recall duration from the sentry's timed pickup interaction.
    /// </summary>
    internal void OnSentrySpawn(SentryGunInstance sentry)
    {
        _mode = ToolMode.Sentry;
        _sentry = sentry;
        _activeInteract = sentry.PickupInteraction.Cast<Interact_Timed>();
        _recallDuration = _activeInteract.InteractDuration;
    }
    /// <summary>
    /// Leaves sentry mode and cancels both recall stages.
    /// </summary>
    internal void OnSentryDespawn()
    {
        _mode = ToolMode.None;
        _sentry = null;
        _activeInteract = null;
        StopRecall();
        StopInitialRecall();
    }

    /// <summary>
    /// Re-wielding the same deployer, compared by native pointer, is ignored, so the original
    /// colour is not recaptured while the indicator is cyan during a move.
    /// </summary>
    internal void OnDeployerWield(MineDeployerFirstPerson deployer)
    {
        if (_mineDeployer != null && _mineDeployer.Pointer == deployer.Pointer)
            return;

        _mode = ToolMode.Mine;
        _mineDeployer = deployer;
        _origMineColor = deployer.m_placementIndicator.m_colorEnabled;
    }
    /// <summary>
    /// Restores the indicator colour, cancels both stages and forgets all tracked mines; _mode
    /// stays Mine, but DoMineUpdate then fails on the empty dictionary.
    /// </summary>
    internal void OnDeployerDespawn()
    {
        if (_mineDeployer != null)
            _mineDeployer.m_placementIndicator.m_colorEnabled = _origMineColor;

        _mineDeployer = null;
        _activeInteract = null;
        StopRecall();
        StopInitialRecall();
        _activeMines.Clear();
    }

    /// <summary>
    /// Hooks the pickup's selection event so _activeInteract follows whichever mine is selected,
    /// sets the recall duration from it and tracks the mine; TryAdd ignores a pointer already
    /// present.
    /// </summary>
    internal void OnMineSpawn(MineDeployerInstance instance)
    {
        var interact = instance.PickupInteraction.Cast<Interact_Timed>();
        interact.OnInteractionSelected += (Action<Player.PlayerAgent, bool>)((player, selected) =>
        {
            if (selected)
                _activeInteract = interact;
            else
                _activeInteract = null;
        });
        _recallDuration = interact.InteractDuration;

        _activeMines.TryAdd(instance.Pointer, instance);
    }
    /// <summary>
    /// Both recall stages are cancelled only when a tracked mine is removed and it was the last
    /// one.
    /// </summary>
    internal void OnMineDespawn(MineDeployerInstance mine)
    {
        if (_activeMines.Remove(mine.Pointer))
        {
            if (_activeMines.Count == 0)
            {
                _activeInteract = null;
                StopRecall();
                StopInitialRecall();
            }
        }
    }

    /// <summary>
    /// Runs both despawn paths before destroying the overlays; the static Instance is cleared only
    /// if it still points to this handler.
    /// </summary>
    private void OnDestroy()
    {
        OnSentryDespawn();
        OnDeployerDespawn();
        _slimGradient.Destroy();
        _selectedGradient.Destroy();

        if (Instance == this)
        {
            Exists = false;
            Instance = null!;
        }
    }

    private enum ToolMode
    {
        None,
        Sentry,
        Mine
    }

#nullable disable
    /// <summary>
    /// Draws a tinted copy of a slot sprite, with green at full and alpha 0.2, one sorting order
    /// above it and 50 units wider, visible only inside a sprite mask whose width follows the
    /// progress.
    /// </summary>
    private class ProgressGradient
    {
        private const float WidthBuffer = 50;
        private readonly GameObject _overlayGO;
        private readonly GameObject _maskGO;
        private readonly (float x, float y) _size;
        private static Sprite s_sprite;
        /// <summary>
        /// Builds the white sprite on first use and reuses it afterwards.
        /// </summary>
        private static Sprite Sprite => s_sprite != null ? s_sprite : GenerateSprite();

        public ProgressGradient(SpriteRenderer orig)
        {
            _overlayGO = new GameObject("ProgressOverlay");
            _overlayGO.transform.SetParent(orig.transform, false);
            _overlayGO.layer = LayerManager.LAYER_UI;
            var overlay = _overlayGO.AddComponent<SpriteRenderer>();

            var overlayColor = orig.color;
            overlayColor.g = 1;
            overlayColor.a = 0.2f;
            overlay.sprite = orig.sprite;
            overlay.color = overlayColor;
            overlay.sortingLayerID = orig.sortingLayerID;
            overlay.sortingOrder = orig.sortingOrder + 1;
            overlay.drawMode = orig.drawMode;
            overlay.tileMode = orig.tileMode;
            overlay.spriteSortPoint = orig.spriteSortPoint;

            _size = new(orig.size.x + WidthBuffer, orig.size.y);
            overlay.size = new Vector2(_size.x, _size.y);

            overlay.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;

            // Create the mask
            _maskGO = new GameObject("ProgressMask");
            _maskGO.transform.SetParent(orig.transform, false);
            _maskGO.layer = LayerManager.LAYER_UI;
            var mask = _maskGO.AddComponent<SpriteMask>();

            mask.sprite = Sprite;
            mask.alphaCutoff = 0;
            mask.frontSortingLayerID = orig.sortingLayerID;
            mask.backSortingLayerID = orig.sortingLayerID;
            mask.frontSortingOrder = orig.sortingOrder + 1;
            mask.backSortingOrder = orig.sortingOrder + 1;
        }

        /// <summary>
        /// The mask sprite is one unit wide, so its scale is its width in local units; its left
        /// edge stays at -_size.x and its right edge at _size.x * (progress - 1). With _size.x 150,
        /// progress 0.5 gives width 75 centred at -112.5, covering -150 to -75, and progress 1
        /// covers -150 to 0.
        /// </summary>
        public void Update(float progress)
        {
            _maskGO.transform.localPosition = new Vector3(_size.x * (progress * 0.5f - 1), 0, 0);
            _maskGO.transform.localScale = new Vector3(_size.x * progress, _size.y, 1);
        }

        /// <summary>
        /// One pixel per unit with a centred pivot, so the sprite spans one unit around its origin.
        /// </summary>
        private static Sprite GenerateSprite()
        {
            var tex = new Texture2D(1, 1);
            tex.SetPixel(0, 0, Color.white);
            tex.Apply();
            return s_sprite = Sprite.Create(tex, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 1f);
        }

        /// <summary>
        /// Destroys only the mask and overlay objects; the shared sprite stays cached.
        /// </summary>
        public void Destroy()
        {
            UnityEngine.Object.Destroy(_maskGO);
            UnityEngine.Object.Destroy(_overlayGO);
        }
    }
#nullable restore
}
