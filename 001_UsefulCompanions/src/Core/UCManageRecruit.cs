/*
 * Adds daily party chores handled by companions. CaravanEnterCity fills caravans entering towns
 * with local mercenaries and charges the caravan's trade gold. RecruitPrisoners has the
 * quartermaster raise the recruitment progress of a few prisoner stacks. mercList is built lazily
 * from all characters with the mercenary occupation and then reused for every lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Library;
using NoHarmony2;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.Core;

namespace UsefulCompanions.Core
{
    class UCManageRecruit
    {
        readonly int mercTierMin = 4;
        public List<CharacterObject> mercList = new List<CharacterObject>();

        public void MercListInit()
        {
            foreach (CharacterObject c in CharacterObject.All)
            {
                if (c.Occupation == Occupation.Mercenary)
                    mercList.Add(c);
            }
        }

        public CharacterObject GetMercenary(CultureObject culture, int leaderScore)
        {
            // Leadership raises the allowed tier by one per 25 points above the base of 4, so 60
            // Leadership allows up to tier 6. A null result from the random pick means no
            // mercenary of that culture fits, and the caller handles that.
            int tiermax = mercTierMin + (leaderScore / 25);
            return mercList.Where(m => m.Culture == culture && m.Tier <= tiermax).ToList().GetRandomElement();
        }

        public void CaravanEnterCity(MobileParty party, Settlement settlement)
        {
            if (party == null || !party.IsCaravan || !settlement.IsTown)
            {
                return;
            }

            if (party.LeaderHero == null)
            {
                return;
            }

            party.LeaderHero.AddSkillXp(DefaultSkills.Trade, 10);

            // Hiring happens only while regulars are at least two below the size limit. Five are
            // hired below half capacity and one otherwise. With a limit of 40, 15 regulars hires 5
            // and 30 hires 1.
            if (party.Party.NumberOfRegularMembers < party.Party.PartySizeLimit - 1)
            {
                if (mercList.Count == 0)
                    MercListInit();

                int n = 1;
                if (party.Party.NumberOfRegularMembers < party.Party.PartySizeLimit / 2)
                    n = 5;

                CharacterObject mercenary = GetMercenary(settlement.Culture, party.LeaderHero.GetSkillValue(DefaultSkills.Leadership));
                if (mercenary == null)
                    return;
                party.AddElementToMemberRoster(mercenary, n, false);

                party.LeaderHero.AddSkillXp(DefaultSkills.Leadership, mercenary.Tier * 2 * n);
                party.LeaderHero.AddSkillXp(DefaultSkills.Tactics, mercenary.Tier * 2 * n);

                // The hire cost is taken from the caravan's trading gold, not from its leader or
                // clan.
                int price = Campaign.Current.Models.PartyWageModel.GetTroopRecruitmentCost(mercenary, party.LeaderHero, false);
                party.PartyTradeGold -= price * n;
            }


        }

        public void RecruitPrisoners(MobileParty party)
        {
            if (party.EffectiveQuartermaster == null)
            {
                return;
            }

            TroopRoster prisoners = party.PrisonRoster;
            // With 100 Charm the base is 1+4 = 5 XP per stack, and limitations allows 1+2 = 3
            // stacks. Both the base and the limit are capped by the number of roster entries.
            int baseScore = 1 + (party.EffectiveQuartermaster.GetSkillValue(DefaultSkills.Charm) / 25);
            int limitations = Math.Min(1 + (party.EffectiveQuartermaster.GetSkillValue(DefaultSkills.Charm) / 50), prisoners.Count);

            // Starting at a random entry and wrapping with modulo spreads the help over different
            // stacks on different days. Each entry is still visited at most once per call.
            int r = MBRandom.RandomInt(prisoners.Count);

            for (int idx = 0; idx < prisoners.Count && limitations > 0; idx++)
            {
                int i = (idx + r) % prisoners.Count;
                CharacterObject c = prisoners.GetCharacterAtIndex(i);
                if (!c.IsRegular)
                    continue;

                int bonus = 0;

                if (party.EffectiveQuartermaster.GetPerkValue(DefaultPerks.Charm.InBloom) && party.EffectiveQuartermaster.IsFemale != c.IsFemale)
                    bonus += (int)(baseScore * DefaultPerks.Charm.InBloom.PrimaryBonus);

                if (party.EffectiveQuartermaster.GetPerkValue(DefaultPerks.Charm.YoungAndRespectful) && party.EffectiveQuartermaster.IsFemale == c.IsFemale)
                    bonus += (int)(baseScore * DefaultPerks.Charm.YoungAndRespectful.PrimaryBonus);

                int needs = prisoners.GetElementNumber(i) * c.ConformityNeededToRecruitPrisoner;
                // Only stacks whose XP is still below count times conformity are helped, so
                // finished stacks do not use up the daily quota. Each helped stack gives the
                // quartermaster 5 XP per tier plus 5.
                if (prisoners.GetElementXp(i) < needs)
                {
                    prisoners.AddXpToTroopAtIndex(baseScore + bonus, i);
                    party.EffectiveQuartermaster.AddSkillXp(DefaultSkills.Charm, c.Tier * 5 + 5);
                    limitations--;
                }
            }
        }
    }
}
