// The host's part, played by hand: BepInEx loads the mod, the game builds a small world and its
// inventory window, and a player opens two crafting stations and pages through the biome tabs. The
// window is printed as text after each step.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
  public static BaseUnityPlugin Plugin;
  public static InventoryGui Gui;
  public static Player Player;

  /// <summary>
  /// Loads the mod as BepInEx does at game start, with its config folder at configPath.
  /// </summary>
  public static BaseUnityPlugin Start(string configPath)
  {
    Directory.CreateDirectory(configPath);
    Paths.ConfigPath = configPath;
    return Plugin = Chainloader.LoadPlugins(Assembly.Load("ElmeTix")).Single();
  }

  public static void Stop() => UnityEngine.Object.DestroyImmediate(Plugin);

  /// <summary>
  /// An empty item database and scene, and a player with nothing.
  /// </summary>
  public static void NewWorld()
  {
    ObjectDB.instance = new ObjectDB();
    ZNetScene.instance = new ZNetScene();
    Player = Player.m_localPlayer = new GameObject("Player", typeof(Player)).GetComponent<Player>();
    Localization.instance.AddWord("English", "piece_workbench", "Workbench");
    Localization.instance.AddWord("English", "forge", "Forge");
  }

  /// <summary>
  /// The game builds its inventory window; the mod's patches, if in place, add the tab row.
  /// </summary>
  public static InventoryGui NewGui() =>
    Gui = new GameObject("InventoryGui", typeof(RectTransform), typeof(InventoryGui)).GetComponent<InventoryGui>();

  /// <summary>
  /// The item prefab of that name, made with an icon of its own name when missing.
  /// </summary>
  public static ItemDrop Item(string name)
  {
    GameObject prefab = ObjectDB.instance.GetItemPrefab(name);
    if (prefab != null) return prefab.GetComponent<ItemDrop>();
    var item = new GameObject(name, typeof(ItemDrop)).GetComponent<ItemDrop>();
    item.m_itemData.m_icon = Sprite.Create(new Texture2D(64, 64), new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
    item.m_itemData.m_icon.name = name;
    ObjectDB.instance.m_items.Add(item.gameObject);
    return item;
  }

  public static CraftingStation Station(string prefab, string token)
  {
    var station = new GameObject(prefab, typeof(CraftingStation)).GetComponent<CraftingStation>();
    station.m_name = token;
    return station;
  }

  /// <summary>
  /// A recipe for one of item at station (null: by hand), each ingredient "Name" or "Name:amount".
  /// </summary>
  public static Recipe Recipe(string item, CraftingStation station, params string[] ingredients)
  {
    var recipe = new Recipe
    {
      m_item = Item(item),
      m_craftingStation = station,
      m_resources = ingredients.Select(i => i.Split(':')).Select(i => new Piece.Requirement
      {
        m_resItem = Item(i[0]),
        m_amount = i.Length > 1 ? int.Parse(i[1]) : 1,
      }).ToArray(),
    };
    ObjectDB.instance.m_recipes.Add(recipe);
    return recipe;
  }

  /// <summary>
  /// A smelter in the scene that turns from into to.
  /// </summary>
  public static void Smelt(string from, string to)
  {
    var smelter = new GameObject("smelter", typeof(Smelter)).GetComponent<Smelter>();
    smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = Item(from), m_to = Item(to) });
    ZNetScene.instance.m_prefabs.Add(smelter.gameObject);
  }

  /// <summary>
  /// The player walks up to a built copy of the station and opens its crafting list.
  /// </summary>
  public static CraftingStation Open(CraftingStation prefab)
  {
    Player.m_currentStation = UnityEngine.Object.Instantiate(prefab.gameObject, null).GetComponent<CraftingStation>();
    Gui.Show();
    Frame();
    return Player.m_currentStation;
  }

  public static void Close()
  {
    Gui.Hide();
    Frame();
  }

  /// <summary>
  /// One frame: the game's Update, then what was pressed in it is released.
  /// </summary>
  public static void Frame()
  {
    Gui.Update();
    ZInput.KeysDown.Clear();
    ZInput.ButtonsDown.Clear();
  }

  /// <summary>
  /// A frame with the key down, then the next one, which shows what it did.
  /// </summary>
  public static void Press(KeyCode key)
  {
    ZInput.KeysDown.Add(key);
    Frame();
    Frame();
  }

  /// <summary>
  /// The visible tab buttons right of the upgrade tab, in order.
  /// </summary>
  public static Button[] Tabs() => Gui.m_crafting.GetComponentsInChildren<Button>(false)
    .Where(b => b != Gui.m_tabCraft && b != Gui.m_tabUpgrade).ToArray();

  /// <summary>
  /// "label 56x40 selected", or "icon:Sprite 40x40" where the button shows an icon.
  /// </summary>
  public static string Describe(Button tab)
  {
    Image icon = tab.GetComponentsInChildren<Image>(false).FirstOrDefault();
    string face = icon != null ? "icon:" + icon.sprite.name : tab.GetComponentsInChildren<TMP_Text>(true)[0].text;
    Vector2 size = ((RectTransform)tab.transform).sizeDelta;
    return $"{face} {size.x:0.#}x{size.y:0.#}" + (tab.interactable ? "" : " selected");
  }

  /// <summary>
  /// "+ Name" for a craftable recipe, "- Name" for one that is not, each with its stripe's colour.
  /// </summary>
  public static string[] RecipeList() => Gui.m_availableRecipes.Select(pair =>
  {
    Transform stripe = pair.InterfaceElement.transform.Find("ValbedexBiomeStripe");
    Color c = stripe != null ? stripe.GetComponent<Image>().color : default;
    return (pair.CanCraft ? "+ " : "- ") + pair.Recipe.m_item.name + (stripe != null ? $" (stripe {c.r:0.00} {c.g:0.00} {c.b:0.00})" : "");
  }).ToArray();

  public static string Window()
  {
    var text = new StringBuilder();
    text.AppendLine("  Title: " + Gui.m_craftingStationName.text);
    text.AppendLine("  Tabs: " + string.Join(" ", Tabs().Select(t => "[" + Describe(t) + "]")));
    foreach (string recipe in RecipeList()) text.AppendLine("    " + recipe);
    return text.ToString();
  }

  /// <summary>
  /// The example's world: a workbench and a forge with recipes of five tabs, Copper and Iron
  /// smelted, the boss trophies for the tab icons.
  /// </summary>
  public static (CraftingStation workbench, CraftingStation forge) BuildWorld()
  {
    NewWorld();
    foreach (string trophy in new[] { "TrophyEikthyr", "TrophyTheElder", "TrophyBonemass", "TrophySerpent", "TrophyDragonQueen",
      "TrophyGoblinKing", "TrophySeekerQueen", "TrophyFader", "TrophyMoose" }) Item(trophy);
    Smelt("CopperOre", "Copper");
    Smelt("TinOre", "Tin");
    Smelt("IronScrap", "Iron");
    Smelt("SilverOre", "Silver");
    CraftingStation workbench = Station("piece_workbench", "$piece_workbench");
    CraftingStation forge = Station("forge", "$forge");
    Recipe("Club", workbench, "Wood:6");
    Recipe("ArmorTrollLeatherChest", workbench, "TrollHide:5");
    Recipe("Torch", workbench, "Wood", "Resin");
    Recipe("CapeWolf", workbench, "WolfPelt:6", "Silver:4");
    Recipe("ArmorLeatherChest", workbench, "DeerHide:6");
    Recipe("BoneWand", workbench, "StrangeDust:3");
    Recipe("Bronze", forge, "Copper:2", "Tin");
    Recipe("KnifeCopper", forge, "Wood:2", "Copper:2");
    Recipe("AtgeirBronze", forge, "Wood:5", "Bronze:8");
    Recipe("MaceIron", forge, "Wood:4", "Iron:20");
    foreach (string held in new[] { "Wood", "Resin", "TrollHide", "Copper", "Tin" }) Player.m_inventory[held] = 10;
    return (workbench, forge);
  }
}

static class Program
{
  static void Main()
  {
    BaseUnityPlugin plugin = Host.Start(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config"));
    KeyCode next = plugin.Config.Bind("General", "Next tab key", KeyCode.RightArrow, "").Value;
    (CraftingStation workbench, CraftingStation forge) = Host.BuildWorld();
    Host.NewGui();

    Step("The workbench opened", () => Host.Open(workbench));
    int presses = 0;
    do Step($"{next} pressed", () => Host.Press(next));
    while (Host.Tabs().Length > 1 && Host.Tabs()[0].interactable && ++presses < 20);
    Step("The forge opened", () => { Host.Close(); Host.Open(forge); });

    Host.Stop();
    Step("The plug-in destroyed, the window built again, the forge opened", () => { Host.NewGui(); Host.Open(forge); });
  }

  static void Step(string title, Action step)
  {
    step();
    Console.WriteLine("== " + title);
    Console.Write(Host.Window());
  }
}
