/*
 * Plugin entry point that runs setup in dependency order: it binds config, loads translations and
 * overrides, then installs the tab patches with BiomeTabs as the source. Any config change clears
 * cached settings. Harmony patches are removed on destroy.
 */
using HarmonyLib;

namespace ElmeTix
{
  [BepInEx.BepInPlugin(PluginGUID, PluginName, PluginVersion)]
  [BepInEx.BepInDependency(Jotunn.Main.ModGuid)]
  [Jotunn.Utils.NetworkCompatibility(Jotunn.Utils.CompatibilityLevel.NotEnforced, Jotunn.Utils.VersionStrictness.None)]
  class Plugin : BepInEx.BaseUnityPlugin
  {
    public const string PluginGUID = "valbedex.valheim.crafttabs";
    public const string PluginName = "ElmeTix";
    public const string PluginVersion = "0.2.0";

    Harmony harmony;

    void Awake()
    {
      ModConfig.Bind(Config);
      TalveBex.Translations.Load();
      Overrides.Init();
      harmony = new Harmony(PluginGUID);
      // Installed last, so every setting and override is already loaded before a patched crafting
      // window can query BiomeTabs.
      TalveBex.CraftTabs.Install(harmony, new BiomeTabs(), PluginName);
      // Only the biome tabs logic re-reads the config (disabled with mods, excluded stations).
      Config.SettingChanged += (sender, args) => { BiomeTabs.ResetSettings(); TalveBex.CraftTabs.ResetCache(); };
      Jotunn.Logger.LogInfo($"{PluginName} {PluginVersion} загружен");
    }

    void OnDestroy() => harmony?.UnpatchSelf();
  }
}
