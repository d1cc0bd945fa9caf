using TaleWorlds.CampaignSystem.TournamentGames;
using TaleWorlds.MountAndBlade;

namespace UsefulCompanions.Tournaments
{
    /// <summary>
    /// Mission logic of a private tournament, holding the rounds it was created with.
    /// </summary>
    public class UCPrivateTournament : MissionLogic
    {
        public TournamentRound[] Rounds { get; private set; }

        public UCPrivateTournament(TournamentRound[] rounds)
        {
            Rounds = rounds;
        }
    }
}
