/*
 * Holds the tournament match currently being run, whether it is the last round, and the culture
 * passed in at construction. StartMatch stores the match and round flag, puts the mission into
 * battle mode and then walks every participant of every team. SpawnTournamentParticipant starts
 * from a spawn entity's global frame.
 */
using TaleWorlds.CampaignSystem.TournamentGames;
using TaleWorlds.Core;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Engine;
using TaleWorlds.MountAndBlade;
using TaleWorlds.Library;
using TaleWorlds.ScreenSystem;
using TaleWorlds.Localization;

namespace UsefulCompanions.Tournaments
{
    class UCTournamentMissionController : MissionLogic
    {
        private TournamentMatch match;
        private bool isLastRound;
        private CultureObject culture;

        public UCTournamentMissionController(CultureObject cult)
        {
            // No match is held until StartMatch assigns one.
            match = null;
            culture = cult;
        }

        public void StartMatch(TournamentMatch ma, bool isLastR)
        {
            match = ma;
            isLastRound = isLastR;
            // The mission switches to battle mode before any team or participant is visited.
            base.Mission.SetMissionMode(MissionMode.Battle, true);
            foreach (TournamentTeam team in match.Teams)
            {
                foreach (TournamentParticipant participant in team.Participants)
                {

                }
            }
        }

        public void SkipMatch(TournamentMatch match)
        {
        }
        public bool IsMatchEnded()
        {
            return false;
        }

        public void OnMatchEnded()
        {
        }

        private void SpawnTournamentParticipant(GameEntity spawnPoint, TournamentParticipant participant, Team team)
        {
            MatrixFrame globalFrame = spawnPoint.GetGlobalFrame();
            // The rotation is rebuilt around the frame's forward direction with Z kept as the up
            // axis, so a tilted spawn entity still gives an upright frame.
            globalFrame.rotation.OrthonormalizeAccordingToForwardAndKeepUpAsZAxis();
        }
    }
}
