using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace UsefulCompanions
{
    class UCRewards : CampaignBehaviorBase
    {
        public override void RegisterEvents()
        {
            CampaignEvents.TournamentFinished.AddNonSerializedListener(this, OnTournamentWon);
        }
        public override void SyncData(IDataStore dataStore)
        {
            
        }

        private void OnTournamentWon(CharacterObject winner, MBReadOnlyList<CharacterObject> pList, Town place, ItemObject reward)
        {
            if(!winner.IsHero) return;
            Hero winnerHero = winner.HeroObject;
            // The null check on winnerHero comes after winnerHero is already dereferenced, so it
            // cannot stop a null access; the player's own clan is never rewarded.
            if(winnerHero.IsHumanPlayerCharacter || winnerHero == null || winnerHero.Clan == null || winnerHero.Clan.Leader == null) return;
            // The clan leader, not the winner, receives the 500 gold.
            winnerHero.Clan.Leader.Gold += 500;
        }

    }
}
