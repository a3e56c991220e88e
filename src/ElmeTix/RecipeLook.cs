using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ElmeTix
{
    // On the combined page, sorts the visible recipe list (craftable recipes first, then by
    // biome) and gives every card a thin colored stripe in its biome colour. Sorting re-lays
    // the cards out top-down using the list spacing; the stripes are plain child images
    // anchored to the card's left edge.
    internal static class RecipeLook
    {
        private const string StripeName = "ValbedexBiomeStripe";
        private const float StripeWidth = 3f;
        private const float StripeInset = 4f;

        public static void Apply(InventoryGui gui, Biome page)
        {
            // Stripes and sorting apply only to the combined page; biome pages return unchanged.
            if (page != Biome.All)
                return;

            var list = gui.m_availableRecipes;

            // With zero or one recipe there is nothing to reorder.
            if (ModConfig.SortByBiome.Value && list.Count > 1)
            {
                var sorted = list
                    .Select((pair, index) => new { pair, index })
                    .OrderBy(x => x.pair.CanCraft ? 0 : 1)   // craftable first
                    .ThenBy(x => (int)BiomeMap.Of(x.pair.Recipe))
                    .ThenBy(x => x.index)                    // original order within a biome
                    .Select(x => x.pair)
                    .ToList();

                // ToList already copied the order out, so clearing the source does not empty
                // sorted; refilling keeps the same list object the GUI holds.
                list.Clear();
                list.AddRange(sorted);
                for (int i = 0; i < list.Count; ++i)
                {
                    // Cards sit top-down at multiples of the spacing; with spacing 30, card 2 goes
                    // to y = -60.
                    var rt = (RectTransform)list[i].InterfaceElement.transform;
                    rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, i * -gui.m_recipeListSpace);
                }
            }

            if (ModConfig.BiomeStripe.Value)
            {
                foreach (var pair in list)
                    AddStripe(pair.InterfaceElement, Biomes.StripeColor(BiomeMap.Of(pair.Recipe)));
            }
        }

        /// <summary>Thin colored vertical bar on a recipe card's left edge (combined page only).</summary>
        private static void AddStripe(GameObject element, Color color)
        {
            // Apply can run again on the same cards; an existing stripe prevents duplicates.
            if (element == null || element.transform.Find(StripeName) != null)
                return;

            var go = new GameObject(StripeName, typeof(RectTransform), typeof(Image));
            go.transform.SetParent(element.transform, false);

            var rt = (RectTransform)go.transform;
            rt.anchorMin = new Vector2(0f, 0f);
            rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 0.5f);
            // Stretching vertically with -8 height leaves a 4-unit gap top and bottom.
            rt.sizeDelta = new Vector2(StripeWidth, -StripeInset * 2f);   // anchored left, vertically inset
            rt.anchoredPosition = new Vector2(StripeWidth / 3f, 0f);      // just inside the card itself
            var image = go.GetComponent<Image>();
            image.color = new Color(color.r, color.g, color.b, 0.85f);
            // Keeps the stripe from catching pointer events aimed at the card.
            image.raycastTarget = false;
        }
    }
}
