/*
 * Checks one start and stop of the mod end to end. The cfg must hold every setting with its
 * description, the overrides template must be written, and four InventoryGui methods must carry
 * the mod's patches. Stopping must remove all those patches, and a second start must read a key
 * that was edited in the cfg.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace ElmeTix.Tests
{
  public class StartTests : ModTest
  {
    [Fact]
    public void StartWritesConfigAndOverridesTemplatePatchesTheWindowAndDestroyUnpatches()
    {
      string cfg = Path.Combine(ConfigPath, "valbedex.valheim.crafttabs.cfg");
      string text = File.ReadAllText(cfg);
      foreach (string key in new[] { "Next tab key", "Previous tab key", "Gamepad", "Remember tab", "Sort All by biome",
        "Biome stripe", "Excluded stations", "Disable with mods", "Write biome report" })
        Assert.Contains("\n" + key + " = ", text);
      Assert.Contains("## Key for the next biome tab in the crafting window.", text);
      Assert.StartsWith("# ElmeTix: manual biome tabs.", File.ReadAllText(Path.Combine(ConfigPath, "valbedex.valheim.crafttabs.overrides.txt")));
      var patched = new[] { "Awake", "Update", "UpdateRecipeList", "UpdateRecipe" }.Select(m => AccessTools.Method(typeof(InventoryGui), m)).ToArray();
      Assert.All(patched, m => Assert.Contains(Plugin.PluginGUID, Harmony.GetPatchInfo(m).Owners));

      Host.Stop();
      Assert.False(Harmony.HasAnyPatches(Plugin.PluginGUID));

      // Only the file is edited between stop and start, so reading PageDown afterwards shows that
      // the cfg is read again at start.
      File.WriteAllText(cfg, text.Replace("Next tab key = RightArrow", "Next tab key = PageDown"));
      Assert.Contains("ElmeTix 0.2.0 загружен", Log(() => Host.Start(ConfigPath)));
      Assert.Equal(KeyCode.PageDown, ModConfig.NextKey.Value);
    }
  }
}
