/*
 * Static helpers for heroes. One takes a hero out of the world by detaching it from its
 * settlement, clan and party and unregistering it. Another creates a wanderer from a template with
 * a randomized age and companion-grade equipment modifiers. A soft respec refunds focus and
 * attribute points for skills that sit below the level their attribute and focus imply. The last
 * looks up a trait level by string id and logs when the id is unknown.
 */
using NoHarmony2;
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.ObjectSystem;
using static NoHarmony2.FileManager;

namespace UsefulCompanions.Utils
{
    public class UCHeroManip
    {
        public static bool RemoveHero(Hero h)
        {
            // The hero is detached from its settlement, clan and party roster before it is
            // unregistered, so no link points to an unregistered object. The method always returns
            // true.
            h.StayingInSettlement = null;
            h.Clan = null;
            if (h.PartyBelongedTo != null)
                h.PartyBelongedTo.MemberRoster.RemoveTroop(h.CharacterObject);
            Game.Current.ObjectManager.UnregisterObject(h);
            return true;
        }

        public static Hero UCCreateNewWanderer(Settlement tspawn, CharacterObject template = null)
        {
            int age;
            // template.Age is read directly, so callers must pass a template. For example, if
            // HeroComesOfAge were 18, a 20-year-old template gives an age of 23 plus a value from
            // 0 to 26, while a 30-year-old template gives 30 to 39.
            if (template.Age < Campaign.Current.Models.AgeModel.HeroComesOfAge + 5)
                age = Campaign.Current.Models.AgeModel.HeroComesOfAge + 5 + MBRandom.RandomInt(27);
            else
                age = (int)template.Age + MBRandom.RandomInt(10);
            Hero hero = HeroCreator.CreateSpecialHero(template, tspawn, null, null, age);
            // The developer is initialized from the same template after the hero is created with
            // the computed age.
            hero.HeroDeveloper.InitializeHeroDeveloper(false, template);
            // Both the battle and the civilian sets get companion modifiers.
            AdjustEquipmentImp(hero.BattleEquipment);
            AdjustEquipmentImp(hero.CivilianEquipment);

            // The hero is activated only after its equipment has been adjusted.
            hero.ChangeState(Hero.CharacterStates.Active);
            return hero;
        }

        private static void AdjustEquipmentImp(Equipment equipment)
        {
            // The three modifiers are looked up by string id on every call.
            ItemModifier companion_armor = MBObjectManager.Instance.GetObject<ItemModifier>("companion_armor");
            ItemModifier companion_weapon = MBObjectManager.Instance.GetObject<ItemModifier>("companion_weapon");
            ItemModifier companion_horse = MBObjectManager.Instance.GetObject<ItemModifier>("companion_horse");

            // Visits every slot from WeaponItemBeginSlot up to NumEquipmentSetSlots, and skips
            // empty slots.
            for (EquipmentIndex i = EquipmentIndex.WeaponItemBeginSlot; i < EquipmentIndex.NumEquipmentSetSlots; ++i)
            {
                EquipmentElement equipmentElement = equipment[i];

                if (equipmentElement.Item == null)
                    continue;

                // Armour is checked first, then horse, then weapon. An item with none of these
                // components keeps its existing element and modifier.
                if (equipmentElement.Item.ArmorComponent != null)
                    equipment[i] = new EquipmentElement(equipmentElement.Item, companion_armor, null, false);
                else if (equipmentElement.Item.HorseComponent != null)
                    equipment[i] = new EquipmentElement(equipmentElement.Item, companion_horse, null, false);
                else if (equipmentElement.Item.WeaponComponent != null)
                    equipment[i] = new EquipmentElement(equipmentElement.Item, companion_weapon, null, false);
            }
        }

        public static bool SoftRespec(Hero h)
        {
            // Each attribute level above 1 counts as 10 expected skill points, and each focus
            // point as 30.
            byte pointsPerTier = 10;
            byte pointsPerFocus = 30;

            List<CharacterAttribute> attributes = new List<CharacterAttribute>()
            {
                DefaultCharacterAttributes.Vigor, DefaultCharacterAttributes.Control, DefaultCharacterAttributes.Endurance,
                DefaultCharacterAttributes.Cunning, DefaultCharacterAttributes.Social, DefaultCharacterAttributes.Intelligence
            };
            // Row i holds the three skills governed by attributes[i], so the two collections must
            // stay in the same order.
            SkillObject[][] skills = new SkillObject[][] {
                new SkillObject[] { DefaultSkills.OneHanded, DefaultSkills.TwoHanded, DefaultSkills.Polearm },
                new SkillObject[] { DefaultSkills.Bow, DefaultSkills.Crossbow, DefaultSkills.Throwing },
                new SkillObject[] { DefaultSkills.Riding, DefaultSkills.Athletics, DefaultSkills.Crafting },
                new SkillObject[] { DefaultSkills.Scouting, DefaultSkills.Tactics, DefaultSkills.Roguery },
                new SkillObject[] { DefaultSkills.Charm, DefaultSkills.Leadership, DefaultSkills.Trade },
                new SkillObject[] { DefaultSkills.Steward, DefaultSkills.Medicine, DefaultSkills.Engineering }
            };

            bool changed = false;

            for (int i = 0; i < attributes.Count; i++)
            {
                // Expected skill floor contributed by the attribute. For example, an attribute of
                // 4 gives (4-1)*10 = 30.
                int pointsPerAttribute = (h.GetAttributeValue(attributes[i]) - 1) * pointsPerTier;
                // max starts at the attribute levels above 1 and can only shrink. Any skill in the
                // group that is not far enough below its minimum sets it to 0, so an attribute
                // point is refunded only when all three skills fall short.
                int max = (h.GetAttributeValue(attributes[i]) - 1);
                for (int j = 0; j < skills[i].Length; j++)
                {
                    // For example, an attribute of 4 with 2 focus gives a minimum of 30 + 2*30 =
                    // 90.
                    int minimumSkill = pointsPerAttribute + (h.HeroDeveloper.GetFocus(skills[i][j]) * pointsPerFocus);
                    if (minimumSkill > h.GetSkillValue(skills[i][j]))
                    {
                        // Integer division floors the quotient. With a minimum of 90 and a skill
                        // of 40 the shortfall is 50, which refunds 1 focus point. The cap below
                        // keeps the refund within the focus actually spent.
                        int currentFocus = (int)Math.Floor((float)((minimumSkill - h.GetSkillValue(skills[i][j])) / pointsPerFocus));
                        currentFocus = Math.Min(currentFocus, h.HeroDeveloper.GetFocus(skills[i][j]));
                        if (currentFocus > 0)
                        {
                            h.HeroDeveloper.RemoveFocus(skills[i][j], currentFocus);
                            h.HeroDeveloper.UnspentFocusPoints += currentFocus;
                            changed = true;
                        }
                        else
                            currentFocus = 0;

                        // The shortfall left after the refunded focus is counted back. Here it is
                        // 90 - 30 - 40 = 20, which exceeds 10, so max becomes min(3, 20/10) = 2.
                        int currentSkill = (minimumSkill - (currentFocus * pointsPerFocus)) - h.GetSkillValue(skills[i][j]);
                        if (currentSkill > pointsPerTier)
                        {
                            max = Math.Min(max, (int)Math.Floor((float)currentSkill / pointsPerTier));
                            changed = true;
                        }
                        else
                            max = 0;
                    }
                    else
                        max = 0;
                }
                // Attributes at 1 are never lowered. The refund equals the smallest allowance
                // across the group's skills.
                if (h.GetAttributeValue(attributes[i]) > 1 && max > 0)
                {
                    h.HeroDeveloper.RemoveAttribute(attributes[i], max);
                    h.HeroDeveloper.UnspentAttributePoints += max;
                }
            }
            // Reports whether any focus was refunded or any skill in a group was more than 10
            // points short.
            return changed;
        }

        /// <summary>
        /// Checks for traits for NPCS
        /// </summary>
        public static int GetTraitLevel(CharacterObject hero, string name)
        {
            TraitObject trait = null;

            // Every trait is scanned; if several share the id, the last one found wins.
            foreach (TraitObject t in TraitObject.All)
            {
                if (t.StringId == name)
                    trait = t;
            }

            if (trait == null)
            {
                // An unknown id is logged at FALTAL level and treated as level 0 instead of
                // throwing.
                NHLoader.instance.NHFiles.Log(LogLvl.FALTAL, name + " trait doesn't exist.");
                return 0;
            }

            return hero.GetTraitLevel(trait);
        }
    }
}
