/*
 * Mod entry point built on NHLoader. NoHarmonyInit registers the configuration options, sets the
 * log and config file settings, and publishes the instance. NoHarmonyLoad then reads the boolean
 * options by key to decide which game models to decorate or replace and which campaign behaviors
 * to replace, remove or add. Load looks up keys that Init registered, so the key strings in the
 * two methods must stay identical. The disguise model replacement and five behaviors do not depend
 * on configuration.
 */
using NoHarmony2;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.CampaignBehaviors;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.GameComponents;
using UsefulCompanions.Behaviors;
using UsefulCompanions.Behaviors.Parties;
using UsefulCompanions.Dialogues;
using UsefulCompanions.Models;

namespace UsefulCompanions
{
    public class UsefulCompanions : NHLoader
    {
        public override void NoHarmonyInit()
        {
            // Each value is a tuple of the default, a localized description string and a boolean
            // flag. Only Item1 is read in this class.
            configMod.Add("wanderers_management", (true, "{=UCCmv001}Enable wanderer management and increased spawn.", true));
            // Numeric defaults are cast to ushort, so the stored value has that type rather than
            // int.
            configMod.Add("wanderers_min_spawn", ((ushort)30, "{=UCCmv002}How many wanderers should be in game after the first week.", false));
            configMod.Add("hideout_lure", (true, "{=UCCmv006}Enable the option to lure bandits out of their hideout.", true));
            configMod.Add("caravanXP_to_player", (false, "{=UCCmv003}Gives some trade XP to player for caravan profit made?", false));
            configMod.Add("remove_auto_give_troops", (false, "{=UCCmv004}Should companions party be prevented to give troops to allied garrisons?", true));
            configMod.Add("disable_companion_complains", (false, "{=UCCmv005}Disable complains from companions and wanderers?", true));
            configMod.Add("disable_party_rebuild", (false, "{=UCCmv013}Disable auto-rebuilding party feature?", false));

            configMod.Add("UC_inventory_model", (true, "{=UCCmv007}Enable UC inventory size model.", true));
            configMod.Add("UC_party_size_model", (true, "{=UCCmv008}Enable UC party size model.", true));
            configMod.Add("UC_clan_tier_model", (false, "{=UCCmv009}Enable UC changes to clans.", true));
            configMod.Add("clan_member_limit_boost", ((ushort)0, "{=UCCmv010}How many bonus members for player clan.", false));
            configMod.Add("clan_party_limit_boost", ((ushort)0, "{=UCCmv0012}How many bonus parties for player clan.", false));
            configMod.Add("UC_hero_creation", (true, "{=UCCmv011}Use custom hero creation model.", true));
            configMod.Add("UC_prosperity_model", (true, "{=UCCmv000}Enable UC changes to settlements prosperity.", true));

            NHFiles.logFile = "UCVanilla.txt";
            NHFiles.confDir = "UsefulCompanions";
            NHFiles.localized = true;
            // The log timestamp format is day first, then month, a two-digit year, and time with
            // milliseconds.
            NHFiles.logDateFormat = "dd/MM/yy HH:mm:ss.fff";
            // Publishing the instance lets static helpers log through it;
            // UCHeroManip.GetTraitLevel does so via NHLoader.instance.
            instance = this;
            checkModels = true;
        }

        public override void NoHarmonyLoad()
        {
            // This replacement happens whatever the configuration says, unlike the model changes
            // below.
            ReplaceModel<UCDisguiseDetectionModel, DefaultDisguiseDetectionModel>(NHLoader.TaskMode.OnLoad);

            // Item1 is unboxed as bool, so a non-bool value stored under this key would throw
            // InvalidCastException.
            if ((bool)configMod["UC_inventory_model"].Item1)
                DecorateModel<UCInventoryCapacityModel, InventoryCapacityModel>();
            if ((bool)configMod["UC_party_size_model"].Item1)
                DecorateModel<UCPartySizeLimitModel, PartySizeLimitModel>();
            if ((bool)configMod["UC_clan_tier_model"].Item1)
                DecorateModel<UCClanModel, ClanTierModel>();
            if ((bool)configMod["UC_prosperity_model"].Item1)
                DecorateModel<UCSettlementProsperityModel, SettlementProsperityModel>();
            // Garrison troop giving is switched off by swapping in UCGarrisonTroops in place of
            // the stock garrison behavior.
            if ((bool)configMod["remove_auto_give_troops"].Item1)
                ReplaceBehavior<UCGarrisonTroops, GarrisonTroopsCampaignBehavior>(NHLoader.TaskMode.OnLoad);

            // Grievances are disabled by removing the stock behavior outright rather than
            // replacing it.
            if ((bool)configMod["disable_companion_complains"].Item1)
                RemoveBehavior<CompanionGrievanceBehavior>();

            // These five behaviors are added whatever the configuration says.
            AddBehavior<PartyScreenInjection>();
            AddBehavior<UCMainBehavior>();
            AddBehavior<UCRewards>();
            AddBehavior<UCDialogues>();
            AddBehavior<UCParties>();

            if ((bool)configMod["UC_hero_creation"].Item1)
                ReplaceBehavior<UCHeroCreationCampaignBehavior, HeroCreationCampaignBehavior>(NHLoader.TaskMode.OnLoad);

            if ((bool)configMod["wanderers_management"].Item1)
                AddBehavior<UCWanderers>();
        }
    }
}
