/*
 * Drives the module's party-rebuild, wanderer, hero-creation and helper code through game actions
 * and GameHost day, screen and save steps. It then reads the result from
 * UCParties.instance.UCPartyList, from hero and party state and from the messages shown. A clan
 * party's record is kept under its leader's hero and lists its other heroes, scout and origin.
 * Passing days with the leader free rebuilds the party from that record, while death, busy or
 * captured companions, disbanding and the rebuild option change or drop it. Other tests pass whole
 * weeks to check wanderer spawning and redistribution, and call HeroCreator and the hero-creation
 * behaviour to check skills derived from traits.
 */
using System.Linq;
using Host;
using MountAndBlade.CampaignBehaviors;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using UsefulCompanions.Behaviors.Parties;
using UsefulCompanions.Utils;
using Xunit;

namespace Tests
{
    /// <summary>Jobs 22 to 24 and 26: party rebuild, wanderers, hero creation and the public helpers.</summary>
    public class PartyTests
    {
        /// <summary>
        /// Returns the saved record kept for this leader, or null when the module holds none.
        /// </summary>
        static UCParties.UCPartySave Record(Hero leader) => UCParties.instance.UCPartyList.TryGetValue(leader, out var r) ? r : null;

        /// <summary>
        /// Removes the war party and makes CompanionB, whose record the tests read, a prisoner of
        /// the rival party.
        /// </summary>
        static void DestroyAndCapture(World w)
        {
            w.WarParty.RemoveParty();
            TakePrisonerAction.Apply(w.RivalParty.Party, w.CompanionB);
        }

        [Fact]
        public void ADestroyedPartyIsRebuiltOnceItsLeaderIsFree()
        {
            World w = Play.Start();
            // Before any loss the record already lists CompanionC as member and scout.
            Assert.Equal(new[] { w.CompanionC }, Record(w.CompanionB).heroList);
            Assert.Equal(w.CompanionC, Record(w.CompanionB).scout);
            DestroyAndCapture(w);
            // Two days in captivity: no party is made while the leader is a prisoner.
            GameHost.PassDays(2);
            Assert.Null(w.CompanionB.PartyBelongedTo);
            EndCaptivityAction.ApplyByReleasing(w.CompanionB);
            // Gold is read after release so the 3000 granted on rebuild can be checked exactly.
            int gold = w.CompanionB.Gold;
            GameHost.PassDays(1);

            MobileParty party = w.CompanionB.PartyBelongedTo;
            Assert.Equal(w.CompanionB, party.LeaderHero);
            Assert.Equal(gold + 3000, w.CompanionB.Gold);
            Assert.Equal(party, w.CompanionC.PartyBelongedTo);
            // The rebuilt party gets CompanionC back as scout and TownNorth as home settlement, as
            // the record held.
            Assert.Equal(w.CompanionC, party.EffectiveScout);
            Assert.Equal(w.TownNorth, party.HomeSettlement);
            Assert.Contains("companion_b is gathering a new party.", Play.Messages);
        }

        [Fact]
        public void ALeaderWhoCannotLeadIsReportedAndDropped()
        {
            World w = Play.Start();
            DestroyAndCapture(w);
            // Killing the leader after capture makes the daily pass report it and remove the
            // record.
            w.CompanionB.ChangeState(Hero.CharacterStates.Dead);
            GameHost.PassDays(1);
            Assert.Contains("companion_b can't lead a party anymore.", Play.Messages);
            Assert.Null(Record(w.CompanionB));
        }

        [Fact]
        public void ABusyCompanionIsLeftWhereItIs()
        {
            World w = Play.Start();
            DestroyAndCapture(w);
            EndCaptivityAction.ApplyByReleasing(w.CompanionB);
            // As a governor, CompanionC is left in place: it is dropped from heroList and a
            // message names both heroes.
            w.TownSouth.Town.Governor = w.CompanionC;
            GameHost.PassDays(1);
            Assert.Null(w.CompanionC.PartyBelongedTo);
            Assert.Empty(Record(w.CompanionB).heroList);
            Assert.Contains("companion_c is already busy and can't join companion_b's party.", Play.Messages);
        }

        [Fact]
        public void ACompanionWhoCanNoLongerJoinIsReportedAndDropped()
        {
            World w = Play.Start();
            DestroyAndCapture(w);
            EndCaptivityAction.ApplyByReleasing(w.CompanionB);
            // A dead companion is also dropped from heroList, with its own message.
            w.CompanionC.ChangeState(Hero.CharacterStates.Dead);
            GameHost.PassDays(1);
            Assert.Contains("companion_c can't join companion_b's party anymore.", Play.Messages);
            Assert.Empty(Record(w.CompanionB).heroList);
        }

        [Fact]
        public void ACapturedCompanionStaysWithItsCaptor()
        {
            World w = Play.Start();
            DestroyAndCapture(w);
            // CompanionC is captured too; after the rebuild it is still the rival party's
            // prisoner, not a member.
            TakePrisonerAction.Apply(w.RivalParty.Party, w.CompanionC);
            EndCaptivityAction.ApplyByReleasing(w.CompanionB);
            GameHost.PassDays(1);
            Assert.True(w.CompanionC.IsPrisoner);
            Assert.Null(w.CompanionC.PartyBelongedTo);
            Assert.Equal(w.RivalParty.Party, w.CompanionC.PartyBelongedToAsPrisoner);
        }

        [Fact]
        public void ADisbandedPartyLosesItsRecordAndTheOptionStopsRebuilds()
        {
            World w = Play.Start();
            // Disbanding removes the record at once, with no days passed.
            DisbandPartyAction.ApplyDisband(w.WarParty);
            Assert.Null(Record(w.CompanionB));

            // A fresh campaign with the option set: removing the party and passing a day builds
            // nothing.
            w = Play.Start("disable_party_rebuild=true");
            w.WarParty.RemoveParty();
            GameHost.PassDays(1);
            Assert.Null(w.CompanionB.PartyBelongedTo);
        }

        [Fact]
        public void RecordsAreRefreshedAfterTheClanScreenAndSurviveSaveAndLoad()
        {
            World w = Play.Start();
            // CompanionA moves from the main party into the war party before the clan screen, so
            // the refreshed record lists C then A, with the new hero appended.
            w.MainParty.MemberRoster.RemoveTroop(w.CompanionA.CharacterObject);
            w.WarParty.AddElementToMemberRoster(w.CompanionA.CharacterObject, 1);
            GameHost.OpenClanScreen();
            GameHost.ReturnToMap();
            // Save and load keep heroList, scout and origin.
            GameHost.SaveAndLoad();
            var record = Record(w.CompanionB);
            Assert.Equal(new[] { w.CompanionC, w.CompanionA }, record.heroList);
            Assert.Equal(w.CompanionC, record.scout);
            Assert.Equal(w.TownNorth, record.origin);
        }

        [Fact]
        public void OnlyTheFirstMapReturnAfterTheClanScreenRefreshesRecords()
        {
            World w = Play.Start();
            // The refresh runs on the first map return after the clan screen. The roster change
            // made after it is not picked up by a second return.
            GameHost.OpenClanScreen();
            GameHost.ReturnToMap();
            w.MainParty.MemberRoster.RemoveTroop(w.CompanionA.CharacterObject);
            w.WarParty.AddElementToMemberRoster(w.CompanionA.CharacterObject, 1);
            GameHost.ReturnToMap();
            Assert.Equal(new[] { w.CompanionC }, Record(w.CompanionB).heroList);
        }

        /// <summary>
        /// Counts heroes staying in the settlement without a party who can be companions.
        /// </summary>
        static int Recruitable(Settlement s) => s.HeroesWithoutParty.Count(h => h.CanBeCompanion);

        [Fact]
        public void EachWeekTownsWithoutWanderersGetNewOnesUpToTheMinimum()
        {
            // The four companions and one free wanderer are alive: two are missing.
            World w = Play.Start("wanderers_min_spawn=7");
            // wanderer_far is the one free wanderer, placed in TownFar.
            w.NewHero("wanderer_far", Occupation.Wanderer, null, w.North).StayingInSettlement = w.TownFar;
            // After a week TownNorth and TownSouth each hold one made wanderer, filling the two
            // missing.
            GameHost.PassDays(7);
            Assert.Equal(1, Recruitable(w.TownNorth));
            Assert.Equal(1, Recruitable(w.TownSouth));
            // The made hero is active, of the north or south culture, and its armour, weapon and
            // horse carry the module's item modifiers.
            Hero made = w.TownNorth.HeroesWithoutParty.Single(h => h.CanBeCompanion);
            Assert.Equal(Hero.CharacterStates.Active, made.HeroState);
            Assert.Contains(made.CharacterObject.Culture, new[] { w.North, w.South });
            Assert.Equal("companion_armor", made.BattleEquipment[EquipmentIndex.Body].ItemModifier.StringId);
            Assert.Equal("companion_weapon", made.BattleEquipment[EquipmentIndex.WeaponItemBeginSlot].ItemModifier.StringId);
            Assert.Equal("companion_horse", made.BattleEquipment[EquipmentIndex.Horse].ItemModifier.StringId);

            // A week at the minimum ends the making: a wanderer lost after it is not made again.
            GameHost.PassDays(7);
            made.ChangeState(Hero.CharacterStates.Dead);
            GameHost.PassDays(7);
            Assert.Equal(0, Recruitable(w.TownNorth));
        }

        [Fact]
        public void ATownWithTooManyWanderersSendsTheSurplusToTownsWithFew()
        {
            World w = Play.Start("wanderers_min_spawn=1");
            // Seven wanderers in TownNorth and one each in TownSouth and TownFar, with a minimum
            // of 1.
            for (int i = 0; i < 7; i++) w.NewHero("wanderer_" + i, Occupation.Wanderer, null, w.North).StayingInSettlement = w.TownNorth;
            w.NewHero("wanderer_s", Occupation.Wanderer, null, w.South).StayingInSettlement = w.TownSouth;
            w.NewHero("wanderer_f", Occupation.Wanderer, null, w.North).StayingInSettlement = w.TownFar;
            GameHost.PassDays(7);
            // A week moves two out of TownNorth, one to each other town: 7 - 2 = 5 and 1 + 1 = 2
            // twice, keeping all nine.
            Assert.Equal(5, Recruitable(w.TownNorth));
            Assert.Equal(2, Recruitable(w.TownSouth));
            Assert.Equal(2, Recruitable(w.TownFar));
        }

        [Fact]
        public void AHeroFromATemplateGetsSkillsFromItsTraits()
        {
            World w = Play.Start();
            // CreateSpecialHero derives weapon skills from the template's traits: 60 for each
            // melee skill and 50 for each ranged one.
            Hero hero = HeroCreator.CreateSpecialHero(w.NorthFighterTemplate, w.TownNorth);
            foreach (SkillObject s in new[] { DefaultSkills.OneHanded, DefaultSkills.TwoHanded, DefaultSkills.Polearm })
                Assert.Equal(60, hero.GetSkillValue(s));
            foreach (SkillObject s in new[] { DefaultSkills.Bow, DefaultSkills.Crossbow, DefaultSkills.Throwing })
                Assert.Equal(50, hero.GetSkillValue(s));

            // Deriving again keeps a skill that is already above the derived 60.
            hero.SetSkillValue(DefaultSkills.OneHanded, 120);
            Campaign.Current.GetCampaignBehavior<IHeroCreationCampaignBehavior>().DeriveSkillsFromTraits(hero, w.NorthFighterTemplate);
            Assert.Equal(120, hero.GetSkillValue(DefaultSkills.OneHanded));
        }

        [Fact]
        public void FightingStylesAddToTheLevelsFlatValues()
        {
            Play.Start();
            // Builds a soldier template with the given style at level 2 and returns eight skills
            // of a hero made from it, in the listed order.
            int[] Skills(TraitObject style)
            {
                var template = new CharacterObject("soldier_" + style.StringId) { Occupation = Occupation.Soldier };
                template.SetTraitLevel(style, 2);
                Hero hero = HeroCreator.CreateSpecialHero(template);
                return new[] { DefaultSkills.OneHanded, DefaultSkills.TwoHanded, DefaultSkills.Polearm, DefaultSkills.Bow,
                    DefaultSkills.Crossbow, DefaultSkills.Throwing, DefaultSkills.Athletics, DefaultSkills.Riding }.Select(hero.GetSkillValue).ToArray();
            }
            // Expected arrays follow the order OneHanded, TwoHanded, Polearm, Bow, Crossbow,
            // Throwing, Athletics, Riding.
            Assert.Equal(new[] { 60, 25, 25, 120, 30, 30, 65, 5 }, Skills(DefaultTraits.ArcherFIghtingSkills));
            Assert.Equal(new[] { 60, 110, 85, 25, 25, 40, 55, 10 }, Skills(DefaultTraits.HuscarlFightingSkills));
        }

        [Fact]
        public void OccupationAndStatusChangeTheDerivedSkills()
        {
            World w = Play.Start();
            var behaviour = Campaign.Current.GetCampaignBehavior<IHeroCreationCampaignBehavior>();
            Hero lord = w.NewHero("new_lord", Occupation.Lord, w.PlayerClan, w.North);
            // Riding and leadership are zeroed first so the asserts show only what derivation
            // adds: a player-clan lord gets 40 + 70 riding and 10 leadership.
            lord.SetSkillValue(DefaultSkills.Riding, 0);
            lord.SetSkillValue(DefaultSkills.Leadership, 0);
            behaviour.DeriveSkillsFromTraits(lord, w.NorthFighterTemplate);
            Assert.Equal(40 + 70, lord.GetSkillValue(DefaultSkills.Riding));
            Assert.Equal(10, lord.GetSkillValue(DefaultSkills.Leadership));

            Hero merchant = w.NewHero("new_merchant", Occupation.Merchant, null, w.North);
            // A merchant derived without a template goes from zero to trade 110 and charm 100.
            merchant.SetSkillValue(DefaultSkills.Trade, 0);
            merchant.SetSkillValue(DefaultSkills.Charm, 0);
            behaviour.DeriveSkillsFromTraits(merchant);
            Assert.Equal(110, merchant.GetSkillValue(DefaultSkills.Trade));
            Assert.Equal(100, merchant.GetSkillValue(DefaultSkills.Charm));
        }

        [Fact]
        public void PublicHelpersRemoveAHeroAndClearEveryRole()
        {
            World w = Play.Start();
            w.WarParty.SetPartyQuartermaster(w.CompanionC);
            // RemoveRole clears CompanionC's scout and quartermaster roles, and both fall back to
            // CompanionB.
            UCParties.instance.RemoveRole(w.CompanionC);
            Assert.Equal(w.CompanionB, w.WarParty.EffectiveScout);
            Assert.Equal(w.CompanionB, w.WarParty.EffectiveQuartermaster);

            // RemoveHero returns true and takes CompanionC out of the party, its clan, the living
            // heroes and the war party's roster.
            Assert.True(UCHeroManip.RemoveHero(w.CompanionC));
            Assert.Null(w.CompanionC.PartyBelongedTo);
            Assert.Null(w.CompanionC.Clan);
            Assert.DoesNotContain(w.CompanionC, Hero.AllAliveHeroes);
            Assert.False(w.WarParty.MemberRoster.Contains(w.CompanionC.CharacterObject));
        }
    }
}
