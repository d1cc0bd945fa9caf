/*
 * Keeps the campaign stocked with recruitable wanderers. On a new or loaded game it collects
 * wanderer templates with useful traits or skills and reads the minimum wanderer count from the
 * configuration. Each week it compares that minimum with the living wanderers and creates new ones
 * in towns with no recruitable hero, until the minimum is first reached. It also moves recruitable
 * heroes beyond the fifth in a town to towns holding fewer than two.
 */
using NoHarmony2;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using UsefulCompanions.Utils;


namespace UsefulCompanions
{
    class UCWanderers : CampaignBehaviorBase
    {
        /// <summary>
        /// Template pool for new wanderers; UCWandererInit appends to it and UCCreateWanderers
        /// draws from it with GetRandomElement.
        /// </summary>
        internal List<CharacterObject> ucwanderers = new List<CharacterObject>();
        private ushort minwanderers;
        /// <summary>
        /// Once the living wanderer count reaches the minimum, this stays false for this behavior
        /// instance; it is not saved, since SyncData stores nothing.
        /// </summary>
        private bool generatemore = true;
            
        public override void RegisterEvents()
        {
            CampaignEvents.OnNewGameCreatedEvent.AddNonSerializedListener(this, UCWandererInit);
            CampaignEvents.OnGameLoadedEvent.AddNonSerializedListener(this, UCWandererInit);
            CampaignEvents.WeeklyTickEvent.AddNonSerializedListener(this, WeeklyTickEvent);
        }
        
        public override void SyncData(IDataStore dataStore)
        {
        }

        void WeeklyTickEvent()
        {
            UCWandererManagement();
        }

        void UCWandererInit(CampaignGameStarter game)
        {
            List<CharacterObject> RawList = Campaign.Current.ObjectManager.GetObjectTypeList<CultureObject>()
                .Where((CultureObject c) => c != null && c.IsInitialized)
                .SelectMany((CultureObject x) => x.NotableAndWandererTemplates)
                .Where((CharacterObject y) => y.Occupation == Occupation.Wanderer && y.IsTemplate).ToList();
            foreach(CharacterObject c in RawList)
            {
                // A template is kept if any of the six traits is above 0, any of the five listed
                // skills is above 50, or Trade is above 50. Only templates with none of these are
                // dropped.
                if(!(UCHeroManip.GetTraitLevel(c, "Surgeon") <= 0 &&
                   UCHeroManip.GetTraitLevel(c, "Manager") <= 0 &&
                   UCHeroManip.GetTraitLevel(c, "EngineerSkills") <= 0 &&
                   UCHeroManip.GetTraitLevel(c, "Politician") <= 0 &&
                   UCHeroManip.GetTraitLevel(c, "ScoutSkills") <= 0 &&
                   UCHeroManip.GetTraitLevel(c, "Blacksmith") <= 0 &&
                   c.GetSkillValue(DefaultSkills.Scouting) <= 50 &&
                   c.GetSkillValue(DefaultSkills.Medicine) <= 50 &&
                   c.GetSkillValue(DefaultSkills.Steward) <= 50 &&
                   c.GetSkillValue(DefaultSkills.Engineering) <= 50 &&
                   c.GetSkillValue(DefaultSkills.Crafting) <= 50) ||
                   c.GetSkillValue(DefaultSkills.Trade) > 50)
                    ucwanderers.Add(c);
            }
            minwanderers = (ushort)NHLoader.instance.configMod["wanderers_min_spawn"].Item1;
        }

        void UCWandererManagement()
        {
            int delta = minwanderers - Hero.AllAliveHeroes.Where((Hero w) => w.IsWanderer).Count();
            if(generatemore && delta <= 0) generatemore = false;
            List<Town> Tlist = new List<Town>();
            List<Hero> htomove = new List<Hero>();
            List<Settlement> stospawn = new List<Settlement>();
            foreach(Town t in Town.AllTowns)
            {
                int recruitable = t.Settlement.HeroesWithoutParty.Where((Hero wdr) => wdr.CanBeCompanion).Count();
                // Once generation has stopped, a town with no recruitable hero becomes a move
                // target instead.
                if(recruitable < 1 && generatemore)
                    Tlist.Add(t);
                else if (recruitable < 2)
                    stospawn.Add(t.Settlement);
                if(recruitable < 5) continue;
                // Counts recruitable heroes from the end of the list: the first five found stay
                // and every later one is queued to move. Example: seven recruitable heroes queue
                // two.
                for(int i = 0, j = t.Settlement.HeroesWithoutParty.Count - 1; j >= 0; j--)
                {
                    if(t.Settlement.HeroesWithoutParty[j].CanBeCompanion)
                    {
                        if(i >= 5) htomove.Add(t.Settlement.HeroesWithoutParty[j]);
                        else i++;
                    }
                }
            }
            UCCreateWanderers(Tlist, delta);
            WandererManagementTask(htomove, stospawn);
        }

        private void UCCreateWanderers(List<Town> Tlist, int delta)
        {
            if(!generatemore) return;
            Tlist.Shuffle();
            foreach(Town t in Tlist)
            {
                // delta caps creation. With a minimum of 30 and 27 living wanderers, at most three
                // towns get a new hero, one each.
                if(delta <= 0) break;
                CharacterObject c = ucwanderers.GetRandomElement();
                Hero w = UCHeroManip.UCCreateNewWanderer(t.Settlement, c);
                EnterSettlementAction.ApplyForCharacterOnly(w, t.Settlement);
                CampaignEventDispatcher.Instance.OnHeroCreated(w, false);
                delta--;
            }
        }

        private void WandererManagementTask(List<Hero> htomove, List<Settlement> stospawn)
        {
            // Each target settlement, taken from the end of the list, receives at most one hero
            // per week. The loop stops when targets or queued heroes run out, and leftover heroes
            // stay where they are.
            for(int i = stospawn.Count - 1; i >= 0 && htomove.Count > 0; i--)
            {
                if(htomove[0].CurrentSettlement != null)
                {
                    LeaveSettlementAction.ApplyForCharacterOnly(htomove[0]);
                }
                EnterSettlementAction.ApplyForCharacterOnly(htomove[0], stospawn[i]);
                htomove.RemoveAt(0);
            }
        }

    }
}
