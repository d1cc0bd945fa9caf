/*
 * Checks the module's dialogue options, quartermaster food buying, hideout lure menus and private
 * tournament screen. Each test drives the game through its conversation, menu, settlement and
 * mission entry points and reads back what the player would see. Talk starts a conversation at a
 * given token. Quartermaster turns on food management for CompanionA over a party of 48 recruits,
 * and VisitAndLeave enters and leaves a settlement so the buying has run by the end. Stocks and
 * prices are read from the item rosters and the gold of party, hero and town.
 */
using System.IO;
using System.Linq;
using Host;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Inventory;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.CampaignSystem.TournamentGames;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View.Missions;
using TaleWorlds.ScreenSystem;
using UsefulCompanions.Dialogues;
using UsefulCompanions.Tournaments;
using UsefulCompanions.Tournaments.UI;
using Xunit;

namespace Tests
{
    /// <summary>Jobs 17 to 21 and 25: dialogues, food buying, the hideout menus and the tournament screen.</summary>
    public class ScreenTests
    {
        /// <summary>
        /// Starts a conversation with the hero at the token and returns the manager, which chooses
        /// options and reads their texts.
        /// </summary>
        static ConversationManager Talk(Hero hero, string token)
        {
            Campaign.Current.ConversationManager.StartConversation(hero, token);
            return Campaign.Current.ConversationManager;
        }

        [Fact]
        public void InspectingAClanPartyOpensItsInventory()
        {
            World w = Play.Start();
            // Choosing the option opens an inventory with the player's party on the right and
            // CompanionB's war party on the left.
            Talk(w.CompanionB, "hero_main_options").Choose("Let me inspect your inventory.");
            Assert.Equal(w.MainParty.Party, InventoryManager.InventoryLogic.RightParty);
            Assert.Equal(w.WarParty.Party, InventoryManager.InventoryLogic.LeftParty);
            // The option is hidden for a rival lord and for CompanionC, who is in a party it does
            // not lead.
            Assert.DoesNotContain("Let me inspect your inventory.", Talk(w.RivalLord, "hero_main_options").PlayerOptionTexts);
            Assert.DoesNotContain("Let me inspect your inventory.", Talk(w.CompanionC, "hero_main_options").PlayerOptionTexts);
        }

        const string Respec = "I think you need to focus on different skills.";

        [Fact]
        public void ASoftRespecRefundsFocusTheSkillsDoNotNeed()
        {
            World w = Play.Start();
            // Three focus points in one-handed; the respec keeps 1 and refunds 2.
            w.CompanionA.HeroDeveloper.AddFocus(DefaultSkills.OneHanded, 3, false);
            Assert.Equal("Fine, I'll focus on different skills.", Talk(w.CompanionA, "companion_role").Choose(Respec));
            Assert.Equal(1, w.CompanionA.HeroDeveloper.GetFocus(DefaultSkills.OneHanded));
            Assert.Equal(2, w.CompanionA.HeroDeveloper.UnspentFocusPoints);
            // CompanionB gets the refusal line, and a rival lord is not offered the option at all.
            Assert.Equal("I don't think I can change anything right now.", Talk(w.CompanionB, "companion_role").Choose(Respec));
            Assert.DoesNotContain(Respec, Talk(w.RivalLord, "companion_role").PlayerOptionTexts);
        }

        [Fact]
        public void AnAttributeIsRefundedOnlyWhenEverySkillOfItIsShort()
        {
            World w = Play.Start();
            var vigor = DefaultCharacterAttributes.Vigor;
            w.CompanionA.HeroDeveloper.AddAttribute(vigor, 3, false);
            TaleWorlds.CampaignSystem.Hero b = w.CompanionB;
            // Both heroes get three vigor points. CompanionB's polearm 45 is above the expected
            // 40, so it keeps vigor 5.
            b.HeroDeveloper.AddAttribute(vigor, 3, false);
            b.SetSkillValue(DefaultSkills.Polearm, 45);
            Talk(w.CompanionA, "companion_role").Choose(Respec);
            Talk(b, "companion_role").Choose(Respec);
            // Vigor 5 expects 40 in each of its skills: 20 in all three gives back two points.
            Assert.Equal(3, w.CompanionA.GetAttributeValue(vigor));
            Assert.Equal(2, w.CompanionA.HeroDeveloper.UnspentAttributePoints);
            Assert.Equal(5, b.GetAttributeValue(vigor));
        }

        [Fact]
        public void TheQuartermasterKeepsItsSupplySettings()
        {
            World w = Play.Start();
            w.MainParty.SetPartyQuartermaster(w.CompanionA);
            Assert.DoesNotContain("Let's talk party food supplies.", Talk(w.CompanionB, "companion_role").PlayerOptionTexts);
            var talk = Talk(w.CompanionA, "companion_role");
            // Before being asked the quartermaster is not managing; agreeing shows the defaults of
            // 14 days, 5% and morale mode.
            Assert.Equal("I am not managing the food supplies.", talk.Choose("Let's talk party food supplies."));
            Assert.Equal("I am currently managing the food supplies.\nI buy for 14 days of food\nI use 5% of your gold at maximum for my purchases.\nI try to maximize party's moral.",
                talk.Choose("I want you to manage the food supplies."));
            talk.Choose("Change stock quantity.");
            // The current quantity is not offered as a choice.
            Assert.DoesNotContain("I want 14 days of food-stock.", talk.PlayerOptionTexts);
            Assert.Equal("I buy for 21 days of food", talk.Choose("I want 21 days of food-stock."));
            talk.Choose("Let's talk about something else.");
            // Each submenu is left through the something-else option before the next one is
            // opened.
            talk.Choose("Change allocated funds.");
            talk.Choose("Use maximum 10% of our gold.");
            talk.Choose("Let's talk about something else.");
            Assert.Equal("I am currently managing the food supplies.\nI buy for 21 days of food\nI use 10% of your gold at maximum for my purchases.\nI always buy the cheapest.",
                talk.Choose("Always buy the cheapest."));

            // After save and load the 21 days and 10% are still reported.
            GameHost.SaveAndLoad();
            Assert.Contains("I buy for 21 days of food\nI use 10%", Talk(w.CompanionA, "companion_role").Choose("Let's talk party food supplies."));
        }

        /// <summary>
        /// Gives the main party 48 recruits and CompanionA as quartermaster, switches the
        /// quartermaster on and sets improveM opposite to cheapest.
        /// </summary>
        static UCQuarterMaster Quartermaster(World w, bool cheapest)
        {
            w.MainParty.SetPartyQuartermaster(w.CompanionA);
            w.MainParty.AddElementToMemberRoster(w.Recruit, 48);
            UCQuarterMaster qd = Campaign.Current.GetCampaignBehavior<UCDialogues>().qd;
            qd.active = true;
            qd.improveM = !cheapest;
            return qd;
        }

        static void VisitAndLeave(World w, TaleWorlds.CampaignSystem.Settlements.Settlement s)
        {
            EnterSettlementAction.ApplyForParty(w.MainParty, s);
            LeaveSettlementAction.ApplyForParty(w.MainParty);
        }

        [Fact]
        public void LeavingATownTheQuartermasterBuysTheCheapestFoodWithinItsShare()
        {
            World w = Play.Start();
            Quartermaster(w, cheapest: true);
            // With the 48 recruits the party eats 3.5 a day.
            Assert.Equal(-3.5f, w.MainParty.FoodChange);
            VisitAndLeave(w, w.TownNorth);
            // 19 are missing, 5% of 2000 is 100: ten grain at 10.
            Assert.Equal(40, w.MainParty.ItemRoster.GetItemNumber(w.Grain));
            Assert.Equal(0, w.MainParty.ItemRoster.GetItemNumber(w.Fish));
            // The town loses the ten grain, the hero pays 100 and the town ends with 100 gold.
            Assert.Equal(90, w.TownNorth.ItemRoster.GetItemNumber(w.Grain));
            Assert.Equal(1900, w.MainHero.Gold);
            Assert.Equal(100, w.TownNorth.Gold);
            // The purchase gives the quartermaster 20 trade XP.
            Assert.Equal(20f, w.CompanionA.HeroDeveloper.GetSkillXp(DefaultSkills.Trade));
        }

        [Fact]
        public void InMoraleModeTheQuartermasterBuysTheFoodItLacksAndNothingInACastle()
        {
            World w = Play.Start();
            Quartermaster(w, cheapest: false);
            w.CastleNorth.ItemRoster.AddToCounts(w.Fish, 50);
            // Fish added to the castle stays unbought.
            VisitAndLeave(w, w.CastleNorth);
            Assert.Equal(0, w.MainParty.ItemRoster.GetItemNumber(w.Fish));
            VisitAndLeave(w, w.TownNorth);
            // In the town, 5 fish at 20 each use the same 100-gold share, and grain stays at 30.
            Assert.Equal(5, w.MainParty.ItemRoster.GetItemNumber(w.Fish));
            Assert.Equal(30, w.MainParty.ItemRoster.GetItemNumber(w.Grain));
            Assert.Equal(1900, w.MainHero.Gold);
        }

        [Fact]
        public void AKindAlreadyPlannedIsToppedUpToTheMarketsStock()
        {
            World w = Play.Start();
            Quartermaster(w, cheapest: false);
            // With this much gold the share is no limit. After 25 fish are removed, the market's
            // remaining 25 are all bought at 20 each, 500 gold.
            w.MainHero.Gold = 20000;
            w.TownNorth.ItemRoster.AddToCounts(w.Fish, -25);
            VisitAndLeave(w, w.TownNorth);
            Assert.Equal(25, w.MainParty.ItemRoster.GetItemNumber(w.Fish));
            Assert.Equal(0, w.TownNorth.ItemRoster.GetItemNumber(w.Fish));
            Assert.Equal(20000 - 25 * 20, w.MainHero.Gold);
        }

        const string Lure = "Try to lure bandits out";

        static GameMenuManager AtHideout(World w)
        {
            // Enters the hideout and opens its menu directly.
            EnterSettlementAction.ApplyForParty(w.MainParty, w.Hideout);
            Campaign.Current.GameMenuManager.SwitchToMenu("hideout_place");
            return Campaign.Current.GameMenuManager;
        }

        [Fact]
        public void LuredBanditsComeOutToFight()
        {
            World w = Play.Start();
            // Adds 32 looters to each bandit party so the hideout has enough to lure.
            foreach (MobileParty bandits in w.Hideout.Parties.Where(p => p.IsBandit)) bandits.AddElementToMemberRoster(w.Looter, 32);
            GameMenuManager menus = AtHideout(w);
            menus.ChooseOption(Lure);
            // Still waiting after 7 hours; the eighth hour brings the results menu.
            menus.PassHours(7);
            Assert.Equal("hideout_lure_wait", menus.CurrentMenu.Id);
            menus.PassHours(1);
            Assert.Equal("hideout_lure_results", menus.CurrentMenu.Id);
            Assert.Contains("A group of bandits is trying to escape", menus.MenuText);
            // The wait gives CompanionA engineering XP and leaves at least 15 bandits wounded.
            Assert.True(w.CompanionA.HeroDeveloper.GetSkillXp(DefaultSkills.Engineering) > 0);
            Assert.True(w.Hideout.Parties.Where(p => p.IsBandit).Sum(p => p.MemberRoster.TotalWounded) >= 15);
            // Fighting starts an encounter with a bandit party, and both sides are taken out of
            // the hideout.
            menus.ChooseOption("Prepare to fight them");
            Assert.True(PlayerEncounter.EncounteredParty.MobileParty.IsBandit);
            Assert.Null(w.MainParty.CurrentSettlement);
            Assert.Null(PlayerEncounter.EncounteredParty.MobileParty.CurrentSettlement);
        }

        [Fact]
        public void WhenNobodyComesOutThePlayerGoesBackToTheHideout()
        {
            World w = Play.Start();
            // At level 200 no fight option appears, and stopping returns to the hideout menu.
            w.MainHero.Level = 200;
            GameMenuManager menus = AtHideout(w);
            menus.ChooseOption(Lure);
            menus.PassHours(8);
            Assert.DoesNotContain("Prepare to fight them", menus.VisibleOptionTexts);
            menus.ChooseOption("Stop and do something else");
            Assert.Equal("hideout_place", menus.CurrentMenu.Id);
        }

        [Fact]
        public void TheLureNeedsEnoughBandits()
        {
            World w = Play.Start();
            // Every bandit party but the first leaves; with one left the lure option is hidden.
            foreach (MobileParty bandits in w.Hideout.Parties.Where(p => p.IsBandit).Skip(1).ToList()) LeaveSettlementAction.ApplyForParty(bandits);
            Assert.DoesNotContain(Lure, AtHideout(w).VisibleOptionTexts);
            // A new campaign with the lure turned off hides it too; the world comes from
            // GameHost.World because Start's result is not kept.
            Play.Start("hideout_lure=false");
            Assert.DoesNotContain(Lure, AtHideout(GameHost.World).VisibleOptionTexts);
        }

        [Fact]
        public void ThePrivateTournamentShowsItsRoundsInItsMovie()
        {
            World w = Play.Start();
            // The first team holds the first hero and a soldier, the second team the remaining
            // heroes.
            TournamentMatch Match(params Hero[] heroes) => new TournamentMatch(
                new TournamentTeam(0xFFFF0000, new TournamentParticipant(heroes[0].CharacterObject), new TournamentParticipant(w.Soldier)),
                new TournamentTeam(0xFF0000FF, heroes.Skip(1).Select(h => new TournamentParticipant(h.CharacterObject)).ToArray()));
            // Round 1 has two matches; rounds 2 to 4 have one each, against CompanionB, RivalLord
            // and CompanionD.
            var rounds = new[] { new TournamentRound(Match(w.MainHero, w.CompanionA), Match(w.CompanionB, w.CompanionC)),
                new TournamentRound(Match(w.MainHero, w.CompanionB)), new TournamentRound(Match(w.MainHero, w.RivalLord)), new TournamentRound(Match(w.MainHero, w.CompanionD)) };
            // The mission opens with a camera_instance entry, and its mission view gets a custom
            // camera.
            Mission mission = GameHost.OpenMission("UCPrivateTournament", new[] { "camera_instance" }, new UCPrivateTournament(rounds));
            Assert.NotNull(mission.MissionBehaviors.OfType<MissionView>().Single().MissionScreen.CustomCamera);

            // The focused Gauntlet layer holds exactly one movie, PTournament, bound to the
            // tournament view model.
            var movie = ((GauntletLayer)ScreenManager.FocusedLayer).MoviesAndDataSources.Single();
            Assert.Equal("PTournament", movie.Item1.MovieName);
            var vm = (UCTournamentVM)movie.Item2;
            UCParticipantVM first = vm.Round1.Match1.Team1.Participant1;
            Assert.Equal("main_hero", first.Name);
            Assert.True(first.IsMainHero);
            Assert.Equal(Color.FromUint(0xFFFF0000), first.TeamColor);
            Assert.Equal("north_soldier", vm.Round1.Match1.Team1.Participant2.Name);
            Assert.False(vm.Round1.Match1.Team1.Participant2.IsMainHero);
            Assert.Equal("companion_c", vm.Round1.Match2.Team2.Participant1.Name);
            // Round 2 has only one match, so its second match is not valid.
            Assert.False(vm.Round2.Match2.IsValid);
            Assert.Equal("rival_lord", vm.Round3.Match1.Team2.Participant1.Name);
            Assert.Equal("companion_d", vm.Round4.Match1.Team2.Participant1.Name);
            // The movie's prefab file must exist in the module's GUI/Prefabs folder.
            Assert.True(File.Exists(Path.Combine(Play.Root, "001_UsefulCompanions", "GUI", "Prefabs", "PTournament.xml")));
        }
    }
}
