/*
 * Campaign behavior that fans three game events out to the mod's manager objects. Settlement
 * entries go to recruitment, building upgrades give the town governor Engineering XP, and each
 * daily tick runs governor work, XP, prisoner recruitment for the player's war parties and party
 * rebuilding. It keeps no saved state, because SyncData stores nothing, and the three managers are
 * created once per behavior instance.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Buildings;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using UsefulCompanions.Core;


namespace UsefulCompanions
{
    public class UCMainBehavior : CampaignBehaviorBase
    {
        private readonly UCManageXP XPManager = new UCManageXP();
        private readonly UCManageRecruit RecruitManager = new UCManageRecruit();
        private readonly UCGovernorWork GovernorManager = new UCGovernorWork();
        public bool uctest = false;

        public override void RegisterEvents()
        {
            CampaignEvents.DailyTickEvent.AddNonSerializedListener(this, OnDailyTick);
            CampaignEvents.SettlementEntered.AddNonSerializedListener(this, OnSettlementEntered);
            
            CampaignEvents.OnBuildingLevelChangedEvent.AddNonSerializedListener(this, OnBuildingLevelChanged);
        }
        public override void SyncData(IDataStore dataStore)
        {
        }

        /// <summary>
        /// Every party entering any settlement is forwarded; the hero argument is not used.
        /// </summary>
        private void OnSettlementEntered(MobileParty party, Settlement settlement, Hero hero)
        {
            RecruitManager.CaravanEnterCity(party, settlement);
        }

        private void OnDailyTick()
        {
            // The settlement pass runs first, on this thread, so it never works on the game state
            // while party XP, prisoner recruitment and party rebuilding do.
            DailySettlement();
            XPManager.PartyXP();
            // Only war parties of the player's clan are offered prisoner recruitment.
            foreach (WarPartyComponent w in Clan.PlayerClan.WarPartyComponents)
                RecruitManager.RecruitPrisoners(w.MobileParty);
            global::UsefulCompanions.Behaviors.Parties.UCParties.instance.RebuildParties();
        }

        private void OnBuildingLevelChanged(Town t, Building b, int i)
        {
            if(t.Governor == null) return;
            // The XP equals the building's construction cost, so costlier buildings give the
            // governor more Engineering XP.
            t.Governor.AddSkillXp(DefaultSkills.Engineering, b.GetConstructionCost());
        }

        private void DailySettlement()
        {
            // Walks Settlement.All from the last index down and skips null entries.
            for(int i = Settlement.All.Count - 1; i >= 0; i--)
            {
                if(Settlement.All[i] == null) continue;
                Settlement s = Settlement.All[i];
                // Daily support and prisoner sales need a governor. Governor XP is called for
                // every town and castle whether or not a governor is set, and bound trade updates
                // run only for castles.
                if(s.Town != null && s.Town.Governor != null)
                {
                    GovernorManager.DailySupport(s);
                    GovernorManager.SellPrisoners(s);
                }
                if(s.IsCastle || s.IsTown) XPManager.DailyGovernorXP(s);
                if(s.IsCastle) GovernorManager.BoundTradeUpdate(s);
            }
        }
    }
}
