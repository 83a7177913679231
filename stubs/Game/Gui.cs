// Stand-in for the game's GUI, input, focus, clock, texts and sound (CellMenu, Localization, AK). The GUI keeps
// what it is told to show; sound plays nothing.
using CellMenu;
using Player;
using TMPro;
using UnityEngine;

public enum GuiAnchor { BotLeft, BottomCenter }

public class RectTransformComp : MonoBehaviour { }

// Children 0 and 1 hold the prompt's texts, 2 and 3 its timer bars.
public class PUI_InteractionPrompt : RectTransformComp
{
    public bool m_visible;
    public float m_timerFill;

    public string Text => $"{transform.GetChild(0).GetComponent<TextMeshPro>()!.text} [{transform.GetChild(1).GetComponent<TextMeshPro>()!.text}]";

    public void SetVisible(bool visible) => m_visible = visible;

    public void SetPrompt(string header, string action)
    {
        transform.GetChild(0).GetComponent<TextMeshPro>()!.text = header;
        transform.GetChild(1).GetComponent<TextMeshPro>()!.text = action;
    }

    public void SetTimerFill(float fill) => m_timerFill = fill;
}

public class GuiLayer
{
    // Stands in for loading the prompt prefab, the only one the plug-in asks for.
    public RectTransformComp AddRectComp(string prefab, GuiAnchor anchor, Vector2 position, Transform? parent)
    {
        var go = new GameObject(prefab);
        for (var i = 0; i < 4; i++)
        {
            var child = new GameObject();
            child.transform.SetParent(go.transform, false);
            if (i < 2)
                child.AddComponent<TextMeshPro>();
        }
        return go.AddComponent<PUI_InteractionPrompt>();
    }
}

public class PlayerGuiLayer : GuiLayer
{
    public PUI_Inventory Inventory { get; } = new();
}

public class PUI_Inventory
{
    public Dictionary<InventorySlot, PUI_InventoryItem> m_inventorySlots { get; } = Enum.GetValues<InventorySlot>().ToDictionary(s => s, _ => new PUI_InventoryItem());

    public void UpdateItemUI(BackpackItem item, InventorySlot wieldedSlot) { }
}

// A slot's icons: each root holds one group of six sprites.
public class PUI_InventoryItem
{
    public GameObject m_slim_root = IconRoot();
    public GameObject m_selected_root = IconRoot();

    private static GameObject IconRoot()
    {
        var root = new GameObject();
        var group = new GameObject();
        group.transform.SetParent(root.transform, false);
        for (var i = 0; i < 6; i++)
        {
            var icon = new GameObject();
            icon.transform.SetParent(group.transform, false);
            icon.AddComponent<SpriteRenderer>();
        }
        return root;
    }
}

public class MainMenuGuiLayer : GuiLayer
{
    public CM_PageMap PageMap { get; } = new();
}

public static class GuiManager
{
    public static GuiLayer InteractionLayer { get; private set; } = null!;
    public static PlayerGuiLayer PlayerLayer { get; private set; } = null!;
    public static MainMenuGuiLayer MainMenuLayer { get; private set; } = null!;

    internal static void Setup()
    {
        InteractionLayer = new();
        PlayerLayer = new();
        MainMenuLayer = new();
    }
}

public static class LayerManager
{
    public const int LAYER_UI = 5;
}

public enum InputAction { Use, GearSync, Interact, Fire, Jump, Crouch, Run, PingTarget, UtilityPing }

public enum eFocusState { None, FPS, Map }

public static class FocusStateManager
{
    public static eFocusState CurrentState { get; set; } = eFocusState.FPS;
}

// A button is down on the frame after it is pressed and held until it is released.
public static class InputMapper
{
    /// <summary>
    /// Buttons here come only from Press and Release, not from a device as in the game's
    /// InputMapper. A second Press while held keeps the first frame, so GetButtonDown is true on
    /// one frame only.
    /// </summary>
    private static readonly Dictionary<InputAction, int> s_pressedFrame = new();

    public static void Press(InputAction action) => s_pressedFrame.TryAdd(action, Engine.s_frame + 1);
    public static void Release(InputAction action) => s_pressedFrame.Remove(action);
    internal static void ReleaseAll() => s_pressedFrame.Clear();

    public static bool GetButtonKeyMouse(InputAction action, eFocusState filter) => s_pressedFrame.ContainsKey(action);
    public static bool GetButtonDownKeyMouse(InputAction action, eFocusState filter) => s_pressedFrame.GetValueOrDefault(action) == Engine.s_frame;
    public static bool GetButtonDown(InputAction action, eFocusState filter) => GetButtonDownKeyMouse(action, filter);
    public static string GetBindingName(InputAction action) => action.ToString();
}

public static class Clock
{
    public static float Delta { get; internal set; }
}

public class CellSoundPlayer
{
    public void Post(uint eventID, bool isGlobal = false) { }
    public void Post(uint eventID, Vector3 position) { }
}

namespace CellMenu
{
    public class CM_PageMap
    {
        public CM_InventoryItem[] m_inventory { get; } = { new(), new(), new(), new() };
    }

    public class CM_InventoryItem
    {
        public void UpdateItemUI(BackpackItem item) { }
    }
}

namespace Localization
{
    public static class Text
    {
        private static readonly Dictionary<uint, string> s_texts = new() { [825] = "Press {0}", [827] = "Hold {0}", [1419] = "Sentry", [1420] = "Mine" };

        public static string Get(uint id) => s_texts.GetValueOrDefault(id, $"#{id}");
        public static string Format(uint id, params object[] args) => string.Format(Get(id), args);
    }
}

namespace AK
{
    public static class EVENTS
    {
        public const uint INTERACT_TOOL_START = 1, INTERACT_TOOL_FINISHED = 2, INTERACT_TOOL_CANCEL = 3, STICKYMINEATTACH = 4,
            FLAMERFIREBURST = 5, IMPLANTSMALLJUMPBOOSTTRIGGER = 6;
    }
}
