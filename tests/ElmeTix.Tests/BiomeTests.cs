/*
 * Builds small recipe chains in the example world and checks which biome tab each recipe lands in,
 * when that mapping is rebuilt, how the overrides file moves items, and when the report is
 * written. Recipes are added through the host and converters are put among the scene's prefabs
 * before the workbench opens. Each test then opens the list and asks a new BiomeTabs for every
 * recipe's tab. The expected biomes are traced from the ingredients the tests themselves give.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ElmeTix.Tests
{
  /// <summary>
  /// The biome of each recipe, the overrides file and the report, as the game runs them: a station's
  /// list opens (OnStationOpened), then each recipe is asked for its tab (PageOf).
  /// </summary>
  public class BiomeTests : ModTest
  {
    /// <summary>
    /// The overrides file lives beside the cfg, in the config folder the test base supplies.
    /// </summary>
    string OverridesFile => Path.Combine(ConfigPath, "valbedex.valheim.crafttabs.overrides.txt");

    Recipe AtWorkbench(string item, params string[] ingredients) => Host.Recipe(item, Workbench, ingredients);

    /// <summary>
    /// Closing before opening again makes each check go through a fresh list opening, which is when
    /// changes to recipes, the scene or the overrides file are expected to show.
    /// </summary>
    void Reopen()
    {
      Host.Close();
      Host.Open(Workbench);
    }

    /// <summary>
    /// In these tests it is called only after Host.Open, because opening a station's list is what
    /// builds the mapping it reads.
    /// </summary>
    static Biome Tab(Recipe recipe) => (Biome)new BiomeTabs().PageOf(recipe);

    /// <summary>
    /// A converter of that kind in the scene.
    /// </summary>
    static T InScene<T>() where T : UnityEngine.Component
    {
      // Registering the object among the scene's prefabs is what makes its conversions count as a
      // way to make an item.
      var go = new UnityEngine.GameObject(typeof(T).Name, typeof(T));
      ZNetScene.instance.m_prefabs.Add(go);
      return go.GetComponent<T>();
    }

    [Fact]
    public void RecipeTakesTheLatestBiomeOfItsIngredientsTracedThroughWhatMakesThem()
    {
      Recipe latest = AtWorkbench("Boat", "Wood", "Chitin", "IronScrap");
      // The zero-amount IronScrap and the upgrade-only Obsidian are expected not to count, so Wood
      // alone decides and the recipe stays in Meadows.
      Recipe leftOut = AtWorkbench("Sled", "Wood", "IronScrap:0", "Obsidian");
      leftOut.m_resources[2].m_upgraderResource = true;
      // When any one ingredient is enough, the earliest biome among them is expected (Swamp), not
      // the latest.
      Recipe anyOne = AtWorkbench("Offering", "IronScrap", "Chitin", "WolfPelt");
      anyOne.m_requireOnlyOneIngredient = true;
      AtWorkbench("Pie", "IronScrap");
      AtWorkbench("Pie", "Wood");
      Recipe fromPie = AtWorkbench("PieSlice", "Pie", "Chitin");
      InScene<CookingStation>().m_conversion.Add(new CookingStation.ItemConversion { m_from = Host.Item("Resin"), m_to = Host.Item("Glue") });
      // Glue can now be made two ways, from Resin at the cooking station or from IronScrap at the
      // workbench. The earlier way wins, so Glued lands in Meadows.
      AtWorkbench("Glue", "IronScrap");
      Recipe fromGlue = AtWorkbench("Glued", "Glue");
      AtWorkbench("MeadBase", "Chitin");
      InScene<Fermenter>().m_conversion.Add(new Fermenter.ItemConversion { m_from = Host.Item("MeadBase"), m_to = Host.Item("Mead") });
      Recipe fromMead = AtWorkbench("Drink", "Mead");
      // Egg and Hen each need the other, so neither has a biome and Omelette falls to Other.
      AtWorkbench("Egg", "Hen");
      AtWorkbench("Hen", "Egg");
      Recipe cycle = AtWorkbench("Omelette", "Egg");

      Host.Open(Workbench);
      // The expected biomes follow the order of the recipe array below. Only the Other tab shows
      // as "?".
      Assert.Equal(new[] { Biome.Ocean, Biome.Meadows, Biome.Swamp, Biome.Ocean, Biome.Meadows, Biome.Ocean, Biome.Other },
        new[] { latest, leftOut, anyOne, fromPie, fromGlue, fromMead, cycle }.Select(Tab));
      Assert.Equal(new[] { "? 40x40" }, Host.Tabs().Select(Host.Describe).Where(t => t.StartsWith("?")));
      Assert.Equal(Biome.BlackForest, Tab(ObjectDB.instance.m_recipes.Single(r => r.m_item.name == "AtgeirBronze")));
    }

    [Fact]
    public void MapIsBuiltAgainWhenRecipesAreAddedOrTheSceneAppears()
    {
      ZNetScene scene = ZNetScene.instance;
      // With no scene the converters can't be read. KnifeCopper is then expected in Meadows, and
      // in Black Forest once the scene is back.
      ZNetScene.instance = null;
      AtWorkbench("Pie", "IronScrap");
      Recipe fromPie = AtWorkbench("PieSlice", "Pie");
      Recipe knife = ObjectDB.instance.m_recipes.Single(r => r.m_item.name == "KnifeCopper");
      Host.Open(Workbench);
      Assert.Equal((Biome.Swamp, Biome.Meadows), (Tab(fromPie), Tab(knife)));

      // A second, cheaper way to make Pie moves PieSlice from Swamp to Meadows at the next
      // opening, so added recipes force a rebuild.
      AtWorkbench("Pie", "Wood");
      ZNetScene.instance = scene;
      Reopen();
      Assert.Equal((Biome.Meadows, Biome.BlackForest), (Tab(fromPie), Tab(knife)));
    }

    [Fact]
    public void OverridesFileMovesCraftedItemsAndWhatIsMadeFromAnIngredient()
    {
      File.WriteAllLines(OverridesFile, new[] {
        "# comment", "torch = Other", "IRONSCRAP = black forest", "nonsense", "Club = All", "= Meadows", "Wood = Narnia" });
      string log = Log(() => Host.Open(Workbench));
      foreach (int line in new[] { 4, 5, 6, 7 }) Assert.Contains($"строка {line}:", log);
      Assert.DoesNotContain("строка 2:", log);
      Recipe torch = ObjectDB.instance.m_recipes.Single(r => r.m_item.name == "Torch");
      Recipe mace = ObjectDB.instance.m_recipes.Single(r => r.m_item.name == "MaceIron");
      Recipe club = ObjectDB.instance.m_recipes.Single(r => r.m_item.name == "Club");
      Assert.Equal((Biome.Other, Biome.BlackForest, Biome.Meadows), (Tab(torch), Tab(mace), Tab(club)));

      File.WriteAllText(OverridesFile, "Club = Plains\n");
      // The write time is set ahead so the rewritten file counts as newer than the copy read at
      // the last opening.
      File.SetLastWriteTimeUtc(OverridesFile, DateTime.UtcNow.AddMinutes(1));
      Reopen();
      Assert.Equal((Biome.Meadows, Biome.Swamp, Biome.Plains), (Tab(torch), Tab(mace), Tab(club)));

      // With the file gone, every override is dropped and Club goes back to Meadows.
      File.Delete(OverridesFile);
      Reopen();
      Assert.Equal(Biome.Meadows, Tab(club));
    }

    [Fact]
    public void ReportListsEveryRecipeWithItsTabOncePerBuild()
    {
      string report = Path.Combine(ConfigPath, "ElmeTix_report.txt");
      // The report is checked against an override, an "any one" recipe and BoneWand, whose
      // ingredient is unknown.
      File.WriteAllText(OverridesFile, "Torch = Other\n");
      ObjectDB.instance.m_recipes.Single(r => r.m_item.name == "CapeWolf").m_requireOnlyOneIngredient = true;
      Host.Open(Workbench);
      Assert.False(File.Exists(report));

      ModConfig.WriteReport.Value = true;
      Reopen();
      string[] lines = File.ReadAllLines(report);
      Assert.Equal("# Unknown ingredients: StrangeDust", lines[1]);
      Assert.True(Array.IndexOf(lines, "[forge]") < Array.IndexOf(lines, "[piece_workbench]"));
      // The tab name is padded so the level column lines up: 12 characters, "BlackForest" plus one
      // space.
      Assert.Contains("  Meadows     lvl1 Club: Wood=Meadows", lines);
      Assert.Contains("  BlackForest lvl1 AtgeirBronze: Wood=Meadows, Bronze=BlackForest", lines);
      Assert.Contains("  Mountains   lvl1 CapeWolf (any one): WolfPelt=Mountains, Silver=Mountains", lines);
      Assert.Contains("  Other       lvl1 Torch (override): Wood=Meadows, Resin=Meadows", lines);
      Assert.Contains("  Other       lvl1 BoneWand: StrangeDust=?", lines);

      // Reopening without a change writes no report again. Only a rebuild caused by a new recipe
      // writes it once more.
      File.Delete(report);
      Reopen();
      Assert.False(File.Exists(report));
      AtWorkbench("Pie", "Wood");
      Reopen();
      Assert.True(File.Exists(report));
    }
  }
}
