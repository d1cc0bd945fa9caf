// Stand-in for the game itself (the host's part): loads a module from its SubModule.xml as the game
// does, starts a campaign on the small World, lets days pass, saves and loads, opens screens and
// missions. Not the game's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.CampaignBehaviors;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View.Missions;
using TaleWorlds.ObjectSystem;
using TaleWorlds.SaveSystem;
using TaleWorlds.ScreenSystem;

namespace Host
{
    public static class GameHost
    {
        public static readonly List<MBSubModuleBase> SubModules = new List<MBSubModuleBase>();
        public static readonly List<Assembly> ModuleAssemblies = new List<Assembly>();
        public static CampaignGameStarter Starter { get; private set; }
        public static World World { get; private set; }
        public static int Day { get; private set; }

        /// <summary>Forgets the loaded modules and the campaign, as a new start of the game.</summary>
        public static void Reset(string configsPath)
        {
            Utilities.ConfigsPath = configsPath;
            SubModules.Clear();
            ModuleAssemblies.Clear();
            GauntletLayer.ModulePaths.Clear();
            ScreenManager.Layers.Clear();
            lock (InformationManager.Messages) InformationManager.Messages.Clear();
            SaveableTypeDefiner.DefinedTypes.Clear();
            Campaign.Current = null;
            Day = 0;
        }

        /// <summary>Reads the module's SubModule.xml, loads its DLLs and calls each submodule's OnSubModuleLoad.</summary>
        public static void LoadModule(string moduleFolder)
        {
            XElement root = XDocument.Load(Path.Combine(moduleFolder, "SubModule.xml")).Root;
            GauntletLayer.ModulePaths.Add(moduleFolder);
            foreach (XElement sub in root.Element("SubModules").Elements("SubModule"))
            {
                string dll = sub.Element("DLLName").Attribute("value").Value;
                string name = Path.GetFileNameWithoutExtension(dll);
                Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name)
                    ?? Assembly.LoadFrom(Path.Combine(moduleFolder, "bin", "Win64_Shipping_Client", dll));
                ModuleAssemblies.Add(assembly);
                foreach (Type t in assembly.GetTypes().Where(t => typeof(SaveableTypeDefiner).IsAssignableFrom(t) && !t.IsAbstract))
                    ((SaveableTypeDefiner)Activator.CreateInstance(t, true)).Define();
                var subModule = (MBSubModuleBase)Activator.CreateInstance(assembly.GetType(sub.Element("SubModuleClassType").Attribute("value").Value));
                SubModules.Add(subModule);
                subModule.OnSubModuleLoad();
            }
        }

        /// <summary>A new campaign on a new World: the new game's events, then the session's.</summary>
        public static World StartCampaign()
        {
            MBObjectManager.Instance = new MBObjectManager();
            Campaign.Current = new Campaign();
            World = new World();
            BeginSession();
            CampaignEvents.OnNewGameCreatedEvent.Invoke(Starter);
            CampaignEvents.OnNewGameCreatedPartialFollowUpEvent.Invoke(Starter, 0);
            LaunchSession();
            return World;
        }

        static void BeginSession()
        {
            Game.Current = new Game();
            CampaignEvents.Reset();
            var campaign = new Campaign();
            if (Campaign.Current != null)
                foreach (var w in Campaign.Current.Wars) campaign.Wars.Add(w);
            Campaign.Current = campaign;
            Starter = new CampaignGameStarter();
            // Only these ten models and three behaviours are registered before the modules'
            // OnGameStart. The game registers far more, so a module looking for any other model or
            // behaviour finds none here.
            foreach (GameModel m in new GameModel[] { new DefaultDisguiseDetectionModel(), new DefaultInventoryCapacityModel(), new DefaultPartySizeLimitModel(),
                new DefaultClanTierModel(), new DefaultSettlementProsperityModel(), new DefaultMapDistanceModel(), new DefaultCharacterDevelopmentModel(),
                new DefaultAgeModel(), new DefaultPartyWageModel(), new DefaultClanFinanceModel() })
                Starter.AddModel(m);
            Starter.AddBehavior(new GarrisonTroopsCampaignBehavior());
            Starter.AddBehavior(new CompanionGrievanceBehavior());
            Starter.AddBehavior(new HeroCreationCampaignBehavior());
            Starter.AddGameMenu("hideout_place", "{=!}The hideout.", null);
            Starter.AddGameMenuOption("hideout_place", "leave", "{=!}Leave", null, args => TaleWorlds.CampaignSystem.Encounters.PlayerEncounter.LeaveSettlement(), true);
            foreach (MBSubModuleBase sub in SubModules) sub.OnGameStart(Game.Current, Starter);
            Campaign.Current.Models = new GameModels(Starter.Models);
            Campaign.Current.CampaignBehaviors = Starter.CampaignBehaviors.ToList();
            foreach (CampaignBehaviorBase b in Campaign.Current.CampaignBehaviors) b.RegisterEvents();
        }

        static void LaunchSession()
        {
            Campaign.Current.GameStarted = true;
            CampaignEvents.OnSessionLaunchedEvent.Invoke(Starter);
            CampaignEvents.OnAfterSessionLaunchedEvent.Invoke(Starter);
            foreach (MBSubModuleBase sub in SubModules) sub.OnGameInitializationFinished(Game.Current);
        }

        /// <summary>Daily ticks, and a weekly tick every seventh day.</summary>
        public static void PassDays(int days)
        {
            for (int i = 0; i < days; i++)
            {
                CampaignEvents.DailyTickEvent.Invoke();
                if (++Day % 7 == 0) CampaignEvents.WeeklyTickEvent.Invoke();
            }
        }

        /// <summary>Saves every behaviour's data, then loads it in a new session, as a save and a load do.</summary>
        public static void SaveAndLoad()
        {
            var store = new DataStore(true);
            foreach (CampaignBehaviorBase b in Campaign.Current.CampaignBehaviors) store.Sync(b);
            BeginSession();
            store.IsSaving = false;
            foreach (CampaignBehaviorBase b in Campaign.Current.CampaignBehaviors) store.Sync(b);
            CampaignEvents.OnGameLoadedEvent.Invoke(Starter);
            LaunchSession();
        }

        public static void OpenClanScreen() => Game.Current.EventManager.TriggerEvent(new TutorialContextChangedEvent(TutorialContexts.ClanScreen));

        public static void ReturnToMap()
        {
            ScreenManager.Layers.Clear();
            Game.Current.EventManager.TriggerEvent(new TutorialContextChangedEvent(TutorialContexts.MapWindow));
        }

        /// <summary>Opens a mission with its behaviours; the loaded modules' view methods for that name make its views.</summary>
        public static Mission OpenMission(string name, string[] sceneTags, params MissionBehavior[] behaviors)
        {
            var mission = new Mission(name);
            foreach (string tag in sceneTags) mission.Scene.Entities.Add(new GameEntity { Tags = { tag } });
            foreach (MissionBehavior b in behaviors) mission.AddMissionBehavior(b);
            var screen = new MissionScreen();
            var views = ModuleAssemblies.SelectMany(a => a.GetTypes()).Where(t => t.GetCustomAttribute<ViewCreatorModule>() != null)
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(m => m.GetCustomAttribute<ViewMethod>()?.Name == name)
                .SelectMany(m => (MissionView[])m.Invoke(null, new object[] { mission })).ToList();
            foreach (MissionView v in views)
            {
                v.MissionScreen = screen;
                mission.AddMissionBehavior(v);
            }
            Mission.Current = mission;
            foreach (MissionView v in views) v.OnMissionScreenInitialize();
            foreach (MissionBehavior b in mission.MissionBehaviors) b.AfterStart();
            return mission;
        }
    }

    /// <summary>The save's store: keeps a copy of what each behaviour syncs, for the types the game can save.</summary>
    public class DataStore : IDataStore
    {
        readonly Dictionary<string, object> _data = new Dictionary<string, object>();
        string _scope;
        public bool IsSaving { get; set; }
        public DataStore(bool isSaving) { IsSaving = isSaving; }

        public void Sync(CampaignBehaviorBase behavior)
        {
            _scope = behavior.GetType().FullName + "/";
            behavior.SyncData(this);
        }

        public bool SyncData<T>(string key, ref T data)
        {
            if (IsSaving)
                _data[_scope + key] = Copy(data);
            else if (_data.TryGetValue(_scope + key, out object saved))
                data = (T)Copy(saved);
            else
                return false;
            return true;
        }

        static bool IsGameValue(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(MBObjectBase).IsAssignableFrom(t);

        static object Copy(object o)
        {
            if (o == null || IsGameValue(o.GetType())) return o;
            Type t = o.GetType();
            bool defined = SaveableTypeDefiner.DefinedTypes.Contains(t) || (t.IsGenericType && t.GetGenericArguments().All(IsGameValue));
            if (!defined)
                throw new InvalidOperationException(t + " is not a saveable type");
            if (o is IDictionary d)
            {
                var copy = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in d) copy[Copy(e.Key)] = Copy(e.Value);
                return copy;
            }
            if (o is IList l)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object e in l) copy.Add(Copy(e));
                return copy;
            }
            object obj = FormatterServices.GetUninitializedObject(t);
            // Only fields marked SaveableField are copied. Properties marked SaveableProperty,
            // which the game's save system also stores, come back at their default after a load
            // here.
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(f => f.GetCustomAttribute<SaveableFieldAttribute>() != null))
                f.SetValue(obj, Copy(f.GetValue(o)));
            return obj;
        }
    }
}
