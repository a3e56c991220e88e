/*
 * Declares the user settings, all in the General section, and binds them to the BepInEx config
 * file. Bind must run before any other code reads a field's Value, because every field stays null
 * until then.
 */
using BepInEx.Configuration;

namespace ElmeTix
{
  static class ModConfig
  {
    public static ConfigEntry<UnityEngine.KeyCode> NextKey;
    public static ConfigEntry<UnityEngine.KeyCode> PrevKey;
    public static ConfigEntry<bool> Gamepad;
    public static ConfigEntry<bool> RememberTab;
    public static ConfigEntry<bool> SortByBiome;
    public static ConfigEntry<bool> BiomeStripe;
    public static ConfigEntry<string> ExcludedStations;
    public static ConfigEntry<string> DisableWithMods;
    public static ConfigEntry<bool> WriteReport;

    /// <summary>
    /// Each setting takes its default when the config file has no entry yet. The comma-separated
    /// string settings are parsed by BiomeTabs, which trims the entries and drops empty ones.
    /// </summary>
    public static void Bind(ConfigFile config)
    {
      NextKey = config.Bind("General", "Next tab key", UnityEngine.KeyCode.RightArrow,
        "Key for the next biome tab in the crafting window.");
      PrevKey = config.Bind("General", "Previous tab key", UnityEngine.KeyCode.LeftArrow,
        "Key for the previous biome tab in the crafting window.");
      Gamepad = config.Bind("General", "Gamepad", true,
        "Switch biome tabs with the right stick left/right.");
      RememberTab = config.Bind("General", "Remember tab", true,
        "Each kind of station opens on the tab you used there last time (until you quit the game). Off = always All.");
      SortByBiome = config.Bind("General", "Sort All by biome", true,
        "In the All tab: craftable recipes first, then by biome (Meadows → Deep North).");
      BiomeStripe = config.Bind("General", "Biome stripe", true,
        "In the All tab: a thin stripe of the biome color at the left edge of each recipe.");
      // Matched case-insensitively by BiomeTabs against both the station prefab name and its
      // $-stripped station name.
      ExcludedStations = config.Bind("General", "Excluded stations", "piece_valbedex_leatherbench, piece_valbedex_magictable, piece_artisanstation",
        "Crafting stations without biome tabs. Prefab name (piece_workbench) or station name ($piece_workbench), comma separated.");
      // Each entry is matched as a substring of a plugin name or GUID after both are reduced to
      // lowercase letters and digits.
      DisableWithMods = config.Bind("General", "Disable with mods", "Auga, WorkbenchesPlus",
        "The mod turns itself off if any of these mods is installed (they replace or rebuild the crafting window). Part of the mod name or GUID, comma separated.");
      WriteReport = config.Bind("General", "Write biome report", false,
        "Write BepInEx/config/ElmeTix_report.txt when you open a crafting station: every recipe with its tab and the biome of each ingredient. Use it to find items for the overrides file.");
    }
  }
}
