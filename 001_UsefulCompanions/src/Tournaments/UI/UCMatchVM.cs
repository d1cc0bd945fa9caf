/*
 * View model for one tournament match, with four fixed team slots that the UI binds as Team1 to
 * Team4. Initialize stores the match, hands each of its teams to a slot in order and marks the
 * match valid. RefreshValues touches only as many slots as the match has teams, so Initialize must
 * run first or Match is still null. Every setter raises a change notification only when the new
 * value differs from the stored one.
 */
using TaleWorlds.CampaignSystem.TournamentGames;
using TaleWorlds.Library;

namespace UsefulCompanions.Tournaments.UI
{
    class UCMatchVM : ViewModel
    {
        public TournamentMatch Match { get; private set; }

        private bool _isValid = false;
        private int _state;
        /// <summary>
        /// All four slots exist from construction. A match with fewer teams leaves the trailing
        /// slots uninitialized with IsValid false, and a match with more than four would index past
        /// the array.
        /// </summary>
        private UCTeamVM[] teams = new UCTeamVM[4];

        public UCMatchVM()
        {
            teams[0] = new UCTeamVM();
            teams[1] = new UCTeamVM();
            teams[2] = new UCTeamVM();
            teams[3] = new UCTeamVM();
        }

        public void Initialize(TournamentMatch match)
        {
            Match = match;
            int index = 0;
            foreach (TournamentTeam team in Match.Teams)
            {
                // Slots follow the enumeration order of Match.Teams: the first team goes to Team1,
                // the second to Team2, and so on.
                teams[index].Initialize(team);
                index++;
            }
            // The field is written directly, so no IsValid notification is raised here.
            _isValid = true;
        }

        public override void RefreshValues()
        {
            base.RefreshValues();
            int index = 0;
            // For a two-team match only teams[0] and teams[1] are refreshed. UCTeamVM has no
            // RefreshValues override, so the base implementation runs.
            foreach (TournamentTeam team in Match.Teams)
            {
                teams[index].RefreshValues();
                index++;
            }
        }

        public void Refresh(bool forceRefresh)
        {
        }


        [DataSourceProperty]
        public bool IsValid
        {
            get {
                return _isValid;
            }
            set {
                // Setting the same value again is silent; only a real change notifies.
                if (value != _isValid)
                {
                    _isValid = value;
                    base.OnPropertyChangedWithValue(value, "IsValid");
                }
            }
        }

        [DataSourceProperty]
        public int State
        {
            get {
                return _state;
            }
            set {
                if (value != _state)
                {
                    _state = value;
                    base.OnPropertyChangedWithValue(value, "State");
                }
            }
        }

        [DataSourceProperty]
        public UCTeamVM Team1
        {
            get {
                return teams[0];
            }
            set {
                // Comparison is by reference, so assigning a different view model notifies even if
                // it wraps the same team.
                if (value != teams[0])
                {
                    teams[0] = value;
                    base.OnPropertyChangedWithValue(value, "Team1");
                }
            }
        }

        [DataSourceProperty]
        public UCTeamVM Team2
        {
            get {
                return teams[1];
            }
            set {
                if (value != teams[1])
                {
                    teams[1] = value;
                    base.OnPropertyChangedWithValue(value, "Team2");
                }
            }
        }

        [DataSourceProperty]
        public UCTeamVM Team3
        {
            get {
                return teams[2];
            }
            set {
                if (value != teams[2])
                {
                    teams[2] = value;
                    base.OnPropertyChangedWithValue(value, "Team3");
                }
            }
        }

        [DataSourceProperty]
        public UCTeamVM Team4
        {
            get {
                return teams[3];
            }
            set {
                if (value != teams[3])
                {
                    teams[3] = value;
                    base.OnPropertyChangedWithValue(value, "Team4");
                }
            }
        }
    }
}
