/*
 * Parses text such as "A:1,B:2" into item names mapped to positive amounts, silently skipping
 * malformed entries.
 */
using System.Collections.Generic;

namespace TalveBex
{
    internal static class ValbedexUtils
    {
        // Разбор строчки вида VikingBattleaxe:1,VikingHelmet:1 в рецепт.
        public static Dictionary<string, int> ParseRecipe(string text)
        {
            // Example: "A:1, B:x,C:0,:4,A:3" gives {A:3}; B fails to parse, C is below 1, the
            // empty name is skipped, and a repeated item keeps its last amount.
            Dictionary<string, int> recipe = new Dictionary<string, int>();
            if (string.IsNullOrEmpty(text))
            {
                return recipe;
            }
            foreach (string part in text.Split(','))
            {
                string[] kv = part.Trim().Split(':');
                if (kv.Length != 2)
                {
                    continue;
                }
                string item = kv[0].Trim();
                if (item.Length == 0 || !int.TryParse(kv[1].Trim(), out int amount))
                {
                    continue;
                }
                if (amount < 1)
                {
                    continue;
                }
                recipe[item] = amount;
            }
            return recipe;
        }
    }
}
