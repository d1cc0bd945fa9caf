/*
 * Computes a value clamped to 0–1 for a settlement without any wrapped model. It starts at 0.3,
 * rises with the player's roguery plus one fifth of the scout's roguery, and falls with the clan's
 * renown and the average level of the settlement's militia and garrison troops.
 */
using NoHarmony2;
using System;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace UsefulCompanions
{
    public class UCDisguiseDetectionModel : DisguiseDetectionModel
    {
        public override float CalculateDisguiseDetectionProbability(Settlement settlement)
        {
            float levelSum = 0f;
			// Troop count across both rosters. It is zero when the settlement has neither, and
			// Math.Max below then keeps the average at zero instead of dividing by zero.
			int count = 0;
            Hero scout = MobileParty.MainParty.EffectiveScout;
			if (settlement.MilitiaPartyComponent != null && settlement.MilitiaPartyComponent.Party != null)
			{
				foreach (TroopRosterElement troopRosterElement in settlement.MilitiaPartyComponent.Party.MemberRoster.GetTroopRoster())
				{
					count += troopRosterElement.Number;
					levelSum += troopRosterElement.Number * (float)troopRosterElement.Character.Level;
				}
			}
			if (settlement.Town != null && settlement.Town.GarrisonParty != null)
			{
				foreach (TroopRosterElement troopRosterElement in settlement.Town.GarrisonParty.MemberRoster.GetTroopRoster())
				{
					count += troopRosterElement.Number;
					levelSum += troopRosterElement.Number * (float)troopRosterElement.Character.Level;
				}
			}
			float roguery = Hero.MainHero.GetSkillValue(DefaultSkills.Roguery);
			if (Hero.MainHero.GetPerkValue(DefaultPerks.Roguery.TwoFaced) && roguery > 0f)
			{
				roguery *= 1f + DefaultPerks.Roguery.TwoFaced.PrimaryBonus * 0.01f;
			}
			float detectionPressure = 0.0001f * (float)Clan.PlayerClan.Renown + 0.005f * (levelSum / Math.Max(1, count));
			// A scout who is the main hero is skipped, so the player's roguery is not counted
			// twice.
			if (scout != null && scout != Hero.MainHero)
			{
				if (scout.GetPerkValue(DefaultPerks.Roguery.TwoFaced) && scout.GetSkillValue(DefaultSkills.Roguery) > 0f)
				{
					roguery += scout.GetSkillValue(DefaultSkills.Roguery) / 5f * (1f + DefaultPerks.Roguery.TwoFaced.PrimaryBonus * 0.01f);
				}
				else
				{
					roguery += scout.GetSkillValue(DefaultSkills.Roguery) / 5f;
				}
			}
			// Example: renown 1000 and 30 troops averaging level 16.67 give a pressure of 0.1 +
			// 0.083 = 0.183. Roguery 100 then yields 0.3 - 0.183 + 0.3 = 0.417.
			return MathF.Clamp(0.003f * roguery - detectionPressure + 0.3f, 0f, 1f);
        }
    }
}
