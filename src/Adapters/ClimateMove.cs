/*
 * COPIES THE OLD MOD'S HEAT SHARING SETTINGS INTO THIS MOD'S CONFIG. IT ALSO ANSWERS WHETHER THIS
 * CONFIG FILE ALREADY HAS A CLIMATE SECTION AND WHETHER THE OLD MOD'S DLL IS PRESENT. EVERY FILE
 * ERROR IS CAUGHT AND TURNED INTO A LOG LINE OR A FIXED ANSWER.
 */
using System.Linq;
using BepInEx.Configuration;
using GameRules.Core;

namespace GameRules.Adapters;

// MOVING TO THIS MOD FROM THE OLD WHOLE FLOOR CLIMATE MOD: ITS POOL SETTINGS ARE COPIED ONLY WHEN THIS
// MOD'S POOL HAS NEVER BEEN WRITTEN, SO EDITS HERE ARE NOT TOUCHED, AND ONE LINE SAYS WHAT WAS DONE.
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
            var path = System.IO.Path.Combine(BepInEx.Paths.ConfigPath, OldConfigFile);
            if (!System.IO.File.Exists(path))
            {
                return;
            }
            var read = OldPoolConfig.Read(System.IO.File.ReadAllText(path));
            // ONLY ENTRIES WHOSE KEY THE OLD FILE HAS ARE SET, AND THE OTHERS KEEP THEIR VALUES.
            // THE LOG STILL LISTS EVERY PAIR THAT WAS READ.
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
            // A PLAIN TEXT SEARCH: A MISSING FILE GIVES FALSE, AND "[Climate]" ANYWHERE IN THE
            // FILE, EVEN INSIDE A COMMENT, GIVES TRUE.
            return System.IO.File.Exists(config.ConfigFilePath)
                && System.IO.File.ReadAllText(config.ConfigFilePath).Contains("[Climate]");
        }
        catch (Exception)
        {
            // A READ ERROR GIVES THE SAME ANSWER AS A SECTION THAT EXISTS.
            return true;
        }
    }

    public static bool IsOldModInstalled()
    {
        try
        {
            // SEARCHES EVERY FOLDER UNDER THE PLUGIN PATH FOR THE FILE NAME, AND AN ERROR COUNTS
            // AS NOT INSTALLED.
            return System.IO.Directory.EnumerateFiles(BepInEx.Paths.PluginPath, OldPluginFile,
                System.IO.SearchOption.AllDirectories).Any();
        }
        catch (Exception)
        {
            return false;
        }
    }
}
