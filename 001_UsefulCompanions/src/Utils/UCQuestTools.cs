/*
 * Reports whether any ongoing quest's runtime class name, cut after its first '+', equals
 * questType; finished quests are skipped.
 */
using NoHarmony2;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Library;
using static NoHarmony2.FileManager;

namespace UsefulCompanions.Utils
{
    class UCQuestTools
    {
        public static bool CheckActiveQuest(string questType)
        {
            foreach (QuestBase quest in Campaign.Current.QuestManager.Quests)
            {
                if (!quest.IsOngoing)
                    continue;
                string quest_name = quest.GetType().ToString();
                // A nested type such as "Ns.Outer+InnerQuest" reduces to "InnerQuest". A name
                // without '+' gives IndexOf -1, so the full namespaced name is compared.
                quest_name = quest_name.Substring(quest_name.IndexOf("+") + 1);
                if (quest_name == questType)
                    return true;
            }

            return false;
        }

    }
}
