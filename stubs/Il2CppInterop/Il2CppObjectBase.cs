// Stand-in for Il2CppInterop's Il2CppObjectBase: a managed object with a made-up native pointer,
// different for every object and fixed for its lifetime.
namespace Il2CppInterop.Runtime.InteropTypes;

public class Il2CppObjectBase
{
    private static long _lastPointer;

    public Il2CppObjectBase() : this(IntPtr.Zero)
    {
    }

    public Il2CppObjectBase(IntPtr pointer) =>
        Pointer = pointer != IntPtr.Zero ? pointer : (IntPtr)Interlocked.Add(ref _lastPointer, 16);

    public IntPtr Pointer { get; }
}
