// Stand-in for Il2CppInterop's native calls. It holds no native classes, so no field is ever
// found, and the calls that take a field handle refuse every handle.
namespace Il2CppInterop.Runtime;

public static unsafe class IL2CPP
{
    public static IntPtr GetIl2CppField(IntPtr clazz, string fieldName) => IntPtr.Zero;

    public static uint il2cpp_field_get_offset(IntPtr field) => throw NoSuchField(field);

    public static void il2cpp_field_static_get_value(IntPtr field, void* value) => throw NoSuchField(field);

    private static ArgumentException NoSuchField(IntPtr field) =>
        new($"the interop stand-in has no native field {field}", nameof(field));
}

// Stand-in: no type has a native class here, so the pointer stays zero.
public static class Il2CppClassPointerStore<T>
{
    public static IntPtr NativeClassPtr;
}
