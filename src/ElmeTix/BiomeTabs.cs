/*
 * Adapts the biome map to the tab source interface of TalveBex.CraftTabs. A page number is the
 * Biome enum value, so page 0 is All and the last page is Other. Each time a station opens, it
 * reloads overrides, rebuilds the map if needed and writes the report if requested. Tabs are
 * hidden everywhere when a listed mod is installed, and at stations named in the config. Both
 * checks are cached until ResetSettings clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

namespace ElmeTix
{
  // Logic of the biome tabs; the window is shown by TalveBex.CraftTabs.
  class BiomeTabs : TalveBex.CraftTabSource
  {
    /// <summary>
    /// Null means the check has not run yet since the last settings change.
    /// </summary>
    static bool? disabled;
    static HashSet<string> excluded;

    public override int Count => Biomes.Count;
    public override string Name(int page) => Biomes.Name((Biome)page);
    /// <summary>
    /// Recipes the map cannot place land on the Other page, because BiomeMap.Of returns Other
    /// instead of Unknown.
    /// </summary>
    public override int PageOf(Recipe recipe) => (int)BiomeMap.Of(recipe);
    public override KeyCode NextKey => ModConfig.NextKey.Value;
    public override KeyCode PrevKey => ModConfig.PrevKey.Value;
    public override string NextGamepadButton => ModConfig.Gamepad.Value ? "JoyRStickRight" : null;
    public override string PrevGamepadButton => ModConfig.Gamepad.Value ? "JoyRStickLeft" : null;
    public override bool RememberPage => ModConfig.RememberTab.Value;
    public override Sprite Icon(int page) => Biomes.Icon((Biome)page);

    // "?" instead of the name for the Other tab
    public override string ButtonText(int page) => page == (int)Biome.Other ? "?" : Name(page);
    public override string TooltipText(int page, int count) =>
      $"{TalveBex.Translations.Get("$valbedex_tabs_recipes")}: {count}";

    public override void AfterRecipeList(InventoryGui gui, int page) => RecipeLook.Apply(gui, (Biome)page);

    public override bool IsActive(CraftingStation station) => !Disabled() && !IsExcluded(station);

    /// <summary>
    /// The order matters: overrides are reloaded first so that a changed file bumps Version before
    /// EnsureBuilt compares it.
    /// </summary>
    public override void OnStationOpened(CraftingStation station)
    {
      Overrides.ReloadIfChanged();
      BiomeMap.EnsureBuilt();
      BiomeMap.WriteReportIfAsked();
    }

    // Called on config change so Disable-with-mods is measured again.
    public static void ResetSettings()
    {
      disabled = null;
      excluded = null;
    }

    static IEnumerable<string> SplitList(string value) =>
      (value ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0);

    /// <summary>
    /// Keeps only letters and digits and lowercases them, so "Workbenches Plus" and
    /// "workbenches_plus" both become "workbenchesplus".
    /// </summary>
    static string Normalize(string s) => new string((s ?? "").Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();

    // A mod that replaces or rebuilds the crafting window - our tabs are disabled entirely.
    static bool Disabled()
    {
      if (disabled != null) return disabled.Value;
      disabled = false;
      // Keys that normalize to empty are dropped; an empty key would be contained in every GUID
      // and match every plugin.
      string[] configured = SplitList(ModConfig.DisableWithMods.Value).Select(Normalize).Where(k => k.Length > 0).ToArray();
      foreach (PluginInfo plugin in Chainloader.PluginInfos.Values)
      {
        // This plugin's own GUID is skipped so a key cannot disable the mod because of itself.
        if (plugin?.Metadata == null || plugin.Metadata.GUID == Plugin.PluginGUID) continue;
        string guid = Normalize(plugin.Metadata.GUID);
        string name = Normalize(plugin.Metadata.Name);
        foreach (string key in configured)
          if (guid.Contains(key) || name.Contains(key))
          {
            Jotunn.Logger.LogWarning($"Вкладки выключены: стоит мод {plugin.Metadata.Name} ({plugin.Metadata.GUID}), " +
              "он меняет окно крафта. Настройка «Disable with mods».");
            return (disabled = true).Value;
          }
      }
      return false;
    }

    // Stations without tabs, by prefab name or station name ($ is optional).
    static bool IsExcluded(CraftingStation station)
    {
      // Built lazily with case-insensitive matching, and a leading $ is removed from entries and
      // station names alike, so "$piece_workbench" and "piece_workbench" both match.
      if (excluded == null)
        excluded = new HashSet<string>(
          SplitList(ModConfig.ExcludedStations.Value).Select(s => s.TrimStart('$')), StringComparer.OrdinalIgnoreCase);
      string prefab = Utils.GetPrefabName(station.gameObject);
      string name = (station.m_name ?? "").TrimStart('$');
      return excluded.Contains(prefab) || excluded.Contains(name);
    }
  }
}
