/*
 * READS THE GAME'S SINGLETONS ONLY WHEN THEY ALREADY EXIST, EITHER AS A MANAGED OBJECT OR AS THE
 * RAW POINTER IN THE IL2CPP STATIC SLOT. THE SLOT'S FIELD HANDLE IS LOOKED UP ONCE PER SINGLETON
 * TYPE.
 */
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using GameCore.HotUpdate;

namespace GameRules.Adapters;

// READING A SINGLETON WITHOUT CONSTRUCTING IT.
//
// THE GAME'S `Instance` GETTER LAZILY CONSTRUCTS THE OBJECT, SO IT IS ONLY READ ONCE IT IS CREATED.
internal static partial class GameSingleton
{
    public static T Existing<T>() where T : BaseSingleton<T>, new()
        => IsCreated<T>() ? BaseSingleton<T>.Instance : null;

    // TRUE ONCE THE GAME CREATED THE SINGLETON: ITS SLOT, READ AS Pointer READS IT, IS NOT ZERO.
    public static bool IsCreated<T>() where T : BaseSingleton<T>, new()
        => Pointer<T>() != System.IntPtr.Zero;

    // READ THE UNDERLYING IL2CPP STATIC SLOT, WITHOUT CALLING THE GAME'S LAZY INSTANCE GETTER.
    public static unsafe nint Pointer<T>() where T : BaseSingleton<T>, new()
    {
        var field = InstanceField<T>.Field;
        // WITHOUT THE FIELD HANDLE, IT FALLS BACK TO THE MANAGED CHECK AND GIVES ZERO WHEN NO
        // INSTANCE HAS BEEN CREATED.
        if (field == System.IntPtr.Zero)
        {
            return BaseSingleton<T>.IsInstanceCreated ? BaseSingleton<T>.Instance.Pointer : System.IntPtr.Zero;
        }

        System.IntPtr result;
        // COPIES THE SLOT'S VALUE INTO result, AND AN EMPTY SLOT GIVES ZERO.
        IL2CPP.il2cpp_field_static_get_value(field, &result);
        return result;
    }

    // THE GAME'S OWN STATIC SLOT, REACHED BY ITS RUNTIME FIELD NAME.
    private static class InstanceField<T> where T : BaseSingleton<T>, new()
    {
        public static readonly nint Field = ReadField();

        private static nint ReadField()
        {
            try
            {
                // THE SLOT BELONGS TO BaseSingleton<T>, SO EACH CLOSED GENERIC TYPE HAS ITS OWN. A
                // FAILED LOOKUP GIVES ZERO.
                return IL2CPP.GetIl2CppField(Il2CppClassPointerStore<BaseSingleton<T>>.NativeClassPtr, "_Instance");
            }
            catch (System.Exception)
            {
                return System.IntPtr.Zero;
            }
        }
    }
}
