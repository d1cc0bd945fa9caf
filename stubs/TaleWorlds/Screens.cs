// Stand-in for the game's API (conversations, game menus, inventory and party screens, tournaments,
// missions and their views): plain types written from the module's calls, not the game's code.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.ViewModelCollection.Party;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade.View.Missions;
using TaleWorlds.ScreenSystem;

namespace TaleWorlds.CampaignSystem.Conversation
{
    public class ConversationSentence
    {
        public delegate bool OnConditionDelegate();
        public delegate void OnConsequenceDelegate();
        public delegate bool OnClickableConditionDelegate(out TextObject explanation);
        public delegate object OnPersuasionOptionDelegate();

        public string Id, InputToken, OutputToken, Text;
        public int Priority;
        public bool IsPlayer;
        public OnConditionDelegate Condition;
        public OnConsequenceDelegate Consequence;
        public ConversationSentence(string id, string inputToken, string outputToken, string text, OnConditionDelegate condition, OnConsequenceDelegate consequence, int priority, bool isPlayer)
        {
            Id = id; InputToken = inputToken; OutputToken = outputToken; Text = text;
            Condition = condition; Consequence = consequence; Priority = priority; IsPlayer = isPlayer;
        }
        public bool Holds => Condition == null || Condition();
    }

    /// <summary>Runs a conversation: the player's lines at a token, the hero's reply at the next.</summary>
    public class ConversationManager
    {
        readonly List<ConversationSentence> _lines = new List<ConversationSentence>();
        public string CurrentToken { get; private set; }

        internal ConversationSentence AddLine(ConversationSentence line)
        {
            _lines.Add(line);
            return line;
        }

        public void StartConversation(Hero hero, string token)
        {
            Hero.OneToOneConversationHero = hero;
            CurrentToken = token;
        }

        public List<ConversationSentence> PlayerOptions => _lines.Where(l => l.IsPlayer && l.InputToken == CurrentToken && l.Holds).OrderByDescending(l => l.Priority).ToList();
        public List<string> PlayerOptionTexts => PlayerOptions.Select(l => new TextObject(l.Text).ToString()).ToList();

        /// <summary>Says the player's line with that text, then the hero's reply that holds.</summary>
        public string Choose(string text)
        {
            ConversationSentence line = PlayerOptions.First(l => new TextObject(l.Text).ToString() == text);
            line.Consequence?.Invoke();
            CurrentToken = line.OutputToken;
            ConversationSentence reply = _lines.Where(l => !l.IsPlayer && l.InputToken == CurrentToken && l.Holds).OrderByDescending(l => l.Priority).FirstOrDefault();
            if (reply == null) return null;
            reply.Consequence?.Invoke();
            CurrentToken = reply.OutputToken;
            return new TextObject(reply.Text).ToString();
        }
    }
}

namespace TaleWorlds.CampaignSystem.Overlay
{
    public static class GameOverlays
    {
        public enum MenuOverlayType { None, SettlementWithParties, Encounter }
    }
}

namespace TaleWorlds.CampaignSystem.GameMenus
{
    public delegate void OnInitDelegate(MenuCallbackArgs args);
    public delegate void OnTickDelegate(MenuCallbackArgs args, CampaignTime dt);

    public class MenuContext
    {
        public GameMenu GameMenu { get; internal set; }
    }

    public class MenuCallbackArgs
    {
        public GameMenuOption.LeaveType optionLeaveType;
        public MenuContext MenuContext { get; }
        public MenuCallbackArgs(MenuContext context) { MenuContext = context; }
    }

    public class GameMenuOption
    {
        public enum LeaveType { Default, Leave, Submenu, Craft, Wait, HostileAction, Mission, Continue }
        public delegate bool OnConditionDelegate(MenuCallbackArgs args);
        public delegate void OnConsequenceDelegate(MenuCallbackArgs args);

        public string Id, Text;
        public bool IsLeave;
        public OnConditionDelegate Condition;
        public OnConsequenceDelegate Consequence;
        public GameMenuOption(string id, string text, OnConditionDelegate condition, OnConsequenceDelegate consequence, bool isLeave)
        {
            Id = id; Text = text; Condition = condition; Consequence = consequence; IsLeave = isLeave;
        }
    }

    public class GameMenu
    {
        public enum MenuAndOptionType { RegularMenuOption, WaitMenuShowProgressAndHoursOption, WaitMenuShowOnlyProgressOption, WaitMenuHideProgressAndHoursOption }

        public string Id, Text;
        public OnInitDelegate Init;
        public bool IsWaitMenu;
        public float TargetHours, Progress;
        public GameMenuOption.OnConditionDelegate WaitCondition;
        public GameMenuOption.OnConsequenceDelegate WaitConsequence;
        public OnTickDelegate Tick;
        public List<GameMenuOption> Options { get; } = new List<GameMenuOption>();
        public GameMenu(string id, string text, OnInitDelegate init) { Id = id; Text = text; Init = init; }

        internal void AddOption(GameMenuOption option, int index) => Options.Insert(index < 0 || index > Options.Count ? Options.Count : index, option);
        public void SetProgressOfWaitingInMenu(float progress) => Progress = progress;
        public static void SwitchToMenu(string menuId) => Campaign.Current.GameMenuManager.SwitchToMenu(menuId);
    }

    /// <summary>The menus and the one the player is in; a wait menu's hours pass through PassHours.</summary>
    public class GameMenuManager
    {
        readonly Dictionary<string, GameMenu> _menus = new Dictionary<string, GameMenu>();
        readonly MenuContext _context = new MenuContext();
        float _waited;
        public GameMenu CurrentMenu => _context.GameMenu;
        public string MenuText => CurrentMenu == null ? null : new TextObject(CurrentMenu.Text).ToString();

        internal void AddMenu(GameMenu menu) => _menus[menu.Id] = menu;
        public GameMenu GetMenu(string menuId) => _menus[menuId];

        public void SwitchToMenu(string menuId)
        {
            _context.GameMenu = _menus[menuId];
            _waited = 0f;
            CurrentMenu.Init?.Invoke(new MenuCallbackArgs(_context));
        }

        bool IsShown(GameMenuOption o) => o.Condition == null || o.Condition(new MenuCallbackArgs(_context));
        public List<string> VisibleOptionTexts => CurrentMenu.Options.Where(IsShown).Select(o => new TextObject(o.Text).ToString()).ToList();

        public void ChooseOption(string text)
        {
            GameMenuOption option = CurrentMenu.Options.First(o => IsShown(o) && new TextObject(o.Text).ToString() == text);
            option.Consequence?.Invoke(new MenuCallbackArgs(_context));
        }

        public void PassHours(int hours)
        {
            for (int h = 0; h < hours && CurrentMenu != null && CurrentMenu.IsWaitMenu; h++)
            {
                GameMenu menu = CurrentMenu;
                menu.Tick?.Invoke(new MenuCallbackArgs(_context), CampaignTime.Hours(1f));
                _waited += 1f;
                if (menu.TargetHours > 0f && _waited >= menu.TargetHours && (menu.WaitCondition == null || menu.WaitCondition(new MenuCallbackArgs(_context))))
                    menu.WaitConsequence?.Invoke(new MenuCallbackArgs(_context));
            }
        }
    }
}

namespace TaleWorlds.CampaignSystem.Inventory
{
    public class InventoryLogic
    {
        public PartyBase LeftParty { get; internal set; }
        public PartyBase RightParty { get; internal set; }
    }

    public static class InventoryManager
    {
        public static InventoryLogic InventoryLogic { get; private set; }
        /// <summary>Opens the inventory screen between the two parties.</summary>
        public static void OpenScreenAsInventoryOf(PartyBase rightParty, PartyBase leftParty)
        {
            InventoryLogic = new InventoryLogic { LeftParty = leftParty, RightParty = rightParty };
            Game.Current.EventManager.TriggerEvent(new TutorialContextChangedEvent(TutorialContexts.InventoryScreen));
        }
    }
}

namespace TaleWorlds.CampaignSystem.Party
{
    public enum PartyScreenMode { Normal, Loot, Ransom, PrisonerManage, TroopsManage, QuestTroopManage }

    public delegate bool IsTroopTransferableDelegate(CharacterObject character, PartyScreenLogic.TroopType type, PartyScreenLogic.PartyRosterSide side, PartyBase leftOwnerParty);

    public class PartyScreenLogic
    {
        public enum TroopType { Member, Prisoner, None }
        public enum PartyRosterSide : byte { None = 99, Left = 0, Right = 1 }

        public CharacterObject LeftPartyLeader { get; internal set; }
        public CharacterObject RightPartyLeader { get; internal set; }
        public PartyBase LeftOwnerParty { get; internal set; }
        public PartyBase RightOwnerParty { get; internal set; }
        public IsTroopTransferableDelegate IsTroopTransferableDelegate { get; set; }
    }

    /// <summary>Opens the party screen between two parties, as the game's own screen does.</summary>
    public class PartyScreenManager
    {
        public static PartyScreenManager Instance { get; } = new PartyScreenManager();
        public static PartyScreenLogic PartyScreenLogic { get; private set; }
        public PartyScreenMode CurrentMode { get; private set; }

        public static void OpenScreenWithTwoParties(PartyBase leftParty, PartyBase rightParty, PartyScreenMode mode)
        {
            Instance.CurrentMode = mode;
            PartyScreenLogic = new PartyScreenLogic
            {
                LeftOwnerParty = leftParty,
                RightOwnerParty = rightParty,
                LeftPartyLeader = leftParty.LeaderHero?.CharacterObject,
                RightPartyLeader = rightParty.LeaderHero?.CharacterObject,
                // The game's own rule: only the player never leaves their party.
                IsTroopTransferableDelegate = (c, type, side, owner) => !c.IsPlayerCharacter
            };
            // The layer is added to ScreenManager.Layers directly rather than through a pushed
            // party screen, so the view model is reached only through that layer.
            var layer = new GauntletLayer(100);
            layer.LoadMovie("PartyScreen", new PartyVM(PartyScreenLogic));
            ScreenManager.Layers.Add(layer);
            Game.Current.EventManager.TriggerEvent(new TutorialContextChangedEvent(TutorialContexts.PartyScreen));
        }
    }
}

namespace TaleWorlds.CampaignSystem.ViewModelCollection.Party
{
    public class PartyCharacterVM : ViewModel
    {
        public TroopRosterElement Troop { get; }
        public PartyScreenLogic.TroopType Type { get; }
        public PartyScreenLogic.PartyRosterSide Side { get; }
        public bool IsTroopTransferrable { get; set; }
        public PartyCharacterVM(TroopRosterElement troop, PartyScreenLogic.TroopType type, PartyScreenLogic.PartyRosterSide side, bool transferable)
        {
            Troop = troop; Type = type; Side = side; IsTroopTransferrable = transferable;
        }
    }

    public class PartyVM : ViewModel
    {
        public MBBindingList<PartyCharacterVM> MainPartyTroops { get; } = new MBBindingList<PartyCharacterVM>();
        public MBBindingList<PartyCharacterVM> OtherPartyTroops { get; } = new MBBindingList<PartyCharacterVM>();
        public PartyVM(PartyScreenLogic logic)
        {
            Show(OtherPartyTroops, logic.LeftOwnerParty, PartyScreenLogic.PartyRosterSide.Left, logic);
            Show(MainPartyTroops, logic.RightOwnerParty, PartyScreenLogic.PartyRosterSide.Right, logic);
        }

        static void Show(MBBindingList<PartyCharacterVM> list, PartyBase party, PartyScreenLogic.PartyRosterSide side, PartyScreenLogic logic)
        {
            foreach (var e in party.MemberRoster.GetTroopRoster())
                list.Add(new PartyCharacterVM(e, PartyScreenLogic.TroopType.Member, side, logic.IsTroopTransferableDelegate(e.Character, PartyScreenLogic.TroopType.Member, side, logic.LeftOwnerParty)));
        }
    }
}

namespace TaleWorlds.CampaignSystem.ViewModelCollection { internal static class Namespace { } }
namespace TaleWorlds.CampaignSystem.ViewModelCollection.ClanManagement { internal static class Namespace { } }
namespace TaleWorlds.CampaignSystem.ViewModelCollection.ClanManagement.Categories { internal static class Namespace { } }
namespace TaleWorlds.CampaignSystem.Issues { internal static class Namespace { } }

namespace TaleWorlds.CampaignSystem.TournamentGames
{
    public class TournamentParticipant
    {
        public CharacterObject Character { get; }
        public TournamentParticipant(CharacterObject character) { Character = character; }
    }

    public class TournamentTeam
    {
        public uint TeamColor { get; }
        public List<TournamentParticipant> Participants { get; } = new List<TournamentParticipant>();
        public TournamentTeam(uint teamColor, params TournamentParticipant[] participants) { TeamColor = teamColor; Participants.AddRange(participants); }
    }

    public class TournamentMatch
    {
        public List<TournamentTeam> Teams { get; } = new List<TournamentTeam>();
        public TournamentMatch(params TournamentTeam[] teams) { Teams.AddRange(teams); }
    }

    public class TournamentRound
    {
        public TournamentMatch[] Matches { get; }
        public TournamentRound(params TournamentMatch[] matches) { Matches = matches; }
    }
}

namespace TaleWorlds.MountAndBlade
{
    /// <summary>A module's entry class; the game calls these as it loads the module and starts a game.</summary>
    public abstract class MBSubModuleBase
    {
        public virtual void OnSubModuleLoad() { }
        public virtual void OnGameStart(Game game, IGameStarter gameStarterObject) { }
        public virtual void OnGameInitializationFinished(Game game) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ViewCreatorModule : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ViewMethod : Attribute
    {
        public string Name { get; }
        public ViewMethod(string name) { Name = name; }
    }

    public class Team { }

    public abstract class MissionBehavior
    {
        public Mission Mission { get; internal set; }
        public virtual void AfterStart() { }
    }

    public abstract class MissionLogic : MissionBehavior { }

    public class Mission
    {
        public static Mission Current { get; set; }
        public string SceneName { get; }
        public Scene Scene { get; } = new Scene();
        public MissionMode Mode { get; private set; }
        public List<MissionBehavior> MissionBehaviors { get; } = new List<MissionBehavior>();
        public Mission(string sceneName) { SceneName = sceneName; }
        public void AddMissionBehavior(MissionBehavior behavior)
        {
            behavior.Mission = this;
            MissionBehaviors.Add(behavior);
        }
        public T GetMissionBehavior<T>() where T : MissionBehavior => MissionBehaviors.OfType<T>().FirstOrDefault();
        public void SetMissionMode(MissionMode newMode, bool atStart) => Mode = newMode;
    }
}

namespace TaleWorlds.MountAndBlade.View.Missions
{
    public class MissionScreen
    {
        public Camera CustomCamera { get; set; }
        public List<ScreenLayer> Layers { get; } = new List<ScreenLayer>();
        public void AddLayer(ScreenLayer layer)
        {
            Layers.Add(layer);
            ScreenManager.Layers.Add(layer);
        }
        public void RemoveLayer(ScreenLayer layer)
        {
            Layers.Remove(layer);
            ScreenManager.Layers.Remove(layer);
        }
    }

    public abstract class MissionView : MissionBehavior
    {
        public MissionScreen MissionScreen { get; set; }
        public virtual void OnMissionScreenInitialize() { }
        public virtual void OnMissionScreenFinalize() { }
    }
}
