/*
 * Drives the module's campaign behaviours through the stubbed game, checking their effects on
 * rosters, skill xp, gold, notables and trade. Each test builds a fresh world with Play.Start,
 * changes it directly, then moves the game on with GameHost (days passed, a return to the map) or
 * by invoking a campaign event. Tests on the party screen open it through PartyScreenManager and
 * read the transfer flag of each troop from the PartyVM bound to the focused layer.
 */
using System.Linq;
using Host;
using MountAndBlade.CampaignBehaviors;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.ViewModelCollection.Party;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Library;
using TaleWorlds.ScreenSystem;
using UsefulCompanions.Behaviors.Parties;
using UsefulCompanions.Utils;
using Xunit;

namespace Tests
{
    /// <summary>Jobs 10 to 16: the party screen, daily work, caravans, buildings and tournaments.</summary>
    public class BehaviourTests
    {
        /// <summary>
        /// Reads the xp already earned in a skill from the hero's developer, so a value of 0 means
        /// nothing was earned.
        /// </summary>
        static float Xp(Hero h, SkillObject s) => h.HeroDeveloper.GetSkillXp(s);

        /// <summary>
        /// The first party is the left, other side and the second the right, main side. The view
        /// model is taken from the focused Gauntlet layer's "PartyScreen" movie, so this relies on
        /// that layer being the one just opened; Single throws if the layer holds no such movie or
        /// more than one.
        /// </summary>
        static PartyVM OpenPartyScreen(MobileParty left, MobileParty right)
        {
            PartyScreenManager.OpenScreenWithTwoParties(left.Party, right.Party, PartyScreenMode.Normal);
            return (PartyVM)((GauntletLayer)ScreenManager.FocusedLayer).MoviesAndDataSources.Single(m => m.Item1.MovieName == "PartyScreen").Item2;
        }

        /// <summary>
        /// Searches both rosters shown on the screen; Single throws if the character is on neither
        /// or appears twice, so a missing troop fails the test rather than reading as not
        /// transferable.
        /// </summary>
        static bool Transferable(PartyVM vm, CharacterObject c) => vm.MainPartyTroops.Concat(vm.OtherPartyTroops).Single(p => p.Troop.Character == c).IsTroopTransferrable;

        [Fact]
        public void BetweenTwoPartiesOfTheClanLeadersAndRoleHoldersStay()
        {
            World w = Play.Start();
            w.WarParty.SetPartyQuartermaster(w.CompanionC);
            // The war party sits on the left here and the player's party on the right, so the
            // transfer rule is checked for both sides in one screen.
            PartyVM vm = OpenPartyScreen(w.WarParty, w.MainParty);
            Assert.False(Transferable(vm, w.CompanionB.CharacterObject));
            Assert.False(Transferable(vm, w.MainHero.CharacterObject));
            Assert.False(Transferable(vm, w.CompanionC.CharacterObject));
            Assert.True(Transferable(vm, w.CompanionA.CharacterObject));
            Assert.True(Transferable(vm, w.Soldier));
            // The recruit has no row on the screen, so the delegate the module left on the logic
            // is called directly, for the right side with the war party as owner.
            Assert.True(PartyScreenManager.PartyScreenLogic.IsTroopTransferableDelegate(w.Recruit, PartyScreenLogic.TroopType.Member, PartyScreenLogic.PartyRosterSide.Right, w.WarParty.Party));

            // The companion moved on the screen is in the party's record once the player is back on the map.
            w.MainParty.MemberRoster.RemoveTroop(w.CompanionA.CharacterObject);
            w.WarParty.AddElementToMemberRoster(w.CompanionA.CharacterObject, 1);
            // The record is only checked after returning to the map, so it is expected to update
            // when the map resumes, not as the rosters change.
            GameHost.ReturnToMap();
            Assert.Contains(w.CompanionA, UCParties.instance.UCPartyList[w.CompanionB].heroList);
        }

        [Fact]
        public void CaravanRoleHoldersMoveAndOtherClansAreLeftAlone()
        {
            World w = Play.Start();
            w.Caravan.AddElementToMemberRoster(w.CompanionA.CharacterObject, 1);
            w.Caravan.SetPartyQuartermaster(w.CompanionA);
            w.MainParty.MemberRoster.RemoveTroop(w.CompanionA.CharacterObject);
            // Unlike the quartermaster of the war party in the previous test, a quartermaster of
            // the caravan stays movable.
            Assert.True(Transferable(OpenPartyScreen(w.Caravan, w.MainParty), w.CompanionA.CharacterObject));
            // Returning to the map between the two openings lets the second screen start from a
            // fresh logic.
            GameHost.ReturnToMap();
            // A lord of another clan keeps the plain rule, under which anyone but the player can
            // move.
            Assert.True(Transferable(OpenPartyScreen(w.RivalParty, w.MainParty), w.RivalLord.CharacterObject));
        }

        [Fact]
        public void RoleHoldersEarnDailyXp()
        {
            // The option string given to Play.Start is the setting under which the main hero's
            // Trade xp is asserted at the end.
            World w = Play.Start("caravanXP_to_player=true");
            w.MainParty.SetPartyQuartermaster(w.CompanionA);
            w.MainParty.Morale = 80;
            w.WarParty.PrisonRoster.AddToCounts(w.Looter, 5);
            w.WarParty.ItemRoster.AddToCounts(w.Mule, 10);
            w.Caravan.PartyTradeGold = 15000;
            GameHost.PassDays(1);
            Assert.Equal(30f, Xp(w.CompanionA, DefaultSkills.Charm));
            Assert.Equal(10f, Xp(w.CompanionC, DefaultSkills.Roguery));
            Assert.Equal(5f, Xp(w.CompanionB, DefaultSkills.Steward));
            Assert.Equal(20f, Xp(w.CompanionD, DefaultSkills.Steward));
            Assert.Equal(10f, Xp(w.CompanionD, DefaultSkills.Scouting));
            Assert.Equal(20f, Xp(w.MainHero, DefaultSkills.Trade));
        }

        [Fact]
        public void AQuartermasterTrainsPrisonersTowardRecruitment()
        {
            World w = Play.Start();
            w.WarParty.SetPartyQuartermaster(w.CompanionC);
            w.WarParty.PrisonRoster.AddToCounts(w.Looter, 5);
            GameHost.PassDays(1);
            // The looters are the only stack in the prison roster, so index 0 is theirs.
            Assert.Equal(1, w.WarParty.PrisonRoster.GetElementXp(0));
            Assert.Equal(10f, Xp(w.CompanionC, DefaultSkills.Charm));
        }

        [Fact]
        public void TrainingSkipsHeroesAndFullStacksAndAddsThePerkBonus()
        {
            World w = Play.Start();
            w.WarParty.SetPartyQuartermaster(w.CompanionC);
            w.CompanionC.SetSkillValue(DefaultSkills.Charm, 50);
            w.CompanionC.SetPerkValue(DefaultPerks.Charm.YoungAndRespectful, true);
            // Stack indices follow the order of addition: 0 the rival lord, 1 the looters, 2 the
            // soldiers.
            var prison = w.WarParty.PrisonRoster;
            prison.AddToCounts(w.RivalLord.CharacterObject, 1);
            // The looters start at twice the conformity needed to recruit one, so every man in the
            // stack is already full.
            prison.AddToCounts(w.Looter, 2, xpChange: 2 * w.Looter.ConformityNeededToRecruitPrisoner);
            prison.AddToCounts(w.Soldier, 4);
            GameHost.PassDays(1);
            // Charm 50: base 3, two stacks a day, +1 from the perk for a prisoner of the same sex.
            Assert.Equal(2 * w.Looter.ConformityNeededToRecruitPrisoner, prison.GetElementXp(1));
            // 3 from Charm 50 plus 1 from the perk gives the soldiers 4.
            Assert.Equal(4, prison.GetElementXp(2));
            Assert.Equal(0, prison.GetElementXp(0));
            Assert.Equal(w.Soldier.Tier * 5 + 5f, Xp(w.CompanionC, DefaultSkills.Charm));
        }

        [Fact]
        public void AGovernorWinsNotablesSellsPrisonersAndBindsTrade()
        {
            World w = Play.Start();
            w.TownNorth.Town.Governor = w.CompanionA;
            w.CompanionA.SetSkillValue(DefaultSkills.Charm, 100);
            w.Merchant.SetPersonalRelation(w.MainHero, 25);
            var prison = w.TownNorth.Party.PrisonRoster;
            // The prison starts with 19 + 1 + 100 = 120 men; only the looters are expected to
            // change.
            prison.AddToCounts(w.Soldier, 19);
            prison.AddToCounts(w.RivalLord.CharacterObject, 1);
            prison.AddToCounts(w.Looter, 100);
            w.CastleNorth.Town.Governor = w.CompanionC;
            GameHost.PassDays(1);

            Assert.Equal(w.PlayerClan, w.Merchant.SupporterOf);
            Assert.Contains("merchant_north now supports our clan", Play.Messages);
            // 120 - 30 = 90: the thirty men gone are all looters, 100 to 70, while the soldiers
            // and the lord stay.
            Assert.Equal(90, prison.TotalManCount);
            Assert.Equal(70, prison.GetTroopCount(w.Looter));
            Assert.Equal(19, prison.GetTroopCount(w.Soldier));
            Assert.True(prison.Contains(w.RivalLord.CharacterObject));
            // The gold grows by 30 × 40, the 30 matching the looters that left the prison.
            Assert.Equal(2000 + 30 * 40, w.MainHero.Gold);
            Assert.Equal(25f, Xp(w.CompanionA, DefaultSkills.Engineering));
            Assert.Equal(w.TownNorth, w.VillageA.Village.TradeBound);
        }

        [Fact]
        public void SupportNeedsAMarginOverTheClanANotableAlreadySupports()
        {
            World w = Play.Start();
            w.TownNorth.Town.Governor = w.CompanionA;
            w.CompanionA.SetSkillValue(DefaultSkills.Charm, 100);
            // The merchant starts as a supporter of the rival clan, with relation 10 to its lord.
            w.Merchant.SupporterOf = w.RivalClan;
            w.Merchant.SetPersonalRelation(w.RivalLord, 10);
            w.Merchant.SetPersonalRelation(w.MainHero, 15);
            // Relation 15 against the rival's 10 is a margin of 5, which is not enough; 21 is a
            // margin of 11, which is, so the needed margin is more than 5 and at most 11.
            GameHost.PassDays(1);
            Assert.Equal(w.RivalClan, w.Merchant.SupporterOf);
            w.Merchant.SetPersonalRelation(w.MainHero, 21);
            GameHost.PassDays(1);
            Assert.Equal(w.PlayerClan, w.Merchant.SupporterOf);
        }

        [Fact]
        public void ANotableWhoAlreadySupportsTheOwnerIsLeftAsItIs()
        {
            World w = Play.Start();
            w.TownNorth.Town.Governor = w.CompanionA;
            w.CompanionA.SetSkillValue(DefaultSkills.Charm, 210);
            w.Merchant.SupporterOf = w.PlayerClan;
            GameHost.PassDays(1);
            Assert.DoesNotContain("merchant_north now supports our clan", Play.Messages);
            // Only the daily share of the town's loyalty, 70 / 2.
            Assert.Equal(35f, Xp(w.CompanionA, DefaultSkills.Charm));
        }

        [Fact]
        public void ACaravanInATownHiresMercenariesOfItsCulture()
        {
            World w = Play.Start();
            // The gold is read before the caravan enters, so the drop measured below is the whole
            // cost of hiring.
            int gold = w.Caravan.PartyTradeGold;
            EnterSettlementAction.ApplyForParty(w.Caravan, w.TownNorth);
            var mercs = w.Caravan.MemberRoster.GetTroopRoster().Single(e => e.Character.Occupation == Occupation.Mercenary);
            Assert.Equal(5, mercs.Number);
            Assert.Equal(w.North, mercs.Character.Culture);
            Assert.True(mercs.Character.Tier <= 4);
            // Each mercenary costs 10 plus ten times its tier squared: for tier 3, 5 × (10 + 9 ×
            // 10) = 500 gold taken from the caravan.
            Assert.Equal(gold - 5 * (10 + mercs.Character.Tier * mercs.Character.Tier * 10), w.Caravan.PartyTradeGold);
            Assert.Equal(10f, Xp(w.CompanionD, DefaultSkills.Trade));
        }

        [Fact]
        public void ACaravanAtItsLimitHiresNone()
        {
            World w = Play.Start();
            // Adding the size limit minus 11 recruits leaves room for only 11 less the caravan's
            // earlier members, and at that size no mercenaries are expected to be hired.
            w.Caravan.AddElementToMemberRoster(w.Recruit, w.Caravan.Party.PartySizeLimit - 11);
            EnterSettlementAction.ApplyForParty(w.Caravan, w.TownNorth);
            Assert.DoesNotContain(w.Caravan.MemberRoster.GetTroopRoster(), e => e.Character.Occupation == Occupation.Mercenary);
        }

        [Fact]
        public void ATownWhoseCultureHasNoMercenariesHiresNone()
        {
            World w = Play.Start();
            // A fresh culture object is used, one with no mercenaries to hire.
            w.TownNorth.Culture = new CultureObject("east");
            EnterSettlementAction.ApplyForParty(w.Caravan, w.TownNorth);
            Assert.DoesNotContain(w.Caravan.MemberRoster.GetTroopRoster(), e => e.Character.Occupation == Occupation.Mercenary);
        }

        [Fact]
        public void AnUpgradedBuildingGivesItsGovernorEngineeringXp()
        {
            World w = Play.Start();
            w.TownNorth.Town.Governor = w.CompanionA;
            var building = w.TownNorth.Town.Buildings[0];
            // The level is raised before the event fires, so the handler sees the building at its
            // new level when it reads the construction cost.
            building.CurrentLevel++;
            CampaignEvents.OnBuildingLevelChangedEvent.Invoke(w.TownNorth.Town, building, 1);
            Assert.Equal(building.GetConstructionCost(), Xp(w.CompanionA, DefaultSkills.Engineering));
        }

        [Fact]
        public void ATournamentWonEarnsTheClanLeaderGoldButNotForThePlayer()
        {
            World w = Play.Start();
            var participants = new MBReadOnlyList<CharacterObject> { w.CompanionA.CharacterObject, w.MainHero.CharacterObject };
            CampaignEvents.TournamentFinished.Invoke(w.CompanionA.CharacterObject, participants, w.TownNorth.Town, w.Sword);
            Assert.Equal(2500, w.MainHero.Gold);
            // The second win is the player's own, and the gold is expected to stay at 2500.
            CampaignEvents.TournamentFinished.Invoke(w.MainHero.CharacterObject, participants, w.TownNorth.Town, w.Sword);
            Assert.Equal(2500, w.MainHero.Gold);
        }
    }
}
