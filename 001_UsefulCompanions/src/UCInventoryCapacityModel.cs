/*
 * Wraps another inventory capacity model and adds one percentage bonus based on Steward skill.
 * Caravans led by a hero use that leader's skill, and other parties use their effective
 * quartermaster's. The wrapped model must be set through SetDecorated before
 * CalculateInventoryCapacity or GetItemAverageWeight is called.
 */
using NoHarmony2;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace UsefulCompanions
{
    class UCInventoryCapacityModel : InventoryCapacityModel, IDecorate
    {
        private InventoryCapacityModel decorated;
        private static readonly TextObject _quartermaster = new TextObject("{=UCmi0001}Quartermaster management");
        private static readonly TextObject _caravanleader = new TextObject("{=UCmi0002}Caravan Leader's skill");
        public override ExplainedNumber CalculateInventoryCapacity(MobileParty mobileParty, bool includeDescriptions = false, int additionalTroops = 0, int additionalSpareMounts = 0, int additionalPackAnimals = 0, bool includeFollowers = false)
        {
            ExplainedNumber result = decorated.CalculateInventoryCapacity(mobileParty, includeDescriptions, additionalTroops, additionalSpareMounts, additionalPackAnimals, includeFollowers);
            // A caravan with a leader hero never also gets the quartermaster bonus, but a caravan
            // without one can. Example: Steward 200 as caravan leader gives a 0.1 factor, 10
            // percent, while the same skill as quartermaster gives 0.08.
            if(mobileParty.IsCaravan && mobileParty.LeaderHero != null)
            {
                result.AddFactor(mobileParty.LeaderHero.GetSkillValue(DefaultSkills.Steward) / 2000f, _caravanleader);
            }
            else if(mobileParty.EffectiveQuartermaster != null)
            {
                result.AddFactor(mobileParty.EffectiveQuartermaster.GetSkillValue(DefaultSkills.Steward) / 2500f, _quartermaster);
            }
            return result;
        }

        public override int GetItemAverageWeight()
        {
            return decorated.GetItemAverageWeight();
        }

        public void SetDecorated(GameModel decorated)
        {
            this.decorated = (InventoryCapacityModel)decorated;
        }
    }
}
