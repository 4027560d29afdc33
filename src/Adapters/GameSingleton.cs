/*
 * Reads the game's singletons only when they already exist, either as a managed object or as the
 * raw pointer in the IL2CPP static slot. The slot's field handle is looked up once per singleton
 * type.
 */
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using GameCore.HotUpdate;

namespace GameRules.Adapters;

// Reading a singleton without constructing it.
//
// The game's `Instance` getter lazily constructs the object, so it is only read once it is created.
internal static partial class GameSingleton
{
    public static T Existing<T>() where T : BaseSingleton<T>, new()
        => IsCreated<T>() ? BaseSingleton<T>.Instance : null;

    // True once the game created the singleton: its slot, read as Pointer reads it, is not zero.
    public static bool IsCreated<T>() where T : BaseSingleton<T>, new()
        => Pointer<T>() != IntPtr.Zero;

    // Reads the underlying IL2CPP static slot, without calling the game's lazy Instance getter.
    public static unsafe nint Pointer<T>() where T : BaseSingleton<T>, new()
    {
        var field = InstanceField<T>.Field;
        // Without the field handle, it falls back to the managed check and gives zero when no
        // instance has been created.
        if (field == IntPtr.Zero)
        {
            return BaseSingleton<T>.IsInstanceCreated ? BaseSingleton<T>.Instance.Pointer : IntPtr.Zero;
        }

        IntPtr result;
        // Copies the slot's value into result, and an empty slot gives zero.
        IL2CPP.il2cpp_field_static_get_value(field, &result);
        return result;
    }

    // The game's own static slot, reached by its runtime field name.
    private static class InstanceField<T> where T : BaseSingleton<T>, new()
    {
        public static readonly nint Field = ReadField();

        private static nint ReadField()
        {
            try
            {
                // The slot belongs to BaseSingleton<T>, so each closed generic type has its own. A
                // failed lookup gives zero.
                return IL2CPP.GetIl2CppField(Il2CppClassPointerStore<BaseSingleton<T>>.NativeClassPtr, "_Instance");
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }
    }
}
