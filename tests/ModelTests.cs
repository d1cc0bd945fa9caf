/*
 * Starts a campaign through Play for each test and checks what the module's replacement models and
 * garrison handling return. Values are read where the game reads them: Campaign.Current.Models,
 * MobileParty, Clan and Town properties. Where a baseline is needed, a freshly built default game
 * model supplies it. Each test changes one input at a time (skill, perk, role, renown, loyalty,
 * food or config) and asserts after each change, so the order of steps inside a test matters.
 */
using System.Linq;
using Host;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using Xunit;

namespace Tests
{
    /// <summary>Jobs 3 to 8: the module's models and garrison behaviour, read where the game reads them.</summary>
    public class ModelTests
    {
        /// <summary>
        /// Leaves the roster holding exactly ten troops of one new character at the given level, so
        /// the disguise model sees a known troop level.
        /// </summary>
        static void SetTroops(TroopRoster roster, int level)
        {
            // Adds each element's negative count to empty the roster before the new troop goes in.
            foreach (TroopRosterElement e in roster.GetTroopRoster()) roster.AddToCounts(e.Character, -e.Number);
            roster.AddToCounts(new CharacterObject("level_" + level) { Level = level }, 10);
        }

        /// <summary>
        /// Reads through Campaign.Current.Models, so the result comes from whichever detection
        /// model the module has put into the game.
        /// </summary>
        static float Disguise(Settlement s) => Campaign.Current.Models.DisguiseDetectionModel.CalculateDisguiseDetectionProbability(s);

        [Fact]
        public void DisguiseChanceComesFromRogueryRenownAndTheTroopsLevel()
        {
            World w = Play.Start();
            w.MainHero.SetSkillValue(DefaultSkills.Roguery, 100);
            SetTroops(w.TownNorth.MilitiaPartyComponent.Party.MemberRoster, 10);
            SetTroops(w.TownNorth.Town.GarrisonParty.MemberRoster, 10);
            // Roguery 100 with level-10 militia and garrison gives 0.55 at the town.
            Assert.Equal(0.55f, Disguise(w.TownNorth), 3);

            // Making CompanionA the scout and giving it roguery 50 raises the chance by 0.03, so
            // the scout's skill counts alongside the main hero's.
            w.MainParty.SetPartyScout(w.CompanionA);
            w.CompanionA.SetSkillValue(DefaultSkills.Roguery, 50);
            Assert.Equal(0.58f, Disguise(w.TownNorth), 3);
        }

        [Fact]
        public void DisguiseRulesPerksClampAndEmptySettlements()
        {
            World w = Play.Start();
            w.MainHero.SetSkillValue(DefaultSkills.Roguery, 100);
            // Neither militia nor garrison: no troop term, no division by zero.
            Assert.Equal(0.6f, Disguise(w.Hideout), 3);
            // The TwoFaced perk on the main hero takes the hideout value from 0.6 to 0.75.
            w.MainHero.SetPerkValue(DefaultPerks.Roguery.TwoFaced, true);
            Assert.Equal(0.75f, Disguise(w.Hideout), 3);
            w.MainParty.SetPartyScout(w.CompanionA);
            w.CompanionA.SetSkillValue(DefaultSkills.Roguery, 50);
            // With the scout's roguery 50 and its own TwoFaced perk added, the value reaches
            // 0.795.
            w.CompanionA.SetPerkValue(DefaultPerks.Roguery.TwoFaced, true);
            Assert.Equal(0.795f, Disguise(w.Hideout), 3);
            // Very high renown drives the result to exactly 0, the low clamp; renown is reset
            // before the next step so it does not mask the high clamp.
            Clan.PlayerClan.Renown = 20000;
            Assert.Equal(0f, Disguise(w.Hideout));
            Clan.PlayerClan.Renown = 0;
            // Roguery 400 pushes the result to exactly 1, the upper clamp.
            w.MainHero.SetSkillValue(DefaultSkills.Roguery, 400);
            Assert.Equal(1f, Disguise(w.Hideout));
        }

        /// <summary>
        /// Baseline from a freshly built game model, truncated to int; the module's own figure is
        /// read from MobileParty.InventoryCapacity.
        /// </summary>
        static int GameCapacity(MobileParty p) => (int)new DefaultInventoryCapacityModel().CalculateInventoryCapacity(p).ResultNumber;

        [Fact]
        public void CaravanLeaderAndQuartermasterRaiseInventoryCapacity()
        {
            World w = Play.Start();
            w.CompanionD.SetSkillValue(DefaultSkills.Steward, 200);
            // Steward 200 gives a tenth more, with truncation after the multiply: a baseline of
            // 215 gives 215 * 1.1f ≈ 236.5, and the cast keeps 236.
            Assert.Equal((int)(GameCapacity(w.Caravan) * 1.1f), w.Caravan.InventoryCapacity);
            w.WarParty.SetPartyQuartermaster(w.CompanionC);
            w.CompanionC.SetSkillValue(DefaultSkills.Steward, 200);
            // A war party's quartermaster with the same steward 200 adds 8% instead of 10%.
            Assert.Equal((int)(GameCapacity(w.WarParty) * 1.08f), w.WarParty.InventoryCapacity);
        }

        [Fact]
        public void ACaravanUsesItsLeaderNeverItsQuartermaster()
        {
            World w = Play.Start();
            // CompanionD's steward at 0 removes its bonus, so only a quartermaster could still
            // change the figure.
            w.CompanionD.SetSkillValue(DefaultSkills.Steward, 0);
            w.Caravan.AddElementToMemberRoster(w.CompanionA.CharacterObject, 1);
            w.Caravan.SetPartyQuartermaster(w.CompanionA);
            w.CompanionA.SetSkillValue(DefaultSkills.Steward, 300);
            // Even with steward 300 on the caravan's quartermaster, capacity stays at the
            // baseline.
            Assert.Equal(GameCapacity(w.Caravan), w.Caravan.InventoryCapacity);
        }

        [Fact]
        public void QuartermasterAndScoutRaisePartyLimits()
        {
            World w = Play.Start();
            w.CompanionD.SetSkillValue(DefaultSkills.Steward, 95);
            // Steward 95 on CompanionD adds 9 to the caravan's base of 30.
            Assert.Equal(30 + 9, w.Caravan.Party.PartySizeLimit);
            w.CompanionB.SetSkillValue(DefaultSkills.Steward, 95);
            // Steward 95 on CompanionB leaves the war party exactly at the game's own limit.
            Assert.Equal(new DefaultPartySizeLimitModel().GetPartyMemberSizeLimit(w.WarParty.Party).ResultNumber, w.WarParty.Party.PartySizeLimit);
            w.CompanionC.SetSkillValue(DefaultSkills.Roguery, 50);
            // Roguery 50 on CompanionC adds 2 to a prisoner base of 10.
            Assert.Equal(10 + 2, w.WarParty.Party.PrisonerSizeLimit);
        }

        [Fact]
        public void OnlyThePlayersClanGetsTheBoosts()
        {
            // Config lines turn on the module's clan tier model and set the two boosts.
            World w = Play.Start("UC_clan_tier_model=true", "clan_member_limit_boost=2", "clan_party_limit_boost=1");
            var game = new DefaultClanTierModel();
            Assert.Equal(game.GetCompanionLimit(w.PlayerClan) + 2, w.PlayerClan.CompanionLimit);
            Assert.Equal(game.GetPartyLimitForTier(w.PlayerClan, w.PlayerClan.Tier) + 1, w.PlayerClan.CommanderLimit);
            // The rival clan's limits must equal the game model's exactly.
            Assert.Equal(game.GetCompanionLimit(w.RivalClan), w.RivalClan.CompanionLimit);
            Assert.Equal(game.GetPartyLimitForTier(w.RivalClan, w.RivalClan.Tier), w.RivalClan.CommanderLimit);
        }

        [Fact]
        public void AGovernedTownWhoseFoodFallsLosesItsGrowth()
        {
            World w = Play.Start();
            Town town = w.TownNorth.Town;
            // Loyalty 70 gives +3 prosperity. A governor alone leaves it at 3, and a food change
            // of -3 then cancels it to 0.
            town.Loyalty = 70;
            Assert.Equal(3f, town.ProsperityChange);
            town.Governor = w.CompanionA;
            Assert.Equal(3f, town.ProsperityChange);
            town.FoodChange = -3;
            Assert.Equal(0f, town.ProsperityChange);
        }

        [Fact]
        public void LowStocksLoseMoreCappedByTheGovernorsCharm()
        {
            World w = Play.Start();
            Town town = w.TownNorth.Town;
            town.Loyalty = 70;
            town.Governor = w.CompanionA;
            w.CompanionA.SetSkillValue(DefaultSkills.Charm, 100);
            town.FoodChange = -3;
            town.FoodStocks = 40;
            // Terms of the expected sums are loyalty, lost growth and low-stock loss; stocks of 40
            // cost 3, stocks of 20 cost 4.
            Assert.Equal(3 - 3 - 3f, town.ProsperityChange);
            town.FoodStocks = 20;
            Assert.Equal(3 - 3 - 4f, town.ProsperityChange);
            // Loyalty 20 makes the first term -2 and the second 0, while the stock loss stays at
            // 4.
            town.Loyalty = 20;
            Assert.Equal(-2 + 0 - 4f, town.ProsperityChange);
            // Without a governor only the loyalty term remains.
            town.Governor = null;
            Assert.Equal(-2f, town.ProsperityChange);
        }

        /// <summary>
        /// Counts every man in the garrison roster, wounded included.
        /// </summary>
        static int Garrison(Settlement s) => s.Town.GarrisonParty.MemberRoster.TotalManCount;

        [Fact]
        public void WithTheOptionPlayerClanPartiesGiveNoTroopsToGarrisons()
        {
            World w = Play.Start("remove_auto_give_troops=true");
            // With the option on, the player clan's war party leaves CastleNorth's garrison at 10,
            // while the rival party still brings CastleSouth's to 15.
            EnterSettlementAction.ApplyForParty(w.WarParty, w.CastleNorth);
            Assert.Equal(10, Garrison(w.CastleNorth));
            EnterSettlementAction.ApplyForParty(w.RivalParty, w.CastleSouth);
            Assert.Equal(15, Garrison(w.CastleSouth));
        }

        [Fact]
        public void WithoutTheOptionPlayerClanPartiesStillGiveTroops()
        {
            World w = Play.Start();
            EnterSettlementAction.ApplyForParty(w.WarParty, w.CastleNorth);
            // With the default config the same entry raises the garrison to 15.
            Assert.Equal(15, Garrison(w.CastleNorth));
        }
    }
}
