using TaleWorlds.CampaignSystem;
using TaleWorlds.Library;
using System.Linq;
using System.Collections.Generic;
using System;

namespace UsefulCompanions.Utils
{
    /// <summary>
    /// Wraps one hero and rebuilds their level and their attribute and focus points from the skills
    /// the hero already has.
    /// </summary>
    class UCHeroDeveloper
    {
        public Hero managedHero { get; private set; }
        public UCHeroDeveloper(Hero h)
        {
            managedHero = h;
        }

        public void InitalizeHero()
        {
            
        }

        public void SetHeroLevel()
        {
            // Each skill adds 2 * value^2.2, and 2000 comes off the total. One skill at 100 gives
            // about 2 * 25119 = 50238, so 48238 after the offset.
            int totalXP = (int)Skills.All.Sum(s => 2f * MathF.Pow(managedHero.GetSkillValue(s), 2.2f)) - 2000;
            // The level is the first one from 1 to 62 whose required amount is above the total. If
            // none is, Level keeps its old value.
            for (byte lvl = 1; lvl < 63; lvl++)
            {
                if (Campaign.Current.Models.CharacterDevelopmentModel.SkillsRequiredForLevel(lvl) > totalXP)
                {
                    managedHero.Level = lvl;
                    break;
                }
            }

            // These assignments replace the unspent counts; they do not add to them. Integer
            // division: level 9 with one attribute point per 4 levels gives 8 / 4 = 2, plus the
            // starting points.
            managedHero.HeroDeveloper.UnspentAttributePoints = (managedHero.Level - 1) / Campaign.Current.Models.CharacterDevelopmentModel.LevelsPerAttributePoint + Campaign.Current.Models.CharacterDevelopmentModel.AttributePointsAtStart;
            managedHero.HeroDeveloper.UnspentFocusPoints = (managedHero.Level - 1) * Campaign.Current.Models.CharacterDevelopmentModel.FocusPointsPerLevel + Campaign.Current.Models.CharacterDevelopmentModel.FocusPointsAtStart;
        }

        public void SpendPoints()
        {
            Dictionary<CharacterAttribute, byte> relevantAttributes = new Dictionary<CharacterAttribute, byte>();
            foreach (CharacterAttribute att in Attributes.All)
            {
                List<SkillObject> relevantSkills = att.Skills.ToList();
                // Base floors the summed skills and extra floors each skill alone. Skills 60, 60
                // and 90 give base 210 / 100 = 2 and extra 0, so the weight is 2.
                int baseAttLVL = relevantSkills.Sum(s => managedHero.GetSkillValue(s)) / 100;
                int extraAttLVL = relevantSkills.Sum(s => managedHero.GetSkillValue(s) / 100);
                relevantAttributes.Add(att, (byte)(baseAttLVL + extraAttLVL));
            }
            int LVLMulti = relevantAttributes.Sum(k => k.Value);//sum of all relevant attribute levels
            // Each attribute gets points in proportion to its weight: 6 points over a total weight
            // of 4 gives 1.5 points per weight.
            float unitValue = (float)managedHero.HeroDeveloper.UnspentAttributePoints / LVLMulti;//how many points per relevant attribute level
            foreach (CharacterAttribute att in Attributes.All)
            {
                if (managedHero.HeroDeveloper.UnspentAttributePoints == 0) break;//break on no attribute points left
                if (relevantAttributes[att] == 0) continue;//skip on no relevant levels
                // The cast to int truncates, so fractional shares are dropped and some points can
                // stay unspent after the loop.
                int pointsToAdd = Math.Min((int)(relevantAttributes[att] * unitValue), managedHero.HeroDeveloper.UnspentAttributePoints);//multiply relevant levels by unit value. We cannot add more than we have, though, so take the lesser of the two options
                // checkUnspentPoints is false because the unspent count is lowered by hand on the
                // next line.
                managedHero.HeroDeveloper.AddAttribute(att, pointsToAdd, checkUnspentPoints: false);//add points now
                managedHero.HeroDeveloper.UnspentAttributePoints -= pointsToAdd;//subtract the added points from our points count
            }
            foreach (SkillObject skill in Skills.All)
            {
                managedHero.HeroDeveloper.InitializeSkillXp(skill);
            }
        }
    }
}
