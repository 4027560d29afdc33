// Stand-in for the Unity engine: a MonoBehaviour base, the frame count, and a frame loop that
// calls each added component's Update once a frame, as Unity does.
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine;

public class MonoBehaviour(IntPtr pointer) : Il2CppObjectBase(pointer)
{
}

public static class Time
{
    public static int frameCount { get; internal set; }
}

// The engine's player loop: the loader adds components, the host runs frames.
public static class PlayerLoop
{
    private static readonly List<(MonoBehaviour Component, MethodInfo Update)> Components = [];

    public static void Add(MonoBehaviour component)
    {
        lock (Components)
        {
            Components.Add((component, component.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)));
        }
    }

    public static void RunFrame()
    {
        lock (Components)
        {
            Time.frameCount++;
            foreach (var (component, update) in Components)
            {
                update?.Invoke(component, null);
            }
        }
    }
}
