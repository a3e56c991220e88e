// Stand-in for the game's own classes (its assembly's global namespace), which cannot be had here:
// the item and recipe database, the scene's prefabs and converters, crafting stations, the player,
// input, localization, status effects and hits, and the inventory window's crafting panel as plain
// UI objects. Only the members the mod, the example and the tests call; no game logic beyond them.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ObjectDB
{
  public static ObjectDB instance;

  public List<Recipe> m_recipes = new List<Recipe>();
  public List<GameObject> m_items = new List<GameObject>();

  public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(i => i != null && i.name == name);
}

public class ZNetScene
{
  public static ZNetScene instance;

  public List<GameObject> m_prefabs = new List<GameObject>();
}

public class Recipe
{
  public ItemDrop m_item;
  public bool m_enabled = true;
  public CraftingStation m_craftingStation;
  public int m_minStationLevel = 1;
  public Piece.Requirement[] m_resources = new Piece.Requirement[0];
  public bool m_requireOnlyOneIngredient;
}

public class Piece : MonoBehaviour
{
  public class Requirement
  {
    public ItemDrop m_resItem;
    public int m_amount = 1;
    public bool m_upgraderResource;
  }
}

public class ItemDrop : MonoBehaviour
{
  public ItemData m_itemData = new ItemData();

  public class ItemData
  {
    public Sprite m_icon;

    public Sprite GetIcon() => m_icon;
  }
}

public class Smelter : MonoBehaviour
{
  public List<ItemConversion> m_conversion = new List<ItemConversion>();

  public class ItemConversion { public ItemDrop m_from, m_to; }
}

public class CookingStation : MonoBehaviour
{
  public List<ItemConversion> m_conversion = new List<ItemConversion>();

  public class ItemConversion { public ItemDrop m_from, m_to; }
}

public class Fermenter : MonoBehaviour
{
  public List<ItemConversion> m_conversion = new List<ItemConversion>();

  public class ItemConversion { public ItemDrop m_from, m_to; }
}

public class CraftingStation : MonoBehaviour
{
  /// <summary>
  /// A $ token, localized for the window's title.
  /// </summary>
  public string m_name;
}

public static class Utils
{
  /// <summary>
  /// The object's name without Unity's "(Clone)".
  /// </summary>
  public static string GetPrefabName(GameObject go)
  {
    int clone = go.name.IndexOf("(Clone)");
    return clone >= 0 ? go.name.Substring(0, clone) : go.name;
  }
}

public class Player : MonoBehaviour
{
  public static Player m_localPlayer;

  public CraftingStation m_currentStation;
  /// <summary>
  /// Item prefab name to the amount the player holds.
  /// </summary>
  public Dictionary<string, int> m_inventory = new Dictionary<string, int>();

  public CraftingStation GetCurrentCraftingStation() => m_currentStation;

  public bool HaveRequirements(Recipe recipe)
  {
    IEnumerable<Piece.Requirement> needed = recipe.m_resources.Where(r => r != null && r.m_resItem != null && r.m_amount > 0);
    bool Held(Piece.Requirement r) => m_inventory.TryGetValue(r.m_resItem.name, out int n) && n >= r.m_amount;
    return recipe.m_requireOnlyOneIngredient ? needed.Any(Held) : needed.All(Held);
  }
}

public class UITooltip : MonoBehaviour
{
  public GameObject m_tooltipPrefab;
  public string m_topic = "";
  public string m_text = "";
}

public class UIGamePad : MonoBehaviour
{
  public GameObject m_hint;
}

/// <summary>
/// What the host pressed in this frame; the host clears it when the frame ends.
/// </summary>
public static class ZInput
{
  public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
  public static readonly HashSet<string> ButtonsDown = new HashSet<string>();
  public static bool GamepadActive;

  public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);

  public static bool IsGamepadActive() => GamepadActive;

  public static bool GetButtonDown(string name) => ButtonsDown.Contains(name);
}

public class Localization
{
  readonly Dictionary<string, Dictionary<string, string>> words = new Dictionary<string, Dictionary<string, string>>();
  string language = "English";

  public static Localization instance { get; } = new Localization();

  public void SetLanguage(string name) => language = name;

  public void AddWord(string languageName, string key, string text)
  {
    if (!words.TryGetValue(languageName, out Dictionary<string, string> table)) words[languageName] = table = new Dictionary<string, string>();
    table[key] = text;
  }

  /// <summary>
  /// Each $token becomes its text in the selected language, else in English, else stays.
  /// </summary>
  public string Localize(string text) => Regex.Replace(text ?? "", @"\$(\w+)", m => Word(language, m) ?? Word("English", m) ?? m.Value);

  string Word(string languageName, Match token) =>
    words.TryGetValue(languageName, out Dictionary<string, string> table) && table.TryGetValue(token.Groups[1].Value, out string text) ? text : null;
}

public class Skills
{
  public enum SkillType { Swords, Knives, Clubs, Polearms, Axes, Spears, Unarmed, Bows, Crossbows, ElementalMagic, BloodMagic }
}

public class StatusEffect : Object
{
  /// <summary>
  /// The same for every instance of one effect: it comes from the effect's name.
  /// </summary>
  public int NameHash() => (name ?? "").GetHashCode();
}

public class SE_Stats : StatusEffect
{
  [MethodImpl(MethodImplOptions.NoInlining)]
  public void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { }
}

public class HitData
{
  public DamageTypes m_damage;

  public struct DamageTypes
  {
    public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

    public void Modify(float multiplier)
    {
      m_damage *= multiplier; m_blunt *= multiplier; m_slash *= multiplier; m_pierce *= multiplier;
      m_chop *= multiplier; m_pickaxe *= multiplier; m_fire *= multiplier; m_frost *= multiplier;
      m_lightning *= multiplier; m_poison *= multiplier; m_spirit *= multiplier;
    }
  }
}

/// <summary>
/// The crafting part of the inventory window. Harmony patches Awake, Update, UpdateRecipeList and
/// UpdateRecipe: one overload each, kept from inlining.
/// </summary>
public class InventoryGui : MonoBehaviour
{
  static InventoryGui instance;
  bool visible;

  public Button m_tabCraft;
  public Button m_tabUpgrade;
  public RectTransform m_crafting;
  public RectTransform m_recipeListRoot;
  public TMP_Text m_craftingStationName;
  public SplitDialog m_splitDialog = new SplitDialog();
  public List<RecipeDataPair> m_availableRecipes = new List<RecipeDataPair>();
  public float m_recipeListSpace = 30f;

  public class SplitDialog { public bool IsActive; }

  public class RecipeDataPair
  {
    public Recipe Recipe;
    public GameObject InterfaceElement;
    public bool CanCraft;
  }

  /// <summary>
  /// The crafting panel, 570 wide, with the craft and upgrade tabs above its top-left corner, the
  /// title and the recipe list.
  /// </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  void Awake()
  {
    instance = this;
    var tooltipPrefab = new GameObject("TooltipPrefab");
    m_crafting = Rect("Crafting", transform, new Vector2(570f, 600f));
    m_tabCraft = Tab("TabCraft", "$inventory_craftbutton", 10f, tooltipPrefab);
    m_tabUpgrade = Tab("TabUpgrade", "$inventory_upgradebutton", 120f, tooltipPrefab);
    m_tabCraft.interactable = false;
    m_craftingStationName = new GameObject("Title", typeof(RectTransform), typeof(TMP_Text)).GetComponent<TMP_Text>();
    m_craftingStationName.transform.SetParent(m_crafting, false);
    m_craftingStationName.fontSize = 24f;
    m_recipeListRoot = Rect("RecipeList", m_crafting, new Vector2(300f, 500f));
  }

  static RectTransform Rect(string name, Transform parent, Vector2 size)
  {
    var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
    rt.SetParent(parent, false);
    rt.sizeDelta = size;
    return rt;
  }

  Button Tab(string name, string label, float x, GameObject tooltipPrefab)
  {
    RectTransform rt = Rect(name, m_crafting, new Vector2(100f, 40f));
    rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
    rt.pivot = Vector2.zero;
    rt.anchoredPosition = new Vector2(x, 0f);
    GameObject go = rt.gameObject;
    var text = new GameObject("Text", typeof(RectTransform), typeof(TMP_Text));
    text.transform.SetParent(rt, false);
    text.GetComponent<TMP_Text>().text = label;
    UITooltip tooltip = go.AddComponent<UITooltip>();
    tooltip.m_tooltipPrefab = tooltipPrefab;
    tooltip.m_topic = label;
    var hint = new GameObject("GamepadHint");
    hint.transform.SetParent(rt, false);
    go.AddComponent<UIGamePad>().m_hint = hint;
    return go.AddComponent<Button>();
  }

  public static bool IsVisible() => instance != null && instance.visible;

  public bool InCraftTab() => !m_tabCraft.interactable;

  public void Show()
  {
    visible = true;
    UpdateCraftingPanel();
  }

  public void Hide() => visible = false;

  /// <summary>
  /// Lists the enabled recipes of the player's current station (none: the ones without a station).
  /// </summary>
  public void UpdateCraftingPanel(bool focusView = false)
  {
    string station = Player.m_localPlayer?.GetCurrentCraftingStation()?.m_name;
    UpdateRecipeList(ObjectDB.instance.m_recipes
      .Where(r => r != null && r.m_enabled && r.m_item != null && r.m_craftingStation?.m_name == station).ToList());
  }

  /// <summary>
  /// Runs UpdateRecipe while the window is shown; the host calls it once a frame.
  /// </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  public void Update()
  {
    if (visible) UpdateRecipe(Player.m_localPlayer, 0f);
  }

  /// <summary>
  /// One element per recipe, top-down m_recipeListSpace apart; CanCraft when the player holds the
  /// ingredients.
  /// </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  void UpdateRecipeList(List<Recipe> recipes)
  {
    foreach (RecipeDataPair old in m_availableRecipes) DestroyImmediate(old.InterfaceElement);
    m_availableRecipes.Clear();
    foreach (Recipe recipe in recipes)
    {
      RectTransform element = Rect("Recipe " + recipe.m_item.name, m_recipeListRoot, new Vector2(300f, 28f));
      element.anchoredPosition = new Vector2(0f, m_availableRecipes.Count * -m_recipeListSpace);
      m_availableRecipes.Add(new RecipeDataPair
      {
        Recipe = recipe,
        InterfaceElement = element.gameObject,
        CanCraft = Player.m_localPlayer != null && Player.m_localPlayer.HaveRequirements(recipe),
      });
    }
  }

  /// <summary>
  /// The title: the station's localized name.
  /// </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  void UpdateRecipe(Player player, float dt)
  {
    m_craftingStationName.text = Localization.instance.Localize(player?.GetCurrentCraftingStation()?.m_name);
  }
}
