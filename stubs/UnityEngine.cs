// Stand-in for the Unity engine (UnityEngine, TMPro): objects, components, transforms, sprites and the maths the
// plug-in calls. As in Unity, AddComponent calls Awake, every frame calls Update on each active behaviour, and
// Destroy takes effect at the end of the frame, calling OnDestroy; the messages are found by reflection.
using System.Reflection;
using Il2CppInterop.Runtime.Injection;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine;

public class Object : Il2CppObjectBase
{
    private string _name = "";
    internal bool m_destroyed;

    public Object() { }
    public Object(IntPtr ptr) : base(ptr) { }

    public virtual string name { get => _name; set => _name = value; }

    public static void Destroy(Object? obj)
    {
        if (obj != null)
            Engine.s_destroyQueue.Add(obj);
    }

    /// <summary>
    /// Components on inactive game objects are returned too, unlike Unity's FindObjectsOfType,
    /// which leaves out components of inactive game objects.
    /// </summary>
    public static T[] FindObjectsOfType<T>() where T : Component
        => Engine.s_objects.SelectMany(go => go.m_components.OfType<T>()).Where(c => !c.m_destroyed).ToArray();

    // Unity's null check: a destroyed object equals null.
    public static bool operator ==(Object? a, Object? b)
        => (a is null || a.m_destroyed) ? (b is null || b.m_destroyed) : ReferenceEquals(a, b);
    public static bool operator !=(Object? a, Object? b) => !(a == b);
    public override bool Equals(object? other) => other is Object o && this == o;
    public override int GetHashCode() => base.GetHashCode();
}

public sealed class GameObject : Object
{
    internal readonly List<Component> m_components = new();
    public int layer;
    public bool activeSelf { get; private set; } = true;
    public Transform transform { get; }

    public GameObject(string name = "")
    {
        this.name = name;
        transform = AddComponent<Transform>();
        Engine.s_objects.Add(this);
    }

    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Only sets the flag: no OnEnable or OnDisable reaches the components, unlike Unity, which
    /// sends them when the object's active state changes.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;

    public T AddComponent<T>() where T : Component
    {
        // Injected types are built by their pointer constructor and must be registered first, as in IL2CPP.
        var ptrCtor = typeof(T).GetConstructor(new[] { typeof(IntPtr) });
        if (ptrCtor != null && !ClassInjector.IsRegistered(typeof(T)))
            throw new InvalidOperationException($"{typeof(T).Name} is not registered in IL2CPP");
        var component = (T)(ptrCtor?.Invoke(new object[] { NewPointer() }) ?? Activator.CreateInstance(typeof(T))!);
        component.gameObject = this;
        m_components.Add(component);
        // Awake is sent even when the game object is inactive, and neither OnEnable nor Start
        // follows; Unity holds Awake back on an inactive object until it is activated, then calls
        // OnEnable, and Start before the first Update.
        Engine.Send(component, "Awake");
        return component;
    }

    public T? GetComponent<T>() => m_components.OfType<T>().FirstOrDefault(c => (c as Object) != null);
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; } = null!;
    public Transform transform => gameObject.transform;

    public Component() { }
    public Component(IntPtr ptr) : base(ptr) { }

    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T? GetComponent<T>() => gameObject.GetComponent<T>();
}

public class Behaviour : Component
{
    public bool enabled = true;

    public Behaviour() { }
    public Behaviour(IntPtr ptr) : base(ptr) { }

    public bool isActiveAndEnabled => this != null && enabled && gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    public MonoBehaviour() { }
    public MonoBehaviour(IntPtr ptr) : base(ptr) { }
}

public sealed class Transform : Component
{
    private readonly List<Transform> _children = new();
    public Transform? parent { get; private set; }
    public Vector3 localPosition;
    public Vector3 localScale = new(1, 1, 1);
    /// <summary>
    /// A plain field that does not follow the parent: turning a parent leaves its children's
    /// rotation unchanged, unlike Unity, where rotation is the world rotation derived through the
    /// parent chain.
    /// </summary>
    public Quaternion rotation = Quaternion.identity;

    public Vector3 position
    {
        // The parents' localScale is left out here, whereas Unity's world position is also scaled
        // by every parent's scale.
        get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
        set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
    }

    public Vector3 forward => rotation * Vector3.forward;

    /// <summary>
    /// worldPositionStays is ignored and localPosition is kept, so the world position moves with
    /// the new parent even when true is passed; Unity keeps the world position in that case.
    /// </summary>
    public void SetParent(Transform? newParent, bool worldPositionStays)
    {
        parent?._children.Remove(this);
        parent = newParent;
        newParent?._children.Add(this);
    }

    public Transform GetChild(int index) => _children[index];
}

// The frame loop that the game stand-in drives.
internal static class Engine
{
    internal static readonly List<GameObject> s_objects = new();
    internal static readonly List<Object> s_destroyQueue = new();
    internal static int s_frame;
    // Like Unity, finds the message also where a base class declares it privately.
    internal static void Send(Component component, string message)
    {
        for (var type = component.GetType(); type != null; type = type.BaseType)
        {
            var method = type.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (method != null)
            {
                method.Invoke(component, null);
                return;
            }
        }
    }

    internal static void Update()
    {
        s_frame++;
        foreach (var behaviour in s_objects.ToArray().SelectMany(go => go.m_components.ToArray()).OfType<Behaviour>())
        {
            if (behaviour.isActiveAndEnabled)
                Send(behaviour, "Update");
        }
        EndOfFrame();
    }

    internal static void EndOfFrame()
    {
        while (s_destroyQueue.Count > 0)
        {
            var obj = s_destroyQueue[0];
            s_destroyQueue.RemoveAt(0);
            if (obj.m_destroyed)
                continue;
            if (obj is GameObject go)
            {
                foreach (var child in s_objects.Where(o => o.transform.parent == go.transform).ToArray())
                    s_destroyQueue.Add(child);
                foreach (var component in go.m_components.ToArray())
                    DestroyNow(component);
                s_objects.Remove(go);
                go.transform.SetParent(null, false);
            }
            else if (obj is Component component)
                DestroyNow(component);
            obj.m_destroyed = true;
        }
    }

    private static void DestroyNow(Component component)
    {
        if (component.m_destroyed)
            return;
        Send(component, "OnDestroy");
        component.m_destroyed = true;
    }

    internal static void DestroyAll()
    {
        s_destroyQueue.AddRange(s_objects);
        EndOfFrame();
    }
}

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

    public static Vector3 zero => new(0, 0, 0);
    public static Vector3 up => new(0, 1, 0);
    public static Vector3 forward => new(0, 0, 1);

    public float magnitude => MathF.Sqrt(Dot(this, this));
    /// <summary>
    /// A zero vector gives NaN components here, since 1 / 0 is infinity and 0 times infinity is
    /// NaN; Unity returns the zero vector when the magnitude is below 1e-5.
    /// </summary>
    public Vector3 normalized => this * (1 / magnitude);

    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
    public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
}

public struct Quaternion
{
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Quaternion identity => new(0, 0, 0, 1);

    public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

    // The rotation whose forward is the given direction, with its up as close to the given up as it can be.
    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
    {
        // A zero forward makes every component NaN here, while Unity logs that the viewing vector
        // is zero and returns the identity rotation.
        var f = forward.normalized;
        var r = Vector3.Cross(upwards, f);
        r = r.magnitude < 1e-5f ? Vector3.Cross(Math.Abs(f.y) < 0.9f ? Vector3.up : new Vector3(1, 0, 0), f).normalized : r.normalized;
        var u = Vector3.Cross(f, r);
        var trace = r.x + u.y + f.z;
        if (trace > 0)
        {
            var s = MathF.Sqrt(trace + 1) * 2;
            return new((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4);
        }
        if (r.x > u.y && r.x > f.z)
        {
            var s = MathF.Sqrt(1 + r.x - u.y - f.z) * 2;
            return new(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
        }
        if (u.y > f.z)
        {
            var s = MathF.Sqrt(1 + u.y - r.x - f.z) * 2;
            return new((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s);
        }
        var t = MathF.Sqrt(1 + f.z - r.x - u.y) * 2;
        return new((f.x + r.z) / t, (f.y + u.z) / t, t / 4, (r.y - u.x) / t);
    }

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        var axis = new Vector3(q.x, q.y, q.z);
        var t = Vector3.Cross(axis, v) * 2;
        return v + t * q.w + Vector3.Cross(axis, t);
    }
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }

    public static Color black => new(0, 0, 0);
    public static Color white => new(1, 1, 1);
    public static Color cyan => new(0, 1, 1);
}

public struct Rect
{
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
}

public struct RaycastHit
{
    public Vector3 point;
    public Vector3 normal;
}

public class Texture2D : Object
{
    public Texture2D(int width, int height) { }
    /// <summary>
    /// Nothing is stored or uploaded, so the texture keeps no pixels, unlike Unity, where SetPixel
    /// writes the pixel and Apply sends the changes to the GPU.
    /// </summary>
    public void SetPixel(int x, int y, Color color) { }
    public void Apply() { }
}

public class Sprite : Object
{
    /// <summary>
    /// Every argument is ignored and a sprite with no texture or rect is returned, whereas Unity
    /// builds the sprite from the given texture region, pivot and scale.
    /// </summary>
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new();
}

public enum SpriteDrawMode { Simple, Sliced, Tiled }
public enum SpriteTileMode { Continuous, Adaptive }
public enum SpriteSortPoint { Center, Pivot }
public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }

public class Renderer : Component
{
    public int sortingLayerID;
    public int sortingOrder;
}

public class SpriteRenderer : Renderer
{
    public Sprite? sprite;
    public Color color = Color.white;
    public SpriteDrawMode drawMode;
    public SpriteTileMode tileMode;
    public SpriteSortPoint spriteSortPoint;
    public Vector2 size = new(1, 1);
    public SpriteMaskInteraction maskInteraction;
}

public class SpriteMask : Renderer
{
    public Sprite? sprite;
    public float alphaCutoff;
    public int frontSortingLayerID, backSortingLayerID, frontSortingOrder, backSortingOrder;
}

public class Light : Behaviour
{
    public Color color = Color.white;
}
