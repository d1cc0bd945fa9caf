/*
 * Sets up each test's game. It finds the folder holding the module, gives the host a fresh config
 * directory, writes any config lines to the module's config.txt there, loads the module and starts
 * a campaign. Load must run before the campaign starts. Option, Log and Messages read back the
 * loaded config, the module's UCVanilla.txt and the messages shown.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using NoHarmony2;
using TaleWorlds.Library;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The module's start through the host: its SubModule.xml loaded, then a new campaign.</summary>
    static class Play
    {
        public static readonly string Root = FindRoot();
        public static string Configs { get; private set; }
        public static string ModuleConfigs => Path.Combine(Configs, "UsefulCompanions");

        static string FindRoot()
        {
            string dir = AppContext.BaseDirectory;
            // Walks up from the test binaries' folder until a parent holds
            // 001_UsefulCompanions/SubModule.xml.
            while (!File.Exists(Path.Combine(dir, "001_UsefulCompanions", "SubModule.xml")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        /// <summary>Loads the module with the given config lines in its file.</summary>
        public static void Load(params string[] config)
        {
            // Every load gets a new GUID folder under the temp path, so one test's config and log
            // files never reach another.
            Configs = Path.Combine(Path.GetTempPath(), "uc-tests", Guid.NewGuid().ToString("N"));
            GameHost.Reset(Configs);
            // With no lines given, no config file is written at all.
            if (config.Length > 0)
            {
                Directory.CreateDirectory(ModuleConfigs);
                File.WriteAllLines(Path.Combine(ModuleConfigs, "config.txt"), config);
            }
            // The test process has the module's assembly already; the host reuses it by name.
            _ = typeof(UsefulCompanions.UsefulCompanions).Assembly;
            GameHost.LoadModule(Path.Combine(Root, "001_UsefulCompanions"));
        }

        public static World Start(params string[] config)
        {
            Load(config);
            return GameHost.StartCampaign();
        }

        /// <summary>
        /// Returns Item1 of the tuple stored under the name in NHLoader's config.
        /// </summary>
        public static object Option(string name) => NHLoader.instance.configMod[name].Item1;
        /// <summary>
        /// Returns an empty string when the module has written no UCVanilla.txt.
        /// </summary>
        public static string Log => File.Exists(Path.Combine(ModuleConfigs, "UCVanilla.txt")) ? File.ReadAllText(Path.Combine(ModuleConfigs, "UCVanilla.txt")) : "";
        public static string[] Messages
        {
            // Copies the texts out under a lock on the message list.
            get { lock (InformationManager.Messages) return InformationManager.Messages.Select(m => m.Information).ToArray(); }
        }
    }
}
