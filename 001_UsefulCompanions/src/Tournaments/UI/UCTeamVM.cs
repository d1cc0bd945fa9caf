/*
 * View model for one tournament team, with eight participant slots bound as Participant1 to
 * Participant8. The constructor creates every slot. Initialize fills the slots in order from the
 * team's participants, gives each one the team colour converted from its packed uint form, and
 * marks the team valid. Slots beyond the participant count keep their defaults, with IsInitialized
 * and IsValid false. Each setter notifies only when the stored reference changes.
 */
using TaleWorlds.CampaignSystem.TournamentGames;
using TaleWorlds.Library;

namespace UsefulCompanions.Tournaments.UI
{
    class UCTeamVM : ViewModel
    {
        public TournamentTeam Team { get; private set; }

        private bool _isValid = false;

        /// <summary>
        /// The size is fixed at eight. Fewer participants leave the later slots unused, and more
        /// than eight would index past the array in Initialize.
        /// </summary>
        public UCParticipantVM[] participants = new UCParticipantVM[8];

        public UCTeamVM()
        {
            // Every slot gets an object, so all eight bindings resolve even before Initialize is
            // called.
            for (int i = 0; i < 8; i++)
            {
                participants[i] = new UCParticipantVM();
            }
        }

        public void Initialize(TournamentTeam team)
        {
            Team = team;
            int index = 0;
            // For example, a team of four fills participants[0] to participants[3] and leaves
            // Participant5 to Participant8 uninitialized.
            foreach (TournamentParticipant participant in team.Participants)
            {
                // Each slot receives the same team colour; the uint is converted to Color once per
                // participant.
                participants[index].Initialize(participant, Color.FromUint(team.TeamColor));
                index++;
            }
            // The field is written directly, so no IsValid notification is raised.
            _isValid = true;
        }

        [DataSourceProperty]
        public bool IsValid
        {
            get {
                return _isValid;
            }
            set {
                if (value != _isValid)
                {
                    _isValid = value;
                    base.OnPropertyChangedWithValue(value, "IsValid");
                }
            }
        }

        [DataSourceProperty]
        public UCParticipantVM Participant1
        {
            get {
                return participants[0];
            }
            set {
                // Comparison is by reference: only a different view model object replaces the slot
                // and notifies.
                if (value != participants[0])
                {
                    participants[0] = value;
                    base.OnPropertyChangedWithValue(value, "Participant1");
                }
            }
        }

        [DataSourceProperty]
        public UCParticipantVM Participant2
        {
            get {
                return participants[1];
            }
            set {
                if (value != participants[1])
                {
                    participants[1] = value;
                    base.OnPropertyChangedWithValue(value, "Participant2");
                }
            }
        }

        [DataSourceProperty]
        public UCParticipantVM Participant3
        {
            get {
                return participants[2];
            }
            set {
                if (value != participants[2])
                {
                    participants[2] = value;
                    base.OnPropertyChangedWithValue(value, "Participant3");
                }
            }
        }

        [DataSourceProperty]
        public UCParticipantVM Participant4
        {
            get {
                return participants[3];
            }
            set {
                if (value != participants[3])
                {
                    participants[3] = value;
                    base.OnPropertyChangedWithValue(value, "Participant4");
                }
            }
        }

        [DataSourceProperty]
        public UCParticipantVM Participant5
        {
            get {
                return participants[4];
            }
            set {
                if (value != participants[4])
                {
                    participants[4] = value;
                    base.OnPropertyChangedWithValue(value, "Participant5");
                }
            }
        }

        [DataSourceProperty]
        public UCParticipantVM Participant6
        {
            get {
                return participants[5];
            }
            set {
                if (value != participants[5])
                {
                    participants[5] = value;
                    base.OnPropertyChangedWithValue(value, "Participant6");
                }
            }
        }

        [DataSourceProperty]
        public UCParticipantVM Participant7
        {
            get {
                return participants[6];
            }
            set {
                if (value != participants[6])
                {
                    participants[6] = value;
                    base.OnPropertyChangedWithValue(value, "Participant7");
                }
            }
        }

        [DataSourceProperty]
        public UCParticipantVM Participant8
        {
            get {
                return participants[7];
            }
            set {
                if (value != participants[7])
                {
                    participants[7] = value;
                    base.OnPropertyChangedWithValue(value, "Participant8");
                }
            }
        }
    }
}
