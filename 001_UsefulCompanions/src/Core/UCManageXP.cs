/*
 * Grants daily skill XP to heroes for the work their roles imply. PartyXP walks every mobile party
 * with a leader hero and rewards the scout, surgeon and quartermaster, plus caravan leaders and
 * optionally the player from caravan income. DailyGovernorXP rewards a governor from its town or
 * castle's trade, militia, prosperity, garrison and loyalty.
 */
using System;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.Library;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Core;
using NoHarmony2;

namespace UsefulCompanions.Core
{
    class UCManageXP
    {
        public void PartyXP()
        {
            for (int i = 0; i < MobileParty.All.Count; i++)
            {
                MobileParty party = MobileParty.All[i];

                if (party.LeaderHero == null)
                    continue;

                if (party.EffectiveScout != null)
                    party.EffectiveScout.AddSkillXp(DefaultSkills.Roguery, party.Party.NumberOfPrisoners * 2);

                if (party.EffectiveSurgeon != null)
                {
                    party.EffectiveSurgeon.AddSkillXp(DefaultSkills.Steward, party.Party.NumberOfPackAnimals / 2);
                }

                if (party.EffectiveQuartermaster != null)
                {
                    // Only morale above 65 counts, at 2 XP per point, so morale 80 gives 30 Charm
                    // XP.
                    party.EffectiveQuartermaster.AddSkillXp(DefaultSkills.Charm, Math.Max(0, party.Morale - 65) * 2);
                }

                if (party.IsCaravan)
                {
                    party.LeaderHero.AddSkillXp(DefaultSkills.Steward, party.Party.NumberOfRegularMembers * 2);
                    party.LeaderHero.AddSkillXp(DefaultSkills.Scouting, 10);

                    // If the caravanXP_to_player setting is on and the caravan belongs to a clan
                    // led by the player, the player gains Trade XP equal to the caravan's owner
                    // income divided by 25.
                    if ((bool)NHLoader.instance.configMod["caravanXP_to_player"].Item1 && party.LeaderHero.Clan != null && party.LeaderHero.Clan.Leader.IsHumanPlayerCharacter)
                    {
                        party.LeaderHero.Clan.Leader.AddSkillXp(DefaultSkills.Trade, Campaign.Current.Models.ClanFinanceModel.CalculateOwnerIncomeFromCaravan(party) / 25);
                    }
                    
                }

            }
        }

        public void DailyGovernorXP(Settlement s)
        {
            // Settlements without a town, a governor, or a governorship recorded on that governor
            // are skipped.
            if (s.Town == null || s.Town.Governor == null || s.Town.Governor.GovernorOf == null)
            {
                return;
            }

            Town town = s.Town;
            Hero governor = town.Governor;

            // Towns give Trade XP from accumulated trade tax plus 25 Engineering. Castles only
            // give 12 Engineering.
            if (town.IsTown)
            {
                governor.AddSkillXp(DefaultSkills.Trade, town.TradeTaxAccumulated / 10);
                governor.AddSkillXp(DefaultSkills.Engineering, 25);
            }
            else
                governor.AddSkillXp(DefaultSkills.Engineering, 12);

            // One weapon skill is picked at random each day. It gains one XP per 20 militia,
            // capped at 10 once militia reaches 200.
            switch (MBRandom.RandomInt(6))
            {
                case 0:
                    governor.AddSkillXp(DefaultSkills.OneHanded, Math.Min(10, town.Militia / 20));
                    break;
                case 1:
                    governor.AddSkillXp(DefaultSkills.TwoHanded, Math.Min(10, town.Militia / 20));
                    break;
                case 2:
                    governor.AddSkillXp(DefaultSkills.Polearm, Math.Min(10, town.Militia / 20));
                    break;
                case 3:
                    governor.AddSkillXp(DefaultSkills.Bow, Math.Min(10, town.Militia / 20));
                    break;
                case 4:
                    governor.AddSkillXp(DefaultSkills.Crossbow, Math.Min(10, town.Militia / 20));
                    break;
                case 5:
                    governor.AddSkillXp(DefaultSkills.Throwing, Math.Min(10, town.Militia / 20));
                    break;
            }

            // Negative prosperity change gives nothing, while each bound village always adds 5.
            // Garrison troops give 1 Leadership XP per 5, and loyalty gives half its value as
            // Charm XP.
            governor.AddSkillXp(DefaultSkills.Steward, Math.Max((town.ProsperityChange * 5), 0) + (town.Settlement.BoundVillages.Count * 5));
            governor.AddSkillXp(DefaultSkills.Leadership, town.GetNumberOfTroops() / 5);
            governor.AddSkillXp(DefaultSkills.Charm, town.Loyalty / 2);
        }

    }
}
