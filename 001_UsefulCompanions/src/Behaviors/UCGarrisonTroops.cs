/*
 * Replaces the base garrison behavior's settlement-entry handling with a filtered version.
 * OnSettlementEntered2 only forwards to the base handler once the campaign has started and the
 * entering party has a leader hero. It also skips player-clan parties when the
 * remove_auto_give_troops setting is on. RegisterEvents hooks only these two listeners and does
 * not call the base registration.
 */
using System;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.CampaignBehaviors;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Library;
using TaleWorlds.ObjectSystem;
using NoHarmony2;

namespace UsefulCompanions.Behaviors
{
    class UCGarrisonTroops : GarrisonTroopsCampaignBehavior
    {
        public override void RegisterEvents()
        {
            CampaignEvents.SettlementEntered.AddNonSerializedListener(this, OnSettlementEntered2);
            // New-game setup still goes straight to the base behavior's handler.
            CampaignEvents.OnNewGameCreatedPartialFollowUpEvent.AddNonSerializedListener(this, base.OnNewGameCreatedPartialFollowUpEvent);
        }

        public void OnSettlementEntered2(MobileParty mobileParty, Settlement settlement, Hero hero)
        {
            // The setting is read on every entry, so a change takes effect without reloading.
            // Item1 must hold a boolean or this cast throws.
            bool remove_auto_give_troops = (bool)NHLoader.instance.configMod["remove_auto_give_troops"].Item1;
            if (!Campaign.Current.GameStarted || mobileParty == null || mobileParty.LeaderHero == null || //default
                (mobileParty.LeaderHero.Clan == Clan.PlayerClan && remove_auto_give_troops))   //user settings
                return;

            base.OnSettlementEntered(mobileParty, settlement, hero);

        }
    }
}
