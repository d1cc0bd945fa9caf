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
            Hero Winner = winner.HeroObject;
            // The null check on Winner comes after Winner is already dereferenced, so it cannot
            // stop a null access; the player's own clan is never rewarded.
            if(Winner.IsHumanPlayerCharacter || Winner == null || Winner.Clan == null || Winner.Clan.Leader == null) return;
            // The clan leader, not the winner, receives the 500 gold.
            Winner.Clan.Leader.Gold += 500;
        }

    }
}
