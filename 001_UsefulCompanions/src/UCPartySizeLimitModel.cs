/*
 * Wraps another party size model and adds two flat bonuses on top of its result. Caravans with a
 * quartermaster get member slots from that quartermaster's Steward skill, and any mobile party
 * with a scout gets prisoner slots from the scout's Roguery. The other members pass straight
 * through to the wrapped model, which SetDecorated supplies.
 */
using NoHarmony2;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace UsefulCompanions
{
    class UCPartySizeLimitModel : PartySizeLimitModel, IDecorate
    {
        private PartySizeLimitModel decorated;

        public override ExplainedNumber GetPartyMemberSizeLimit(PartyBase party, bool includeDescriptions = false)
        {
            ExplainedNumber result = decorated.GetPartyMemberSizeLimit(party, includeDescriptions);
            if(party.IsMobile && party.MobileParty.IsCaravan && party.MobileParty.EffectiveQuartermaster != null)
            {
                int skillValue = party.MobileParty.EffectiveQuartermaster.GetSkillValue(DefaultSkills.Steward);
                // Integer division drops the remainder: Steward 95 adds 9 members.
                result.Add(skillValue / 10, new TextObject("{=UCmps001}Quartermaster's stewardship"));
            }
            return result;
        }

        public override ExplainedNumber GetPartyPrisonerSizeLimit(PartyBase party, bool includeDescriptions = false)
        {
            ExplainedNumber result = decorated.GetPartyPrisonerSizeLimit(party, includeDescriptions);
            if(party.IsMobile && party.MobileParty.EffectiveScout != null)
                result.Add(party.MobileParty.EffectiveScout.GetSkillValue(DefaultSkills.Roguery) / 25, new TextObject("{=UCmps002}Scout's roguery"));
            return result;
        }

        public override int GetAssumedPartySizeForLordParty(Hero leaderHero, IFaction partyMapFaction, Clan actualClan)
        {
            // Pass-through, so neither bonus above reaches this assumed size.
            return decorated.GetAssumedPartySizeForLordParty(leaderHero, partyMapFaction, actualClan);
        }

        public override int GetTierPartySizeEffect(int tier)
        {
            return decorated.GetTierPartySizeEffect(tier);
        }

        public void SetDecorated(GameModel decorated)
        {
            this.decorated = (PartySizeLimitModel)decorated;
        }
    }
}
