/*
 * Loads manual item-to-biome overrides from a text file in the BepInEx config folder, creating a
 * commented template if the file is missing. The file is re-read only when its last-write time
 * changes. Every reload, and clearing the map after the file is deleted, raises Version so that
 * BiomeMap drops its caches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;

namespace ElmeTix
{
  // Manual biome overrides: BepInEx/config/valbedex.valheim.crafttabs.overrides.txt,
  // "PrefabName = Biome" per line, # is a comment. Takes precedence over all computations
  // (crafted items and ingredients).
  static class Overrides
  {
    /// <summary>
    /// Case-insensitive, so "cookedegg" matches the prefab CookedEgg.
    /// </summary>
    static readonly Dictionary<string, Biome> map = new Dictionary<string, Biome>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Starts at DateTime's default, so the first reload of an existing file always parses it.
    /// </summary>
    static DateTime lastWrite;

    const string Template =
      "# ElmeTix: manual biome tabs.\n" +
      "# One line per item: PrefabName = Biome\n" +
      "# Biomes: Meadows, BlackForest, Swamp, Ocean, Mountains, Plains, Mistlands, Ashlands, DeepNorth, Other\n" +
      "#\n" +
      "# Works both ways:\n" +
      "#  - for a crafted item: its recipe goes to this tab;\n" +
      "#  - for an ingredient: everything made from it is counted with this biome.\n" +
      "# Changes apply the next time you open a crafting station.\n" +
      "#\n" +
      "# Examples (remove # to use):\n" +
      "# CookedEgg = Meadows\n" +
      "# YmirRemains = Mountains\n";

    public static string FilePath { get; private set; }

    // Increases every time overrides are applied; the recipe and biome caches depend on it.
    public static int Version { get; private set; }

    /// <summary>
    /// Failing to create the template only logs a warning; ReloadIfChanged then finds no file and
    /// leaves the map empty.
    /// </summary>
    public static void Init()
    {
      FilePath = Path.Combine(Paths.ConfigPath, "valbedex.valheim.crafttabs.overrides.txt");
      try { if (!File.Exists(FilePath)) File.WriteAllText(FilePath, Template); }
      catch (Exception ex) { Jotunn.Logger.LogWarning($"Не смог создать файл исправлений {FilePath}: {ex.Message}"); }
      ReloadIfChanged();
    }

    public static bool TryGet(string prefab, out Biome biome) => map.TryGetValue(prefab, out biome);

    /// <summary>
    /// Version is raised before reading, so a failed read still leaves an empty map that counts as
    /// a change.
    /// </summary>
    public static void ReloadIfChanged()
    {
      if (!File.Exists(FilePath)) { if (map.Count > 0) { map.Clear(); Version++; } return; }
      DateTime time = File.GetLastWriteTimeUtc(FilePath);
      if (time == lastWrite) return;
      lastWrite = time;
      map.Clear();
      Version++;
      string[] lines;
      try { lines = File.ReadAllLines(FilePath); }
      catch (Exception ex) { Jotunn.Logger.LogWarning($"Не смог прочитать {FilePath}: {ex.Message}"); return; }
      for (int i = 0; i < lines.Length; i++)
      {
        string line = lines[i].Trim();
        if (line.Length == 0 || line.StartsWith("#")) continue;
        // The split happens at the first '='. A line starting with '=' or without one has an empty
        // item and is reported with its 1-based line number.
        int eq = line.IndexOf('=');
        string item = eq > 0 ? line.Substring(0, eq).Trim() : "";
        // Spaces are removed so "Black Forest" parses as BlackForest. Enum.TryParse also accepts
        // numbers, so "3" becomes Swamp while "42" fails IsDefined. When an item appears twice,
        // the later line wins.
        string biomeName = eq > 0 ? line.Substring(eq + 1).Trim().Replace(" ", "") : "";
        // All is not a biome; numbers outside the enum are rejected too.
        if (item.Length == 0 || !Enum.TryParse(biomeName, true, out Biome biome) || biome == Biome.All || !Enum.IsDefined(typeof(Biome), biome))
          Jotunn.Logger.LogWarning($"Файл исправлений, строка {i + 1}: не понял «{lines[i]}»");
        else
          map[item] = biome;
      }
      Jotunn.Logger.LogInfo($"Исправлений биомов из файла: {map.Count}");
    }
  }
}
