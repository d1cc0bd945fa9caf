/*
 * Registers the mission view factory named "UCPrivateTournament", which returns a single
 * tournament view for the mission.
 */
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View.Missions;

namespace UsefulCompanions.Tournaments.UI
{
    [ViewCreatorModule]
    class UCTournamentUIConf
    {
        /// <summary>
        /// Views of the private tournament's mission.
        /// </summary>
        [ViewMethod("UCPrivateTournament")]
        public static MissionView[] OpenPrivateTournament(Mission mission)
        {
            return new MissionView[] { new UCMissionUITournamentView() };
        }
    }
}
