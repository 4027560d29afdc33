/*
 * The engine's frame number, which FrameClimate keys its answers on.
 */
using UnityEngine;

namespace GameRules.Adapters;

internal static class UnityFrame
{
    public static int Count() => Time.frameCount;
}
