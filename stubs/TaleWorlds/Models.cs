// Stand-in for the game's API (game models and the game's own campaign behaviours that the module
// replaces, decorates, removes or reads): plain rules written from the module's calls.
using System;
using System.Linq;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using MountAndBlade.CampaignBehaviors;

namespace TaleWorlds.CampaignSystem.ComponentInterfaces
{
    public abstract class DisguiseDetectionModel : GameModel
    {
        public abstract float CalculateDisguiseDetectionProbability(Settlement settlement);
    }

    public abstract class InventoryCapacityModel : GameModel
    {
        public abstract ExplainedNumber CalculateInventoryCapacity(MobileParty mobileParty, bool includeDescriptions = false, int additionalTroops = 0, int additionalSpareMounts = 0, int additionalPackAnimals = 0, bool includeFollowers = false);
        public abstract int GetItemAverageWeight();
    }

    public abstract class PartySizeLimitModel : GameModel
    {
        public abstract ExplainedNumber GetPartyMemberSizeLimit(PartyBase party, bool includeDescriptions = false);
        public abstract ExplainedNumber GetPartyPrisonerSizeLimit(PartyBase party, bool includeDescriptions = false);
        public abstract int GetAssumedPartySizeForLordParty(Hero leaderHero, IFaction partyMapFaction, Clan actualClan);
        public abstract int GetTierPartySizeEffect(int tier);
    }

    public abstract class ClanTierModel : GameModel
    {
        public abstract int MinClanTier { get; }
        public abstract int MaxClanTier { get; }
        public abstract int MercenaryEligibleTier { get; }
        public abstract int VassalEligibleTier { get; }
        public abstract int BannerEligibleTier { get; }
        public abstract int RebelClanStartingTier { get; }
        public abstract int CompanionToLordClanStartingTier { get; }
        public abstract int GetCompanionLimit(Clan clan);
        public abstract int GetPartyLimitForTier(Clan clan, int clanTierToCheck);
        public abstract int CalculateInitialRenown(Clan clan);
        public abstract int CalculateInitialInfluence(Clan clan);
        public abstract int CalculateTier(Clan clan);
        public abstract ValueTuple<ExplainedNumber, bool> HasUpcomingTier(Clan clan, out TextObject extraExplanation, bool includeDescriptions = false);
        public abstract int GetRequiredRenownForTier(int tier);
    }

    public abstract class SettlementProsperityModel : GameModel
    {
        public abstract ExplainedNumber CalculateProsperityChange(Town fortification, bool includeDescriptions = false);
        public abstract ExplainedNumber CalculateHearthChange(Village village, bool includeDescriptions = false);
    }

    public abstract class MapDistanceModel : GameModel
    {
        public abstract float GetDistance(Settlement fromSettlement, Settlement toSettlement);
    }

    public abstract class CharacterDevelopmentModel : GameModel
    {
        public abstract int LevelsPerAttributePoint { get; }
        public abstract int AttributePointsAtStart { get; }
        public abstract int FocusPointsPerLevel { get; }
        public abstract int FocusPointsAtStart { get; }
        public abstract int SkillsRequiredForLevel(int level);
    }

    public abstract class AgeModel : GameModel
    {
        public abstract int HeroComesOfAge { get; }
    }

    public abstract class PartyWageModel : GameModel
    {
        public abstract int GetTroopRecruitmentCost(CharacterObject troop, Hero buyerHero, bool withoutItemCost = false);
    }

    public abstract class ClanFinanceModel : GameModel
    {
        public abstract int CalculateOwnerIncomeFromCaravan(MobileParty caravan);
    }
}

namespace TaleWorlds.CampaignSystem.GameComponents
{
    public class DefaultDisguiseDetectionModel : DisguiseDetectionModel
    {
        public override float CalculateDisguiseDetectionProbability(Settlement settlement)
            => MathF.Clamp(0.3f + Hero.MainHero.GetSkillValue(DefaultSkills.Roguery) * 0.002f, 0f, 1f);
    }

    public class DefaultInventoryCapacityModel : InventoryCapacityModel
    {
        public override ExplainedNumber CalculateInventoryCapacity(MobileParty mobileParty, bool includeDescriptions = false, int additionalTroops = 0, int additionalSpareMounts = 0, int additionalPackAnimals = 0, bool includeFollowers = false)
            => new ExplainedNumber(100f + 10f * (mobileParty.MemberRoster.TotalManCount + additionalTroops) + 50f * (mobileParty.Party.NumberOfPackAnimals + additionalPackAnimals), includeDescriptions);
        public override int GetItemAverageWeight() => 1;
    }

    public class DefaultPartySizeLimitModel : PartySizeLimitModel
    {
        public override ExplainedNumber GetPartyMemberSizeLimit(PartyBase party, bool includeDescriptions = false)
        {
            if (!party.IsMobile) return new ExplainedNumber(200f, includeDescriptions);
            if (party.MobileParty.IsCaravan) return new ExplainedNumber(30f, includeDescriptions);
            // The game's model also adds leadership skill, perk and policy effects and records
            // each as an explanation line; this stub uses only a base of 30 and the clan tier.
            return new ExplainedNumber(30f + GetTierPartySizeEffect(party.MobileParty.ActualClan?.Tier ?? 0), includeDescriptions);
        }
        public override ExplainedNumber GetPartyPrisonerSizeLimit(PartyBase party, bool includeDescriptions = false)
            => new ExplainedNumber(party.IsMobile ? 10f : party.Settlement.IsTown ? 100f : 60f, includeDescriptions);
        public override int GetAssumedPartySizeForLordParty(Hero leaderHero, IFaction partyMapFaction, Clan actualClan) => 30 + GetTierPartySizeEffect(actualClan?.Tier ?? 0);
        public override int GetTierPartySizeEffect(int tier) => 10 * tier;
    }

    public class DefaultClanTierModel : ClanTierModel
    {
        public override int MinClanTier => 0;
        public override int MaxClanTier => 6;
        public override int MercenaryEligibleTier => 1;
        public override int VassalEligibleTier => 2;
        public override int BannerEligibleTier => 0;
        public override int RebelClanStartingTier => 3;
        public override int CompanionToLordClanStartingTier => 2;
        public override int GetCompanionLimit(Clan clan) => 3 + clan.Tier;
        public override int GetPartyLimitForTier(Clan clan, int clanTierToCheck) => 1 + clanTierToCheck / 2;
        public override int CalculateInitialRenown(Clan clan) => GetRequiredRenownForTier(clan.Tier);
        public override int CalculateInitialInfluence(Clan clan) => 0;
        public override int CalculateTier(Clan clan)
        {
            int tier = MinClanTier;
            while (tier < MaxClanTier && clan.Renown >= GetRequiredRenownForTier(tier + 1)) tier++;
            return tier;
        }
        public override ValueTuple<ExplainedNumber, bool> HasUpcomingTier(Clan clan, out TextObject extraExplanation, bool includeDescriptions = false)
        {
            extraExplanation = TextObject.Empty;
            return (new ExplainedNumber(GetCompanionLimit(clan), includeDescriptions), clan.Tier < MaxClanTier);
        }
        public override int GetRequiredRenownForTier(int tier) => tier * tier * 150;
    }

    public class DefaultSettlementProsperityModel : SettlementProsperityModel
    {
        public override ExplainedNumber CalculateProsperityChange(Town fortification, bool includeDescriptions = false)
            => new ExplainedNumber((fortification.Loyalty - 40f) / 10f, includeDescriptions);
        public override ExplainedNumber CalculateHearthChange(Village village, bool includeDescriptions = false)
            => new ExplainedNumber(1f, includeDescriptions);
    }

    public class DefaultMapDistanceModel : MapDistanceModel
    {
        public override float GetDistance(Settlement fromSettlement, Settlement toSettlement)
        {
            float dx = fromSettlement.Position.x - toSettlement.Position.x, dy = fromSettlement.Position.y - toSettlement.Position.y;
            // This stub measures the straight line on the map's x-y plane; the game's model gives
            // travel distances that follow the map's terrain.
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }
    }

    public class DefaultCharacterDevelopmentModel : CharacterDevelopmentModel
    {
        public override int LevelsPerAttributePoint => 4;
        public override int AttributePointsAtStart => 15;
        public override int FocusPointsPerLevel => 1;
        public override int FocusPointsAtStart => 5;
        public override int SkillsRequiredForLevel(int level) => level * level * 1000;
    }

    public class DefaultAgeModel : AgeModel
    {
        public override int HeroComesOfAge => 18;
    }

    public class DefaultPartyWageModel : PartyWageModel
    {
        public override int GetTroopRecruitmentCost(CharacterObject troop, Hero buyerHero, bool withoutItemCost = false) => 10 + troop.Tier * troop.Tier * 10;
    }

    public class DefaultClanFinanceModel : ClanFinanceModel
    {
        public override int CalculateOwnerIncomeFromCaravan(MobileParty caravan) => Math.Max(0, caravan.PartyTradeGold - 10000) / 10;
    }
}

namespace TaleWorlds.CampaignSystem.CampaignBehaviors
{
    /// <summary>A lord's party entering a settlement of its clan leaves a quarter of each troop stack in the garrison.</summary>
    public class GarrisonTroopsCampaignBehavior : CampaignBehaviorBase
    {
        public override void RegisterEvents()
        {
            CampaignEvents.SettlementEntered.AddNonSerializedListener(this, OnSettlementEntered);
            CampaignEvents.OnNewGameCreatedPartialFollowUpEvent.AddNonSerializedListener(this, OnNewGameCreatedPartialFollowUpEvent);
        }
        public override void SyncData(IDataStore dataStore) { }

        public void OnNewGameCreatedPartialFollowUpEvent(CampaignGameStarter starter, int i) { }

        public void OnSettlementEntered(MobileParty mobileParty, Settlement settlement, Hero hero)
        {
            if (mobileParty == null || !mobileParty.IsLordParty || mobileParty.IsMainParty || mobileParty.LeaderHero == null ||
                settlement.OwnerClan != mobileParty.ActualClan || settlement.Town?.GarrisonParty == null)
                return;
            foreach (var e in mobileParty.MemberRoster.GetTroopRoster().Where(e => !e.Character.IsHero))
            {
                mobileParty.MemberRoster.AddToCounts(e.Character, -(e.Number / 4));
                settlement.Town.GarrisonParty.MemberRoster.AddToCounts(e.Character, e.Number / 4);
            }
        }
    }

    public class CompanionGrievanceBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Empty in this stub, so no grievance ever arises; the game's behaviour registers
        /// listeners here that let companions object to the player's acts.
        /// </summary>
        public override void RegisterEvents() { }
        public override void SyncData(IDataStore dataStore) { }
    }

    /// <summary>The game's hero creation: a new hero takes the template's skills.</summary>
    public class HeroCreationCampaignBehavior : CampaignBehaviorBase, IHeroCreationCampaignBehavior
    {
        /// <summary>
        /// Empty in this stub; the game's behaviour registers its campaign event listeners here.
        /// </summary>
        public override void RegisterEvents() { }
        public override void SyncData(IDataStore dataStore) { }
        /// <summary>
        /// This stub copies every skill value from the template, or from the hero's own character
        /// when none is given, and reads no trait; the game derives the skills from the hero's
        /// traits.
        /// </summary>
        public void DeriveSkillsFromTraits(Hero hero, CharacterObject templateCharacter = null)
        {
            foreach (SkillObject skill in Skills.All)
                hero.SetSkillValue(skill, (templateCharacter ?? hero.CharacterObject).GetSkillValue(skill));
        }
    }
}
