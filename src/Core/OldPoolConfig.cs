/*
 * Parses ini-style text line by line, tracks whether it is inside the [Pool] section, and collects
 * name = true/false pairs there.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameRules.Core;

/// <summary>
/// Reads the pool section of an old-pool settings file.
/// </summary>
public static class OldPoolConfig
{
    /// <summary>
    /// Name → whether the old game keeps it in the pool, taken from the <c>[Pool]</c>
    /// section. Comment lines and lines that are not <c>name = true/false</c> are skipped.
    /// </summary>
    public static IReadOnlyDictionary<string, bool> Read(string text)
    {
        var eligible = new Dictionary<string, bool>(StringComparer.Ordinal);
        var inPool = false;

        foreach (string raw in text.Split('\n'))
        {
            string line = raw.Trim();
            // Any bracketed line switches sections, and only an exact, case-sensitive [Pool] turns
            // collecting on.
            if (line.StartsWith("[", StringComparison.Ordinal))
            {
                inPool = line == "[Pool]";
            }
            else if (inPool)
            {
                int split = line.IndexOf('=');
                // split <= 0 drops lines with no '=' or with nothing before it.
                if (line.StartsWith("#", StringComparison.Ordinal) || split <= 0)
                {
                    continue;
                }

                if (bool.TryParse(line[(split + 1)..].Trim(), out bool on))
                {
                    // A repeated name keeps its last value; for example, "Knife = False" maps
                    // Knife to false.
                    eligible[line[..split].Trim()] = on;
                }
            }
        }

        return eligible;
    }
}
