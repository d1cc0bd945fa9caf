/*
 * Checks with xUnit facts that the module's options load with their defaults or with edited
 * values, that the config file is written, and that the campaign's models and behaviours are
 * placed, decorated or left alone as those options say. Each test starts through Play.Load or
 * Play.Start with option lines of the form name=value, then reads Campaign.Current and the text of
 * Play.Log. Two nested submodules change the starter in OnGameStart. One is inserted at the head
 * of GameHost.SubModules to strip game parts, and the other is appended to lay a model over one
 * already placed, so the loader's logging of missing and displaced parts can be seen.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.CampaignBehaviors;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.GameComponents;
using UsefulCompanions;
using UsefulCompanions.Behaviors;
using UsefulCompanions.Behaviors.Parties;
using UsefulCompanions.Dialogues;
using UsefulCompanions.Models;
using Xunit;

namespace Tests
{
    /// <summary>Jobs 1 and 2: options and config, models and behaviours placed at game start.</summary>
    public class StartTests
    {
        [Fact]
        public void OptionsStartAtTheirDefaultsAndTheConfigFileIsWritten()
        {
            Play.Load();
            // The loader registers fourteen options; adding or removing one changes this count.
            Assert.Equal(14, NoHarmony2.NHLoader.instance.configMod.Count);
            Assert.Equal(true, Play.Option("wanderers_management"));
            Assert.Equal((ushort)30, Play.Option("wanderers_min_spawn"));
            Assert.Equal(false, Play.Option("UC_clan_tier_model"));
            string file = File.ReadAllText(Path.Combine(Play.ModuleConfigs, "config.txt"));
            Assert.Contains("wanderers_min_spawn=30", file);
            // Carriage returns are stripped first, so the check holds for both CRLF and LF line
            // endings in the written file.
            Assert.Contains("# How many wanderers should be in game after the first week.\n", file.Replace("\r", ""));
            Assert.Contains("# Enable UC changes to clans. (applies after a restart)", file);
            // A description still holding raw "{=" text markup would mean its text was written
            // unresolved.
            Assert.DoesNotContain("{=", file);
        }

        [Fact]
        public void AnEditedValueIsUsedAtTheNextStartAndABadOneIsLoggedWithItsDefaultKept()
        {
            // The lines mix a valid value, a non-boolean word, a negative number for an unsigned
            // option and an unknown name, so both kept and rejected cases are exercised in one
            // start.
            Play.Load("wanderers_min_spawn=12", "UC_clan_tier_model=true", "hideout_lure=maybe", "clan_member_limit_boost=-3", "no_such_option=1");
            Assert.Equal((ushort)12, Play.Option("wanderers_min_spawn"));
            Assert.Equal(true, Play.Option("UC_clan_tier_model"));
            // "maybe" is rejected, so the option keeps its default of true.
            Assert.Equal(true, Play.Option("hideout_lure"));
            // -3 cannot be held by a ushort, so the default 0 stays.
            Assert.Equal((ushort)0, Play.Option("clan_member_limit_boost"));
            string log = Play.Log;
            Assert.Contains("hideout_lure", log);
            Assert.Contains("clan_member_limit_boost", log);
            Assert.Contains("no_such_option", log);
            // The rewritten file keeps the accepted user value rather than resetting it to the
            // default.
            Assert.Contains("wanderers_min_spawn=12", File.ReadAllText(Path.Combine(Play.ModuleConfigs, "config.txt")));
            // Each line is dated with the module's logDateFormat.
            string first = log.Split('\n')[0];
            // The format is 21 characters: "dd/MM/yy" is 8, the space is 1, "HH:mm:ss" is 8 and
            // ".fff" is 4, so exactly the timestamp is cut off.
            Assert.True(DateTime.TryParseExact(first.Substring(0, 21), "dd/MM/yy HH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out _), first);
        }

        [Fact]
        public void DefaultsPlaceTheModelsAndBehaviours()
        {
            // With no option lines every option is at its default.
            Play.Start();
            GameModels models = Campaign.Current.Models;
            Assert.IsType<UCDisguiseDetectionModel>(models.DisguiseDetectionModel);
            Assert.Equal("UCInventoryCapacityModel", models.InventoryCapacityModel.GetType().Name);
            Assert.Equal("UCPartySizeLimitModel", models.PartySizeLimitModel.GetType().Name);
            Assert.IsType<UCSettlementProsperityModel>(models.SettlementProsperityModel);
            // UC_clan_tier_model defaults to false, so the game's own clan tier model stays in
            // place.
            Assert.IsType<DefaultClanTierModel>(models.ClanTierModel);
            var behaviours = Campaign.Current.CampaignBehaviors.Select(b => b.GetType().Name).ToList();
            Assert.Contains("GarrisonTroopsCampaignBehavior", behaviours);
            Assert.Contains("CompanionGrievanceBehavior", behaviours);
            foreach (string name in new[] { "PartyScreenInjection", "UCMainBehavior", "UCRewards", "UCDialogues", "UCParties", "UCWanderers", "UCHeroCreationCampaignBehavior" })
                Assert.Contains(name, behaviours);
            // The UC hero creation behaviour takes the place of the game's one rather than running
            // beside it.
            Assert.DoesNotContain("HeroCreationCampaignBehavior", behaviours);
            Assert.DoesNotContain("UCGarrisonTroops", behaviours);
            // With no other module adding models, nothing is reported as displaced.
            Assert.DoesNotContain("displaced", Play.Log);
        }

        [Fact]
        public void OptionsTurnedTheOtherWayChangeWhatIsPlaced()
        {
            // Each option here is set opposite to its default, so every model and behaviour choice
            // flips.
            Play.Start("UC_clan_tier_model=true", "remove_auto_give_troops=true", "disable_companion_complains=true", "wanderers_management=false",
                "UC_hero_creation=false", "UC_inventory_model=false", "UC_party_size_model=false", "UC_prosperity_model=false");
            GameModels models = Campaign.Current.Models;
            Assert.Equal("UCClanModel", models.ClanTierModel.GetType().Name);
            Assert.IsType<DefaultInventoryCapacityModel>(models.InventoryCapacityModel);
            Assert.IsType<DefaultPartySizeLimitModel>(models.PartySizeLimitModel);
            Assert.IsType<DefaultSettlementProsperityModel>(models.SettlementProsperityModel);
            // The disguise model is placed whatever these options say.
            Assert.IsType<UCDisguiseDetectionModel>(models.DisguiseDetectionModel);
            var behaviours = Campaign.Current.CampaignBehaviors.Select(b => b.GetType().Name).ToList();
            Assert.Contains("UCGarrisonTroops", behaviours);
            Assert.DoesNotContain("GarrisonTroopsCampaignBehavior", behaviours);
            Assert.DoesNotContain("CompanionGrievanceBehavior", behaviours);
            Assert.DoesNotContain("UCWanderers", behaviours);
            Assert.Contains("HeroCreationCampaignBehavior", behaviours);
            Assert.DoesNotContain("UCHeroCreationCampaignBehavior", behaviours);
        }

        /// <summary>A model another module puts over one the loader placed is logged once the game is initialized.</summary>
        [Fact]
        public void ADisplacedModelIsLogged()
        {
            Play.Load();
            // Appended after the module's own submodule, so its AddModel lands on top of the model
            // the loader placed.
            GameHost.SubModules.Add(new DisplacingModule());
            GameHost.StartCampaign();
            Assert.Contains("UCDisguiseDetectionModel was displaced", Play.Log);
        }

        /// <summary>Where the game's model or behaviour is missing, a decoration is skipped and a replacement added, both logged.</summary>
        [Fact]
        public void MissingGameModelsAndBehavioursAreLogged()
        {
            Play.Load("remove_auto_give_troops=true");
            // Put at index 0 so the game's parts are gone before the module looks for them.
            GameHost.SubModules.Insert(0, new RemovingModule());
            GameHost.StartCampaign();
            // Both the game model and its UC decoration are absent, because the decoration needs
            // the game model to wrap.
            Assert.Null(Campaign.Current.Models.InventoryCapacityModel);
            Assert.Contains("UCGarrisonTroops", Campaign.Current.CampaignBehaviors.Select(b => b.GetType().Name));
            Assert.Contains("InventoryCapacityModel not found, UCInventoryCapacityModel skipped", Play.Log);
            Assert.Contains("GarrisonTroopsCampaignBehavior not found, UCGarrisonTroops added", Play.Log);
        }

        /// <summary>Takes the game's inventory model and garrison behaviour out before the module's start.</summary>
        class RemovingModule : TaleWorlds.MountAndBlade.MBSubModuleBase
        {
            public override void OnGameStart(TaleWorlds.Core.Game game, TaleWorlds.Core.IGameStarter starter)
            {
                // The cast holds because a campaign start passes a CampaignGameStarter.
                var s = (CampaignGameStarter)starter;
                // The "is" test also removes subclasses of InventoryCapacityModel.
                s.Models.RemoveAll(m => m is InventoryCapacityModel);
                s.CampaignBehaviors.RemoveAll(b => b is GarrisonTroopsCampaignBehavior);
            }
        }

        class DisplacingModule : TaleWorlds.MountAndBlade.MBSubModuleBase
        {
            /// <summary>
            /// Adds the game's default disguise model, which displaces UCDisguiseDetectionModel.
            /// </summary>
            public override void OnGameStart(TaleWorlds.Core.Game game, TaleWorlds.Core.IGameStarter starter)
                => ((CampaignGameStarter)starter).AddModel(new DefaultDisguiseDetectionModel());
        }
    }
}
