/*
 * View model for one bracket round, with a display name and two match slots bound as Match1 and
 * Match2. The constructor creates both slots, fills the first from Round.Matches[0], and fills the
 * second only when the round has exactly two matches. RefreshValues uses the same test, so an
 * unused second slot is never refreshed.
 */
using TaleWorlds.CampaignSystem.TournamentGames;
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace UsefulCompanions.Tournaments.UI
{
    class UCRoundVM : ViewModel
    {
        public string Name { get; }
        public TournamentRound Round { get; }


        /// <summary>
        /// Both slots always exist. In a one-match round, Match2 is an uninitialized view model
        /// whose IsValid is false.
        /// </summary>
        public UCMatchVM[] matches = new UCMatchVM[2];

        public UCRoundVM(string n, TournamentRound t)
        {
            Name = n;
            matches[0] = new UCMatchVM();
            matches[1] = new UCMatchVM();
            Round = t;

            matches[0].Initialize(Round.Matches[0]);
            // A one-match round, such as a final, leaves matches[1] untouched. A round with no
            // matches would already fail at the line above.
            if (Round.Matches.Length == 2)
                matches[1].Initialize(Round.Matches[1]);
        }

        public override void RefreshValues()
        {
            base.RefreshValues();
            matches[0].RefreshValues();
            if (Round.Matches.Length == 2)
                matches[1].RefreshValues();
        }

        public void Initialize()
        {
        }

        [DataSourceProperty]
        public UCMatchVM Match1
        {
            get {
                return matches[0];
            }
            set {
                if (value != matches[0])
                {
                    matches[0] = value;
                    base.OnPropertyChangedWithValue(value, "Match1");
                }
            }
        }

        [DataSourceProperty]
        public UCMatchVM Match2
        {
            get {
                return matches[1];
            }
            set {
                if (value != matches[1])
                {
                    matches[1] = value;
                    base.OnPropertyChangedWithValue(value, "Match2");
                }
            }
        }
    }
}
