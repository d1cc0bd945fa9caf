/*
 * Wraps another settlement prosperity model, set through SetDecorated, and passes hearth changes
 * through unchanged. For a town with a governor and falling food, it cancels any positive
 * prosperity change and, when food stocks are low, adds a further loss.
 */
using NoHarmony2;
using System;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using UsefulCompanions.Dialogues;
using UsefulCompanions.Utils;

namespace UsefulCompanions.Models
{
    public class UCSettlementProsperityModel : SettlementProsperityModel, IDecorate
    {
        private SettlementProsperityModel decorated;
        private TextObject govDesc = new TextObject("{=UCmp0001}Governor control");

        public override ExplainedNumber CalculateHearthChange(Village village, bool includeDescriptions = false)
        {
            return decorated.CalculateHearthChange(village, includeDescriptions);
        }

        public override ExplainedNumber CalculateProsperityChange(Town fortification, bool includeDescriptions = false)
        {
            var proChange = decorated.CalculateProsperityChange(fortification, includeDescriptions);

            // With a governor and FoodChange below zero, prosLoss cancels only a positive result.
            // Below a quarter of the food limit, the added amount is max(-Charm/25, FoodChange*2),
            // with integer division for the skill. For example, result 2.5, Charm 100 and
            // FoodChange -3 give -2.5 + max(-4, -6) = -6.5, so the result becomes -4. Between a
            // quarter and half of the limit, FoodChange is not doubled.
            if (fortification.Governor != null && fortification.FoodChange < 0)
            {
                var prosLoss = (Math.Max(proChange.ResultNumber, 0) * -1);
                if (fortification.FoodStocks < fortification.FoodStocksUpperLimit() / 4)
                    proChange.Add((prosLoss + Math.Max(fortification.Governor.GetSkillValue(DefaultSkills.Charm) / 25 * -1, fortification.FoodChange * 2)), govDesc);
                else if (fortification.FoodStocks < fortification.FoodStocksUpperLimit() / 2)
                    proChange.Add((prosLoss + Math.Max(fortification.Governor.GetSkillValue(DefaultSkills.Charm) / 25 * -1, fortification.FoodChange)), govDesc);
                else
                    proChange.Add((prosLoss), govDesc);
            }
            return proChange;
        }

        public void SetDecorated(GameModel decorated)
        {
            this.decorated = (SettlementProsperityModel)decorated;
        }
    }
}
