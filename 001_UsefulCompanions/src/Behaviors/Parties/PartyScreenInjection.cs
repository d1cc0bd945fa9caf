/*
 * Lets clan members be moved between two parties of the same clan on the party screen, while
 * keeping the two leaders and any party role holders fixed. When the tutorial context switches to
 * the party screen, InjectPartyScreen checks the mode and that both leaders are heroes of one
 * clan. It then stores both owner parties and the screen's existing transfer rule, and installs
 * ClanManageTroopTransferableDelegate in place of that rule. Finally it recomputes the transfer
 * flag on every troop already shown and marks the clan screen as open on UCParties.
 */
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.ViewModelCollection.Party;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.SaveSystem;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.ScreenSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.Library;
using TaleWorlds.CampaignSystem.ViewModelCollection.ClanManagement;
using TaleWorlds.Core.ViewModelCollection.Generic;
using TaleWorlds.Engine;
using TaleWorlds.Localization;
using TaleWorlds.SaveSystem.Load;
using TaleWorlds.Core.ViewModelCollection.Information;
using System;
using static TaleWorlds.CampaignSystem.Party.PartyScreenLogic;

namespace UsefulCompanions.Behaviors.Parties
{
    public class PartyScreenInjection : CampaignBehaviorBase
    {
        /// <summary>
        /// Set by InjectPartyScreen and read by the delegate. The delegate depends on them, so it
        /// must not be called before an injection has run. SyncData saves nothing, so these only
        /// live for the session.
        /// </summary>
        PartyBase leftParty, rightParty;

        /// <summary>
        /// The transfer rule the screen had before injection. Non-hero troops are still judged by
        /// it.
        /// </summary>
        IsTroopTransferableDelegate decorated;

        public override void SyncData(IDataStore dataStore)
        {
        }

        public override void RegisterEvents()
        {
            Game.Current.EventManager.RegisterEvent<TutorialContextChangedEvent>(InjectPartyScreen);
        }

        public void InjectPartyScreen(TutorialContextChangedEvent eve)
        {
            if(eve.NewContext !=  TutorialContexts.PartyScreen)
            {
                return;
            }

            // Only the normal and troop-management screen modes are patched. Other modes, such as
            // trading prisoners or donating, keep their own rules.
            PartyScreenMode currMode = PartyScreenManager.Instance.CurrentMode;
            if (currMode != PartyScreenMode.TroopsManage && currMode != PartyScreenMode.Normal)
                return;

            if (PartyScreenManager.PartyScreenLogic.LeftPartyLeader == null || PartyScreenManager.PartyScreenLogic.RightPartyLeader == null ||
                !PartyScreenManager.PartyScreenLogic.LeftPartyLeader.IsHero || !PartyScreenManager.PartyScreenLogic.RightPartyLeader.IsHero)
                return;

            if (PartyScreenManager.PartyScreenLogic.LeftPartyLeader.HeroObject.Clan !=
                PartyScreenManager.PartyScreenLogic.RightPartyLeader.HeroObject.Clan)
                return;

            leftParty = PartyScreenManager.PartyScreenLogic.LeftOwnerParty;
            rightParty = PartyScreenManager.PartyScreenLogic.RightOwnerParty;
            // The old delegate must be captured before the assignment below. Otherwise non-hero
            // checks would call the replacement itself.
            decorated = PartyScreenManager.PartyScreenLogic.IsTroopTransferableDelegate;

            PartyScreenManager.PartyScreenLogic.IsTroopTransferableDelegate = 
                ClanManageTroopTransferableDelegate;

            // The troop view models were built before the delegate was swapped, so their transfer
            // flags are stale. The party view model is found through the focused Gauntlet layer's
            // movie list; if several movies are named PartyScreen, the last one wins.
            var moviesAndDataSources = ((GauntletLayer)ScreenManager.FocusedLayer).MoviesAndDataSources;
            PartyVM partyVM = null;
            foreach (Tuple<IGauntletMovie, ViewModel> ds in moviesAndDataSources)
            {
                if (ds.Item1.MovieName == "PartyScreen")
                    partyVM = (PartyVM)ds.Item2;
            }

            foreach (PartyCharacterVM p in partyVM.MainPartyTroops)
            {
                p.IsTroopTransferrable = ClanManageTroopTransferableDelegate(
                    p.Troop.Character, p.Type, p.Side, leftParty);
            }
            foreach (PartyCharacterVM p in partyVM.OtherPartyTroops)
            {
                p.IsTroopTransferrable = ClanManageTroopTransferableDelegate(
                    p.Troop.Character, p.Type, p.Side, leftParty);
            }


            UCParties.instance.clanScreen = true;
            UCParties.instance.currParty = PartyScreenManager.PartyScreenLogic.LeftPartyLeader.HeroObject;
        }

        /// <summary>
        /// Heroes are judged here and everything else goes to the previous rule. A hero other than
        /// either leader can move, unless it fills the engineer, quartermaster, scout or surgeon
        /// role of a non-caravan mobile party on either side. For example, the left party's surgeon
        /// stays put, while a companion with no role is transferable.
        /// </summary>
        public bool ClanManageTroopTransferableDelegate(
            CharacterObject character, PartyScreenLogic.TroopType type,
            PartyScreenLogic.PartyRosterSide side, PartyBase LeftOwnerParty)
        {
            if (character.IsHero)
            {
                if (PartyScreenManager.PartyScreenLogic.RightPartyLeader == character ||
                PartyScreenManager.PartyScreenLogic.LeftPartyLeader == character)
                    return false;
                else
                {
                    Hero h = character.HeroObject;

                    if (leftParty.IsMobile && !leftParty.MobileParty.IsCaravan)
                    {
                        MobileParty m = leftParty.MobileParty;
                        if (m.EffectiveEngineer == h || m.EffectiveQuartermaster == h || m.EffectiveScout == h ||
                            m.EffectiveSurgeon == h)
                            return false;
                    }
                    if (rightParty.IsMobile && !rightParty.MobileParty.IsCaravan)
                    {
                        MobileParty m = rightParty.MobileParty;
                        if (m.EffectiveEngineer == h || m.EffectiveQuartermaster == h || m.EffectiveScout == h ||
                            m.EffectiveSurgeon == h)
                            return false;
                    }
                    return true;
                }
            }
            else
                return decorated(character, type, side, LeftOwnerParty);
        }
    }

}
