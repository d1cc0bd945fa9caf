/*
 * Records, for each player-clan hero who leads a party, a snapshot of that party's companions,
 * role holders, objective, caravan flag and home settlement, and stores these snapshots in the
 * save. Snapshots are taken at session launch for leaders not yet recorded, and refreshed when the
 * player goes from the clan screen back to the map. RebuildParties later walks the records: for a
 * leader who is free and without a party, it creates a new party, restores its settings,
 * companions and roles, and prunes records of heroes who can no longer lead. DisbandParty drops a
 * record when a player-clan party with a leader disbands. State shared across these methods: the
 * static instance, UCPartyList, currParty and clanScreen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.CampaignSystem.Roster; 
using TaleWorlds.CampaignSystem.ViewModelCollection.ClanManagement;
using TaleWorlds.Core.ViewModelCollection.Selection;
using TaleWorlds.Core.ViewModelCollection;
using TaleWorlds.CampaignSystem.ViewModelCollection;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Settlements;
using System.Windows.Input;
using TaleWorlds.CampaignSystem.ViewModelCollection.ClanManagement.Categories;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.SaveSystem;
using NoHarmony2;

namespace UsefulCompanions.Behaviors.Parties
{
    public class UCParties : CampaignBehaviorBase
    {
        /// <summary>
        /// Set by both constructors, so other code can reach the most recently created behavior.
        /// </summary>
        public static UCParties instance;
        /// <summary>
        /// Keyed by party leader, so each leader has at most one snapshot; SyncData persists it,
        /// which is why the type definer registers this dictionary type.
        /// </summary>
        public Dictionary<Hero, UCPartySave> UCPartyList = new Dictionary<Hero, UCPartySave>();
        /// <summary>
        /// When set, only this hero's party is re-snapshotted on leaving the clan screen; when
        /// null, every leader is refreshed.
        /// </summary>
        public Hero currParty;
        /// <summary>
        /// True from entering the clan screen until the next switch to the map window, so map
        /// transitions from other screens trigger no refresh.
        /// </summary>
        public bool clanScreen=false;
        public UCParties(String stringId) : base(stringId)
        {
            instance = this;
        }
        public UCParties()
        {
            instance = this;
        }

        public override void RegisterEvents()
        {
            // Snapshots wait for session launch so that clan and party data are already loaded.
            CampaignEvents.OnAfterSessionLaunchedEvent.AddNonSerializedListener(this, Initialize);
            // Tutorial context changes are how the clan screen opening and closing is detected.
            Game.Current.EventManager.RegisterEvent<TutorialContextChangedEvent>(ScreenWatch);
            CampaignEvents.OnPartyDisbandedEvent.AddNonSerializedListener(this, DisbandParty);
            CampaignEvents.OnPartyLeaderChangeOfferCanceledEvent.AddNonSerializedListener(this, ChangeLeader);
        }

        public override void SyncData(IDataStore dataStore)
        {
            // One call both writes on save and reads on load; the key must stay the same for
            // existing saves to load their records.
            dataStore.SyncData("UC_parties", ref UCPartyList);
        }
        /// <summary>
        /// The base id, and the id 2 given to the snapshot class, must stay unchanged or saved
        /// records can no longer be matched on load.
        /// </summary>
        public class UCPartiesTypeDefiner : SaveableTypeDefiner
        {
            public UCPartiesTypeDefiner() :
              base(2059129627)
            {
            }

            protected override void DefineClassTypes()
            {
                AddClassDefinition(typeof(UCPartySave), 2, null);
            }
            protected override void DefineContainerDefinitions()
            {
                ConstructContainerDefinition(typeof(Dictionary<Hero, UCPartySave>));
            }
        }
        public class UCPartySave
        {
            /// <summary>
            /// Collects every roster hero except the leader, then keeps a role holder only if they
            /// are in that list. Example: leader A with companions B and C, B the effective scout,
            /// A the effective surgeon, gives heroList [B, C], scout B, surgeon null.
            /// </summary>
            public UCPartySave(MobileParty party)
            {
                rebuild = true;

                foreach (TroopRosterElement t in party.Party.MemberRoster.GetTroopRoster())
                {
                    if (t.Character.IsHero && t.Character.HeroObject != party.LeaderHero) heroList.Add(t.Character.HeroObject);
                }
                if (party.EffectiveEngineer!=party.LeaderHero && heroList.Contains(party.EffectiveEngineer)) engineer = party.EffectiveEngineer;
                if (party.EffectiveQuartermaster != party.LeaderHero && heroList.Contains(party.EffectiveQuartermaster)) quarterMaster = party.EffectiveQuartermaster;
                if (party.EffectiveScout != party.LeaderHero && heroList.Contains(party.EffectiveScout)) scout = party.EffectiveScout;
                if (party.EffectiveSurgeon!=party.LeaderHero && heroList.Contains(party.EffectiveSurgeon)) surgeon = party.EffectiveSurgeon;
                objective = party.Objective;
                iscaravan = party.IsCaravan;
                origin = party.HomeSettlement;
            }
            /// <summary>
            /// The SaveableField ids identify fields in the save; changing or reusing one breaks
            /// loading of existing records.
            /// </summary>
            [SaveableField(1)]
            public Hero engineer =null;
            [SaveableField(2)]
            public Hero quarterMaster = null;
            [SaveableField(3)]
            public Hero scout = null;
            [SaveableField(4)]
            public Hero surgeon = null;
            [SaveableField(5)]
            public bool rebuild = false;
            [SaveableField(6)]
            public bool iscaravan = false;
            [SaveableField(7)]
            public Settlement origin = null;
            [SaveableField(8)]
            public MobileParty.PartyObjective objective;
            [SaveableField(9)]
            public List<Hero> heroList = new List<Hero>();


        }
        /// <summary>
        /// With init true, only leaders without a record are added, so snapshots loaded from the
        /// save are kept as they are.
        /// </summary>
        public void Initialize(CampaignGameStarter gStart)
        {
            SaveParties();
        }
        public void ScreenWatch(TutorialContextChangedEvent eve)
        {
            // Clearing currParty on entry keeps a selection from an earlier visit from carrying
            // over.
            if (eve.NewContext==TutorialContexts.ClanScreen)
            {
                clanScreen = true;
                currParty = null;
            }
            else if (eve.NewContext == TutorialContexts.MapWindow && clanScreen)
            {
                // Without a chosen hero, all leaders are refreshed and existing records
                // overwritten (init false); otherwise only that hero's record is rebuilt.
                if (currParty ==null)
                {
                    SaveParties(false);
                }
                else
                {
                    UpdateParty(currParty);
                    currParty = null;
                }
                clanScreen = false;
            }
        }
        /// <summary>
        /// Replaces any record for h with a new snapshot of the party h belongs to, without
        /// checking that h leads it; does nothing if h has no party.
        /// </summary>
        public void UpdateParty(Hero h)
        {
            if (h.PartyBelongedTo == null) return;
            MobileParty party = h.PartyBelongedTo;
            UCPartyList[h] = new UCPartySave(party);
        }
        public void DisbandParty(MobileParty mob, Settlement set)
        {
            // Only player-clan parties with a leader can have records, so other parties are
            // ignored.
            if (mob == null || mob.ActualClan != Clan.PlayerClan || mob.LeaderHero == null) return;
            if(UCPartyList.ContainsKey(mob.LeaderHero))UCPartyList.Remove(mob.LeaderHero);
        }
        public void ChangeLeader(MobileParty mob)
        {
        }

        public void SaveParties(bool init=true)
        {
            // Union drops heroes that appear in both lists, so no leader is processed twice.
            foreach(Hero h in Clan.PlayerClan.Lords.Union(Clan.PlayerClan.Companions))
            {

                if (h.IsDead || h.IsDisabled || h.IsHumanPlayerCharacter) continue;
                MobileParty party = h.PartyBelongedTo;
                // Heroes who are in someone else's party, or in no party, get no record.
                if (party == null || party.LeaderHero == null || party.LeaderHero != h || party.LeaderHero.IsHumanPlayerCharacter) continue;
                if (UCPartyList.ContainsKey(party.LeaderHero))
                {
                    // In init mode an existing record is never overwritten.
                    if (init) continue;
                    UpdateParty(h);
                }
                else
                {
                    UCPartyList.Add(party.LeaderHero, new UCPartySave(party));

                }
            }
        }

        public void RebuildParties()
        {
            // The cast assumes the config entry's Item1 holds a bool.
            bool rebuildDisabled = (bool)NHLoader.instance.configMod["disable_party_rebuild"].Item1;
            if (rebuildDisabled) return;
            // Removals are gathered and applied after the loop, because removing from a dictionary
            // while enumerating it throws.
            List<Hero> removeList = new List<Hero>();
            foreach (KeyValuePair<Hero, UCPartySave> k in UCPartyList)
            {
                // Prisoners keep their record for a later call; heroes already leading their own
                // party need nothing.
                if (k.Key.HeroState==Hero.CharacterStates.Prisoner || k.Key.PartyBelongedTo!=null && k.Key.PartyBelongedTo.LeaderHero==k.Key) continue;
                // Caravan records are skipped but never removed here.
                if (k.Value.iscaravan) continue;
                // A hero who can no longer lead, or has left the clan, is reported in red and
                // their record dropped.
                if (k.Key.HeroState==Hero.CharacterStates.Dead || k.Key.HeroState == Hero.CharacterStates.Disabled || !k.Key.CanLeadParty() || k.Key.IsChild || k.Key.Clan !=Clan.PlayerClan)
                {
                    InformationManager.DisplayMessage(new InformationMessage($"{k.Key.Name}" + new TextObject(" can't lead a party anymore.").ToString(), Color.ConvertStringToColor("#ff0000ff")));
                    removeList.Add(k.Key);
                    continue;
                }

                // Only Active heroes are rebuilt; states not handled above leave the record
                // untouched for a later call.
                if (k.Key.HeroState == Hero.CharacterStates.Active)
                {
                    // An active hero already in another party is treated as busy and loses the
                    // record.
                    if(k.Key.PartyBelongedTo!=null)
                    {
                        removeList.Add(k.Key);
                        InformationManager.DisplayMessage(new InformationMessage($"{k.Key.Name}" + new TextObject(" is already busy and can't lead a party anymore.").ToString(), Color.ConvertStringToColor("#ff0000ff")));
                        continue;
                    }
                    //Give him some gold
                    GiveGoldAction.ApplyBetweenCharacters(null,k.Key,3000,true);
                    // The new player-clan party is led by the hero; its home settlement and
                    // objective are then restored from the snapshot, and its AI is set to hold.
                    MobileParty newParty = Clan.PlayerClan.CreateNewMobileParty(k.Key);
                    
                    newParty.SetCustomHomeSettlement(k.Value.origin);
                    newParty.Ai.SetMoveModeHold();
                    
                    newParty.SetPartyObjective(k.Value.objective);
                    // Rejected heroes are removed from heroList only after the loop, since
                    // heroList is being enumerated.
                    List<Hero> noBelongingHero = new List<Hero>();
                    foreach (Hero h in k.Value.heroList)
                    {
                        // Dead, disabled, child or out-of-clan companions are reported in red;
                        // prisoners, governors, party leaders and role holders are reported as
                        // busy.
                        if (h.IsDead || h.IsDisabled || h.IsChild || h.Clan != Clan.PlayerClan)
                        {
                            InformationManager.DisplayMessage(new InformationMessage($"{h.Name}" + new TextObject($" can't join {k.Key.Name}'s party anymore.").ToString(), Color.ConvertStringToColor("#ff0000ff")));
                            noBelongingHero.Add(h);
                            continue;
                        }
                        else if (h.IsPrisoner || h.GovernorOf!=null || (h.PartyBelongedTo !=null && (h.PartyBelongedTo.LeaderHero==h ||HasRole(h))))
                        {
                            InformationManager.DisplayMessage(new InformationMessage($"{h.Name}" + new TextObject($" is already busy and can't join {k.Key.Name}'s party.").ToString()));
                            noBelongingHero.Add(h);
                            continue;
                        }
                        // The hero is taken out of any current roster before being added, so they
                        // are not in two parties at once.
                        h.ChangeState(Hero.CharacterStates.Active);
                        if (h.PartyBelongedTo != null)
                        {
                            
                            h.PartyBelongedTo.MemberRoster.RemoveTroop(h.CharacterObject);
                        }
                        newParty.AddElementToMemberRoster(h.CharacterObject, 1);
                        
                    }
                    if(!noBelongingHero.IsEmpty())
                    {
                        foreach(Hero h in noBelongingHero)
                        {
                            k.Value.heroList.Remove(h);
                        }
                    }
                    // A role is restored only if its holder ended up in the new party, which skips
                    // heroes rejected above, and does not already hold that role.
                    if(k.Value.quarterMaster !=null && k.Value.quarterMaster != newParty.EffectiveQuartermaster && k.Value.quarterMaster.PartyBelongedTo==newParty) newParty.SetPartyQuartermaster(k.Value.quarterMaster);
                    if(k.Value.engineer != null && k.Value.engineer != newParty.EffectiveEngineer && k.Value.engineer.PartyBelongedTo == newParty) newParty.SetPartyEngineer(k.Value.engineer);
                    if(k.Value.scout != null && k.Value.scout != newParty.EffectiveScout && k.Value.scout.PartyBelongedTo == newParty) newParty.SetPartyScout(k.Value.scout);
                    if(k.Value.surgeon != null && k.Value.surgeon != newParty.EffectiveSurgeon && k.Value.surgeon.PartyBelongedTo == newParty) newParty.SetPartySurgeon(k.Value.surgeon);
                    InformationManager.DisplayMessage(new InformationMessage($"{k.Key.Name}" + new TextObject(" is gathering a new party.").ToString()));
                }

            }

            // Applies the removals collected during the loop.
            if (!removeList.IsEmpty())
            {
                foreach (Hero h in removeList)
                {
                    UCPartyList.Remove(h);
                }
            }
        }

        /// <summary>
        /// True when h holds any of the four roles in the party h belongs to; RebuildParties uses
        /// it to keep role holders in their current party.
        /// </summary>
        public bool HasRole(Hero h)
        {
            if (h.PartyBelongedTo == null) return false;
            else if (h.PartyBelongedTo.EffectiveEngineer == h) return true;
            else if (h.PartyBelongedTo.EffectiveQuartermaster == h) return true;
            else if (h.PartyBelongedTo.EffectiveScout == h) return true;
            else if (h.PartyBelongedTo.EffectiveSurgeon == h) return true;
            else return false;
        }

        /// <summary>
        /// Clears every role that h holds in p, more than one if h holds several; p defaults to h's
        /// own party, and nothing happens if h has none.
        /// </summary>
        public void RemoveRole(Hero h, MobileParty p = null)
        {
            if (p == null)
            {
                if (h.PartyBelongedTo == null) return;
                p = h.PartyBelongedTo;
            }
            if (p.EffectiveEngineer == h) p.SetPartyEngineer(null);
            if (p.EffectiveQuartermaster == h) p.SetPartyQuartermaster(null);
            if (p.EffectiveScout == h) p.SetPartyScout(null);
            if (p.EffectiveSurgeon == h) p.SetPartySurgeon(null);
        }

    }
}
