/*
 * Exercises the shared TalveBex helpers: per-effect damage bonuses by skill group, the recipe
 * string parser and the embedded icon loader. A bonus is set through DamageGroups under an
 * effect's name and read back as a multiplier for a skill's group. Once the ModifyAttack patch is
 * applied, that bonus scales a hit's damage.
 */
using System.Collections.Generic;
using HarmonyLib;
using TalveBex;
using Xunit;

namespace ElmeTix.Tests
{
  /// <summary>
  /// The shared module's calls that ElmeTix itself doesn't make, as a mod that compiles it in uses
  /// them. Damage bonuses are kept by effect name for the whole run: each test names its own.
  /// </summary>
  public class SharedModuleTests
  {
    [Fact]
    public void GroupBonusOfAnEffectScalesHitsOfItsSkillsOnEveryInstance()
    {
      var harmony = new Harmony("tests.damagegroups");
      // The patch is applied by hand and taken off in finally, so no other test sees hits scaled.
      harmony.CreateClassProcessor(typeof(DamageGroups_ModifyAttack)).Patch();
      try
      {
        // The bonus is set on one instance and read on another with the same name, which shows the
        // key is the name. 25% gives 40 × 1.25 = 50 slash and 8 × 1.25 = 10 fire, so every damage
        // type is scaled.
        DamageGroups.Set(new SE_Stats { name = "Rage" }, DamageGroup.Melee, 25f);
        var rage = new SE_Stats { name = "Rage" };
        var hit = new HitData();
        hit.m_damage.m_slash = 40f;
        hit.m_damage.m_fire = 8f;
        rage.ModifyAttack(Skills.SkillType.Swords, ref hit);
        Assert.Equal((50f, 10f), (hit.m_damage.m_slash, hit.m_damage.m_fire));
        var arrow = new HitData();
        arrow.m_damage.m_pierce = 40f;
        // Bows are not in the melee group, so the arrow's 40 pierce stays as it was.
        rage.ModifyAttack(Skills.SkillType.Bows, ref arrow);
        Assert.Equal(40f, arrow.m_damage.m_pierce);
      }
      finally { harmony.UnpatchAll("tests.damagegroups"); }
    }

    [Fact]
    public void BonusIsPerGroupReplacedBySetAndRemovedByZero()
    {
      var blessing = new SE_Stats { name = "Blessing" };
      Assert.Empty(DamageGroups.Get(blessing));
      Assert.Equal(1f, DamageGroups.Multiplier(blessing, Skills.SkillType.Swords));
      // The second Melee value replaces the first rather than adding to it. Setting Ranged to 0
      // removes that entry, so Get holds only Melee and Magic.
      DamageGroups.Set(blessing, DamageGroup.Melee, 20f);
      DamageGroups.Set(blessing, DamageGroup.Melee, 30f);
      DamageGroups.Set(blessing, DamageGroup.Magic, -10f);
      DamageGroups.Set(blessing, DamageGroup.Ranged, 50f);
      DamageGroups.Set(blessing, DamageGroup.Ranged, 0f);
      Assert.Equal(new Dictionary<DamageGroup, float> { [DamageGroup.Melee] = 30f, [DamageGroup.Magic] = -10f }, DamageGroups.Get(blessing));
      // The multiplier is 1 + percent / 100: 30 gives 1.3 and -10 gives 0.9, compared to five
      // decimals. Crossbows fall in Ranged, which no longer has a bonus, so they get 1.
      Assert.Equal(1.3f, DamageGroups.Multiplier(blessing, Skills.SkillType.Unarmed), 5);
      Assert.Equal(0.9f, DamageGroups.Multiplier(blessing, Skills.SkillType.BloodMagic), 5);
      Assert.Equal(1f, DamageGroups.Multiplier(blessing, Skills.SkillType.Crossbows));
    }

    [Fact]
    public void ParseRecipeReadsNameAmountPairs()
    {
      Assert.Equal(new Dictionary<string, int> { ["Wood"] = 5, ["Stone"] = 2 }, ValbedexUtils.ParseRecipe(" Wood: 5 , Stone:2"));
    }

    [Fact]
    public void ParseRecipeDropsBrokenPartsAndKeepsTheLastAmountOfARepeatedItem()
    {
      // The parts dropped are a name without an amount, one with two colons, an empty name, a
      // non-number and amounts of zero or below. The second Wood overwrites the first.
      Assert.Equal(new Dictionary<string, int> { ["Wood"] = 3, ["Resin"] = 1 },
        ValbedexUtils.ParseRecipe("Wood:5,Stone,Flint:1:2, :4,Bone:x,Tin:0,Copper:-2,Resin:1,Wood:3"));
      Assert.Empty(ValbedexUtils.ParseRecipe(null));
      Assert.Empty(ValbedexUtils.ParseRecipe(""));
    }

    [Fact]
    public void MissingIconGivesNullWarnsAndIsNotReadAgain()
    {
      // A missing resource logs two warnings, one for the resource and one for the icon. The
      // second call logs nothing, so the failure is remembered and the resource is not looked up
      // again.
      string first = ModTest.Log(() => Assert.Null(Icons.Get("tabs/none")));
      Assert.Contains("[Warning: Jotunn] Не нашёл ресурс ElmeTix.Assets.tabs.none.png", first);
      Assert.Contains("[Warning: Jotunn] Иконка tabs/none не загрузилась", first);
      Assert.Equal("", ModTest.Log(() => Assert.Null(Icons.Get("tabs/none"))));
    }

    [Fact]
    public void LogResourceNamesListsTheEmbeddedFiles()
    {
      string log = ModTest.Log(Icons.LogResourceNames);
      Assert.Contains("ElmeTix.Translations.English.strings.json", log);
      Assert.Contains("ElmeTix.Translations.German.strings.json", log);
    }
  }
}
