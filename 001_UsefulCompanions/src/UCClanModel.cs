/*
 * Wraps another clan tier model and forwards every member to it, except that the companion limit
 * and the party limit get a configured boost when the clan's leader is the human player. The
 * wrapped model arrives through SetDecorated, which has to run before any other member is used,
 * since each one dereferences it. The two boost values are looked up in the mod configuration on
 * every call.
 */
using NoHarmony2;
using System;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace UsefulCompanions
{
    class UCClanModel : ClanTierModel, IDecorate
    {
        /// <summary>
        /// Wrapped model; null until SetDecorated runs.
        /// </summary>
        private ClanTierModel decorated;

        public override int MinClanTier => decorated.MinClanTier;
        public override int MaxClanTier => decorated.MaxClanTier;
        public override int MercenaryEligibleTier => decorated.MercenaryEligibleTier;
        public override int VassalEligibleTier => decorated.VassalEligibleTier;
        public override int BannerEligibleTier => decorated.BannerEligibleTier;
        public override int RebelClanStartingTier => decorated.RebelClanStartingTier;
        public override int CompanionToLordClanStartingTier => decorated.CompanionToLordClanStartingTier;

        public void SetDecorated(GameModel decorated)
        {
            // The cast throws InvalidCastException if the supplied model is not a ClanTierModel.
            this.decorated = (ClanTierModel)decorated;
        }
        
        public override int GetCompanionLimit(Clan clan)
        {
            // Only a clan led by the human player gets the boost; a null leader falls back to the
            // wrapped value. Example: a wrapped limit of 3 and a clan_member_limit_boost of 2 give
            // 5. The config value is cast to ushort before it is added.
            if(clan.Leader != null && clan.Leader.IsHumanPlayerCharacter)
                return decorated.GetCompanionLimit(clan) + (ushort)NHLoader.instance.configMod["clan_member_limit_boost"].Item1;
            else
                return decorated.GetCompanionLimit(clan);
        }

        public override int GetPartyLimitForTier(Clan clan, int clanTierToCheck)
        {
            // Same rule as GetCompanionLimit, applied to whichever tier is checked, so the boost
            // sits on top of what the wrapped model allows at that tier.
            if(clan.Leader != null && clan.Leader.IsHumanPlayerCharacter)
                return decorated.GetPartyLimitForTier(clan, clanTierToCheck) + (ushort)NHLoader.instance.configMod["clan_party_limit_boost"].Item1;
            else
                return decorated.GetPartyLimitForTier(clan, clanTierToCheck);
        }



        public override int CalculateInitialRenown(Clan clan)
        {
            return decorated.CalculateInitialRenown(clan);
        }
        public override int CalculateInitialInfluence(Clan clan)
        {
            return decorated.CalculateInitialInfluence(clan);
        }
        public override int CalculateTier(Clan clan)
        {
            return decorated.CalculateTier(clan);
        }



        

        public override ValueTuple<ExplainedNumber, bool> HasUpcomingTier(Clan clan, out TextObject extraExplanation, bool includeDescriptions = false)
        {
            return decorated.HasUpcomingTier(clan, out extraExplanation, includeDescriptions);
        }

        public override int GetRequiredRenownForTier(int tier)
        {
            return decorated.GetRequiredRenownForTier(tier);
        }
    }
}
