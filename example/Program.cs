// Plays the host's part: loads the module from its SubModule.xml, starts a campaign on the
// stand-in's world, lets a week pass and prints what the module logged and showed.
using System;
using System.IO;
using Host;
using TaleWorlds.Library;

string root = AppContext.BaseDirectory;
while (!File.Exists(Path.Combine(root, "001_UsefulCompanions", "SubModule.xml")))
    root = Path.GetDirectoryName(root.TrimEnd('/'));
string configs = Environment.GetEnvironmentVariable("CONFIGS_PATH") ?? Path.Combine(Directory.GetCurrentDirectory(), "Configs");

GameHost.Reset(configs);
GameHost.LoadModule(Path.Combine(root, "001_UsefulCompanions"));
GameHost.StartCampaign();
GameHost.PassDays(7);

string folder = Path.Combine(configs, "UsefulCompanions");
Console.WriteLine("== " + Path.Combine(folder, "config.txt"));
Console.WriteLine(File.ReadAllText(Path.Combine(folder, "config.txt")));
string log = Path.Combine(folder, "UCVanilla.txt");
Console.WriteLine("== " + log);
Console.WriteLine(File.Exists(log) ? File.ReadAllText(log) : "(empty)");
Console.WriteLine("== messages");
foreach (InformationMessage m in InformationManager.Messages)
    Console.WriteLine(m.Information);
