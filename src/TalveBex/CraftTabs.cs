/*
 * Adds page tabs to the game's crafting panel by hooking InventoryGui through Harmony, with a
 * CraftTabSource provider deciding which page each recipe belongs to. Install stores the provider
 * and patches Awake, Update, UpdateRecipeList and UpdateRecipe. The Awake postfix builds one
 * hidden button per page next to the upgrade tab. The recipe-list prefix counts recipes per page,
 * settles the current page and removes recipes from other pages. The Update postfix shows, lays
 * out and highlights the buttons and handles paging keys, and the UpdateRecipe postfix appends the
 * page name to the station title. All of these share static state, and counts is sized once in
 * Install from source.Count.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TalveBex
{
    /// <summary>
    /// Поставщик вкладок меню крафта. Модуль не знает, по какому признаку группировать рецепты — это решает поставщик.
    /// </summary>
    internal abstract class CraftTabSource
    {
        /// <summary>
        /// Число вкладок. Первая всегда показывает все рецепты.
        /// </summary>
        public abstract int Count { get; }

        /// <summary>
        /// Название вкладки — для заголовка и подсказки.
        /// </summary>
        public abstract string Name(int page);

        /// <summary>
        /// Здесь ли показывать вкладки.
        /// </summary>
        public abstract bool IsActive(CraftingStation station);

        /// <summary>
        /// На какую вкладку попадает рецепт.
        /// </summary>
        public abstract int PageOf(Recipe recipe);

        /// <summary>
        /// Клавиша прокрутки вперёд и назад.
        /// </summary>
        public abstract KeyCode NextKey { get; }

        public abstract KeyCode PrevKey { get; }

        /// <summary>
        /// Кнопки геймпада для листания (ZInput.GetButtonDown); null — только клавиатура.
        /// </summary>
        public virtual string NextGamepadButton => null;

        public virtual string PrevGamepadButton => null;

        /// <summary>
        /// Иконка кнопки вкладки; null — подпись текстом.
        /// </summary>
        public virtual Sprite Icon(int page) => null;

        /// <summary>
        /// Подпись кнопки, когда иконки нет: до двух символов — квадратная кнопка, длиннее — широкая.
        /// </summary>
        public virtual string ButtonText(int page) => Name(page);

        /// <summary>
        /// Подсказка с числом рецептов; поставщик может добавить своё.
        /// </summary>
        public virtual string TooltipText(int page, int count) => count.ToString();

        /// <summary>
        /// Запоминать открытую вкладку для верстака.
        /// </summary>
        public virtual bool RememberPage => false;

        /// <summary>
        /// Открыт другой верстак — поставщик может сбросить накопившееся.
        /// </summary>
        public virtual void OnStationOpened(CraftingStation station) { }

        /// <summary>
        /// После фильтра рецептов на открытой вкладке.
        /// </summary>
        public virtual void AfterRecipeList(InventoryGui gui, int page) { }
    }

    /// <summary>
    /// Общий каркас вкладок меню крафта: кнопки рядом со вкладкой ремонта в ряд с ресайзом, подсказками,
    /// фильтр рецептов, заголовок с активной вкладкой и листание клавишами.
    /// Всё, что специфично для модуля, — поставщиком.
    /// </summary>
    internal static class CraftTabs
    {
        /// <summary>
        /// Offset of the first button to the right of the upgrade tab's right edge; AvailableWidth
        /// subtracts it as well.
        /// </summary>
        private const float Gap = 8f;
        private const float Spacing = 2f;
        /// <summary>
        /// Fixed width of a wide button, one whose label is longer than two characters and that has
        /// no icon.
        /// </summary>
        private const float TextWidth = 56f;
        /// <summary>
        /// Lower bound on the square size; it is applied after fitting, so it can push the row
        /// wider than the available space.
        /// </summary>
        private const float MinIcon = 20f;
        private const float MaxIcon = 40f;
        /// <summary>
        /// Space kept free between the last button and the right edge of the crafting panel.
        /// </summary>
        private const float EdgeMargin = 6f;
        private static CraftTabSource source;
        private static string buttonPrefix;
        /// <summary>
        /// Last page per station prefab name; it is written and read only when the provider's
        /// RememberPage is true.
        /// </summary>
        private static readonly Dictionary<string, int> remembered = new Dictionary<string, int>();
        /// <summary>
        /// Page currently shown; 0 is the all-recipes page and the fallback whenever the chosen
        /// page is out of range or empty.
        /// </summary>
        public static int Current;
        /// <summary>
        /// Recipes per page from the last filtered list, with counts[0] holding the total, since
        /// every recipe is counted on its own page and on page 0.
        /// </summary>
        private static int[] counts;
        /// <summary>
        /// Number of pages with recipes, plus page 0, which always counts; paging is enabled only
        /// when this is above 1.
        /// </summary>
        private static int presentCount;
        /// <summary>
        /// Station for which Current was last chosen; clearing it makes the next list update choose
        /// the page again.
        /// </summary>
        private static CraftingStation openStation;
        private static string openKey;
        /// <summary>
        /// Set whenever the page counts change or the buttons are hidden, so Layout runs only then
        /// and a button under the mouse does not move every frame.
        /// </summary>
        private static bool layoutDirty = true;

        /// <summary>
        /// Cached parts of one cloned tab button, so the per-frame update does not search for
        /// components.
        /// </summary>
        private class PageButton
        {
            public GameObject Go;
            public Button Button;
            public TMP_Text[] Texts;
            public Image Icon;
            public UITooltip Tooltip;
        }

        /// <summary>
        /// source is assigned before any patch is applied, because every hook reads it; counts is
        /// sized here, so the provider's Count must not change afterwards.
        /// </summary>
        public static void Install(Harmony harmony, CraftTabSource tabSource, string namePrefix)
        {
            source = tabSource;
            buttonPrefix = namePrefix;
            counts = new int[source.Count];

            Patch(harmony, "Awake", null, "AwakePostfix");
            Patch(harmony, "Update", null, "UpdatePostfix");
            Patch(harmony, "UpdateRecipeList", "RecipeListPrefix", "RecipeListPostfix");
            Patch(harmony, "UpdateRecipe", null, "TitlePostfix");
        }

        /// <summary>
        /// A null name passes null to Harmony, so only the hooks that are given are attached; the
        /// names refer to private static methods of this class.
        /// </summary>
        private static void Patch(Harmony harmony, string method, string prefix = null, string postfix = null)
        {
            harmony.Patch(AccessTools.Method(typeof(InventoryGui), method),
                prefix: prefix != null ? new HarmonyMethod(typeof(CraftTabs), prefix) : null,
                postfix: postfix != null ? new HarmonyMethod(typeof(CraftTabs), postfix) : null);
        }

        // Верстак, у которого открыт крафт, — null, если вкладок тут нет.
        private static CraftingStation checkedStation;
        private static bool checkedActive;

        /// <summary>
        /// Asks the provider's IsActive only when the station object differs from the last one
        /// checked, and returns null when there is no local player, no station, or the provider
        /// declines it.
        /// </summary>
        private static CraftingStation ActiveStation()
        {
            Player player = Player.m_localPlayer;
            CraftingStation station = player != null ? player.GetCurrentCraftingStation() : null;
            if (station == null)
            {
                return null;
            }
            if (station != checkedStation)
            {
                checkedStation = station;
                checkedActive = source.IsActive(station);
            }
            return checkedActive ? station : null;
        }

        /// <summary>
        /// Forces IsActive to be asked again, the page to be chosen again on the next list update,
        /// and a fresh layout.
        /// </summary>
        public static void ResetCache()
        {
            checkedStation = null;
            openStation = null;
            layoutDirty = true;
        }

        public static string CurrentName => source.Name(Current);

        /// <summary>
        /// Page 0 counts as present even with zero recipes, so there is always at least one page to
        /// land on.
        /// </summary>
        private static bool Present(int page) => page == 0 || counts[page] > 0;

        // Следующая вкладка по кругу, пропуская пустые.
        private static int Step(int dir)
        {
            int page = Current;
            for (int i = 0; i < source.Count; i++)
            {
                page = (page + dir + source.Count) % source.Count;
                if (Present(page))
                {
                    return page;
                }
            }
            return Current;
        }

        private static InventoryGui gui;
        private static RectTransform row;
        private static PageButton[] buttons;

        /// <summary>
        /// Stores the page under the open station's key when remembering is on, then asks the game
        /// to redraw the crafting panel so the list is filtered for the new page.
        /// </summary>
        private static void Select(int page)
        {
            Current = page;
            if (openKey != null && source.RememberPage)
            {
                remembered[openKey] = page;
            }
            gui.UpdateCraftingPanel(true);
        }

        /// <summary>
        /// Leaves the game's list untouched outside the craft tab or at a station the provider does
        /// not handle.
        /// </summary>
        private static void RecipeListPrefix(InventoryGui __instance, List<Recipe> recipes)
        {
            if (!__instance.InCraftTab())
            {
                return;
            }
            CraftingStation station = ActiveStation();
            if (station == null)
            {
                return;
            }
            if (station != openStation)
            {
                // The key is the prefab name, so the remembered page is shared by every station of
                // the same kind; OnStationOpened runs before the page is restored.
                openStation = station;
                openKey = Utils.GetPrefabName(station.gameObject);
                source.OnStationOpened(station);
                // A saved page is not checked here; the range and emptiness check below brings it
                // back to 0 if needed.
                Current = source.RememberPage && remembered.TryGetValue(openKey, out int saved) ? saved : 0;
            }

            // The previous counts are copied before clearing, so a change in any page's count can
            // mark the layout dirty.
            int[] oldCounts = (int[])counts.Clone();
            Array.Clear(counts, 0, counts.Length);
            foreach (Recipe recipe in recipes)
            {
                if (recipe == null)
                {
                    continue;
                }
                // PageOf results go through Clamp, so 0 or an out-of-range page is counted on the
                // last page.
                counts[Clamp(source.PageOf(recipe))]++;
                counts[0]++;
            }

            presentCount = 0;
            for (int p = 0; p < counts.Length; p++)
            {
                if (Present(p))
                {
                    presentCount++;
                }
                // Переставлять кнопки нужно, только когда поменялось число рецептов на вкладках:
                // иначе кнопка под мышью не дёргается и подсказка не закрывается.
                if (oldCounts[p] != counts[p])
                {
                    layoutDirty = true;
                }
            }

            // The page can become invalid when recipes disappear, for example after the player
            // drops the materials, and it then falls back to the all-recipes page.
            if (Current < 0 || Current >= counts.Length || !Present(Current))
            {
                Current = 0;
            }
            if (Current != 0)
            {
                // Filters the game's own list in place with the same Clamp used for counting, so
                // the shown list matches counts[Current]; on page 0 the list is left whole.
                recipes.RemoveAll(r => r == null || Clamp(source.PageOf(r)) != Current);
            }
        }

        /// <summary>
        /// Runs after the game has built the list, so the provider sees the final, already filtered
        /// recipes for the current page.
        /// </summary>
        private static void RecipeListPostfix(InventoryGui __instance)
        {
            if (__instance.InCraftTab() && ActiveStation() != null)
            {
                source.AfterRecipeList(__instance, Current);
            }
        }

        /// <summary>
        /// Pages 1 to Count-1 pass unchanged and anything else goes to the last page. Example with
        /// Count 4: 2 stays 2, 0 becomes 3, 9 becomes 3.
        /// </summary>
        private static int Clamp(int page)
        {
            return page >= 1 && page < source.Count ? page : source.Count - 1;
        }

        /// <summary>
        /// Adds " — " and the current page name to the title text left by UpdateRecipe, only at
        /// stations where the tabs are active.
        /// </summary>
        private static void TitlePostfix(InventoryGui __instance)
        {
            if (!__instance.InCraftTab() || ActiveStation() == null)
            {
                return;
            }
            TMP_Text title = __instance.m_craftingStationName;
            title.text = title.text + " — " + CurrentName;
        }

        private static void UpdatePostfix(InventoryGui __instance)
        {
            // Runs every frame; hiding the inventory clears openStation, so on the next open the
            // page is restored from memory or reset to 0.
            bool visible = InventoryGui.IsVisible();
            if (!visible)
            {
                openStation = null;
            }

            // Since page 0 is always present, paging needs at least one other page that has
            // recipes.
            bool paging = visible && __instance.InCraftTab() && ActiveStation() != null && presentCount > 1;
            UpdateButtons(paging);
            // Paging keys are ignored while the split dialog is open, so typing an amount does not
            // switch the page.
            if (!paging || __instance.m_splitDialog.IsActive)
            {
                return;
            }

            // Forward is checked first, so if both keys go down in the same frame only the forward
            // step happens.
            if (ZInput.GetKeyDown(source.NextKey) || GamepadDown(source.NextGamepadButton))
            {
                Select(Step(1));
            }
            else if (ZInput.GetKeyDown(source.PrevKey) || GamepadDown(source.PrevGamepadButton))
            {
                Select(Step(-1));
            }
        }

        /// <summary>
        /// A null button name means keyboard-only paging, and gamepad buttons count only while a
        /// gamepad is active.
        /// </summary>
        private static bool GamepadDown(string button)
        {
            return button != null && ZInput.IsGamepadActive() && ZInput.GetButtonDown(button);
        }

        private static void UpdateButtons(bool active)
        {
            // buttons stays null until the Awake postfix has run.
            if (buttons == null)
            {
                return;
            }
            if (!active)
            {
                foreach (PageButton b in buttons)
                {
                    Show(b.Go, false);
                }
                // Даже если сейчас не в крафте — помечаем, чтобы раскладка прошла при следующем открытии.
                layoutDirty = true;
                return;
            }

            // Layout sets each button's visibility, so the loop below only touches the buttons
            // that are shown.
            if (layoutDirty)
            {
                Layout();
            }
            for (int i = 0; i < buttons.Length; i++)
            {
                PageButton b = buttons[i];
                if (!b.Go.activeSelf)
                {
                    continue;
                }
                SetLabel(b, i);
                bool selected = i == Current;
                // The value is written only when it must flip; the selected button becomes
                // non-interactable, which marks it as the current page and keeps it from being
                // clicked again.
                if (b.Button.interactable == selected)
                {
                    b.Button.interactable = !selected;
                }
                if (b.Icon != null)
                {
                    // Unselected icons are drawn at 55% opacity.
                    b.Icon.color = selected ? Color.white : new Color(1f, 1f, 1f, 0.55f);
                }
            }
        }

        // Раскладка ряда кнопок. Квадратные (с иконкой или короткой подписью) одного размера,
        // и уменьшаются, чтобы ряд влез по ширине; широкие кнопки с подписью — постоянной ширины.
        private static void Layout()
        {
            layoutDirty = false;
            RectTransform tab = (RectTransform)gui.m_tabUpgrade.transform;
            SyncRow(tab);

            int squares = 0;
            int wides = 0;
            for (int p = 0; p < buttons.Length; p++)
            {
                if (!Present(p))
                {
                    continue;
                }
                if (IsSquare(p))
                {
                    squares++;
                }
                else
                {
                    wides++;
                }
            }

            // Squares start at the tab's height, capped at MaxIcon.
            float iconSize = Mathf.Min(tab.rect.height, MaxIcon);
            float available = AvailableWidth();
            if (squares > 0 && available > 0)
            {
                // Space left for the squares after the wide buttons and the gaps between all
                // buttons. Example: 200 available, 5 squares, 1 wide: (200 - 56 - 5*2) / 5 = 26.8,
                // so squares shrink from 40 to 26.8.
                float fit = (available - wides * TextWidth - (squares + wides - 1) * Spacing) / squares;
                iconSize = Mathf.Min(iconSize, fit);
            }
            iconSize = Mathf.Max(iconSize, MinIcon);

            // Buttons are anchored at the row's right edge with a left pivot, so x runs rightward
            // from the upgrade tab's right edge.
            float x = Gap;
            for (int i = 0; i < buttons.Length; i++)
            {
                PageButton b = buttons[i];
                bool present = Present(i);
                Show(b.Go, present);
                if (!present)
                {
                    continue;
                }

                Sprite icon = source.Icon(i);
                bool hasIcon = icon != null;
                // The icon image is created the first time the provider gives a sprite and is
                // afterwards only hidden or shown again.
                if (hasIcon && b.Icon == null)
                {
                    b.Icon = AddIcon(b.Go);
                }
                if (b.Icon != null)
                {
                    b.Icon.sprite = icon;
                    b.Icon.gameObject.SetActive(hasIcon);
                }
                // Set after the icon's activity is decided, because the label is blank exactly
                // when an icon is visible.
                SetLabel(b, i);
                if (b.Tooltip != null)
                {
                    // Tooltip text is refreshed only here, when the page counts change.
                    b.Tooltip.m_topic = source.Name(i);
                    b.Tooltip.m_text = source.TooltipText(i, counts[i]);
                }

                float width = IsSquare(i) ? iconSize : TextWidth;
                RectTransform rt = (RectTransform)b.Go.transform;
                rt.anchorMin = new Vector2(1f, 0.5f);
                rt.anchorMax = new Vector2(1f, 0.5f);
                rt.pivot = new Vector2(0f, 0.5f);
                // Wide buttons use the same height as the squares.
                rt.sizeDelta = new Vector2(width, iconSize);
                rt.anchoredPosition = new Vector2(x, 0f);
                x += width + Spacing;
            }
        }

        // С видимой иконкой подпись пустая, без иконки — текст поставщика.
        private static void SetLabel(PageButton b, int page)
        {
            // Each label is written only when its text differs from the new one.
            string text = b.Icon != null && b.Icon.gameObject.activeSelf ? "" : source.ButtonText(page);
            foreach (TMP_Text label in b.Texts)
            {
                if (label != null && label.text != text)
                {
                    label.text = text;
                }
            }
        }

        /// <summary>
        /// An icon or a label of at most two characters makes a square; a null label counts as
        /// empty. Example: "II" is square and "Tools" is wide.
        /// </summary>
        private static bool IsSquare(int page) => source.Icon(page) != null || (source.ButtonText(page) ?? "").Length <= 2;

        private static void SyncRow(RectTransform tab)
        {
            // The row copies the tab's rect so that its right edge coincides with the tab's right
            // edge; Layout repeats this so the row follows any change to the tab.
            row.anchorMin = tab.anchorMin;
            row.anchorMax = tab.anchorMax;
            row.pivot = tab.pivot;
            row.sizeDelta = tab.sizeDelta;
            row.anchoredPosition = tab.anchoredPosition;
            row.localScale = tab.localScale;
            row.localRotation = tab.localRotation;
        }

        // Ширина от правого края ряда (с отступом) до правого края панели крафта — определяет, сколько есть места,
        // чтобы кнопки не вылезали за панель.
        private static float AvailableWidth()
        {
            // Without a crafting panel it returns 0, and Layout then skips shrinking the squares.
            if (gui.m_crafting == null)
            {
                return 0f;
            }
            Vector3[] corners = new Vector3[4];
            gui.m_crafting.GetWorldCorners(corners);
            // corners[2] is the panel's top-right corner in world space, converted into the row's
            // local space so that it can be compared with row.rect.
            float wholeRight = row.InverseTransformPoint(corners[2]).x;
            return wholeRight - (row.rect.xMax + Gap) - EdgeMargin;
        }

        private static void AwakePostfix(InventoryGui __instance)
        {
            gui = __instance;
            RectTransform tab = (RectTransform)gui.m_tabUpgrade.transform;
            GameObject tooltipPrefab = FindTooltipPrefab(gui);

            // Row is placed right after the tab in the hierarchy, so it is drawn above the tab.
            row = new GameObject(buttonPrefix + "Row", typeof(RectTransform)).transform as RectTransform;
            row.SetParent(tab.parent, false);
            row.SetSiblingIndex(tab.GetSiblingIndex() + 1);
            SyncRow(tab);

            buttons = new PageButton[source.Count];
            for (int i = 0; i < buttons.Length; i++)
            {
                // A copy of i per iteration, so each click handler selects its own page rather
                // than the loop's final value.
                int page = i;
                GameObject go = MakeButton(gui, row, string.Format("{0}Page{1}", buttonPrefix, i), () => Select(page));
                // Texts includes inactive children, so labels that are hidden now are updated as
                // well.
                PageButton b = new PageButton { Go = go, Button = go.GetComponent<Button>(), Texts = go.GetComponentsInChildren<TMP_Text>(true) };
                // Tooltips are added only when a template was found, and an existing UITooltip
                // from the clone is reused.
                if (tooltipPrefab != null)
                {
                    b.Tooltip = go.GetComponent<UITooltip>();
                    if (b.Tooltip == null)
                    {
                        b.Tooltip = go.AddComponent<UITooltip>();
                    }
                    b.Tooltip.m_tooltipPrefab = tooltipPrefab;
                }
                buttons[i] = b;
            }
            layoutDirty = true;

            // Заголовок с названием вкладки длиннее — шрифт уменьшается по месту, чтобы подпись не обрезалась.
            TMP_Text title = gui.m_craftingStationName;
            // Applied only if autosizing is off; the font can shrink down to 12, or to its current
            // size if that is smaller.
            if (title != null && !title.enableAutoSizing)
            {
                title.fontSizeMax = title.fontSize;
                title.fontSizeMin = Mathf.Min(12f, title.fontSize);
                title.enableAutoSizing = true;
            }
        }

        // Шаблон подсказок берём у живого виджета в интерфейсе.
        private static GameObject FindTooltipPrefab(InventoryGui gui)
        {
            foreach (UITooltip tooltip in gui.GetComponentsInChildren<UITooltip>(true))
            {
                if (tooltip.m_tooltipPrefab != null)
                {
                    return tooltip.m_tooltipPrefab;
                }
            }
            Jotunn.Logger.LogWarning("Не нашёл шаблон подсказки — у вкладок не будет подсказок");
            return null;
        }

        // Иконка вкладки поверх кнопки с отступом по краям; клики проходят к кнопке.
        private static Image AddIcon(GameObject button)
        {
            GameObject go = new GameObject("Icon", typeof(RectTransform), typeof(Image));
            go.transform.SetParent(button.transform, false);
            RectTransform rt = (RectTransform)go.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(4f, 4f);
            rt.offsetMax = new Vector2(-4f, -4f);
            Image image = go.GetComponent<Image>();
            image.preserveAspect = true;
            image.raycastTarget = false;
            return image;
        }

        // Кнопка — копия вкладки крафта.
        private static GameObject MakeButton(InventoryGui gui, RectTransform parent, string name, UnityAction onClick)
        {
            GameObject go = UnityEngine.Object.Instantiate(gui.m_tabCraft.gameObject, parent);
            go.name = name;

            // У копии убираем подсказки геймпада и локализацию — подпись задаём сами.
            foreach (UIGamePad gamePad in go.GetComponentsInChildren<UIGamePad>(true))
            {
                if (gamePad.m_hint != null)
                {
                    UnityEngine.Object.DestroyImmediate(gamePad.m_hint);
                }
                UnityEngine.Object.DestroyImmediate(gamePad);
            }
            foreach (MonoBehaviour behaviour in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                // Localization components are matched by type name and removed so they cannot
                // overwrite the label set here.
                if (behaviour.GetType().Name == "Localize")
                {
                    UnityEngine.Object.DestroyImmediate(behaviour);
                }
            }
            // Подписи ужимаются по размеру кнопки, но не мельче 10.
            foreach (TMP_Text text in go.GetComponentsInChildren<TMP_Text>(true))
            {
                // Text can shrink from the template's size down to 10.
                text.fontSizeMax = text.fontSize;
                text.fontSizeMin = 10f;
                text.enableAutoSizing = true;
            }

            go.transform.localScale = Vector3.one;
            Button button = go.GetComponent<Button>();
            // A new event drops every listener copied from the craft tab, so a click only selects
            // the page.
            button.onClick = new Button.ButtonClickedEvent();
            button.interactable = true;
            button.onClick.AddListener(onClick);
            // Buttons start hidden; Layout shows the ones for pages that have recipes.
            go.SetActive(false);
            return go;
        }

        private static void Show(GameObject go, bool visible)
        {
            // SetActive is called only when the state actually changes.
            if (go != null && go.activeSelf != visible)
            {
                go.SetActive(visible);
            }
        }
    }
}
