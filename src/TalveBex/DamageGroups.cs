/*
 * Keeps percentage damage bonuses per status effect and skill group, and applies them through a
 * Harmony postfix on SE_Stats.ModifyAttack. Set and Get key the bonuses by the effect's NameHash.
 * Multiplier adds up the percents of every group whose skill set contains the attack's skill, and
 * the postfix scales the hit's damage by the result.
 */
using System.Collections.Generic;
using HarmonyLib;

namespace TalveBex
{
    internal static class DamageGroups
    {
        // Какие настоящие умения входят в каждую группу. Луки и арбалеты — дальний бой, колдовство и огонь — магия.
        private static readonly Dictionary<DamageGroup, HashSet<Skills.SkillType>> GroupSkills =
            new Dictionary<DamageGroup, HashSet<Skills.SkillType>>
            {
                [DamageGroup.Melee] = new HashSet<Skills.SkillType>
                {
                    Skills.SkillType.Swords, Skills.SkillType.Knives, Skills.SkillType.Clubs,
                    Skills.SkillType.Polearms, Skills.SkillType.Axes, Skills.SkillType.Spears,
                    Skills.SkillType.Unarmed,
                },
                [DamageGroup.Ranged] = new HashSet<Skills.SkillType>
                {
                    Skills.SkillType.Bows, Skills.SkillType.Crossbows,
                },
                [DamageGroup.Magic] = new HashSet<Skills.SkillType>
                {
                    Skills.SkillType.ElementalMagic, Skills.SkillType.BloodMagic,
                },
            };

        // Бонусы эффектов по чистому ключу, а не по экземпляру: тогда действуют сразу на все экземпляры
        // этого эффекта — и на тех, что уже висят на игроке, и на те, что появятся потом.
        private static readonly Dictionary<int, Dictionary<DamageGroup, float>> Bonuses =
            new Dictionary<int, Dictionary<DamageGroup, float>>();

        /// <summary>
        /// A repeated call replaces the group's percent; a percent of 0 removes the group but
        /// leaves the effect's empty inner dictionary in place.
        /// </summary>
        public static void Set(StatusEffect effect, DamageGroup group, float percent)
        {
            int key = effect.NameHash();
            if (!Bonuses.TryGetValue(key, out Dictionary<DamageGroup, float> groups))
            {
                Bonuses[key] = groups = new Dictionary<DamageGroup, float>();
            }
            if (percent == 0)
            {
                groups.Remove(group);
                return;
            }
            groups[group] = percent;
        }

        /// <summary>
        /// Returns the stored inner dictionary itself, or an empty array for an effect that has no
        /// bonuses.
        /// </summary>
        public static IEnumerable<KeyValuePair<DamageGroup, float>> Get(StatusEffect effect)
        {
            return Bonuses.TryGetValue(effect.NameHash(), out Dictionary<DamageGroup, float> groups)
                ? groups
                : System.Array.Empty<KeyValuePair<DamageGroup, float>>();
        }

        /// <summary>
        /// Example: Melee 10 and Magic 5 with skill Swords gives a sum of 10 and a multiplier of
        /// 1.1; with Bows neither group matches and the result is 1. Negative percents lower the
        /// damage.
        /// </summary>
        public static float Multiplier(StatusEffect effect, Skills.SkillType skill)
        {
            if (!Bonuses.TryGetValue(effect.NameHash(), out Dictionary<DamageGroup, float> groups))
            {
                return 1f;
            }
            float sum = 0f;
            foreach (KeyValuePair<DamageGroup, float> group in groups)
            {
                if (GroupSkills[group.Key].Contains(skill))
                {
                    sum += group.Value;
                }
            }
            return 1f + sum / 100f;
        }
    }

    [HarmonyPatch(typeof(SE_Stats), "ModifyAttack")]
    internal static class DamageGroups_ModifyAttack
    {
        private static void Postfix(SE_Stats __instance, Skills.SkillType skill, ref HitData hitData)
        {
            float multiplier = DamageGroups.Multiplier(__instance, skill);
            // A multiplier of exactly 1 leaves the hit untouched.
            if (multiplier != 1f)
            {
                hitData.m_damage.Modify(multiplier);
            }
        }
    }
}
