/*
 * View model for one participant slot in the bracket: name, team colour, portrait, and dead and
 * main-hero flags. The constructor starts with a Null-type portrait so the Visual binding has an
 * object before any participant is assigned. Initialize always records the participant, colour and
 * IsInitialized. The name, portrait, IsValid and IsMainHero are filled only for a non-null
 * participant, so an empty slot ends up initialized but not valid. Setters notify only when the
 * value actually changes.
 */
using TaleWorlds.CampaignSystem.Issues;
using TaleWorlds.CampaignSystem.TournamentGames;
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace UsefulCompanions.Tournaments.UI
{
    class UCParticipantVM : ViewModel
    {
        public TournamentParticipant Participant { get; private set; }

        private bool _isValid = false;
        private bool _isDead = false;
        private string _name;
        private Color _teamColor;
        private bool _isInitialized = false;
        private bool _isMainHero;
        private ImageIdentifierVM _visual;

        public UCParticipantVM()
        {
            // Placeholder portrait that Initialize replaces once a participant is known.
            _visual = new ImageIdentifierVM(ImageIdentifierType.Null);
        }

        public void Initialize(TournamentParticipant tp, Color teamColor)
        {
            // A null tp is accepted here and simply clears the slot's participant.
            Participant = tp;
            TeamColor = teamColor;
            // This is set even when tp is null, which leaves a null participant with IsInitialized
            // true and IsValid false.
            IsInitialized = true;

            if (tp != null)
            {
                // The name is taken as a plain string at this moment; a later rename of the
                // character is not picked up unless Initialize runs again.
                Name = Participant.Character.Name.ToString();
                // The character code is built from the participant's character and wrapped in a
                // fresh identifier, replacing the constructor's placeholder.
                CharacterCode tournamentEntityCode = CharacterCode.CreateFrom(Participant.Character);
                Visual = new ImageIdentifierVM(tournamentEntityCode);
                IsValid = true;
                // True only when the participant's character is the player's own.
                IsMainHero = Participant.Character.IsPlayerCharacter;
            }
        }

        [DataSourceProperty]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (value != _name)
                {
                    _name = value;
                    base.OnPropertyChangedWithValue(value, "Name");
                }
            }
        }

        [DataSourceProperty]
        public Color TeamColor
        {
            get
            {
                return _teamColor;
            }
            set
            {
                // Colours are compared by value, so re-initializing with the same team colour
                // raises no TeamColor notification.
                if (value != _teamColor)
                {
                    _teamColor = value;
                    base.OnPropertyChangedWithValue(value, "TeamColor");
                }
            }
        }


        [DataSourceProperty]
        public bool IsInitialized
        {
            get
            {
                return _isInitialized;
            }
            set
            {
                if (value != _isInitialized)
                {
                    _isInitialized = value;
                    base.OnPropertyChangedWithValue(value, "IsInitialized");
                }
            }
        }

        [DataSourceProperty]
        public bool IsValid
        {
            get
            {
                return _isValid;
            }
            set
            {
                if (value != _isValid)
                {
                    _isValid = value;
                    base.OnPropertyChangedWithValue(value, "IsValid");
                }
            }
        }

        [DataSourceProperty]
        public bool IsDead
        {
            get
            {
                return _isDead;
            }
            set
            {
                if (value != _isDead)
                {
                    _isDead = value;
                    base.OnPropertyChangedWithValue(value, "IsDead");
                }
            }
        }


        [DataSourceProperty]
        public bool IsMainHero
        {
            get
            {
                return _isMainHero;
            }
            set
            {
                if (value != _isMainHero)
                {
                    _isMainHero = value;
                    base.OnPropertyChangedWithValue(value, "IsMainHero");
                }
            }
        }

        [DataSourceProperty]
        public ImageIdentifierVM Visual
        {
            get
            {
                return _visual;
            }
            set
            {
                // A new identifier is created on every Initialize with a participant, so this
                // comparison passes and the portrait is re-notified each time.
                if (value != _visual)
                {
                    this._visual = value;
                    base.OnPropertyChangedWithValue(value, "Visual");
                }
            }
        }
    }
}
