// Stand-in for Il2CppInterop: the managed wrapper of a native object, its casts and the injection of managed types.
namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static long s_lastPointer;

        public IntPtr Pointer { get; }

        public Il2CppObjectBase() : this(NewPointer()) { }
        public Il2CppObjectBase(IntPtr pointer) => Pointer = pointer;

        protected static IntPtr NewPointer() => (IntPtr)Interlocked.Increment(ref s_lastPointer);

        public T Cast<T>() where T : Il2CppObjectBase
            => TryCast<T>() ?? throw new InvalidCastException($"{GetType().Name} is not a {typeof(T).Name}");

        public T? TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        private static readonly HashSet<Type> s_registered = new();

        /// <summary>
        /// Only records the type for AddComponent's check; Il2CppInterop also builds a native
        /// IL2CPP class for it.
        /// </summary>
        public static void RegisterTypeInIl2Cpp<T>() => s_registered.Add(typeof(T));

        internal static bool IsRegistered(Type type) => s_registered.Contains(type);
    }
}
