/*
 * Assigns each crafting recipe to a biome tab. Base-game items get their biome from a fixed name
 * table, and manual overrides take precedence over that table. Every other item gets a biome by
 * following the recipes and the smelter, cooking and fermenter conversions that produce it,
 * recursively. EnsureBuilt must run against the live ObjectDB before Of can give anything but
 * Other. It snapshots the recipe count, the overrides version and whether the scene exists, and it
 * rebuilds all indexes and caches when any of these changes. Items that are resolved are cached
 * per build, and ingredients that cannot be placed are gathered for the log and for the optional
 * text report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using UnityEngine;

namespace ElmeTix
{
  static class BiomeMap
  {
    // Biomes of base-game items by prefab name; everything else is worked out
    // from the recipes and conversions that make it.
    static readonly Dictionary<string, Biome> Table = BuildTable();

    /// <summary>
    /// Splitting on spaces and line breaks with RemoveEmptyEntries drops the indentation inside the
    /// verbatim strings. A name listed under two biomes keeps the biome of the later Add, because
    /// the indexer overwrites.
    /// </summary>
    static Dictionary<string, Biome> BuildTable()
    {
      var table = new Dictionary<string, Biome>();
      void Add(Biome biome, string names)
      {
        foreach (string k in names.Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
          table[k] = biome;
      }
      Add(Biome.Meadows,
        @"Wood Stone Flint Resin Feathers LeatherScraps DeerHide DeerMeat RawMeat NeckTail
                Raspberry Honey Mushroom Dandelion HardAntler TrophyDeer TrophyBoar TrophyNeck TrophyEikthyr Fish1");
      Add(Biome.BlackForest,
        @"FineWood RoundLog CopperOre CopperScrap TinOre BronzeScrap Blueberries Carrot Thistle
                GreydwarfEye AncientSeed TrollHide BoneFragments SurtlingCore TrophyGreydwarf TrophyGreydwarfBrute
                TrophyGreydwarfShaman TrophySkeleton TrophyFrostTroll TrophyTheElder TrophyBjorn BjornHide BjornMeat BjornPaw
                MushroomYellow Ruby Amber AmberPearl Fish2");
      Add(Biome.Swamp,
        @"IronScrap IronOre ElderBark Guck Bloodbag Entrails Chain Ooze WitheredBone Root Turnip Ectoplasm
                TrophyBlob TrophyLeech TrophyDraugr TrophyDraugrElite TrophyAbomination TrophySurtling TrophyWraith
                TrophyBonemass Fish5");
      Add(Biome.Ocean,
        "Chitin SerpentScale SerpentMeat TrophySerpent Fish3 Fish6 Fish8 Fish9 SpiceOceans");
      Add(Biome.Mountains,
        @"SilverOre WolfPelt WolfFang WolfClaw WolfHairBundle WolfMeat FreezeGland Crystal Obsidian
                Onion DragonEgg PowderedDragonEgg DragonTear TrophyHatchling TrophyFenring TrophyCultist TrophySGolem
                TrophyWolf TrophyDragonQueen Fish4_cave SpiceMountains");
      Add(Biome.Plains,
        @"BlackMetalScrap Flax Barley LoxMeat LoxPelt TrophyLox Needle Cloudberry Tar TrophyGrowth
                GoblinTotem TrophyGoblin TrophyGoblinBrute TrophyGoblinShaman TrophyDeathsquito TrophyGoblinKing YagluthDrop
                TrophyBjornUndead UndeadBjornRibcage ChickenEgg ChickenMeat Fish7 SpicePlains");
      Add(Biome.Mistlands,
        @"YggdrasilWood BlackMarble BlackCore Softtissue Carapace Mandible ScaleHide RoyalJelly
                BugMeat HareMeat Sap Wisp MushroomJotunPuffs MushroomMagecap Bilebag GiantBloodSack TrophySeeker
                TrophySeekerBrute TrophyGjall TrophyTick TrophyHare TrophyDvergr TrophySeekerQueen QueenDrop
                DvergrKeyFragment Fish12 SpiceMistlands");
      Add(Biome.Ashlands,
        @"Blackwood CharredBone MoltenCore SulfurStone FlametalOreNew Grausten GemstoneBlue GemstoneGreen
                GemstoneRed AsksvinMeat AskHide AskBladder VoltureMeat VoltureEgg MorgenHeart MorgenSinew TrophyMorgen
                TrophyCharredMelee TrophyCharredArcher TrophyCharredMage TrophyAsksvin TrophyVolture TrophyFallenValkyrie
                CelestialFeather BellFragment FaderEmber TrophyFader ProustitePowder BonemawSerpentTooth BoneMawSerpentMeat
                TrophyBonemawSerpent Fiddleheadfern Vineberry MushroomSmokePuff DyrnwynBladeFragment DyrnwynHiltFragment
                DyrnwynTipFragment Fish11 SpiceAshlands");
      Add(Biome.DeepNorth,
        @"GoldOre Frostwood Kale Poteitr OatSeeds Lingonberry MooseHide MooseMeat MooseSinew TrophyMoose
                SealBlubber SealHide ElakingHairBundle MoleClaws BarkaBranch NornThread TrophyJotunWitch Leatherstraps OozeMork
                TrophyBlob_Morkhalla CrownJewel WrithanRoots OrbFrostFire OrbThunderBlood Ice Fish10 SpiceDeepNorth
                MoldArmorGoldChest MoldArmorGoldHelmet MoldArmorGoldLegs MoldArmorMageChest MoldArmorMageHelmet
                MoldArmorMageLegs MoldArmorMediumHelmet MoldArmorMediumLegs MoldArmormediumChest MoldAtgeir MoldAxe
                MoldAxe2H MoldBow MoldCrossbow MoldFistweapon MoldKeys MoldKnife MoldMace MoldMace2H MoldShieldBuckler
                MoldShieldRound MoldShieldTower MoldSpear MoldStaffOrbofAhri MoldStafffrostorbs MoldStaffspiritcaller
                MoldStaffthunderblood MoldSword MoldSword2H");
      return table;
    }

    /// <summary>
    /// Enabled recipes keyed by the prefab name of the item they produce; one item may have
    /// several.
    /// </summary>
    static Dictionary<string, List<Recipe>> recipesByItem;
    /// <summary>
    /// Product prefab name mapped to the prefab names of its station conversion inputs.
    /// </summary>
    static Dictionary<string, List<string>> madeFrom;
    /// <summary>
    /// Per-build item biome cache; it also stores Unknown results so they are not searched again.
    /// </summary>
    static Dictionary<string, Biome> itemCache;
    static Dictionary<Recipe, Biome> recipeCache;
    /// <summary>
    /// Items on the current OfItem recursion path, used to cut cycles such as A made from B made
    /// from A.
    /// </summary>
    static readonly HashSet<string> visiting = new HashSet<string>();
    /// <summary>
    /// Sorted so the log and report list the ingredients alphabetically.
    /// </summary>
    static readonly SortedSet<string> unknown = new SortedSet<string>();

    /// <summary>
    /// Snapshot that EnsureBuilt compares against; -1 makes sure the first call with a database
    /// always builds.
    /// </summary>
    static ObjectDB builtFor;
    static int builtRecipes;
    static int builtOverrides = -1;
    static bool builtWithScene;
    static bool reportWritten;

    /// <summary>
    /// Safe to call often, since it returns early unless the database instance, its recipe count,
    /// the overrides version or scene availability changed. Without a database it leaves the caches
    /// null.
    /// </summary>
    public static void EnsureBuilt()
    {
      ObjectDB db = ObjectDB.instance;
      if (db == null) return;
      // Rebuild when mods register recipes later or overrides change;
      // also rebuild once the scene exists if we built before it.
      if (db == builtFor && db.m_recipes.Count == builtRecipes && Overrides.Version == builtOverrides
          && (builtWithScene || ZNetScene.instance == null)) return;
      Build(db);
    }

    /// <summary>
    /// Resets every index and cache before filling them, so no biome from a previous database or
    /// overrides version survives a rebuild.
    /// </summary>
    static void Build(ObjectDB db)
    {
      builtFor = db;
      builtRecipes = db.m_recipes.Count;
      builtOverrides = Overrides.Version;
      builtWithScene = ZNetScene.instance != null;
      recipesByItem = new Dictionary<string, List<Recipe>>();
      madeFrom = new Dictionary<string, List<string>>();
      itemCache = new Dictionary<string, Biome>();
      recipeCache = new Dictionary<Recipe, Biome>();
      unknown.Clear();

      // Disabled recipes are left out of the index, so they never make an item's biome earlier.
      foreach (Recipe recipe in db.m_recipes)
        if (recipe != null && recipe.m_item != null && recipe.m_enabled)
          AddTo(recipesByItem, recipe.m_item.gameObject.name, recipe);

      // Smelters, cooking stations and fermenters make items too.
      if (ZNetScene.instance != null)
        foreach (GameObject prefab in ZNetScene.instance.m_prefabs)
        {
          // Conversions are only collected when ZNetScene exists, which is why EnsureBuilt
          // rebuilds once the scene appears.
          if (prefab == null) continue;
          var smelter = prefab.GetComponent<Smelter>();
          if (smelter != null && smelter.m_conversion != null)
            foreach (Smelter.ItemConversion c in smelter.m_conversion)
              AddConversion(c.m_from, c.m_to);
          var cooking = prefab.GetComponent<CookingStation>();
          if (cooking != null && cooking.m_conversion != null)
            foreach (CookingStation.ItemConversion c in cooking.m_conversion)
              AddConversion(c.m_from, c.m_to);
          var fermenter = prefab.GetComponent<Fermenter>();
          if (fermenter != null && fermenter.m_conversion != null)
            foreach (Fermenter.ItemConversion c in fermenter.m_conversion)
              AddConversion(c.m_from, c.m_to);
        }

      // Compute all recipe biomes now to log how many end up in Other.
      int other = 0;
      // Running Of over every recipe here fills recipeCache and the unknown set up front, so the
      // log line reflects the whole database.
      foreach (Recipe recipe in db.m_recipes)
        if (recipe != null && recipe.m_item != null && Of(recipe) == Biome.Other) other++;
      Jotunn.Logger.LogInfo($"Биомы рецептов посчитаны: рецептов {recipeCache.Count}, в «Другое» {other}, " +
        $"ингредиентов без биома {unknown.Count}: {string.Join(", ", unknown)}");
      // A new build allows the report to be written again for the fresh data.
      reportWritten = false;
    }

    static void AddConversion(ItemDrop from, ItemDrop to)
    {
      if (from != null && to != null) AddTo(madeFrom, to.gameObject.name, from.gameObject.name);
    }

    /// <summary>
    /// Appends to the list, creating it on the first key, and keeps duplicates.
    /// </summary>
    static void AddTo<T>(Dictionary<string, List<T>> dict, string key, T value)
    {
      if (!dict.TryGetValue(key, out List<T> list)) dict[key] = list = new List<T>();
      list.Add(value);
    }

    /// <summary>
    /// Precedence: an override on the crafted item wins; otherwise the biome comes from the
    /// ingredients, and no resolvable ingredient gives Other.
    /// </summary>
    public static Biome Of(Recipe recipe)
    {
      // Builds lazily if nothing has been built yet; if there is still no ObjectDB, every recipe
      // falls to Other.
      if (recipeCache == null) EnsureBuilt();
      if (recipeCache == null || recipe == null || recipe.m_item == null) return Biome.Other;
      if (recipeCache.TryGetValue(recipe, out Biome cached)) return cached;

      if (!Overrides.TryGet(recipe.m_item.gameObject.name, out Biome biome))
      {
        biome = FromIngredients(recipe);
        if (biome == Biomes.Unknown) biome = Biome.Other;
      }
      recipeCache[recipe] = biome;
      return biome;
    }

    // The latest biome among required ingredients (upgrade resources do not count);
    // if the recipe needs only one ingredient - by the earliest.
    static Biome FromIngredients(Recipe recipe)
    {
      // Unknown is -1, below every real biome, so it has to be tested explicitly rather than
      // compared. For example, Wood (Meadows) plus IronOre (Swamp) gives Swamp, but with
      // require-only-one set it gives Meadows. An Other override on an ingredient is greater than
      // DeepNorth, so it pulls the whole recipe into Other.
      Biome result = Biomes.Unknown;
      if (recipe.m_resources == null) return result;
      foreach (Piece.Requirement r in recipe.m_resources)
      {
        // Skips upgrade-only resources and zero amounts, matching the rule in the comment above.
        if (r == null || r.m_resItem == null || r.m_upgraderResource || r.m_amount <= 0) continue;
        Biome biome = OfItem(r.m_resItem.gameObject.name);
        if (biome == Biomes.Unknown) continue;
        // Real biomes are compared by enum order.
        if (result == Biomes.Unknown
            || (recipe.m_requireOnlyOneIngredient ? biome < result : biome > result))
          result = biome;
      }
      return result;
    }

    // Manual overrides first, then the table, then the earliest of all recipes
    // that create the item and of the items it is converted from.
    static Biome OfItem(string name)
    {
      // Overrides go before the fixed table, so a manual line can move even a base-game item.
      if (Overrides.TryGet(name, out Biome manual)) return manual;
      if (Table.TryGetValue(name, out manual)) return manual;
      if (itemCache.TryGetValue(name, out Biome cached)) return cached;

      // Cycles: an item leading to them does not get its own value.
      if (!visiting.Add(name)) return Biomes.Unknown;
      // A produced item takes the earliest biome across all of its recipes and conversion inputs.
      // An item that is both crafted in Swamp terms and smelted from a Black Forest ore comes out
      // Black Forest.
      Biome result = Biomes.Unknown;
      if (recipesByItem.TryGetValue(name, out List<Recipe> recipes))
        foreach (Recipe r in recipes) result = Biomes.Earliest(result, FromIngredients(r));
      if (madeFrom.TryGetValue(name, out List<string> sources))
        foreach (string s in sources) result = Biomes.Earliest(result, OfItem(s));
      // Removed only after both loops, so a sibling branch that reaches this name again is not
      // treated as a cycle.
      visiting.Remove(name);

      // Only items with no recipe and no conversion count as unknown ingredients. Items whose
      // sources all resolved to Unknown are not listed.
      if (result == Biomes.Unknown && recipes == null && sources == null) unknown.Add(name);
      itemCache[name] = result;
      return result;
    }

    // Written once per build when enabled in the config.
    public static void WriteReportIfAsked()
    {
      // Does nothing when the setting is off, when the report is already written for this build,
      // or before any build.
      if (!ModConfig.WriteReport.Value || reportWritten || builtFor == null) return;
      reportWritten = true;
      WriteReport(builtFor);
    }

    /// <summary>
    /// Groups enabled recipes by station name, with "(no station)" for hand crafting. Within a
    /// group it sorts by tab, then minimum station level, then item name, and lists each counted
    /// ingredient with its own biome.
    /// </summary>
    static void WriteReport(ObjectDB db)
    {
      var sb = new StringBuilder();
      sb.AppendLine("# ElmeTix: tabs of recipes and biomes of ingredients (? = unknown, not counted)");
      sb.AppendLine("# Unknown ingredients: " + string.Join(", ", unknown));
      foreach (var group in db.m_recipes.Where(r => r != null && r.m_item != null && r.m_enabled)
        .GroupBy(r => r.m_craftingStation != null ? r.m_craftingStation.name : "(no station)")
        .OrderBy(g => g.Key))
      {
        sb.AppendLine();
        sb.AppendLine("[" + group.Key + "]");
        foreach (Recipe r in group.OrderBy(r => Of(r)).ThenBy(r => r.m_minStationLevel)
          .ThenBy(r => r.m_item.name))
        {
          string ingredients = string.Join(", ", r.m_resources
            .Where(q => q != null && q.m_resItem != null && !q.m_upgraderResource && q.m_amount > 0)
            .Select(q => q.m_resItem.name + "=" + Short(OfItem(q.m_resItem.name))));
          string manual = Overrides.TryGet(r.m_item.name, out _) ? " (override)" : "";
          string any = r.m_requireOnlyOneIngredient ? " (any one)" : "";
          // The tab name is padded to 11 characters so the columns line up.
          sb.AppendLine($"  {Of(r),-11} lvl{r.m_minStationLevel} {r.m_item.name}{manual}{any}: {ingredients}");
        }
      }
      // A write failure is only logged as a warning; reportWritten stays true, so it is not
      // retried until the next build.
      string path = Path.Combine(Paths.ConfigPath, "ElmeTix_report.txt");
      try
      {
        File.WriteAllText(path, sb.ToString());
        Jotunn.Logger.LogInfo("Отчёт по биомам: " + path);
      }
      catch (Exception ex) { Jotunn.Logger.LogWarning($"Не смог записать отчёт {path}: {ex.Message}"); }
    }

    /// <summary>
    /// Prints "?" for Unknown, matching the legend in the report header.
    /// </summary>
    static string Short(Biome biome) => biome == Biomes.Unknown ? "?" : biome.ToString();
  }
}
