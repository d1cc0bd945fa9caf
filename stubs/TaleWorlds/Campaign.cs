// Stand-in for the game's API (TaleWorlds.CampaignSystem): the campaign, its events, starter,
// behaviours, heroes, clans and characters; plain types written from the module's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Buildings;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;
using MountAndBlade.CampaignBehaviors;

namespace MountAndBlade.CampaignBehaviors
{
    public interface IHeroCreationCampaignBehavior
    {
        void DeriveSkillsFromTraits(TaleWorlds.CampaignSystem.Hero hero, TaleWorlds.CampaignSystem.CharacterObject templateCharacter = null);
    }
}

namespace TaleWorlds.CampaignSystem
{
    public class Campaign
    {
        public static Campaign Current { get; set; }
        public GameModels Models { get; set; }
        public bool GameStarted { get; set; }
        public List<CampaignBehaviorBase> CampaignBehaviors { get; set; } = new List<CampaignBehaviorBase>();
        public MBObjectManager ObjectManager => MBObjectManager.Instance;
        public QuestManager QuestManager { get; } = new QuestManager();
        public ConversationManager ConversationManager { get; } = new ConversationManager();
        public GameMenuManager GameMenuManager { get; } = new GameMenuManager();
        public readonly HashSet<(IFaction, IFaction)> Wars = new HashSet<(IFaction, IFaction)>();
        public T GetCampaignBehavior<T>() => CampaignBehaviors.OfType<T>().FirstOrDefault();
    }

    /// <summary>The models in force: the last of each type the starter holds.</summary>
    public class GameModels
    {
        readonly List<GameModel> _models;
        public GameModels(IEnumerable<GameModel> models) { _models = models.ToList(); }
        public IReadOnlyList<GameModel> GetGameModels() => _models;
        T Get<T>() where T : GameModel => _models.OfType<T>().LastOrDefault();
        public DisguiseDetectionModel DisguiseDetectionModel => Get<DisguiseDetectionModel>();
        public InventoryCapacityModel InventoryCapacityModel => Get<InventoryCapacityModel>();
        public PartySizeLimitModel PartySizeLimitModel => Get<PartySizeLimitModel>();
        public ClanTierModel ClanTierModel => Get<ClanTierModel>();
        public SettlementProsperityModel SettlementProsperityModel => Get<SettlementProsperityModel>();
        public MapDistanceModel MapDistanceModel => Get<MapDistanceModel>();
        public CharacterDevelopmentModel CharacterDevelopmentModel => Get<CharacterDevelopmentModel>();
        public AgeModel AgeModel => Get<AgeModel>();
        public PartyWageModel PartyWageModel => Get<PartyWageModel>();
        public ClanFinanceModel ClanFinanceModel => Get<ClanFinanceModel>();
    }

    public struct ExplainedNumber
    {
        float _add, _factor;
        public float BaseNumber { get; }
        /// <summary>
        /// includeDescriptions and baseText are ignored, and only the sums are kept. The game's
        /// ExplainedNumber can also record each Add and AddFactor with its description and clamp to
        /// set limits. The result is (base + adds) × (1 + factors): base 100, Add(20),
        /// AddFactor(0.1) gives 132.
        /// </summary>
        public ExplainedNumber(float baseNumber = 0f, bool includeDescriptions = false, TextObject baseText = null)
        {
            BaseNumber = baseNumber;
            _add = 0f;
            _factor = 0f;
        }
        public float ResultNumber => (BaseNumber + _add) * (1f + _factor);
        public void Add(float value, TextObject description = null, TextObject variable = null) => _add += value;
        public void AddFactor(float value, TextObject description = null) => _factor += value;
    }

    public struct CampaignTime
    {
        readonly double _hours;
        CampaignTime(double hours) { _hours = hours; }
        public static CampaignTime Hours(float hours) => new CampaignTime(hours);
        public double ToHours => _hours;
    }

    public class MbEvent
    {
        readonly List<Action> _listeners = new List<Action>();
        /// <summary>
        /// The owner is ignored, so listeners can only be dropped all at once by
        /// CampaignEvents.Reset. The game's events keep the owner with each listener, so
        /// ClearListeners can remove one owner's listeners. The same holds for each overload below.
        /// </summary>
        public void AddNonSerializedListener(object owner, Action action) => _listeners.Add(action);
        public void Invoke() { foreach (var l in _listeners.ToList()) l(); }
    }
    public class MbEvent<T1>
    {
        readonly List<Action<T1>> _listeners = new List<Action<T1>>();
        public void AddNonSerializedListener(object owner, Action<T1> action) => _listeners.Add(action);
        public void Invoke(T1 a) { foreach (var l in _listeners.ToList()) l(a); }
    }
    public class MbEvent<T1, T2>
    {
        readonly List<Action<T1, T2>> _listeners = new List<Action<T1, T2>>();
        public void AddNonSerializedListener(object owner, Action<T1, T2> action) => _listeners.Add(action);
        public void Invoke(T1 a, T2 b) { foreach (var l in _listeners.ToList()) l(a, b); }
    }
    public class MbEvent<T1, T2, T3>
    {
        readonly List<Action<T1, T2, T3>> _listeners = new List<Action<T1, T2, T3>>();
        public void AddNonSerializedListener(object owner, Action<T1, T2, T3> action) => _listeners.Add(action);
        public void Invoke(T1 a, T2 b, T3 c) { foreach (var l in _listeners.ToList()) l(a, b, c); }
    }
    public class MbEvent<T1, T2, T3, T4>
    {
        readonly List<Action<T1, T2, T3, T4>> _listeners = new List<Action<T1, T2, T3, T4>>();
        public void AddNonSerializedListener(object owner, Action<T1, T2, T3, T4> action) => _listeners.Add(action);
        public void Invoke(T1 a, T2 b, T3 c, T4 d) { foreach (var l in _listeners.ToList()) l(a, b, c, d); }
    }

    /// <summary>The campaign's events; Reset drops every listener for a new session.</summary>
    public static class CampaignEvents
    {
        public static MbEvent DailyTickEvent { get; private set; }
        public static MbEvent WeeklyTickEvent { get; private set; }
        public static MbEvent<MobileParty, Settlement, Hero> SettlementEntered { get; private set; }
        public static MbEvent<MobileParty, Settlement> OnSettlementLeftEvent { get; private set; }
        public static MbEvent<Town, Building, int> OnBuildingLevelChangedEvent { get; private set; }
        public static MbEvent<CharacterObject, MBReadOnlyList<CharacterObject>, Town, ItemObject> TournamentFinished { get; private set; }
        public static MbEvent<CampaignGameStarter> OnNewGameCreatedEvent { get; private set; }
        public static MbEvent<CampaignGameStarter, int> OnNewGameCreatedPartialFollowUpEvent { get; private set; }
        public static MbEvent<CampaignGameStarter> OnGameLoadedEvent { get; private set; }
        public static MbEvent<CampaignGameStarter> OnSessionLaunchedEvent { get; private set; }
        public static MbEvent<CampaignGameStarter> OnAfterSessionLaunchedEvent { get; private set; }
        public static MbEvent<MobileParty, Settlement> OnPartyDisbandedEvent { get; private set; }
        public static MbEvent<MobileParty> OnPartyLeaderChangeOfferCanceledEvent { get; private set; }
        public static MbEvent<Hero, bool> HeroCreated { get; private set; }

        static CampaignEvents() { Reset(); }
        public static void Reset()
        {
            DailyTickEvent = new MbEvent();
            WeeklyTickEvent = new MbEvent();
            SettlementEntered = new MbEvent<MobileParty, Settlement, Hero>();
            OnSettlementLeftEvent = new MbEvent<MobileParty, Settlement>();
            OnBuildingLevelChangedEvent = new MbEvent<Town, Building, int>();
            TournamentFinished = new MbEvent<CharacterObject, MBReadOnlyList<CharacterObject>, Town, ItemObject>();
            OnNewGameCreatedEvent = new MbEvent<CampaignGameStarter>();
            OnNewGameCreatedPartialFollowUpEvent = new MbEvent<CampaignGameStarter, int>();
            OnGameLoadedEvent = new MbEvent<CampaignGameStarter>();
            OnSessionLaunchedEvent = new MbEvent<CampaignGameStarter>();
            OnAfterSessionLaunchedEvent = new MbEvent<CampaignGameStarter>();
            OnPartyDisbandedEvent = new MbEvent<MobileParty, Settlement>();
            OnPartyLeaderChangeOfferCanceledEvent = new MbEvent<MobileParty>();
            HeroCreated = new MbEvent<Hero, bool>();
        }
    }

    public class CampaignEventDispatcher
    {
        public static CampaignEventDispatcher Instance { get; } = new CampaignEventDispatcher();
        public void OnHeroCreated(Hero hero, bool isBornNaturally = false) => CampaignEvents.HeroCreated.Invoke(hero, isBornNaturally);
    }

    public class TutorialContextChangedEvent
    {
        public TutorialContexts NewContext { get; }
        public TutorialContextChangedEvent(TutorialContexts newContext) { NewContext = newContext; }
    }

    public interface IDataStore
    {
        bool IsSaving { get; }
        bool SyncData<T>(string key, ref T data);
    }

    public abstract class CampaignBehaviorBase
    {
        public string StringId { get; }
        protected CampaignBehaviorBase(string stringId) { StringId = stringId; }
        protected CampaignBehaviorBase() : this(null) { StringId = GetType().Name; }
        public abstract void RegisterEvents();
        public abstract void SyncData(IDataStore dataStore);
    }

    /// <summary>What the game and its modules add at game start: models, behaviours, dialogue lines and menus.</summary>
    public class CampaignGameStarter : IGameStarter
    {
        public List<GameModel> Models { get; } = new List<GameModel>();
        public List<CampaignBehaviorBase> CampaignBehaviors { get; } = new List<CampaignBehaviorBase>();
        public void AddModel(GameModel model) => Models.Add(model);
        public void AddBehavior(CampaignBehaviorBase behavior) => CampaignBehaviors.Add(behavior);

        /// <summary>
        /// clickableConditionDelegate and persuasionOptionDelegate are dropped here, as
        /// clickableConditionDelegate is in AddDialogLine; the game keeps them on the sentence it
        /// adds.
        /// </summary>
        public ConversationSentence AddPlayerLine(string id, string inputToken, string outputToken, string text, ConversationSentence.OnConditionDelegate conditionDelegate, ConversationSentence.OnConsequenceDelegate consequenceDelegate, int priority = 100, ConversationSentence.OnClickableConditionDelegate clickableConditionDelegate = null, ConversationSentence.OnPersuasionOptionDelegate persuasionOptionDelegate = null)
            => Campaign.Current.ConversationManager.AddLine(new ConversationSentence(id, inputToken, outputToken, text, conditionDelegate, consequenceDelegate, priority, true));

        public ConversationSentence AddDialogLine(string id, string inputToken, string outputToken, string text, ConversationSentence.OnConditionDelegate conditionDelegate, ConversationSentence.OnConsequenceDelegate consequenceDelegate, int priority = 100, ConversationSentence.OnClickableConditionDelegate clickableConditionDelegate = null)
            => Campaign.Current.ConversationManager.AddLine(new ConversationSentence(id, inputToken, outputToken, text, conditionDelegate, consequenceDelegate, priority, false));

        /// <summary>
        /// overlay and relatedObject are ignored here, as in AddWaitGameMenu, whose menu type is
        /// ignored too; the game passes them to the menu it creates.
        /// </summary>
        public void AddGameMenu(string menuId, string menuText, OnInitDelegate initDelegate, GameOverlays.MenuOverlayType overlay = GameOverlays.MenuOverlayType.None, object relatedObject = null)
            => Campaign.Current.GameMenuManager.AddMenu(new GameMenu(menuId, menuText, initDelegate));

        public void AddWaitGameMenu(string idString, string text, OnInitDelegate initDelegate, GameMenuOption.OnConditionDelegate condition, GameMenuOption.OnConsequenceDelegate consequence, OnTickDelegate tick, GameMenu.MenuAndOptionType type, GameOverlays.MenuOverlayType overlay = GameOverlays.MenuOverlayType.None, float targetWaitHours = 0f, object relatedObject = null)
            => Campaign.Current.GameMenuManager.AddMenu(new GameMenu(idString, text, initDelegate) { IsWaitMenu = true, WaitCondition = condition, WaitConsequence = consequence, Tick = tick, TargetHours = targetWaitHours });

        /// <summary>
        /// isRepeatable and relatedObject are ignored here; the game stores them on the option.
        /// </summary>
        public void AddGameMenuOption(string menuId, string optionId, string optionText, GameMenuOption.OnConditionDelegate condition, GameMenuOption.OnConsequenceDelegate consequence, bool isLeave = false, int index = -1, bool isRepeatable = false, object relatedObject = null)
            => Campaign.Current.GameMenuManager.GetMenu(menuId).AddOption(new GameMenuOption(optionId, optionText, condition, consequence, isLeave), index);
    }

    public class QuestBase
    {
        public bool IsOngoing { get; set; } = true;
    }

    public class QuestManager
    {
        public List<QuestBase> Quests { get; } = new List<QuestBase>();
    }

    public class SkillObject : MBObjectBase
    {
        public SkillObject(string id) { StringId = id; }
    }

    public class CharacterAttribute : MBObjectBase
    {
        public IReadOnlyList<SkillObject> Skills { get; }
        public CharacterAttribute(string id, params SkillObject[] skills) { StringId = id; Skills = skills; }
    }

    public static class Skills
    {
        public static IEnumerable<SkillObject> All => Attributes.All.SelectMany(a => a.Skills);
    }

    public static class Attributes
    {
        public static IReadOnlyList<CharacterAttribute> All { get; } = new[] { DefaultCharacterAttributes.Vigor, DefaultCharacterAttributes.Control, DefaultCharacterAttributes.Endurance, DefaultCharacterAttributes.Cunning, DefaultCharacterAttributes.Social, DefaultCharacterAttributes.Intelligence };
    }

    public class CultureObject : MBObjectBase
    {
        public TextObject Name;
        public bool IsInitialized { get; set; } = true;
        public MBReadOnlyList<CharacterObject> NotableAndWandererTemplates { get; } = new MBReadOnlyList<CharacterObject>();
        public CultureObject(string id) { StringId = id; Name = new TextObject(id); }
    }

    /// <summary>A troop, a template, or the character of a hero.</summary>
    public class CharacterObject : MBObjectBase
    {
        readonly Dictionary<SkillObject, int> _skills = new Dictionary<SkillObject, int>();
        readonly Dictionary<TraitObject, int> _traits = new Dictionary<TraitObject, int>();
        public static MBReadOnlyList<CharacterObject> All => MBObjectManager.Instance.GetObjectTypeList<CharacterObject>();
        public static CharacterObject PlayerCharacter => Hero.MainHero?.CharacterObject;
        public TextObject Name { get; set; }
        public Hero HeroObject { get; set; }
        public bool IsHero => HeroObject != null;
        public bool IsRegular => !IsHero;
        public bool IsPlayerCharacter => IsHero && HeroObject.IsHumanPlayerCharacter;
        public int Level { get; set; } = 1;
        public int Tier { get; set; }
        public Occupation Occupation { get; set; }
        public CultureObject Culture { get; set; }
        public bool IsTemplate { get; set; }
        public bool IsFemale { get; set; }
        public float Age { get; set; } = 25f;
        public Equipment BattleEquipment { get; set; } = new Equipment();
        public Equipment CivilianEquipment { get; set; } = new Equipment();
        public int ConformityNeededToRecruitPrisoner => 10 + Tier * 10;

        public CharacterObject(string id) { StringId = id; Name = new TextObject(id); }
        public int GetSkillValue(SkillObject skill) => IsHero ? HeroObject.GetSkillValue(skill) : (_skills.TryGetValue(skill, out int v) ? v : 0);
        public void SetSkillValue(SkillObject skill, int value) => _skills[skill] = value;
        public int GetTraitLevel(TraitObject trait) => _traits.TryGetValue(trait, out int v) ? v : 0;
        public void SetTraitLevel(TraitObject trait, int value) => _traits[trait] = value;
        public void CopyTraitsFrom(CharacterObject template)
        {
            foreach (var t in template._traits) _traits[t.Key] = t.Value;
        }
    }

    /// <summary>A hero's attributes, focus, unspent points and skill XP.</summary>
    public class HeroDeveloper
    {
        readonly Hero _hero;
        readonly Dictionary<SkillObject, int> _focus = new Dictionary<SkillObject, int>();
        readonly Dictionary<SkillObject, float> _xp = new Dictionary<SkillObject, float>();
        internal readonly Dictionary<CharacterAttribute, int> Attributes = new Dictionary<CharacterAttribute, int>();
        public int UnspentAttributePoints { get; set; }
        public int UnspentFocusPoints { get; set; }
        public HeroDeveloper(Hero hero) { _hero = hero; }

        public void SetInitialSkillLevel(SkillObject skill, int level) => _hero.SetSkillValue(skill, level);
        public void InitializeHeroDeveloper(bool isByNaturalGrowth = false, CharacterObject template = null)
        {
            foreach (var a in TaleWorlds.CampaignSystem.Attributes.All)
                if (!Attributes.ContainsKey(a)) Attributes[a] = 2;
            foreach (var s in Skills.All) InitializeSkillXp(s);
        }
        public void InitializeSkillXp(SkillObject skill) { lock (_xp) _xp[skill] = 0f; }
        public float GetSkillXp(SkillObject skill) { lock (_xp) return _xp.TryGetValue(skill, out float v) ? v : 0f; }
        public void AddSkillXp(SkillObject skill, float xp) { lock (_xp) _xp[skill] = GetSkillXp(skill) + xp; }
        public int GetFocus(SkillObject skill) => _focus.TryGetValue(skill, out int v) ? v : 0;
        public void AddFocus(SkillObject skill, int amount, bool checkUnspentFocusPoints = true)
        {
            if (checkUnspentFocusPoints) UnspentFocusPoints -= amount;
            _focus[skill] = GetFocus(skill) + amount;
        }
        public void RemoveFocus(SkillObject skill, int amount) => _focus[skill] = GetFocus(skill) - amount;
        public void AddAttribute(CharacterAttribute attribute, int amount, bool checkUnspentPoints = true)
        {
            if (checkUnspentPoints) UnspentAttributePoints -= amount;
            Attributes[attribute] = _hero.GetAttributeValue(attribute) + amount;
        }
        public void RemoveAttribute(CharacterAttribute attribute, int amount) => Attributes[attribute] = _hero.GetAttributeValue(attribute) - amount;
    }

    public class Hero : MBObjectBase
    {
        public enum CharacterStates { NotSpawned, Active, Prisoner, Released, Fugitive, Traveling, Disabled, Dead }

        readonly Dictionary<SkillObject, int> _skills = new Dictionary<SkillObject, int>();
        readonly HashSet<PerkObject> _perks = new HashSet<PerkObject>();
        readonly Dictionary<Hero, int> _relations = new Dictionary<Hero, int>();
        readonly object _goldLock = new object();
        int _gold;

        public static Hero MainHero { get; set; }
        public static Hero OneToOneConversationHero { get; set; }
        public static IEnumerable<Hero> AllAliveHeroes => MBObjectManager.Instance.GetObjectTypeList<Hero>().Where(h => !h.IsDead);

        public TextObject Name { get; set; }
        public CharacterObject CharacterObject { get; }
        public Clan Clan { get; set; }
        public Clan SupporterOf { get; set; }
        public MobileParty PartyBelongedTo { get; internal set; }
        public PartyBase PartyBelongedToAsPrisoner { get; internal set; }
        public Town GovernorOf { get; internal set; }
        public Settlement StayingInSettlement { get; set; }
        public Settlement CurrentSettlement => PartyBelongedTo != null ? PartyBelongedTo.CurrentSettlement : StayingInSettlement;
        public CharacterStates HeroState { get; private set; } = CharacterStates.Active;
        public HeroDeveloper HeroDeveloper { get; }
        public int Level { get; set; } = 1;
        public float Age { get; set; } = 30f;
        public Equipment BattleEquipment { get; set; }
        public Equipment CivilianEquipment { get; set; }
        public int Gold
        {
            get { lock (_goldLock) return _gold; }
            set { lock (_goldLock) _gold = value; }
        }

        public Hero(string id, CharacterObject character)
        {
            StringId = id;
            CharacterObject = character;
            character.HeroObject = this;
            Name = character.Name;
            HeroDeveloper = new HeroDeveloper(this);
            HeroDeveloper.InitializeHeroDeveloper();
            BattleEquipment = character.BattleEquipment.Clone();
            CivilianEquipment = character.CivilianEquipment.Clone();
        }

        public Occupation Occupation => CharacterObject.Occupation;
        public bool IsFemale => CharacterObject.IsFemale;
        public bool IsHumanPlayerCharacter => this == MainHero;
        public bool IsDead => HeroState == CharacterStates.Dead;
        public bool IsDisabled => HeroState == CharacterStates.Disabled;
        public bool IsPrisoner => HeroState == CharacterStates.Prisoner;
        public bool IsChild => Age < Campaign.Current.Models.AgeModel.HeroComesOfAge;
        public bool IsWanderer => Occupation == Occupation.Wanderer;
        public bool IsNoble => Occupation == Occupation.Lord;
        public bool IsRuralNotable => Occupation == Occupation.Headman || Occupation == Occupation.RuralNotable;
        public bool IsNotable => IsRuralNotable || Occupation == Occupation.Merchant || Occupation == Occupation.GangLeader || Occupation == Occupation.Artisan || Occupation == Occupation.Preacher;
        public bool IsMinorFactionHero => Clan != null && Clan.IsMinorFaction;
        public bool CanBeCompanion => IsWanderer && Clan == null && !IsDead;
        public bool CanLeadParty() => !IsDead && !IsDisabled && !IsChild && !IsPrisoner;
        public void ChangeState(CharacterStates state) => HeroState = state;

        public int GetSkillValue(SkillObject skill) { lock (_skills) return _skills.TryGetValue(skill, out int v) ? v : 0; }
        public void SetSkillValue(SkillObject skill, int value) { lock (_skills) _skills[skill] = value; }
        public void AddSkillXp(SkillObject skill, float xpAmount) => HeroDeveloper.AddSkillXp(skill, xpAmount);
        public bool GetPerkValue(PerkObject perk) => _perks.Contains(perk);
        public void SetPerkValue(PerkObject perk, bool value) { if (value) _perks.Add(perk); else _perks.Remove(perk); }
        public int GetAttributeValue(CharacterAttribute attribute) => HeroDeveloper.Attributes.TryGetValue(attribute, out int v) ? v : 1;
        public int GetRelation(Hero other) { lock (_relations) return other != null && _relations.TryGetValue(other, out int v) ? v : 0; }
        public void SetPersonalRelation(Hero other, int value)
        {
            lock (_relations) _relations[other] = value;
            lock (other._relations) other._relations[this] = value;
        }
    }

    public interface IFaction
    {
        IFaction MapFaction { get; }
        bool IsAtWarWith(IFaction other);
    }

    public class Kingdom : MBObjectBase, IFaction
    {
        public TextObject Name;
        public Kingdom(string id) { StringId = id; Name = new TextObject(id); }
        public IFaction MapFaction => this;
        public bool IsAtWarWith(IFaction other) => Clan.AtWar(this, other);
    }

    public class Clan : MBObjectBase, IFaction
    {
        public static Clan PlayerClan { get; set; }
        public TextObject Name;
        public Hero Leader { get; set; }
        public Kingdom Kingdom { get; set; }
        public float Renown { get; set; }
        public int Tier { get; set; } = 2;
        public bool IsMinorFaction { get; set; }
        public Clan(string id) { StringId = id; Name = new TextObject(id); }

        public IFaction MapFaction => (IFaction)Kingdom ?? this;
        public bool IsAtWarWith(IFaction other) => AtWar(this, other);
        internal static bool AtWar(IFaction a, IFaction b)
        {
            IFaction x = a.MapFaction, y = b?.MapFaction;
            return y != null && (Campaign.Current.Wars.Contains((x, y)) || Campaign.Current.Wars.Contains((y, x)));
        }

        public List<Hero> Heroes => Hero.AllAliveHeroes.Where(h => h.Clan == this).ToList();
        public List<Hero> Lords => Heroes.Where(h => !h.IsWanderer).ToList();
        public List<Hero> Companions => Heroes.Where(h => h.IsWanderer).ToList();
        public int Gold => Leader?.Gold ?? 0;
        public List<WarPartyComponent> WarPartyComponents => MobileParty.All.Where(p => p.ActualClan == this && p.PartyComponent is WarPartyComponent).Select(p => (WarPartyComponent)p.PartyComponent).ToList();
        public int CompanionLimit => Campaign.Current.Models.ClanTierModel.GetCompanionLimit(this);
        public int CommanderLimit => Campaign.Current.Models.ClanTierModel.GetPartyLimitForTier(this, Tier);

        /// <summary>A new war party of this clan led by the hero, who leaves any party they were in.</summary>
        public MobileParty CreateNewMobileParty(Hero hero)
        {
            hero.PartyBelongedTo?.MemberRoster.RemoveTroop(hero.CharacterObject);
            hero.StayingInSettlement = null;
            hero.ChangeState(Hero.CharacterStates.Active);
            return MobileParty.Create(hero.StringId + "_party", new LordPartyComponent(), hero, this);
        }
    }

    public static class HeroCreator
    {
        /// <summary>A hero from a template; the campaign's hero creation behaviour derives their skills.</summary>
        public static Hero CreateSpecialHero(CharacterObject template, Settlement bornSettlement = null, Clan faction = null, Clan supporterOfClan = null, int age = -1)
        {
            var character = MBObjectManager.Instance.RegisterObject(new CharacterObject(template.StringId + "_" + Guid.NewGuid().ToString("N").Substring(0, 8))
            {
                Name = template.Name,
                Occupation = template.Occupation,
                Culture = template.Culture,
                IsFemale = template.IsFemale,
                BattleEquipment = template.BattleEquipment.Clone(),
                CivilianEquipment = template.CivilianEquipment.Clone()
            });
            character.CopyTraitsFrom(template);
            var hero = MBObjectManager.Instance.RegisterObject(new Hero(character.StringId, character)
            {
                Clan = faction,
                SupporterOf = supporterOfClan,
                Age = age >= 0 ? age : template.Age,
                StayingInSettlement = bornSettlement
            });
            hero.ChangeState(Hero.CharacterStates.NotSpawned);
            Campaign.Current.GetCampaignBehavior<IHeroCreationCampaignBehavior>()?.DeriveSkillsFromTraits(hero, template);
            return hero;
        }
    }
}
