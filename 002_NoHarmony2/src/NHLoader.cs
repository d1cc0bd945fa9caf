/*
 * Lets a module swap, wrap, add and remove the campaign's game models and behaviours through
 * queued tasks, and keeps the module's options in config.txt. At load, the subclass's
 * NoHarmonyInit runs first; then the config file overrides options in configMod, and the file is
 * rewritten from configMod. At each campaign start the task list is cleared, the subclass's
 * NoHarmonyLoad queues tasks, and the tasks run in queue order on the starter's lists. When
 * checkModels is set, each model placed this way is checked once the game has initialised, and a
 * displaced one is logged as a warning.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using static NoHarmony2.FileManager;

namespace NoHarmony2
{
    /// <summary>
    /// Base of a module that places its models and behaviours through tasks instead of patches, and
    /// keeps its options in a config file.
    /// </summary>
    public abstract class NHLoader : MBSubModuleBase
    {
        public enum TaskMode { OnLoad }

        public static NHLoader instance;
        /// <summary>
        /// Option name → (value, description, applies only after a restart).
        /// </summary>
        public Dictionary<string, (object, string, bool)> configMod = new Dictionary<string, (object, string, bool)>();
        /// <summary>
        /// Log file and config folder: config reading, config writing and every warning below go
        /// through it.
        /// </summary>
        public FileManager NHFiles = new FileManager();
        /// <summary>
        /// Off unless the subclass sets it; only then does OnGameInitializationFinished compare the
        /// placed models with those in force.
        /// </summary>
        public bool checkModels = false;

        /// <summary>
        /// Filled only while NoHarmonyLoad runs. OnGameStart clears it first, so a task queued at
        /// any other time is dropped before it can run.
        /// </summary>
        private readonly List<Action<CampaignGameStarter>> tasks = new List<Action<CampaignGameStarter>>();
        /// <summary>
        /// Models placed by ReplaceModel and DecorateModel during the current campaign start;
        /// cleared at each start so the check covers only this game.
        /// </summary>
        private readonly List<GameModel> placedModels = new List<GameModel>();
        private const string configFile = "config.txt";

        public abstract void NoHarmonyInit();
        public abstract void NoHarmonyLoad();

        public override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
            // NoHarmonyInit goes before ReadConfig because only keys already in configMod are
            // read. WriteConfig then rewrites the file from configMod, which drops unknown keys
            // and any hand-written comments.
            NoHarmonyInit();
            ReadConfig();
            WriteConfig();
        }

        public override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            base.OnGameStart(game, gameStarterObject);
            // Only a campaign start runs tasks; any other starter returns before the lists are
            // touched.
            if (!(gameStarterObject is CampaignGameStarter starter))
                return;
            tasks.Clear();
            placedModels.Clear();
            NoHarmonyLoad();
            // Tasks run in queue order, each on the lists as earlier tasks left them. After
            // ReplaceModel<Mine, ClanTierModel>, a later DecorateModel<Wrap, ClanTierModel> wraps
            // Mine, since Mine now holds that slot.
            foreach (Action<CampaignGameStarter> task in tasks)
                task(starter);
            tasks.Clear();
        }

        public override void OnGameInitializationFinished(Game game)
        {
            base.OnGameInitializationFinished(game);
            if (!checkModels || Campaign.Current == null)
                return;
            foreach (GameModel model in placedModels)
            {
                // The kind is the ancestor just below GameModel, so a model and a later
                // replacement of it compare as the same kind.
                Type kind = ModelKind(model.GetType());
                // The last model of that kind is taken as the one in effect. A reference compare
                // then shows whether a later module replaced or wrapped this one.
                GameModel inUse = Campaign.Current.Models.GetGameModels().LastOrDefault(m => kind.IsInstanceOfType(m));
                if (inUse != model)
                    NHFiles.Log(LogLvl.WARNING, model.GetType().Name + " was displaced by " + (inUse == null ? "nothing" : inUse.GetType().FullName));
            }
        }

        public void ReplaceModel<TNew, TOld>(TaskMode mode = TaskMode.OnLoad) where TNew : GameModel, new() where TOld : GameModel
        {
            tasks.Add(starter =>
            {
                TNew model = new TNew();
                // The last model that is TOld or derives from it is overwritten in place, keeping
                // its position; earlier matches stay. With no match, the new model is appended.
                int index = starter.Models.FindLastIndex(m => m is TOld);
                if (index < 0)
                {
                    NHFiles.Log(LogLvl.WARNING, typeof(TOld).Name + " not found, " + typeof(TNew).Name + " added");
                    starter.Models.Add(model);
                }
                else
                    starter.Models[index] = model;
                placedModels.Add(model);
            });
        }

        public void DecorateModel<TNew, TBase>(TaskMode mode = TaskMode.OnLoad) where TNew : GameModel, IDecorate, new() where TBase : GameModel
        {
            tasks.Add(starter =>
            {
                // Unlike ReplaceModel, a missing base skips the task, since there is nothing to
                // wrap; the new model is created only once the base is found.
                int index = starter.Models.FindLastIndex(m => m is TBase);
                if (index < 0)
                {
                    NHFiles.Log(LogLvl.WARNING, typeof(TBase).Name + " not found, " + typeof(TNew).Name + " skipped");
                    return;
                }
                TNew model = new TNew();
                // The wrapper receives the model it displaces before taking that model's slot.
                model.SetDecorated(starter.Models[index]);
                starter.Models[index] = model;
                placedModels.Add(model);
            });
        }

        public void ReplaceBehavior<TNew, TOld>(TaskMode mode = TaskMode.OnLoad) where TNew : CampaignBehaviorBase, new() where TOld : CampaignBehaviorBase
        {
            tasks.Add(starter =>
            {
                // FindIndex takes the first matching behaviour, where the model methods take the
                // last. Only that one is replaced.
                int index = starter.CampaignBehaviors.FindIndex(b => b is TOld);
                if (index < 0)
                {
                    NHFiles.Log(LogLvl.WARNING, typeof(TOld).Name + " not found, " + typeof(TNew).Name + " added");
                    starter.CampaignBehaviors.Add(new TNew());
                }
                else
                    starter.CampaignBehaviors[index] = new TNew();
            });
        }

        public void RemoveBehavior<T>(TaskMode mode = TaskMode.OnLoad) where T : CampaignBehaviorBase
        {
            tasks.Add(starter =>
            {
                // Every behaviour that is T or derives from it is removed; the warning is logged
                // only when none matched.
                if (starter.CampaignBehaviors.RemoveAll(b => b is T) == 0)
                    NHFiles.Log(LogLvl.WARNING, typeof(T).Name + " not found, nothing removed");
            });
        }

        public void AddBehavior<T>(TaskMode mode = TaskMode.OnLoad) where T : CampaignBehaviorBase, new()
        {
            // There is no check for a behaviour of the same type already in the list.
            tasks.Add(starter => starter.CampaignBehaviors.Add(new T()));
        }

        private static Type ModelKind(Type type)
        {
            // Walks up until the parent is GameModel: for Mine : DefaultClanTierModel :
            // ClanTierModel : GameModel it returns ClanTierModel.
            while (type.BaseType != null && type.BaseType != typeof(GameModel))
                type = type.BaseType;
            return type;
        }

        /// <summary>
        /// Each key=value line overrides its option, converted to the type of the option's default.
        /// </summary>
        private void ReadConfig()
        {
            string path = Path.Combine(NHFiles.Folder, configFile);
            // Without a file the defaults stand, and WriteConfig creates the file right after.
            if (!File.Exists(path))
                return;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                // Blank lines, lines starting with #, and lines without = are skipped.
                if (line.Length == 0 || line.StartsWith("#") || eq < 0)
                    continue;
                // The line is split at the first =, so a value may hold more: "name=a=b" gives key
                // name and value a=b.
                string key = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Trim();
                if (!configMod.TryGetValue(key, out (object, string, bool) option))
                {
                    NHFiles.Log(LogLvl.ERROR, "Unknown option " + key + " in " + configFile);
                    continue;
                }
                try
                {
                    // The text is converted to the runtime type of the option's current value,
                    // using the invariant culture, and the description and restart flag are kept.
                    // A repeated key takes its last line. For a bool option, "false" parses, while
                    // "yes" raises FormatException.
                    configMod[key] = (Convert.ChangeType(value, option.Item1.GetType(), CultureInfo.InvariantCulture), option.Item2, option.Item3);
                }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
                {
                    // A failed conversion is logged and the value held before this line stays;
                    // other exception types pass out of ReadConfig.
                    NHFiles.Log(LogLvl.ERROR, "Option " + key + ": " + value + " is not a " + option.Item1.GetType().Name + ", default " + option.Item1 + " kept");
                }
            }
        }

        private void WriteConfig()
        {
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, (object, string, bool)> option in configMod)
            {
                // With localized set, each description goes through TextObject before it is
                // written.
                string description = NHFiles.localized ? new TextObject(option.Value.Item2).ToString() : option.Value.Item2;
                text.AppendLine("# " + description + (option.Value.Item3 ? " (applies after a restart)" : ""));
                // Values are written with the invariant culture so that ReadConfig parses them
                // back on the next load.
                text.AppendLine(option.Key + "=" + Convert.ToString(option.Value.Item1, CultureInfo.InvariantCulture));
            }
            Directory.CreateDirectory(NHFiles.Folder);
            // The whole file is replaced on each load.
            File.WriteAllText(Path.Combine(NHFiles.Folder, configFile), text.ToString());
        }
    }
}
