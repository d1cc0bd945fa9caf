using TaleWorlds.MountAndBlade;

namespace UsefulCompanions.Tournaments.UI
{
    /// <summary>
    /// Marked for the game to discover as a view creator module.
    /// </summary>
    [ViewCreatorModule]
    class UCTournamentUIConf
    {
    }
}
