using System;
using UnityEngine;

namespace ElmeTix
{
  // The enum order is the order of the tabs; All shows every recipe.
  enum Biome
  {
    /// <summary>
    /// The numeric order is relied on: ingredient comparison and Earliest use it, and IconItems and
    /// Colors are indexed by it. A new member needs entries at the same position in both arrays.
    /// </summary>
    All,
    Meadows,
    BlackForest,
    Swamp,
    Ocean,
    Mountains,
    Plains,
    Mistlands,
    Ashlands,
    DeepNorth,
    Other,
  }

  static class Biomes
  {
    /// <summary>
    /// Lies below every member, so it must be screened out before any &lt; or &gt; comparison.
    /// </summary>
    public const Biome Unknown = (Biome)(-1);

    /// <summary>
    /// Counts All and Other too, so it equals the number of tabs, 11.
    /// </summary>
    public static readonly int Count = Enum.GetValues(typeof(Biome)).Length;

    // Boss trophy for each tab, indexed by the enum.
    static readonly string[] IconItems = {
      null,                  // All
      "TrophyEikthyr",       // Meadows
      "TrophyTheElder",      // Black Forest
      "TrophyBonemass",      // Swamp
      "TrophySerpent",       // Ocean
      "TrophyDragonQueen",   // Mountains
      "TrophyGoblinKing",    // Plains
      "TrophySeekerQueen",   // Mistlands
      "TrophyFader",         // Ashlands
      "TrophyMoose",         // Deep North
      null,                  // Other
    };

    /// <summary>
    /// Filled lazily. A slot stays null while the prefab is missing, so the warning repeats on each
    /// call.
    /// </summary>
    static readonly Sprite[] icons = new Sprite[IconItems.Length];

    // Stripe color in the recipe list for each tab; the last one is for anything else.
    static readonly Color[] Colors =
    {
      Color.clear,                       // All
      new Color(0.55f, 0.8f, 0.4f),      // Meadows
      new Color(0.2f, 0.5f, 0.25f),      // Black Forest
      new Color(0.5f, 0.38f, 0.22f),     // Swamp
      new Color(0.25f, 0.5f, 0.85f),     // Ocean
      new Color(0.85f, 0.88f, 0.92f),    // Mountains
      new Color(0.9f, 0.8f, 0.3f),       // Plains
      new Color(0.6f, 0.4f, 0.8f),       // Mistlands
      new Color(0.85f, 0.3f, 0.2f),      // Ashlands
      new Color(0.5f, 0.85f, 0.95f),     // Deep North
      new Color(0.5f, 0.5f, 0.5f),       // Other
    };

    /// <summary>
    /// Example key: "$valbedex_tabs_blackforest".
    /// </summary>
    public static string Name(Biome biome) => TalveBex.Translations.Get("$valbedex_tabs_" + biome.ToString().ToLowerInvariant());

    // The boss trophy of the biome; none for All and Other.
    public static Sprite Icon(Biome biome)
    {
      int i = (int)biome;
      if (i < 0 || i >= IconItems.Length || IconItems[i] == null) return null;
      if (icons[i] == null && ObjectDB.instance != null)
      {
        GameObject prefab = ObjectDB.instance.GetItemPrefab(IconItems[i]);
        ItemDrop item = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (item != null) icons[i] = item.m_itemData.GetIcon();
        else Jotunn.Logger.LogWarning($"Не нашёл значок {IconItems[i]} для вкладки {biome}");
      }
      return icons[i];
    }

    // Values outside the table get the last color.
    public static Color StripeColor(Biome biome)
    {
      int i = (int)biome;
      // Unknown (-1) falls here and gets the Other gray.
      return i >= 0 && i < Colors.Length ? Colors[i] : Colors[Colors.Length - 1];
    }

    // The earlier of two biomes; Unknown counts as none.
    public static Biome Earliest(Biome a, Biome b)
    {
      if (a == Unknown) return b;
      if (b == Unknown) return a;
      return a < b ? a : b;
    }
  }
}
