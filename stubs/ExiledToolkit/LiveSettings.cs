// Stand-in for Exiled's Toolkit's live settings: applies at once, and again each time one of the
// watched entries changes value.
using BepInEx.Configuration;

namespace ExiledToolkit;

public static class LiveSettings
{
    public static void Watch(Action apply, ConfigEntryBase[] entries)
    {
        foreach (var file in entries.Select(entry => entry.ConfigFile).Distinct())
        {
            file.SettingChanged += (_, changed) =>
            {
                if (entries.Contains(changed.ChangedSetting))
                {
                    apply();
                }
            };
        }

        apply();
    }
}
