using System;
using System.IO;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using ExiledToolkit;

namespace GameRules.Adapters;

// Live settings through the optional Toolkit: where it is installed, settings are re-applied
// whenever they change; without it, or with a Toolkit too old for the per-entry watch
// (before 0.4.0), the settings are applied once at start.
internal static class OptionalLive
{
    public const string ToolkitGuid = "com.dev.survivallog.exiledtoolkit";

    public const string MissingNote = "Exiled's Toolkit is not installed, so settings are read once at start. Install Toolkit 0.4.0 or newer to change settings in game without a restart."; // the note for games without the Toolkit

    private static readonly Lazy<ManualLogSource> Log = new Lazy<ManualLogSource>(() => Logger.CreateLogSource(typeof(OptionalLive).Assembly.GetName().Name ?? "Settings"));

    public static bool IsToolkitInstalled => IL2CPPChainloader.Instance.Plugins.ContainsKey(ToolkitGuid);

    // Re-applies on every change of the entry; one apply on games without the Toolkit
    public static void Watch<T>(ConfigEntry<T> entry, Action<T> apply)
    {
        Watch(() => apply(entry.Value), entry);
    }

    // Re-applies when any of the entries changes, through the Toolkit's watch; otherwise
    // applies once
    public static void Watch(Action apply, params ConfigEntryBase[] entries)
    {
        if (IsToolkitInstalled && TryWatchWithToolkit(apply, entries))
        {
            return;
        }

        ApplyOnce(apply);
    }

    // Reports and gives up when the installed Toolkit lacks the per-entry watch (before 0.4.0)
    private static bool TryWatchWithToolkit(Action apply, ConfigEntryBase[] entries)
    {
        try
        {
            WatchWithToolkit(apply, entries); // only here: loading the Toolkit's type throws on an older Toolkit
            return true;
        }
        catch (Exception exception) when (exception is TypeLoadException or MissingMethodException or FileNotFoundException or FileLoadException)
        {
            Log.Value.LogWarning("Exiled's Toolkit is older than 0.4.0, so settings are read once at start: " + exception.Message);
            return false;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void WatchWithToolkit(Action apply, ConfigEntryBase[] entries)
    {
        LiveSettings.Watch(apply, entries);
    }

    private static void ApplyOnce(Action apply)
    {
        try
        {
            apply();
        }
        catch (Exception exception)
        {
            Log.Value.LogError("could not apply a setting: " + exception);
        }
    }
}
