/*
 * Adds a hideout menu action that lures bandits out. The option appears only when enough
 * non-player troops sit in the hideout, and a wait menu then fills a progress bar with elapsed
 * in-game hours. Finishing the wait rolls an outcome from party and bandit strength, wounds some
 * bandits and grants Engineering and Roguery XP. It also fills partyList with the bandit parties
 * that come out. The results menu reads partyList to offer either leaving or fighting, and a fight
 * starts an encounter with the first listed party.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;

namespace UsefulCompanions.Dialogues {
	class UCHideoutMenus {
		/// <summary>
		/// Hours waited so far; both the leave and completion paths reset it to zero so each lure
		/// starts fresh.
		/// </summary>
		public float lureProgress = 0f;
		/// <summary>
		/// Hours that fill the progress bar: 8 hours gives a fraction of 1.0.
		/// </summary>
		public float lureTarget = 8f;
		/// <summary>
		/// Bandit parties drawn out by the last lure; written by the lure outcome and read by the
		/// result menu options.
		/// </summary>
		public List<MobileParty> partyList = new List<MobileParty>();

		public bool Engineer_bandit_hideout_condition(MenuCallbackArgs args) {
			args.optionLeaveType = GameMenuOption.LeaveType.Craft;
			int nbBanditsP = Settlement.CurrentSettlement.Parties.Where(p => p.LeaderHero == null || !p.LeaderHero.IsHumanPlayerCharacter).Count();
			int nbBanditT = Settlement.CurrentSettlement.Parties.Where(p => p.LeaderHero == null || !p.LeaderHero.IsHumanPlayerCharacter).Sum(p => p.MemberRoster.TotalHealthyCount);
			// Needs more than two parties with over 21 troops, or exactly two with over 17; e.g. 3
			// parties holding 22 healthy troops pass. The IsHideout check applies to both cases.
			if ((nbBanditsP > 2 && nbBanditT > 21 || nbBanditsP == 2 && nbBanditT > 17) && Settlement.CurrentSettlement.IsHideout)
				return true;
			return false;
		}

		public void Engineer_bandit_hideout_consequence(MenuCallbackArgs args) {
			GameMenu.SwitchToMenu("hideout_lure_wait");
		}

		public bool Hideout_lure_wait_on_condition(MenuCallbackArgs args) {
			args.optionLeaveType = GameMenuOption.LeaveType.Wait;
			return true;
		}

		public void Hideout_lure_wait_on_tick(MenuCallbackArgs args, CampaignTime campaignTime) {
			// Adds elapsed hours; after 4 hours the bar shows 4 / 8 = 0.5.
			lureProgress += (float)campaignTime.ToHours;
			args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(lureProgress / lureTarget);
		}

		public void hideout_lure_wait_leave_on_consequence(MenuCallbackArgs args) {
			lureProgress = 0f;
			GameMenu.SwitchToMenu("hideout_place");
		}

		public void Hideout_lure_wait_on_consequence(MenuCallbackArgs args) {
			List<MobileParty> banditsP = Settlement.CurrentSettlement.Parties.Where(p => p.IsBandit || p.IsBanditBossParty).ToList();
			int nbBanditsP = banditsP.Count;
			int nbBanditT = banditsP.Sum(p => p.MemberRoster.TotalHealthyCount);
			bool empty = true;
			int mFatigue = 0;
			partyList.Clear();
			//Base engineering xp
			int qEng = 5;//5
			//Base Rogery xp
			int qRog = 5;//5
			//User party success chance
			int qSuc = (MobileParty.MainParty.EffectiveEngineer.GetSkillValue(DefaultSkills.Engineering) + Math.Min(MobileParty.MainParty.MemberRoster.TotalHealthyCount, 20) * 2 + MobileParty.MainParty.EffectiveScout.GetSkillValue(DefaultSkills.Roguery) / 5);
			if (MobileParty.MainParty.EffectiveEngineer != MobileParty.MainParty.LeaderHero)
				qSuc += MobileParty.MainParty.LeaderHero.GetSkillValue(DefaultSkills.Engineering) / 10;
			//Opponent success chance
			qSuc = (int)Math.Max(1, (qSuc + (nbBanditsP - 5) * 2) * Math.Pow((double)nbBanditT / 8 / nbBanditsP, 2));
			//Global success chance
			qSuc = (25 + MobileParty.MainParty.LeaderHero.Level * 3 + MobileParty.MainParty.MemberRoster.TotalManCount + MobileParty.MainParty.PrisonRoster.TotalManCount / 2) * 10 / qSuc;
			//Test of global success
			if (new Random().Next(100) > qSuc) {
				empty = false;
				qEng += 10;
				qRog += (nbBanditT + MobileParty.MainParty.MemberRoster.TotalManCount) / MobileParty.MainParty.EffectiveScout.Level;
			}
			//Max bandit killed
			qSuc = Math.Max(qSuc + new Random().Next(30), 50) / 10;
			if (empty)
				qSuc += 2;

			for (int i = 0; i < banditsP.Count; i++) {
				MobileParty mp = banditsP[i];
				// A party of 20 healthy troops with a divisor of 7 gets 20 / 7 = 2 wounded;
				// smaller parties are untouched.
				if (mp.MemberRoster.TotalHealthyCount > qSuc) {
					int nbFatigue = mp.MemberRoster.TotalHealthyCount / qSuc;
					mp.MemberRoster.WoundNumberOfTroopsRandomly(nbFatigue);
					mFatigue += nbFatigue;
				}
				// Uses the bandit total counted before wounding. If it exceeds leader level plus
				// healthy troops minus a tenth of the scout's Roguery, every non-boss party joins
				// partyList.
				if (empty && nbBanditT > MobileParty.MainParty.LeaderHero.Level + MobileParty.MainParty.MemberRoster.TotalHealthyCount - MobileParty.MainParty.EffectiveScout.GetSkillValue(DefaultSkills.Roguery) / 10) {
					if (!mp.IsBanditBossParty) {
						partyList.Add(mp);
						qEng += mp.MemberRoster.TotalHealthyCount * 2;
					}
				}
			}

			if (!empty) {
				// In the not-empty case exactly one random non-boss party comes out, and its troop
				// count weighs ten times into Engineering XP.
				MobileParty randomParty = banditsP.Where(pa => !pa.IsBanditBossParty).ToList().GetRandomElement();
				partyList.Add(randomParty);
				qEng += randomParty.MemberRoster.TotalHealthyCount * 10;
				qRog += randomParty.MemberRoster.TotalHealthyCount * 2;
			}
			qEng += mFatigue * 5;

			MobileParty.MainParty.EffectiveEngineer.AddSkillXp(DefaultSkills.Engineering, qEng);
			MobileParty.MainParty.EffectiveScout.AddSkillXp(DefaultSkills.Roguery, qRog);
			// Every hero in the roster also gets a tenth of both XP amounts, rounded down.
			foreach(Hero h in MobileParty.MainParty.MemberRoster.GetTroopRoster().Where(p => p.Character.IsHero).Select(p => p.Character.HeroObject)) {
				h.AddSkillXp(DefaultSkills.Engineering, qEng/10);
				h.AddSkillXp(DefaultSkills.Roguery, qRog/10);
			}
			if (partyList.Count() > 0)
				GameTexts.SetVariable("UC_LURE_RESULT", "{=UCDh0006}A group of bandits is trying to escape the hideout and running in the direction of your troops.");
			else
				GameTexts.SetVariable("UC_LURE_RESULT", "{=UCDh0007}But nobody moves from inside the hideout.");
			lureProgress = 0f;
			GameMenu.SwitchToMenu("hideout_lure_results");
		}

		public bool Hideout_result_leave_on_condition(MenuCallbackArgs args) {
			args.optionLeaveType = GameMenuOption.LeaveType.Leave;
			// The leave and fight options exclude each other, both keyed on partyList.
			return partyList.Count() == 0;
		}


		public bool Hidout_result_fight_on_condition(MenuCallbackArgs args) {
			args.optionLeaveType = GameMenuOption.LeaveType.HostileAction;
			return partyList.Count() > 0;
		}

		public void Hidout_result_fight_on_consequence(MenuCallbackArgs args) {
			// Ends the settlement stay, moves each drawn party out of the hideout, then opens an
			// encounter with the first listed one.
			if (MobileParty.MainParty.CurrentSettlement != null) {
				PlayerEncounter.LeaveSettlement();
			}
			foreach (MobileParty mp in partyList) {
				LeaveSettlementAction.ApplyForParty(mp);
			}
			EncounterManager.StartPartyEncounter(MobileParty.MainParty.Party, partyList[0].Party);
		}
	}
}
