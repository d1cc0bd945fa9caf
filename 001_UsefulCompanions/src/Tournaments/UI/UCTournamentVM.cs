/*
 * Top-level view model for the private tournament screen, with four round slots. The constructor
 * builds one round view model from each of the first four entries of logic.Rounds. Each of those
 * builds its own matches, which build their teams, which build their participants, so the whole
 * bracket is created in one pass. RefreshValues cascades the same way, from rounds to matches to
 * teams. CanPlayerJoin and IsTournamentIncomplete are constant true.
 */
using TaleWorlds.Library;
using TaleWorlds.CampaignSystem.TournamentGames;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Localization;

namespace UsefulCompanions.Tournaments.UI
{
    class UCTournamentVM : ViewModel
    {
        private UCMatchVM _currentMatch;

        /// <summary>
        /// Backing store for Round1 to Round4. The constructor fills it through the property
        /// setters, so each assignment raises its notification.
        /// </summary>
        private UCRoundVM[] rounds = new UCRoundVM[4];
        private bool _isCurrentMatchActive;

        /// <summary>
        /// Fills the four round slots from the tournament's rounds.
        /// </summary>
        public UCTournamentVM(UCPrivateTournament logic)
        {
            // logic.Rounds must hold at least four rounds. Each title is resolved through
            // localization from its {=id} key, with the text after the key as the fallback.
            Round1 = new UCRoundVM(new TextObject("{=UCTr0001}First round").ToString(), logic.Rounds[0]);
            Round2 = new UCRoundVM(new TextObject("{=UCTr0002}Second round").ToString(), logic.Rounds[1]);
            Round3 = new UCRoundVM(new TextObject("{=UCTr0003}Third round").ToString(), logic.Rounds[2]);
            Round4 = new UCRoundVM(new TextObject("{=UCTr0004}Final round").ToString(), logic.Rounds[3]);
        }

        public override void RefreshValues()
        {
            base.RefreshValues();
            // Each round refreshes its own matches, and those refresh their teams. The constructor
            // guarantees that all four rounds are set.
            Round1.RefreshValues();
            Round2.RefreshValues();
            Round3.RefreshValues();
            Round4.RefreshValues();
        }

        /// <summary>
        /// This mirrors IsTournamentIncomplete, which is constant true, so the result is true.
        /// </summary>
        private bool PlayerCanJoinMatch()
        {
            if (IsTournamentIncomplete)
            {
                return true;
            }
            return false;
        }

        [DataSourceProperty]
        public bool CanPlayerJoin
        {
            get {
                return true;
            }
        }

        [DataSourceProperty]
        public bool IsTournamentIncomplete
        {
            get {
                return true;
            }
        }

        [DataSourceProperty]
        public UCRoundVM Round1
        {
            get {
                return rounds[0];
            }
            set {
                if (value != rounds[0])
                {
                    rounds[0] = value;
                    base.OnPropertyChangedWithValue(value, "Round1");
                }
            }
        }

        [DataSourceProperty]
        public UCRoundVM Round2
        {
            get {
                return rounds[1];
            }
            set {
                if (value != rounds[1])
                {
                    rounds[1] = value;
                    base.OnPropertyChangedWithValue(value, "Round2");
                }
            }
        }

        [DataSourceProperty]
        public UCRoundVM Round3
        {
            get {
                return rounds[2];
            }
            set {
                if (value != rounds[2])
                {
                    rounds[2] = value;
                    base.OnPropertyChangedWithValue(value, "Round3");
                }
            }
        }

        [DataSourceProperty]
        public UCRoundVM Round4
        {
            get {
                return rounds[3];
            }
            set {
                if (value != rounds[3])
                {
                    rounds[3] = value;
                    base.OnPropertyChangedWithValue(value, "Round4");
                }
            }
        }

        [DataSourceProperty]
        public bool IsCurrentMatchActive
        {
            get
            {
                return _isCurrentMatchActive;
            }
            set
            {
                // Unlike the other setters there is no equality check, so every assignment
                // notifies even if the value is unchanged.
                this._isCurrentMatchActive = value;
                base.OnPropertyChangedWithValue(value, "IsCurrentMatchActive");
            }
        }

        [DataSourceProperty]
        public string TournamentTitle { get; }

        [DataSourceProperty]
        public string JoinTournamentText { get; }

        [DataSourceProperty]
        public string SkipRoundText { get; }

        [DataSourceProperty]
        public string WatchRoundText { get; }

        [DataSourceProperty]
        public string LeaveText { get; }
    }
}
