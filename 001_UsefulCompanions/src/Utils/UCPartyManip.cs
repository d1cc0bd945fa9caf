/*
 * Offers one static method that returns true without touching any party, roster or item state.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.Core;

namespace UsefulCompanions.Utils
{
    public class UCPartyManip
    {

        public static bool FixItemDuplicates()
        {
            return true;
        }
    }
}
