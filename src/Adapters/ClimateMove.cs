/*
 * Copies the old mod's heat sharing settings into this mod's config. It also answers whether this
 * config file already has a Climate section and whether the old mod's DLL is present. Every file
 * error is caught and turned into a log line or a fixed answer.
 */
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using GameRules.Core;

namespace GameRules.Adapters;

// Moving to this mod from the old Whole Floor Climate mod: its pool settings are copied only when this
// mod's pool has never been written, so edits here are not touched, and one line says what was done.
internal static class ClimateMove
{
    private const string OldConfigFile = "com.dev.survivallog.wholefloorclimate.cfg";
    private const string OldPluginFile = "WholeFloorClimate.dll";

    public static void ImportOldPool(ConfigFile config, bool hadPoolSection,
        ConfigEntry<bool>[] poolEntries, Action<string> log)
    {
        if (hadPoolSection)
        {
            return;
        }
        try
        {
            var path = Path.Combine(Paths.ConfigPath, OldConfigFile);
            if (!File.Exists(path))
            {
                return;
            }
            var read = OldPoolConfig.Read(File.ReadAllText(path));
            // Only entries whose key the old file has are set, and the others keep their values.
            // The log still lists every pair that was read.
            foreach (var entry in poolEntries)
            {
                if (read.TryGetValue(entry.Definition.Key, out var value))
                {
                    entry.Value = value;
                }
            }
            config.Save();
            log("copied the heat sharing settings from Whole Floor Climate's config ("
                + string.Join(", ", read.Select(pair => $"{pair.Key}={pair.Value}")) + ")");
        }
        catch (Exception e)
        {
            log("could not copy the heat sharing settings from Whole Floor Climate's config, "
                + "the defaults stand: " + e.Message);
        }
    }

    public static bool HasClimateSection(ConfigFile config)
    {
        try
        {
            // A plain text search: a missing file gives false, and "[Climate]" anywhere in the
            // file, even inside a comment, gives true.
            return File.Exists(config.ConfigFilePath)
                && File.ReadAllText(config.ConfigFilePath).Contains("[Climate]");
        }
        catch (Exception)
        {
            // A read error gives the same answer as a section that exists.
            return true;
        }
    }

    public static bool IsOldModInstalled()
    {
        try
        {
            // Searches every folder under the plugin path for the file name, and an error counts
            // as not installed.
            return Directory.EnumerateFiles(Paths.PluginPath, OldPluginFile,
                SearchOption.AllDirectories).Any();
        }
        catch (Exception)
        {
            return false;
        }
    }
}
