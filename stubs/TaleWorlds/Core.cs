// Stand-in for the game's API (TaleWorlds.Core and character development): plain types written
// from the module's calls, not the game's code.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Library;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    /// <summary>
    /// Imitates the game's core types with plain in-memory classes. Static holders create the
    /// skills, attributes, traits and perks once, and each CharacterAttribute groups three skills.
    /// Every TraitObject that is built adds itself to one shared list. EventManager stores
    /// listeners by event type and fires them from a copy of the list, so a listener may register
    /// another listener while an event is being triggered. ItemRoster keeps item counts in a
    /// dictionary under a lock and drops an item once its count falls to zero or below.
    /// </summary>
    public abstract class GameModel { }

    public interface IGameStarter { }

    /// <summary>Keeps the listeners of each event type and fires them.</summary>
    public class EventManager
    {
        readonly Dictionary<Type, List<Delegate>> _listeners = new Dictionary<Type, List<Delegate>>();
        public void RegisterEvent<T>(Action<T> listener)
        {
            if (!_listeners.TryGetValue(typeof(T), out var list))
                _listeners[typeof(T)] = list = new List<Delegate>();
            list.Add(listener);
        }
        public void TriggerEvent<T>(T e)
        {
            if (_listeners.TryGetValue(typeof(T), out var list))
                foreach (Action<T> l in list.ToList()) l(e);
        }
    }

    public class Game
    {
        public static Game Current { get; set; }
        public EventManager EventManager { get; } = new EventManager();
        public MBObjectManager ObjectManager => MBObjectManager.Instance;
    }

    public enum TutorialContexts { None, MapWindow, PartyScreen, ClanScreen, InventoryScreen }

    public enum MissionMode { StartUp, Conversation, Battle, Tournament }

    public enum Occupation { NotAssigned, Lord, Wanderer, Merchant, GangLeader, Artisan, Headman, RuralNotable, Preacher, Mercenary, Soldier, Bandit, CaravanGuard }

    public static class MBRandom
    {
        static readonly Random _random = new Random();
        public static int RandomInt(int maxValue) { lock (_random) return _random.Next(maxValue); }
    }

    public static class Extensions
    {
        public static T GetRandomElement<T>(this IReadOnlyList<T> list) => list.Count == 0 ? default(T) : list[MBRandom.RandomInt(list.Count)];
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = MBRandom.RandomInt(i + 1);
                T t = list[i]; list[i] = list[j]; list[j] = t;
            }
        }
        public static bool IsEmpty<T>(this IEnumerable<T> items) => !items.Any();
    }

    /// <summary>Text variables that TextObject fills.</summary>
    public static class GameTexts
    {
        static readonly Dictionary<string, string> _variables = new Dictionary<string, string>();
        public static void SetVariable(string name, string value) { lock (_variables) _variables[name] = value; }
        public static bool TryGet(string name, out string value) { lock (_variables) return _variables.TryGetValue(name, out value); }
    }

    public static class DefaultSkills
    {
        public static SkillObject OneHanded { get; } = new SkillObject("OneHanded");
        public static SkillObject TwoHanded { get; } = new SkillObject("TwoHanded");
        public static SkillObject Polearm { get; } = new SkillObject("Polearm");
        public static SkillObject Bow { get; } = new SkillObject("Bow");
        public static SkillObject Crossbow { get; } = new SkillObject("Crossbow");
        public static SkillObject Throwing { get; } = new SkillObject("Throwing");
        public static SkillObject Riding { get; } = new SkillObject("Riding");
        public static SkillObject Athletics { get; } = new SkillObject("Athletics");
        public static SkillObject Crafting { get; } = new SkillObject("Crafting");
        public static SkillObject Scouting { get; } = new SkillObject("Scouting");
        public static SkillObject Tactics { get; } = new SkillObject("Tactics");
        public static SkillObject Roguery { get; } = new SkillObject("Roguery");
        public static SkillObject Charm { get; } = new SkillObject("Charm");
        public static SkillObject Leadership { get; } = new SkillObject("Leadership");
        public static SkillObject Trade { get; } = new SkillObject("Trade");
        public static SkillObject Steward { get; } = new SkillObject("Steward");
        public static SkillObject Medicine { get; } = new SkillObject("Medicine");
        public static SkillObject Engineering { get; } = new SkillObject("Engineering");
    }

    public static class DefaultCharacterAttributes
    {
        public static CharacterAttribute Vigor { get; } = new CharacterAttribute("Vigor", DefaultSkills.OneHanded, DefaultSkills.TwoHanded, DefaultSkills.Polearm);
        public static CharacterAttribute Control { get; } = new CharacterAttribute("Control", DefaultSkills.Bow, DefaultSkills.Crossbow, DefaultSkills.Throwing);
        public static CharacterAttribute Endurance { get; } = new CharacterAttribute("Endurance", DefaultSkills.Riding, DefaultSkills.Athletics, DefaultSkills.Crafting);
        public static CharacterAttribute Cunning { get; } = new CharacterAttribute("Cunning", DefaultSkills.Scouting, DefaultSkills.Tactics, DefaultSkills.Roguery);
        public static CharacterAttribute Social { get; } = new CharacterAttribute("Social", DefaultSkills.Charm, DefaultSkills.Leadership, DefaultSkills.Trade);
        public static CharacterAttribute Intelligence { get; } = new CharacterAttribute("Intelligence", DefaultSkills.Steward, DefaultSkills.Medicine, DefaultSkills.Engineering);
    }

    public class TraitObject : MBObjectBase
    {
        static readonly List<TraitObject> _all = new List<TraitObject>();
        public static IReadOnlyList<TraitObject> All => _all;
        public TraitObject(string stringId) { StringId = stringId; _all.Add(this); }
    }

    public static class DefaultTraits
    {
        public static TraitObject Fighter { get; } = new TraitObject("Fighter");
        public static TraitObject KnightFightingSkills { get; } = new TraitObject("KnightFightingSkills");
        public static TraitObject CavalryFightingSkills { get; } = new TraitObject("CavalryFightingSkills");
        public static TraitObject HorseArcherFightingSkills { get; } = new TraitObject("HorseArcherFightingSkills");
        public static TraitObject ArcherFIghtingSkills { get; } = new TraitObject("ArcherFIghtingSkills");
        public static TraitObject CrossbowmanStyle { get; } = new TraitObject("CrossbowmanStyle");
        public static TraitObject HuscarlFightingSkills { get; } = new TraitObject("HuscarlFightingSkills");
        public static TraitObject PeltastFightingSkills { get; } = new TraitObject("PeltastFightingSkills");
        public static TraitObject HopliteFightingSkills { get; } = new TraitObject("HopliteFightingSkills");
        public static TraitObject BossFightingSkills { get; } = new TraitObject("BossFightingSkills");
        public static TraitObject RogueSkills { get; } = new TraitObject("RogueSkills");
        public static TraitObject WoodsScoutSkills { get; } = new TraitObject("WoodsScoutSkills");
        public static TraitObject HillScoutSkills { get; } = new TraitObject("HillScoutSkills");
        public static TraitObject SteppeScoutSkills { get; } = new TraitObject("SteppeScoutSkills");
        public static TraitObject DesertScoutSkills { get; } = new TraitObject("DesertScoutSkills");
        public static TraitObject MarshesLore { get; } = new TraitObject("MarshesLore");
        public static TraitObject Siegecraft { get; } = new TraitObject("Siegecraft");
        public static TraitObject Surgery { get; } = new TraitObject("Surgery");
        public static TraitObject Blacksmith { get; } = new TraitObject("Blacksmith");
        public static TraitObject Manager { get; } = new TraitObject("Manager");
        public static TraitObject Politician { get; } = new TraitObject("Politician");
        public static TraitObject Commander { get; } = new TraitObject("Commander");
        public static TraitObject SergeantCommandSkills { get; } = new TraitObject("SergeantCommandSkills");
    }

    public class ItemComponent { }

    public class ItemObject : MBObjectBase
    {
        public string Name;
        public int Value;
        public float Weight = 1f;
        public bool IsFood;
        public bool IsPackAnimal;
        public ItemComponent ArmorComponent, HorseComponent, WeaponComponent;
        public ItemObject(string id, int value) { StringId = id; Name = id; Value = value; }
    }

    public class ItemModifier : MBObjectBase { }

    public struct EquipmentElement
    {
        public ItemObject Item { get; }
        public ItemModifier ItemModifier { get; }
        /// <summary>
        /// This stub ignores cosmeticItem and isQuestItem, unlike the game's EquipmentElement,
        /// which keeps both as properties.
        /// </summary>
        public EquipmentElement(ItemObject item, ItemModifier itemModifier = null, ItemObject cosmeticItem = null, bool isQuestItem = false)
        {
            Item = item;
            ItemModifier = itemModifier;
        }
    }

    public enum EquipmentIndex { WeaponItemBeginSlot = 0, Weapon1, Weapon2, Weapon3, Head, Body, Leg, Gloves, Cape, Horse, HorseHarness, NumEquipmentSetSlots }

    public class Equipment
    {
        readonly EquipmentElement[] _slots = new EquipmentElement[(int)EquipmentIndex.NumEquipmentSetSlots];
        public EquipmentElement this[EquipmentIndex index]
        {
            get => _slots[(int)index];
            set => _slots[(int)index] = value;
        }
        public Equipment Clone()
        {
            var e = new Equipment();
            _slots.CopyTo(e._slots, 0);
            return e;
        }
    }

    public struct ItemRosterElement
    {
        public EquipmentElement EquipmentElement { get; }
        public int Amount { get; }
        public bool IsEmpty => EquipmentElement.Item == null || Amount == 0;
        public ItemRosterElement(ItemObject item, int amount) { EquipmentElement = new EquipmentElement(item); Amount = amount; }
    }

    /// <summary>Items and their amounts, held by a party or a market.</summary>
    public class ItemRoster : IEnumerable<ItemRosterElement>
    {
        readonly Dictionary<ItemObject, int> _items = new Dictionary<ItemObject, int>();
        public int FoodVariety { get { lock (_items) return _items.Count(i => i.Key.IsFood && i.Value > 0); } }
        public int TotalFood { get { lock (_items) return _items.Where(i => i.Key.IsFood).Sum(i => i.Value); } }
        public float TotalWeight { get { lock (_items) return _items.Sum(i => i.Key.Weight * i.Value); } }
        public int GetItemNumber(ItemObject item) { lock (_items) return _items.TryGetValue(item, out int n) ? n : 0; }
        public void AddToCounts(ItemObject item, int number)
        {
            lock (_items)
            {
                int n = GetItemNumber(item) + number;
                if (n <= 0) _items.Remove(item); else _items[item] = n;
            }
        }
        public void Add(ItemRosterElement element) => AddToCounts(element.EquipmentElement.Item, element.Amount);
        public void Remove(ItemRosterElement element) => AddToCounts(element.EquipmentElement.Item, -element.Amount);
        public IEnumerator<ItemRosterElement> GetEnumerator()
        {
            lock (_items) return _items.Select(i => new ItemRosterElement(i.Key, i.Value)).ToList().GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum ImageIdentifierType { Null, Character }

    public class CharacterCode
    {
        public string Code { get; private set; }
        public static CharacterCode CreateFrom(CharacterObject character) => new CharacterCode { Code = character.StringId };
    }

    public class ImageIdentifierVM : ViewModel
    {
        public ImageIdentifierType ImageType { get; }
        public string Id { get; }
        public ImageIdentifierVM(ImageIdentifierType type) { ImageType = type; }
        public ImageIdentifierVM(CharacterCode code) { ImageType = ImageIdentifierType.Character; Id = code.Code; }
    }
}

namespace TaleWorlds.Core.ViewModelCollection { internal static class Namespace { } }
namespace TaleWorlds.Core.ViewModelCollection.Selection { internal static class Namespace { } }
namespace TaleWorlds.Core.ViewModelCollection.Generic { internal static class Namespace { } }
namespace TaleWorlds.Core.ViewModelCollection.Information { internal static class Namespace { } }

namespace TaleWorlds.CampaignSystem.CharacterDevelopment
{
    public class PerkObject : MBObjectBase
    {
        public float PrimaryBonus { get; }
        public PerkObject(string id, float primaryBonus) { StringId = id; PrimaryBonus = primaryBonus; }
    }

    public static class DefaultPerks
    {
        public static class Roguery
        {
            public static PerkObject TwoFaced { get; } = new PerkObject("RogueryTwoFaced", 50f);
        }
        public static class Charm
        {
            public static PerkObject InBloom { get; } = new PerkObject("CharmInBloom", 0.5f);
            public static PerkObject YoungAndRespectful { get; } = new PerkObject("CharmYoungAndRespectful", 0.5f);
        }
    }
}
