/*
 * Holds daily governor jobs for player-relevant settlements, each taking one settlement and acting
 * on its town's governor. BoundTradeUpdate reassigns the trade town of a castle's villages by
 * scoring nearby towns. SellPrisoners sells low-tier regular prisoners once the prison is more
 * than 90% full. DailySupport lets the governor's Charm win notables over to the clan that owns
 * their settlement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Library;
using NoHarmony2;
using TaleWorlds.Core;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using System.Reflection;


namespace UsefulCompanions.Core
{
    public class UCGovernorWork
    {
        /// <summary>
        /// Only castles governed by a player-clan hero that have bound villages are handled. The
        /// candidates are the towns within 100 distance of the castle, and each village is given
        /// its best-scoring candidate.
        /// </summary>
        public void BoundTradeUpdate(Settlement castle)
        {
            if (castle.Town.Governor == null || castle.Town.Governor.Clan != Clan.PlayerClan)
            {
                return;
            }

            if (castle.BoundVillages.Count == 0)
            {
                return;
            }


            List<Town> neighborTowns = Town.AllTowns.Where(t => Campaign.Current.Models.MapDistanceModel.GetDistance(t.Settlement, castle) <= 100.0f)
                            .ToList();
            if (neighborTowns.Count == 0)
            {
                return;
            }

            foreach (Village v in castle.BoundVillages)
            {
                Settlement currBound = v.TradeBound;

                short maxScore = -100;
                byte maxIndex = 0;
                for (byte i = 0; i < neighborTowns.Count; i++)
                {
                    // The score starts at 50 and drops one point per two units of distance.
                    // Another kingdom costs 10, war costs 40 more, and a shared culture adds 10.
                    // For example, a town 30 away in a hostile kingdom with the same culture
                    // scores 50-15-10-40+10 = -5.
                    short currScore = (short)Math.Floor(50 - (Campaign.Current.Models.MapDistanceModel.GetDistance(neighborTowns[i].Settlement, v.Settlement) / 2.0f));
                    if (v.Settlement.OwnerClan != null)
                    {
                        if (v.Settlement.OwnerClan.Kingdom != neighborTowns[i].Settlement.OwnerClan.Kingdom)
                        {
                            currScore -= 10;
                            if (v.Settlement.OwnerClan.IsAtWarWith(neighborTowns[i].Settlement.OwnerClan))
                                currScore -= 40;
                        }
                    }
                    if (v.Settlement.Culture == neighborTowns[i].Settlement.Culture)
                    {
                        currScore += 10;
                    }

                    // A strict greater-than keeps the first town on a tie. A candidate scoring
                    // -100 or lower can never be picked, so index 0 stays the default.
                    if (currScore > maxScore)
                    {
                        maxScore = currScore;
                        maxIndex = i;
                    }
                }

                // TradeBound is written through reflection rather than assigned directly.
                PropertyInfo propInfo = typeof(Village).GetProperty("TradeBound", BindingFlags.Instance | BindingFlags.Public);
                propInfo.SetValue(v, neighborTowns[maxIndex].Settlement);
            }
        }

        public void SellPrisoners(Settlement s)
        {
            if (!s.IsTown && !s.IsCastle)
            {
                return;
            }

            TroopRoster prisonRoster = s.Party.PrisonRoster;
            if (prisonRoster.TotalManCount == 0 || s.Town.Governor == null)
            {
                return;
            }

            TroopRoster sellRoster;
            int limit = s.Party.PrisonerSizeLimit;
            // The target is to keep 90% of capacity, but never fewer than the number of heroes
            // held, since heroes are never sold. For example, a limit of 100 with 120 prisoners
            // and 2 heroes gives 120-90 = 30 to sell. Math.Max returns a double, and the cast
            // truncates it.
            int toSell = prisonRoster.TotalManCount - (int)Math.Max(limit * 0.9, prisonRoster.TotalHeroes);
            if (toSell > 0)
            {
                int totalGold = 0;
                sellRoster = TroopRoster.CreateDummyTroopRoster();
                // Regular stacks are sold from the lowest tier up. Whole stacks are taken until
                // the last one needed is split to match the remainder exactly. With tier-1 stacks
                // of 20 and a tier-2 stack of 15, selling 30 takes all 20 and 10 of the 15.
                foreach (TroopRosterElement troop in prisonRoster.GetTroopRoster().Where(t => !t.Character.IsHero).OrderBy(r => r.Character.Tier))
                {
                    if (troop.Number > toSell)
                    {
                        TroopRosterElement rt = new TroopRosterElement(troop.Character);
                        rt.Number = toSell;
                        sellRoster.Add(rt);
                        // totalGold is not money. It is tier times count, and it only feeds the
                        // Roguery XP below; the example above gives 20+20 = 40.
                        totalGold += troop.Character.Tier * toSell;
                        break;
                    }

                    sellRoster.Add(troop);
                    toSell = toSell - troop.Number;
                    totalGold += troop.Character.Tier * troop.Number;

                    if (toSell <= 0)
                        break;
                }

                SellPrisonersAction.ApplyForSelectedPrisoners(s.Party, s.Party, sellRoster);
                s.Town.Governor.AddSkillXp(DefaultSkills.Roguery, totalGold);
            }

        }

        /// <summary>
        /// The governor is read without a null check, so callers must pass a settlement that has
        /// one. The base score is Charm/10, so 120 Charm gives 12. The gender-based perks add that
        /// base times the perk's primary bonus.
        /// </summary>
        public void DailySupport(Settlement s)
        {
            Hero governor = s.Town.Governor;
            int baseScore = governor.GetSkillValue(DefaultSkills.Charm) / 10;
            List<string> newSupporters = new List<string>();
            // Union merges the town's and its villages' notables without duplicates.
            foreach (Hero n in s.Notables.Union(s.BoundVillages.SelectMany(v => v.Settlement.Notables)))
            {
                if (!n.IsNotable)
                    continue;

                int bonus = 0;

                if (governor.GetPerkValue(DefaultPerks.Charm.InBloom) && governor.IsFemale != n.IsFemale)
                    bonus += (int)(baseScore * DefaultPerks.Charm.InBloom.PrimaryBonus);

                if (governor.GetPerkValue(DefaultPerks.Charm.YoungAndRespectful) && governor.IsFemale == n.IsFemale)
                    bonus += (int)(baseScore * DefaultPerks.Charm.YoungAndRespectful.PrimaryBonus);


                if (n.SupporterOf == null)
                {
                    // A notable with no allegiance joins the clan owning its current settlement
                    // once relation plus base plus bonus exceeds 30. This earns 5 Charm XP.
                    if (n.GetRelation(n.CurrentSettlement.OwnerClan.Leader) + baseScore + bonus > 30)
                    {
                        n.SupporterOf = n.CurrentSettlement.OwnerClan;
                        s.Town.Governor.AddSkillXp(DefaultSkills.Charm, 5);
                        if (n.CurrentSettlement.OwnerClan == Clan.PlayerClan)
                            newSupporters.Add(n.Name.ToString());
                    }
                }
                else if (n.SupporterOf != n.CurrentSettlement.OwnerClan)
                {
                    // Switching allegiance needs a margin of 20 over the notable's relation with
                    // the current supported clan's leader.
                    if (n.GetRelation(n.CurrentSettlement.OwnerClan.Leader) + baseScore + bonus > 20 + n.GetRelation(n.SupporterOf.Leader))
                    {
                        n.SupporterOf = n.CurrentSettlement.OwnerClan;
                        s.Town.Governor.AddSkillXp(DefaultSkills.Charm, 10);
                        if (n.CurrentSettlement.OwnerClan == Clan.PlayerClan)
                            newSupporters.Add(n.Name.ToString());
                    }
                }
            }


            // Only gains for the player clan are announced, with the names joined by commas in a
            // single message.
            if (newSupporters.Count == 1)
                InformationManager.DisplayMessage(new InformationMessage(newSupporters[0] + " now supports our clan"));
            else if (newSupporters.Count > 1)
            {
                string textOut = newSupporters[0];
                for (int i = 1; i < newSupporters.Count; i++)
                {
                    textOut += (", " + newSupporters[i]);
                }
                InformationManager.DisplayMessage(new InformationMessage(textOut + " now support our clan"));
            }
        }
    }
}
