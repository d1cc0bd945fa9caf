/*
 * Adds player dialogue, hideout menus and automatic food buying to the campaign through one
 * campaign behavior. When a session launches, it registers conversation lines whose conditions and
 * consequences read and change a shared quartermaster object and a respec flag. If a mod setting
 * allows it, it also registers the hideout lure menus. When the main party leaves a settlement, it
 * hands off to the quartermaster to shop. A second class holds governor-menu callbacks that switch
 * menus or add troops to the main party.
 */
using System;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using NoHarmony2;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.ObjectSystem;
using UsefulCompanions.Utils;
using TaleWorlds.MountAndBlade;
using TaleWorlds.CampaignSystem.Inventory;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Overlay;

namespace UsefulCompanions.Dialogues
{
    /// <summary>
    /// The event listeners are non-serialized, so they are re-added every session through
    /// RegisterEvents; only the quartermaster settings reach the save, through SyncData.
    /// </summary>
    public class UCDialogues : CampaignBehaviorBase
    {
        /// <summary>
        /// Holds the quartermaster settings shared by the dialogue lambdas, the settlement-left
        /// handler and SyncData. SyncData passes its fields by ref, so they must stay fields and
        /// not become properties.
        /// </summary>
        public UCQuarterMaster qd = new UCQuarterMaster();
        /// <summary>
        /// Set only by Respec_Companion_Consequence and read by the two reply lines that follow it,
        /// so it always reflects the latest respec attempt.
        /// </summary>
        private bool respecChanged = false;

        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, AddPlayerConversations);
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, AddUCMenus);
            CampaignEvents.OnSettlementLeftEvent.AddNonSerializedListener(this, Q_auto_buy_food);
        }

        /// <summary>
        /// These keys tie saved values to the fields, so renaming a key leaves that field at its
        /// default when an existing save is loaded.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
            dataStore.SyncData("UC_resuply_active", ref qd.active);
            dataStore.SyncData("UC_resuply_day", ref qd.sDays);
            dataStore.SyncData("UC_resuply_gold", ref qd.goldMax);
            dataStore.SyncData("UC_resuply_moral", ref qd.improveM);
        }

        /// <summary>
        /// Builds a token graph in which each line moves from its input token to its output token.
        /// The quartermaster lines loop back into quartermaster_resupply or their own *_conf token,
        /// so after each choice the updated status or report is shown again.
        /// </summary>
        private void AddPlayerConversations(CampaignGameStarter gStart)
        {
            // Offered from the general hero options. Its condition makes sure the hero leads a
            // party before the consequence reads that party.
            gStart.AddPlayerLine("clan_member_manage_inventory", "hero_main_options", "lord_pretalk",
                "{=UCDp0001}Let me inspect your inventory.",
                Clan_member_manage_inventory_condition,
                Clan_member_manage_inventory_consequence,
                100, null, null);

            // The consequence runs when this line is chosen, before the game checks the reply
            // conditions under uc_soft_respec_results, so respecChanged already holds this
            // attempt's result.
            gStart.AddPlayerLine("uc_soft_respec", "companion_role", "uc_soft_respec_results",
                "{=UCDc0000}I think you need to focus on different skills.",
                Respec_Companion_Condition,
                Respec_Companion_Consequence,
                100, null, null);
            // Both replies share one id and input token, and they are told apart only by the
            // respecChanged flag.
            gStart.AddDialogLine("uc_soft_respec_on", "uc_soft_respec_results", "uc_respec_menu",
                "{=UCDc0001}Fine, I'll focus on different skills.",
                () => respecChanged,
                null,
                100, null);
            gStart.AddDialogLine("uc_soft_respec_on", "uc_soft_respec_results", "uc_respec_menu",
                "{=UCDc0002}I don't think I can change anything right now.",
                () => !respecChanged,
                null,
                100, null);
            gStart.AddPlayerLine("uc_soft_respec_exit", "uc_respec_menu", "companion_role_pretalk",
                "{=UCDqs010}Let's talk about something else.",
                null, null, 100, null, null);

            // Unlike the respec and inventory lines, access here depends on qd.QMainCondition and
            // not on a check in this class.
            gStart.AddPlayerLine("quartermaster_manage_suplies", "companion_role", "quartermaster_resupply",
                "{=UCDqs001}Let's talk party food supplies.",
                qd.QMainCondition,
                null,
                100, null, null);

            // The two status lines have opposite conditions, so exactly one of them shows. The
            // UC_QM_* tokens are text variables that are filled in when the line is displayed.
            gStart.AddDialogLine("quartermaster_manage_on", "quartermaster_resupply", "quartermaster_menu",
                "{=UCDqs002}I am currently managing the food supplies.\n{UC_QM_DAYS}\n{UC_QM_GOLD}\n{UC_QM_MORAL}",
                () => qd.active, null, 100, null);
            gStart.AddDialogLine("quartermaster_manage_off", "quartermaster_resupply", "quartermaster_menu",
                "{=UCDqs003}I am not managing the food supplies.",
                () => !qd.active, null, 100, null);
            // Both toggles flip qd.active and return to the status line, which then shows the
            // other state. Their opposite conditions keep only the one that fits visible.
            gStart.AddPlayerLine("quartermaster_activate_on", "quartermaster_menu", "quartermaster_resupply",
                "{=UCDqs004}I want you to manage the food supplies.",
                () => !qd.active, () => qd.active = !qd.active, 100, null, null);
            gStart.AddPlayerLine("quartermaster_activate_off", "quartermaster_menu", "quartermaster_resupply",
                "{=UCDqs005}Stop managing food supplies.",
                () => qd.active, () => qd.active = !qd.active, 100, null, null);

            // The stock and funds submenus are offered only while the quartermaster is active.
            gStart.AddPlayerLine("quartermaster_change_day", "quartermaster_menu", "quartermaster_day_conf",
                "{=UCDqs006}Change stock quantity.",
                () => qd.active, null, 100, null, null);
            gStart.AddPlayerLine("quartermaster_change_gold", "quartermaster_menu", "quartermaster_gold_conf",
                "{=UCDqs007}Change allocated funds.",
                () => qd.active, null, 100, null, null);

            // Both options call the same switch and are told apart only by qd.improveM, so exactly
            // one of them shows while the quartermaster is active.
            gStart.AddPlayerLine("quartermaster_moral_on", "quartermaster_menu", "quartermaster_resupply",
                "{=UCDqs008}Try to maximize party moral.",
                () => qd.active && !qd.improveM, qd.SwitchMoralBoost, 100, null, null);
            gStart.AddPlayerLine("quartermaster_moral_off", "quartermaster_menu", "quartermaster_resupply",
                "{=UCDqs009}Always buy the cheapest.",
                () => qd.active && qd.improveM, qd.SwitchMoralBoost, 100, null, null);

            gStart.AddPlayerLine("quartermaster_exit", "quartermaster_menu", "companion_role_pretalk",
                "{=UCDqs010}Let's talk about something else.",
                null, null, 100, null, null);

            // Called once while the lines are registered, before the day and gold report lines
            // that display the UC_QM_* text.
            qd.Refresh();
            gStart.AddDialogLine("quartermaster_day_report", "quartermaster_day_conf", "quartermaster_day_options",
                "{UC_QM_DAYS}", null, null, 100, null);
            // Each option is hidden when it matches the current sDays. Choosing 14 while sDays is
            // 7 calls SetDay(14) and returns to the report, where the 14-day option is now hidden
            // and the 7-day one is shown.
            gStart.AddPlayerLine("quartermaster_day_1", "quartermaster_day_options", "quartermaster_day_conf",
                "{=UCDqs011}I want 7 days of food-stock.",
                () => qd.sDays != 7, () => qd.SetDay(7), 100, null, null);
            gStart.AddPlayerLine("quartermaster_day_2", "quartermaster_day_options", "quartermaster_day_conf",
                "{=UCDqs012}I want 14 days of food-stock.",
                () => qd.sDays != 14, () => qd.SetDay(14), 100, null, null);
            gStart.AddPlayerLine("quartermaster_day_3", "quartermaster_day_options", "quartermaster_day_conf",
                "{=UCDqs013}I want 21 days of food-stock.",
                () => qd.sDays != 21, () => qd.SetDay(21), 100, null, null);
            gStart.AddPlayerLine("quartermaster_day_4", "quartermaster_day_options", "quartermaster_day_conf",
                "{=UCDqs014}I want 28 days of food-stock.",
                () => qd.sDays != 28, () => qd.SetDay(28), 100, null, null);
            gStart.AddPlayerLine("quartermaster_exit", "quartermaster_day_options", "quartermaster_resupply",
                "{=UCDqs010}Let's talk about something else.",
                null, null, 100, null, null);

            // This reuses the id of the day report line but has a different input token, so only
            // the gold submenu reaches it.
            gStart.AddDialogLine("quartermaster_day_report", "quartermaster_gold_conf", "quartermaster_gold_options",
                "{UC_QM_GOLD}", null, null, 100, null);
            // All four gold options share one id and are told apart by their goldMax conditions.
            // The value passed to SetGold is the percentage shown in the text.
            gStart.AddPlayerLine("quartermaster_gold_1", "quartermaster_gold_options", "quartermaster_gold_conf",
                "{=UCDqs015}Use maximum 1% of our gold.",
                () => qd.goldMax != 1, () => qd.SetGold(1), 100, null, null);
            gStart.AddPlayerLine("quartermaster_gold_1", "quartermaster_gold_options", "quartermaster_gold_conf",
                "{=UCDqs016}Use maximum 5% of our gold.",
                () => qd.goldMax != 5, () => qd.SetGold(5), 100, null, null);
            gStart.AddPlayerLine("quartermaster_gold_1", "quartermaster_gold_options", "quartermaster_gold_conf",
                "{=UCDqs017}Use maximum 10% of our gold.",
                () => qd.goldMax != 10, () => qd.SetGold(10), 100, null, null);
            gStart.AddPlayerLine("quartermaster_gold_1", "quartermaster_gold_options", "quartermaster_gold_conf",
                "{=UCDqs018}Use maximum 20% of our gold.",
                () => qd.goldMax != 20, () => qd.SetGold(20), 100, null, null);
            gStart.AddPlayerLine("quartermaster_exit", "quartermaster_gold_options", "quartermaster_resupply",
                "{=UCDqs010}Let's talk about something else.",
                null, null, 100, null, null);
        }

        /// <summary>
        /// The empty catch means that a missing "hideout_lure" key, a value that isn't a bool, or
        /// any failure while registering skips the hideout menus without an error, possibly after
        /// some of them are already added.
        /// </summary>
        private void AddUCMenus(CampaignGameStarter gStart)
        {
            try
            {
                if ((bool)NHLoader.instance.configMod["hideout_lure"].Item1)
                {
                    // A single instance supplies every callback below, so any state it keeps is
                    // shared by the trick option, the wait menu and the results menu.
                    UCHideoutMenus UChm = new UCHideoutMenus();
                    gStart.AddGameMenuOption("hideout_place", "trick",
                        "{=UCDh0001}Try to lure bandits out",
                        UChm.Engineer_bandit_hideout_condition,
                        UChm.Engineer_bandit_hideout_consequence, false, -1, true);
                    gStart.AddWaitGameMenu("hideout_lure_wait",
                        "{=UCDh0002}Setting up the traps",
                        null,
                        UChm.Hideout_lure_wait_on_condition,
                        UChm.Hideout_lure_wait_on_consequence,
                        UChm.Hideout_lure_wait_on_tick,
                        GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption,
                        GameOverlays.MenuOverlayType.None,
                        UChm.lureTarget);
                    gStart.AddGameMenuOption("hideout_lure_wait", "leave",
                        "{=UCDh0003}Stop and do something else",
                        AlwaysTrue, UChm.hideout_lure_wait_leave_on_consequence);
                    // The text relies on a UC_LURE_RESULT text variable being set before this menu
                    // opens.
                    gStart.AddGameMenu("hideout_lure_results",
                        "{=UCDh0005}You hear screams of surprise coming from inside as you trigger the traps. \n{UC_LURE_RESULT}",
                        null);
                    gStart.AddGameMenuOption("hideout_lure_results", "leave",
                        "{=UCDh0003}Stop and do something else",
                        UChm.Hideout_result_leave_on_condition,
                        UChm.hideout_lure_wait_leave_on_consequence);
                    gStart.AddGameMenuOption("hideout_lure_results", "fight",
                        "{=UCDh0004}Prepare to fight them",
                        UChm.Hidout_result_fight_on_condition,
                        UChm.Hidout_result_fight_on_consequence);
                }
            }
            catch { }
        }

        /// <summary>
        /// Marks the option with the leave type and always shows it. The hideout wait menu uses it
        /// for its leave option.
        /// </summary>
        public bool AlwaysTrue(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Leave;
            return true;
        }

        /// <summary>
        /// The event fires for any party leaving any settlement. Shopping happens only for the
        /// player's main party, while the quartermaster is active and the party has an effective
        /// quartermaster.
        /// </summary>
        private void Q_auto_buy_food(MobileParty mp, Settlement se)
        {
            if (qd.active && mp == MobileParty.MainParty && mp.EffectiveQuartermaster != null)
                qd.SupplyShopping(mp, se);
        }

        /// <summary>
        /// The hero must be in the player's clan and lead their own party, and that party must not
        /// be militia or villagers. Companions travelling in someone else's party therefore don't
        /// get the option.
        /// </summary>
        private bool Clan_member_manage_inventory_condition()
        {
            Hero hero = Hero.OneToOneConversationHero;
            return hero != null && hero.Clan == Clan.PlayerClan && hero.PartyBelongedTo != null &&
                hero.PartyBelongedTo.LeaderHero == hero && !hero.PartyBelongedTo.IsMilitia && !hero.PartyBelongedTo.IsVillager;
        }

        /// <summary>
        /// Opens the inventory screen with the player's party on one side and the conversation
        /// hero's party on the other, relying on the condition above having checked that this party
        /// exists.
        /// </summary>
        private void Clan_member_manage_inventory_consequence()
        {
            InventoryManager.OpenScreenAsInventoryOf(CharacterObject.PlayerCharacter.HeroObject.PartyBelongedTo.Party, Hero.OneToOneConversationHero.PartyBelongedTo.Party);
        }

        private bool Respec_Companion_Condition()
        {
            Hero hero = Hero.OneToOneConversationHero;
            return hero != null && hero.Clan == Clan.PlayerClan;
        }

        private void Respec_Companion_Consequence()
        {
            Hero hero = Hero.OneToOneConversationHero;
            respecChanged = UCHeroManip.SoftRespec(hero);
        }
    }

    internal class UCGovernorMenus
    {
        /// <summary>
        /// The union of clan heroes and companions drops duplicates, and the loop returns true as
        /// soon as one of them governs the town of the current settlement.
        /// </summary>
        public bool Gov_menu_on_condition(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Submenu;
            foreach (Hero hero in Clan.PlayerClan.Heroes.Union(Clan.PlayerClan.Companions))
            {
                if (hero.GovernorOf == Settlement.CurrentSettlement.Town)
                    return true;
            }
            return false;
        }

        public void Gov_menu_on_consequence(MenuCallbackArgs args)
        {
            GameMenu.SwitchToMenu("governor_options");
        }

        public bool Leave_on_condition(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Leave;
            return true;
        }

        public void Leave_on_consequences(MenuCallbackArgs args)
        {
            GameMenu.SwitchToMenu("town");
        }

        public bool Private_tournament_on_condition(MenuCallbackArgs args)
        {
            return true;
        }

        public bool Form_clan_guards_oncondition(MenuCallbackArgs args)
        {
            return true;
        }

        /// <summary>
        /// Each call adds five troops of a fixed character id to the main party's member roster,
        /// with no cost or limit checked here.
        /// </summary>
        public void Form_clan_guards_onconsequence(MenuCallbackArgs args)
        {
            CharacterObject charObject = MBObjectManager.Instance.GetObject<CharacterObject>("olympian_r_crossbowman");
            PartyBase.MainParty.AddElementToMemberRoster(charObject, 5);
        }
    }
}
