/*
 * Drives the crafting window through the test host: it opens stations, clicks tab buttons, presses
 * keys, runs frames and reads back the title, the tab buttons and the recipe list. Settings are
 * changed between steps to check that each one takes effect. Tab order is All, Meadows, Black
 * Forest, Mountains, Other, and only tabs with recipes get a button. The title reads "station —
 * tab" whenever tabs are shown.
 */
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using TalveBex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ElmeTix.Tests
{
  /// <summary>
  /// The biome tabs in the game's crafting window, the workbench of the example's world: Club, Torch,
  /// ArmorLeatherChest (Meadows), ArmorTrollLeatherChest (Black Forest), CapeWolf (Mountains),
  /// BoneWand (Other).
  /// </summary>
  public class TabTests : ModTest
  {
    static string Title => Host.Gui.m_craftingStationName.text;

    /// <summary>
    /// Buttons are compared by their width only.
    /// </summary>
    static float Size(Button tab) => ((RectTransform)tab.transform).sizeDelta.x;

    [Fact]
    public void TabRowHasAButtonPerTabWithRecipesRightOfTheUpgradeTabAndShrinksToFit()
    {
      Host.Open(Workbench);
      Button[] tabs = Host.Tabs();
      // All is 56 wide and each biome square 40, placed after the upgrade tab. The x positions
      // step by the width plus a 2 gap: 8 + 56 + 2 = 66, then 42 at a time.
      Assert.Equal(new[] { "All 56x40 selected", "icon:TrophyEikthyr 40x40", "icon:TrophyTheElder 40x40", "icon:TrophyDragonQueen 40x40", "? 40x40" },
        tabs.Select(Host.Describe));
      Assert.Equal(Host.Gui.m_tabUpgrade.transform.GetSiblingIndex() + 1, tabs[0].transform.parent.GetSiblingIndex());
      Assert.Equal(new[] { 8f, 66f, 108f, 150f, 192f }, tabs.Select(t => ((RectTransform)t.transform).anchoredPosition.x));
      UITooltip tooltip = tabs[1].GetComponent<UITooltip>();
      // The tooltip counts the recipes in that tab: Club, Torch and ArmorLeatherChest give 3 for
      // Meadows and all six give 6.
      Assert.Equal(("Meadows", "Recipes: 3"), (tooltip.m_topic, tooltip.m_text));
      Assert.Equal("Recipes: 6", tabs[0].GetComponent<UITooltip>().m_text);

      // 400 wide: 400 - (220 + 8) - 6 = 166 for one wide button, four squares and four gaps.
      Host.Gui.m_crafting.sizeDelta = new Vector2(400f, 600f);
      Host.Close();
      Host.Open(Workbench);
      // From 166, taking All's 56 and the four 2-wide gaps leaves 102, so 25.5 per square.
      Assert.Equal(new[] { 56f, 25.5f, 25.5f, 25.5f, 25.5f }, Host.Tabs().Select(Size));
      Host.Gui.m_crafting.sizeDelta = new Vector2(300f, 600f);
      Host.Close();
      Host.Open(Workbench);
      // At 300 wide the same sum leaves 0.5 per square, so 20 is expected to be the smallest size
      // a square gets.
      Assert.Equal(20f, Size(Host.Tabs()[1]));
    }

    [Fact]
    public void BiomeTabListsOnlyItsRecipesUnderItsTitle()
    {
      Host.Open(Workbench);
      Host.Tabs()[2].onClick.Invoke();
      Host.Frame();
      Assert.Equal("Workbench — Black Forest", Title);
      Assert.Equal(new[] { "+ ArmorTrollLeatherChest" }, Host.RecipeList());
      // The selected tab's button is made non-interactable.
      Assert.False(Host.Tabs()[2].interactable);
    }

    [Fact]
    public void KeysAndStickPageThroughTabsWithRecipesAndWrapAround()
    {
      Host.Open(Workbench);
      // Going left from All wraps to the last tab, Other. Two steps right then go Other → All →
      // Meadows.
      Host.Press(KeyCode.LeftArrow);
      Assert.Equal("Workbench — Other", Title);
      Host.Press(KeyCode.RightArrow);
      Host.Press(KeyCode.RightArrow);
      Assert.Equal("Workbench — Meadows", Title);
      // The stick is ignored until a gamepad is active, and again once the Gamepad setting is off.
      ZInput.ButtonsDown.Add("JoyRStickRight");
      Host.Frame();
      Assert.Equal("Workbench — Meadows", Title);
      ZInput.GamepadActive = true;
      ZInput.ButtonsDown.Add("JoyRStickRight");
      Host.Frame();
      Host.Frame();
      Assert.Equal("Workbench — Black Forest", Title);
      ModConfig.Gamepad.Value = false;
      ZInput.ButtonsDown.Add("JoyRStickRight");
      Host.Frame();
      Assert.Equal("Workbench — Black Forest", Title);

      // While the split dialog is open, the keys don't change tabs.
      Host.Gui.m_splitDialog.IsActive = true;
      Host.Press(KeyCode.RightArrow);
      Assert.Equal("Workbench — Black Forest", Title);
      Host.Gui.m_splitDialog.IsActive = false;

      // A station without recipes has only All: no buttons and no paging.
      Host.Close();
      Host.Open(Host.Station("piece_stonecutter", "$piece_stonecutter"));
      Host.Press(KeyCode.RightArrow);
      Assert.Equal("$piece_stonecutter — All", Title);
      Assert.Empty(Host.Tabs());
    }

    [Fact]
    public void EachKindOfStationReopensOnItsLastTabUnlessRememberIsOff()
    {
      Host.Open(Workbench);
      // Workbench is left on Meadows. Forge, going left from All, wraps to its last tab, Swamp.
      // Each kind of station then reopens on its own last tab.
      Host.Press(KeyCode.RightArrow);
      Host.Close();
      Host.Open(Forge);
      Host.Press(KeyCode.LeftArrow);
      Assert.Equal("Forge — Swamp", Title);
      Host.Close();
      Host.Open(Workbench);
      Assert.Equal("Workbench — Meadows", Title);
      Host.Close();
      Host.Open(Forge);
      Assert.Equal("Forge — Swamp", Title);
      Host.Close();

      ModConfig.RememberTab.Value = false;
      Host.Open(Workbench);
      Assert.Equal("Workbench — All", Title);
    }

    [Fact]
    public void NoTabsAtExcludedStationsNorAnywhereWithAListedMod()
    {
      // Stations match by prefab name or by their $ name, without regard to case and with spaces
      // after the commas ignored. An excluded station shows its plain name, no buttons and all
      // four of its recipes.
      ModConfig.ExcludedStations.Value = "FORGE, $Piece_Workbench";
      Host.Open(Forge);
      Assert.Equal(("Forge", 0, 4), (Title, Host.Tabs().Length, Host.RecipeList().Length));
      Host.Close();
      Host.Open(Workbench);
      Assert.Equal(("Workbench", 0), (Title, Host.Tabs().Length));
      Host.Close();

      ModConfig.ExcludedStations.Value = "";
      Chainloader.PluginInfos["org.someone.auga"] = new PluginInfo { Metadata = new BepInPlugin("org.someone.auga", "Menus", "1.0") };
      try
      {
        // The default list of mods is expected to include one matching this added plugin, so the
        // forge gets no tabs.
        Host.Open(Forge);
        Assert.Equal(("Forge", 0), (Title, Host.Tabs().Length));
        Host.Close();
        // Its own GUID never counts.
        ModConfig.DisableWithMods.Value = "Val-Bedex, Menu S";
        Host.Open(Forge);
        Assert.Equal(("Forge", 0), (Title, Host.Tabs().Length));
        Host.Close();
        ModConfig.DisableWithMods.Value = "ValBedex";
        Host.Open(Forge);
        Assert.Equal("Forge — All", Title);
      }
      finally { Chainloader.PluginInfos.Remove("org.someone.auga"); }
    }

    [Fact]
    public void SettingChangedWhileOpenTakesEffectAtTheNextListUpdate()
    {
      Host.Open(Workbench);
      Assert.Equal(5, Host.Tabs().Length);
      ModConfig.ExcludedStations.Value = "piece_workbench";
      // The exclusion set while the window is open applies once the panel is updated and a frame
      // runs. The title loses its tab and all six recipes show.
      Host.Gui.UpdateCraftingPanel();
      Host.Frame();
      Assert.Equal(("Workbench", 0, 6), (Title, Host.Tabs().Length, Host.RecipeList().Length));
    }

    [Fact]
    public void AllTabSortsCraftableFirstThenByBiomeWithStripesOnlyThere()
    {
      Host.Open(Workbench);
      // Craftable recipes come first, then by biome within each half. Each row has a stripe in its
      // biome's color, and the rows sit 30 apart.
      Assert.Equal(new[] {
        "+ Club (stripe 0.55 0.80 0.40)", "+ Torch (stripe 0.55 0.80 0.40)", "+ ArmorTrollLeatherChest (stripe 0.20 0.50 0.25)",
        "- ArmorLeatherChest (stripe 0.55 0.80 0.40)", "- CapeWolf (stripe 0.85 0.88 0.92)", "- BoneWand (stripe 0.50 0.50 0.50)" },
        Host.RecipeList());
      Assert.Equal(new[] { 0f, -30f, -60f, -90f, -120f, -150f },
        Host.Gui.m_availableRecipes.Select(p => ((RectTransform)p.InterfaceElement.transform).anchoredPosition.y));

      Host.Press(KeyCode.RightArrow);
      // Inside a biome tab the rows have no stripes.
      Assert.Equal(new[] { "+ Club", "+ Torch", "- ArmorLeatherChest" }, Host.RecipeList());

      ModConfig.SortByBiome.Value = false;
      ModConfig.BiomeStripe.Value = false;
      // With sorting by biome off, craftable recipes still come first, but the biome order within
      // each half is gone.
      Host.Press(KeyCode.LeftArrow);
      Assert.Equal(new[] { "+ Club", "+ ArmorTrollLeatherChest", "+ Torch", "- CapeWolf", "- ArmorLeatherChest", "- BoneWand" },
        Host.RecipeList());
    }

    [Theory]
    [InlineData("Russian", "Все", "Луга", "Рецептов: 3")]
    [InlineData("German", "Alle", "Wiesen", "Rezepte: 3")]
    public void TabNamesAndTooltipsFollowTheSelectedLanguage(string language, string all, string meadows, string tooltip)
    {
      // The language is set before opening, so the tab names, the title and the tooltip text all
      // come in that language.
      Localization.instance.SetLanguage(language);
      Host.Open(Workbench);
      Assert.Equal("Workbench — " + all, Title);
      UITooltip meadowsTip = Host.Tabs()[1].GetComponent<UITooltip>();
      Assert.Equal((meadows, tooltip), (meadowsTip.m_topic, meadowsTip.m_text));
      Assert.Equal(all, Host.Describe(Host.Tabs()[0]).Split(" ")[0]);
    }
  }
}
