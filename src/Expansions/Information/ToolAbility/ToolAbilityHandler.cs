/*
 * Lets the local player cancel or complete a timed recall of their sentry or all their mines, and
 * drag a placed mine to a new spot. Harmony patches call the On* methods as sentries, mine
 * deployers and mines spawn or despawn. These set _mode, the tracked tool and the pickup
 * interaction whose InteractDuration sets the recall time. Each frame, Update runs the sentry or
 * mine logic for the current mode and advances recall progress, clamped to 1. Two ProgressGradient
 * overlays on the gear slot icons and one static prompt show progress, and reaching 1 completes
 * the recall.
 */
using System;
using System.Collections.Generic;
using Player;
using UnityEngine;
using XpExpansions.Manager;

namespace Expansions.Information.ToolAbility
{
    public class ToolAbilityHandler : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake to the newest handler and cleared in OnDestroy only while it still points
        /// at this one, so an older handler being destroyed does not clear a newer one.
        /// </summary>
        public static ToolAbilityHandler Instance { get; private set; }
        public static bool Exists { get; private set; }

        /// <summary>
        /// Harmony patches read these static gates; each one tests Exists first, so a patch never
        /// dereferences a null Instance.
        /// </summary>
        public static bool MovingMine => Exists && Instance._movingMine != null;
        public static bool InMineMode => Exists && Instance.DoMineUpdate;
        public static bool InSentryMode => Exists && Instance.DoSentryUpdate;

        // Allows checking CanPlace while the item is hidden
        public static bool CheckCanPlaceIgnoreHidden(MineDeployerFirstPerson deployer)
        {
            // Clears ItemHiddenTrigger only for the duration of CheckCanPlace and then puts back
            // the earlier value, so the holder's hidden state is the same after the call.
            var fp = deployer.FPItemHolder;
            var origHidden = fp.ItemHiddenTrigger;
            fp.ItemHiddenTrigger = false;
            var result = deployer.CheckCanPlace();
            fp.ItemHiddenTrigger = origHidden;
            return result;
        }

        public float ToolRecallProgress
        {
            get => _toolRecallProgress;
            // Every write pushes the value into both gradients, so the bars always match progress.
            // Writing exactly 0 also hides the prompt. Values stay within 0 to 1 because Update
            // clamps with Math.Min and StopRecall writes 0.
            set
            {
                _toolRecallProgress = value;
                _slimGradient.Update(value);
                _selectedGradient.Update(value);
                if (_toolRecallProgress == 0f)
                    s_interactPrompt.SetVisible(false);
            }
        }

        private readonly CellSoundPlayer _sound = new();
        private PlayerAgent _player;

        // progress bars
        private static PUI_InteractionPrompt s_interactPrompt;
        private ProgressGradient _slimGradient;
        private ProgressGradient _selectedGradient;

        // recalling
        private float _recallDeltaMod; // progress/second
        /// <summary>
        /// Seconds taken from the most recent sentry or mine pickup's InteractDuration; it stays 1
        /// until one spawns.
        /// </summary>
        private float _recallDuration = 1f;
        private bool _recallingTool;
        private float _toolRecallProgress;
        /// <summary>
        /// Holds the sentry's pickup, or the mine pickup the player currently has selected; mine
        /// moving reads it to find which mine to lift.
        /// </summary>
        private Interact_Timed _activeInteract;

        // shared
        private ToolMode _mode;

        //sentry
        private SentryGunInstance _sentry;

        //mine
        private MineDeployerInstance _movingMine;
        private MineDeployerFirstPerson _mineDeployer;
        /// <summary>
        /// The indicator color is saved when the deployer is wielded so it can be restored after a
        /// move tints it cyan.
        /// </summary>
        private Color _origMineColor = Color.black;
        /// <summary>
        /// Keyed by each mine's native Pointer, so TryAdd ignores a mine seen twice and removal
        /// finds it by the same key.
        /// </summary>
        private readonly Dictionary<IntPtr, MineDeployerInstance> _activeMines = new();

        private enum ToolMode
        {
            None, Sentry, Mine
        }

        /// <summary>
        /// Pointer constructor that the interop layer needs for classes deriving from
        /// MonoBehaviour.
        /// </summary>
        public ToolAbilityHandler(IntPtr ptr) : base(ptr) {}

        private void Awake()
        {
            // The prompt is static and built only once; handlers created later reuse the existing
            // one.
            if (s_interactPrompt == null)
            {
                s_interactPrompt = GuiManager.InteractionLayer.AddRectComp("Gui/Player/PUI_InteractionPrompt_CellUI", GuiAnchor.BottomCenter,
                  new Vector2(0, 0), null).Cast<PUI_InteractionPrompt>();
                s_interactPrompt.transform.localPosition = new Vector3(0, -360, 0);
                s_interactPrompt.transform.GetChild(2).gameObject.SetActive(false);
                s_interactPrompt.transform.GetChild(3).gameObject.SetActive(false);
                s_interactPrompt.SetVisible(false);
            }

            _player = GetComponent<PlayerAgent>();
            Instance = this;
            Exists = true;

            // Finds the gear-class slot's slim and selected icon sprites by fixed child indices;
            // the overlays are parented to them so they follow the icons.
            var toolInventory = GuiManager.PlayerLayer.Inventory.m_inventorySlots[InventorySlot.GearClass];
            var slimGraphic = toolInventory.m_slim_root.transform.GetChild(0).GetChild(5).GetComponent<SpriteRenderer>();
            var selectedGraphic = toolInventory.m_selected_root.transform.GetChild(0).GetChild(1).GetComponent<SpriteRenderer>();
            _slimGradient = new ProgressGradient(slimGraphic);
            _selectedGradient = new ProgressGradient(selectedGraphic);
        }

        /// <summary>
        /// Sentry updates need sentry mode and SentryRecall. Mine updates need mine mode, at least
        /// one tracked mine, and either MineRecall or MoveMines.
        /// </summary>
        private bool DoSentryUpdate => _mode == ToolMode.Sentry && ToolAbilityManager.ActiveAbility.SentryRecall;
        private bool DoMineUpdate => _mode == ToolMode.Mine && _activeMines.Count > 0
                                     && (ToolAbilityManager.ActiveAbility.MineRecall || ToolAbilityManager.ActiveAbility.MoveMines);

        private void Update()
        {
            if (DoSentryUpdate)
                UpdateSentry();
            else if (DoMineUpdate)
                UpdateMines();

            // Progress advances by delta time times speed over duration. Example:
            // SentryRecallSpeed 1 and InteractDuration 2 give a rate of 0.5, so progress reaches 1
            // in about 2 seconds; a speed of 2 halves that time.
            if (_recallingTool)
                ToolRecallProgress = Math.Min(1f, ToolRecallProgress + Clock.Delta * _recallDeltaMod);
        }

        private void UpdateSentry()
        {
            CheckToggleRecall(Localization.Text.Get(1419), InputAction.PingTarget);

            // Exact equality with 1 holds because Math.Min returns exactly 1 once the sum passes
            // it. Stopping first means that if the pickup leads to OnSentryDespawn, StopRecall
            // there finds no recall running and posts no cancel sound.
            if (ToolRecallProgress == 1f)
            {
                StopRecall(true);
                ToolAbilityManager.DoSentryPickup(_player, _sentry);
            }
        }

        private void UpdateMines()
        {
            // With no deployer held, all mine state is reset and nothing more runs this frame.
            if (_mineDeployer == null)
            {
                OnDeployerDespawn();
                return;
            }

            // Recall input and mine pickup only work while the deployer is out; placement also
            // triggers when it is put away.
            var isActive = _mineDeployer.isActiveAndEnabled;
            if (ToolAbilityManager.ActiveAbility.MineRecall)
            {
                if (isActive)
                {
                    // The prompt is shown again on each frame the deployer is out, because the
                    // branch below hides it while the deployer is away; progress keeps advancing
                    // while hidden.
                    if (_recallingTool)
                        s_interactPrompt.SetVisible(true);

                    CheckToggleRecall(Localization.Text.Get(1420), InputAction.UtilityPing);
                }
                else
                    s_interactPrompt.SetVisible(false);
            }

            // A finished recall stows every tracked mine, and it does not check whether the
            // deployer is out.
            if (_recallingTool && ToolRecallProgress == 1f)
            {
                StopRecall(true);
                foreach (var mine in _activeMines.Values)
                {
                    mine.WantItemAction(mine.Owner, SyncedItemAction_New.GearStow);
                }
            }

            if (!ToolAbilityManager.ActiveAbility.MoveMines)
                return;

            if (_movingMine != null)
            {
                // A held mine is placed when Fire is released or the deployer is no longer active.
                if (!isActive || !InputMapper.GetButtonKeyMouse(InputAction.Fire, _player.InputFilter))
                {
                    // Place
                    var interaction = _player.Interaction;
                    // The ladder prompt and best interactable are saved and cleared around the
                    // check so they do not block placement, then restored.
                    var enterVisible = interaction.m_enterLadderVisible;
                    var bestInteract = interaction.m_bestSelectedInteract;
                    interaction.m_enterLadderVisible = false;
                    interaction.m_bestSelectedInteract = null;
                    // If placement fails the mine is not moved, but the move still ends below. The
                    // rotation looks along the negated surface normal, with the owner's forward as
                    // up.
                    if (CheckCanPlaceIgnoreHidden(_mineDeployer))
                        ToolAbilityManager.DoMineMove(_movingMine, _mineDeployer.m_lastRayHit.point,
                            Quaternion.LookRotation(_mineDeployer.m_lastRayHit.normal * -1, _mineDeployer.Owner.transform.forward));
                    interaction.m_enterLadderVisible = enterVisible;
                    interaction.m_bestSelectedInteract = bestInteract;

                    // Both the enabled color and the cookie light go back to the color saved on
                    // wield.
                    _mineDeployer.m_placementIndicator.m_colorEnabled = _origMineColor;
                    _mineDeployer.m_placementIndicator.m_cookieLight.color = _origMineColor;
                    _movingMine = null;
                }
            }
            else if (isActive && InputMapper.GetButtonDownKeyMouse(InputAction.Fire, _player.InputFilter))
            {
                // Pickup
                var mine = _activeInteract?.TryCast<MonoBehaviour>();
                // TryCast yields null when nothing suitable is selected; the mine instance is read
                // from the interaction's parent transform.
                if (mine != null)
                {
                    _movingMine = mine.transform.parent.GetComponent<MineDeployerInstance>();
                    // Cyan marks that a mine is being held.
                    _mineDeployer.m_placementIndicator.m_colorEnabled = Color.cyan;
                }
            }
        }

        /// <summary>
        /// The first press of toggleAction starts a recall and a second press cancels it. The rate
        /// is the mode's speed multiplier divided by the last stored duration.
        /// </summary>
        private void CheckToggleRecall(string toolName, InputAction toggleAction)
        {
            if (InputMapper.GetButtonDownKeyMouse(toggleAction, _player.InputFilter))
            {
                if (!_recallingTool)
                {
                    _recallingTool = true;
                    _sound.Post(AK.EVENTS.INTERACT_TOOL_START);
                    s_interactPrompt.SetVisible(true);
                    s_interactPrompt.SetPrompt($"Cancel {toolName} Recall", Localization.Text.Format(825, InputMapper.GetBindingName(toggleAction)));

                    if (_mode == ToolMode.Sentry)
                        _recallDeltaMod = ToolAbilityManager.ActiveAbility.SentryRecallSpeed / _recallDuration;
                    else
                        _recallDeltaMod = ToolAbilityManager.ActiveAbility.MineRecallSpeed / _recallDuration;
                }
                else
                {
                    StopRecall();
                }
            }
        }

        /// <summary>
        /// Does nothing when no recall is running, so despawn handlers can call it freely. finished
        /// selects the finished sound over the cancel sound, and writing 0 resets both bars.
        /// </summary>
        private void StopRecall(bool finished = false)
        {
            if (_recallingTool)
            {
                _recallingTool = false;
                _sound.Post(finished ? AK.EVENTS.INTERACT_TOOL_FINISHED : AK.EVENTS.INTERACT_TOOL_CANCEL);
                ToolRecallProgress = 0f;
                s_interactPrompt.SetVisible(false);
            }
        }

        /// <summary>
        /// Switches to sentry mode and takes the recall duration from the sentry's timed pickup.
        /// </summary>
        internal void OnSentrySpawn(SentryGunInstance sentry)
        {
            // Setup sentry recall
            _mode = ToolMode.Sentry;
            _sentry = sentry;
            _activeInteract = sentry.PickupInteraction.Cast<Interact_Timed>();
            _recallDuration = _activeInteract.InteractDuration;
        }

        internal void OnSentryDespawn()
        {
            _mode = ToolMode.None;
            _sentry = null;
            _activeInteract = null;
            StopRecall();
        }

        internal void OnDeployerWield(MineDeployerFirstPerson deployer)
        {
            // Re-wielding the same deployer returns early, so _origMineColor keeps the first saved
            // color instead of a cyan tint left over from a move.
            if (_mineDeployer != null && _mineDeployer.Pointer == deployer.Pointer)
                return;

            _mode = ToolMode.Mine;
            _mineDeployer = deployer;
            _origMineColor = deployer.m_placementIndicator.m_colorEnabled;
        }

        /// <summary>
        /// Restores the indicator color before dropping the deployer, then stops any recall and
        /// forgets every tracked mine.
        /// </summary>
        internal void OnDeployerDespawn()
        {
            if (_mineDeployer != null)
                _mineDeployer.m_placementIndicator.m_colorEnabled = _origMineColor;

            _mineDeployer = null;
            _activeInteract = null;
            StopRecall();
            _activeMines.Clear();
        }

        internal void OnMineSpawn(MineDeployerInstance instance)
        {
            var pickup = instance.PickupInteraction.Cast<Interact_Timed>();
            // Tracks which mine pickup is selected, so _activeInteract always names the one under
            // the player's aim.
            pickup.OnInteractionSelected += (Action<PlayerAgent, bool>)((player, selected) =>
            {
                if (selected)
                    _activeInteract = pickup;
                else
                    _activeInteract = null;
            });
            // The recall duration follows whichever mine spawned last.
            _recallDuration = pickup.InteractDuration;

            _activeMines.TryAdd(instance.Pointer, instance);
        }

        internal void OnMineDespawn(MineDeployerInstance mine)
        {
            // Removing an unknown mine does nothing; the recall is cancelled only when the last
            // tracked mine goes.
            if (_activeMines.Remove(mine.Pointer) && _activeMines.Count == 0)
            {
                _activeInteract = null;
                StopRecall();
            }
        }

        /// <summary>
        /// Reuses both despawn paths to stop recalls and restore the indicator color, then destroys
        /// the overlay objects.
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
                Instance = null;
            }
        }

        /// <summary>
        /// Draws a tinted copy of an icon that shows only inside a SpriteMask whose width grows
        /// with progress.
        /// </summary>
        private class ProgressGradient
        {
            private static Sprite s_sprite;

            private static Sprite Sprite
            {
                get
                {
                    if (s_sprite != null)
                        return s_sprite;

                    // The sprite is a 1x1 white texture at one pixel per unit with a centered
                    // pivot, so the mask's localScale sets its size directly in local units. It is
                    // built once and cached.
                    var texture = new Texture2D(1, 1);
                    texture.SetPixel(0, 0, Color.white);
                    texture.Apply();
                    s_sprite = Sprite.Create(texture, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 1f);
                    return s_sprite;
                }
            }

            private const float WidthBuffer = 50f;
            private readonly (float x, float y) _size;
            private readonly GameObject _overlayGO;
            private readonly GameObject _maskGO;

            public ProgressGradient(SpriteRenderer orig)
            {
                _overlayGO = new GameObject("ProgressOverlay");
                _overlayGO.transform.SetParent(orig.transform, false);
                _overlayGO.layer = LayerManager.LAYER_UI;
                var overlay = _overlayGO.AddComponent<SpriteRenderer>();
                // Copies the icon's color, forces green to 1 and alpha to 0.2.
                var green = orig.color;
                green.g = 1f;
                green.a = 0.2f;
                overlay.sprite = orig.sprite;
                overlay.color = green;
                overlay.sortingLayerID = orig.sortingLayerID;
                // The overlay draws one order above the icon; the mask's front and back orders are
                // pinned to that same order, so only the overlay is masked.
                overlay.sortingOrder = orig.sortingOrder + 1;
                overlay.drawMode = orig.drawMode;
                overlay.tileMode = orig.tileMode;
                overlay.spriteSortPoint = orig.spriteSortPoint;
                // The overlay is WidthBuffer units wider than the icon.
                _size = (orig.size.x + WidthBuffer, orig.size.y);
                overlay.size = new Vector2(_size.x, _size.y);
                overlay.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;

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

            public void Update(float progress)
            {
                // The mask's left edge stays at -_size.x and its right edge sits at
                // _size.x*(progress-1). Example with _size.x 250 and progress 0.5: position -187.5
                // and width 125, spanning -250 to -125. At 1 it spans -250 to 0, and at 0 it has
                // no width.
                _maskGO.transform.localPosition = new Vector3(_size.x * (progress * 0.5f - 1f), 0f, 0f);
                _maskGO.transform.localScale = new Vector3(_size.x * progress, _size.y, 1f);
            }

            public void Destroy()
            {
                UnityEngine.Object.Destroy(_maskGO);
                UnityEngine.Object.Destroy(_overlayGO);
            }
        }
    }
}
