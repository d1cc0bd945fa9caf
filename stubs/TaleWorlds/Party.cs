// Stand-in for the game's API (parties, rosters, settlements, actions, encounters): plain types
// written from the module's calls, not the game's code.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Buildings;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem.Party.PartyComponents
{
    public class PartyComponent
    {
        public MobileParty MobileParty { get; internal set; }
        public PartyBase Party => MobileParty?.Party;
    }
    public class WarPartyComponent : PartyComponent { }
    public class LordPartyComponent : WarPartyComponent { }
    public class CaravanPartyComponent : PartyComponent { }
    public class MilitiaPartyComponent : PartyComponent { }
    public class GarrisonPartyComponent : PartyComponent { }
    public class VillagerPartyComponent : PartyComponent { }
    public class BanditPartyComponent : PartyComponent { public bool IsBossParty; }
}

namespace TaleWorlds.CampaignSystem.Roster
{
    public struct TroopRosterElement
    {
        public CharacterObject Character { get; }
        public int Number { get; set; }
        public int WoundedNumber { get; set; }
        public int Xp { get; set; }
        public TroopRosterElement(CharacterObject character) : this() { Character = character; }
    }

    /// <summary>The troops of a party or a prison, a stack per character.</summary>
    public class TroopRoster
    {
        readonly List<TroopRosterElement> _data = new List<TroopRosterElement>();
        readonly PartyBase _owner;
        readonly bool _isPrisonRoster;
        internal TroopRoster(PartyBase owner, bool isPrisonRoster) { _owner = owner; _isPrisonRoster = isPrisonRoster; }
        public static TroopRoster CreateDummyTroopRoster() => new TroopRoster(null, false);

        public int Count { get { lock (_data) return _data.Count; } }
        public int TotalManCount { get { lock (_data) return _data.Sum(e => e.Number); } }
        public int TotalHeroes { get { lock (_data) return _data.Where(e => e.Character.IsHero).Sum(e => e.Number); } }
        public int TotalRegulars => TotalManCount - TotalHeroes;
        public int TotalWounded { get { lock (_data) return _data.Sum(e => e.WoundedNumber); } }
        public int TotalHealthyCount => TotalManCount - TotalWounded;
        public List<TroopRosterElement> GetTroopRoster() { lock (_data) return _data.ToList(); }
        public bool Contains(CharacterObject character) { lock (_data) return _data.Any(e => e.Character == character); }
        public CharacterObject GetCharacterAtIndex(int index) { lock (_data) return _data[index].Character; }
        public int GetElementNumber(int index) { lock (_data) return _data[index].Number; }
        public int GetElementXp(int index) { lock (_data) return _data[index].Xp; }
        public int GetTroopCount(CharacterObject character) { lock (_data) return _data.Where(e => e.Character == character).Sum(e => e.Number); }

        public void AddXpToTroopAtIndex(int xpAmount, int index)
        {
            lock (_data)
            {
                var e = _data[index];
                e.Xp += xpAmount;
                _data[index] = e;
            }
        }

        public void AddToCounts(CharacterObject character, int count, bool insertAtFront = false, int woundedCount = 0, int xpChange = 0)
        {
            lock (_data)
            {
                int i = _data.FindIndex(e => e.Character == character);
                if (i < 0)
                {
                    if (count <= 0) return;
                    _data.Insert(insertAtFront ? 0 : _data.Count, new TroopRosterElement(character));
                    i = insertAtFront ? 0 : _data.Count - 1;
                }
                var el = _data[i];
                el.Number += count;
                el.WoundedNumber = Math.Min(Math.Max(0, el.WoundedNumber + woundedCount), Math.Max(0, el.Number));
                el.Xp += xpChange;
                if (el.Number <= 0) _data.RemoveAt(i); else _data[i] = el;
            }
            if (character.IsHero && _owner != null)
                LinkHero(character.HeroObject, count > 0);
        }

        void LinkHero(Hero hero, bool added)
        {
            if (_isPrisonRoster)
                hero.PartyBelongedToAsPrisoner = added ? _owner : (hero.PartyBelongedToAsPrisoner == _owner ? null : hero.PartyBelongedToAsPrisoner);
            else if (_owner.MobileParty != null)
                hero.PartyBelongedTo = added ? _owner.MobileParty : (hero.PartyBelongedTo == _owner.MobileParty ? null : hero.PartyBelongedTo);
        }

        public void Add(TroopRosterElement element) => AddToCounts(element.Character, element.Number, false, element.WoundedNumber, element.Xp);
        public void RemoveTroop(CharacterObject troop, int numberToRemove = 1) => AddToCounts(troop, -numberToRemove);

        public void WoundNumberOfTroopsRandomly(int numberOfMen)
        {
            for (int n = 0; n < numberOfMen; n++)
            {
                lock (_data)
                {
                    var healthy = Enumerable.Range(0, _data.Count).Where(i => _data[i].Number > _data[i].WoundedNumber).ToList();
                    if (healthy.Count == 0) return;
                    int i2 = healthy.GetRandomElement();
                    var e = _data[i2];
                    e.WoundedNumber++;
                    _data[i2] = e;
                }
            }
        }
    }
}

namespace TaleWorlds.CampaignSystem.Party
{
    public class MobilePartyAi
    {
        public bool IsHolding { get; private set; }
        /// <summary>
        /// Only sets a flag in this stub; the game's AI also makes the party stop and wait in
        /// place.
        /// </summary>
        public void SetMoveModeHold() => IsHolding = true;
    }

    public class PartyBase
    {
        public static PartyBase MainParty => MobileParty.MainParty?.Party;
        public MobileParty MobileParty { get; }
        public Settlement Settlement { get; }
        public TroopRoster MemberRoster { get; }
        public TroopRoster PrisonRoster { get; }
        public PartyBase(MobileParty party) : this() { MobileParty = party; }
        public PartyBase(Settlement settlement) : this() { Settlement = settlement; }
        PartyBase()
        {
            MemberRoster = new TroopRoster(this, false);
            PrisonRoster = new TroopRoster(this, true);
        }

        public bool IsMobile => MobileParty != null;
        public Hero LeaderHero => IsMobile ? MobileParty.LeaderHero : Settlement.OwnerClan?.Leader;
        public TextObject Name => IsMobile ? MobileParty.Name : Settlement.Name;
        public int NumberOfPrisoners => PrisonRoster.TotalManCount;
        public int NumberOfRegularMembers => MemberRoster.TotalRegulars;
        public int NumberOfPackAnimals => IsMobile ? MobileParty.ItemRoster.Where(e => e.EquipmentElement.Item.IsPackAnimal).Sum(e => e.Amount) : 0;
        public int PartySizeLimit => (int)Campaign.Current.Models.PartySizeLimitModel.GetPartyMemberSizeLimit(this).ResultNumber;
        public int PrisonerSizeLimit => (int)Campaign.Current.Models.PartySizeLimitModel.GetPartyPrisonerSizeLimit(this).ResultNumber;
        public void AddElementToMemberRoster(CharacterObject element, int numberToAdd, bool insertAtFront = false) => MemberRoster.AddToCounts(element, numberToAdd, insertAtFront);
    }

    public class MobileParty : MBObjectBase
    {
        public enum PartyObjective { Neutral, Defensive, Aggressive }

        Hero _leader, _scout, _quartermaster, _engineer, _surgeon;

        public static MobileParty MainParty { get; set; }
        public static MBReadOnlyList<MobileParty> All => MBObjectManager.Instance.GetObjectTypeList<MobileParty>();

        public PartyBase Party { get; }
        public PartyComponent PartyComponent { get; }
        public TextObject Name { get; set; }
        public Clan ActualClan { get; set; }
        public ItemRoster ItemRoster { get; } = new ItemRoster();
        public MobilePartyAi Ai { get; } = new MobilePartyAi();
        public Settlement CurrentSettlement { get; internal set; }
        public Settlement HomeSettlement { get; private set; }
        public PartyObjective Objective { get; private set; }
        public float Morale { get; set; } = 50f;
        public int PartyTradeGold { get; set; }

        MobileParty(string id, PartyComponent component)
        {
            StringId = id;
            Name = new TextObject(id);
            PartyComponent = component;
            component.MobileParty = this;
            Party = new PartyBase(this);
        }

        /// <summary>A new party on the map, led by the hero if one is given.</summary>
        public static MobileParty Create(string id, PartyComponent component, Hero leader, Clan clan)
        {
            var party = new MobileParty(id, component) { ActualClan = clan, _leader = leader };
            if (leader != null) party.MemberRoster.AddToCounts(leader.CharacterObject, 1, true);
            return MBObjectManager.Instance.RegisterObject(party);
        }

        /// <summary>Takes the party off the map: its heroes are left without a party.</summary>
        public void RemoveParty()
        {
            CurrentSettlement?.Parties.Remove(this);
            CurrentSettlement = null;
            foreach (var e in MemberRoster.GetTroopRoster()) MemberRoster.AddToCounts(e.Character, -e.Number);
            MBObjectManager.Instance.UnregisterObject(this);
        }

        public TroopRoster MemberRoster => Party.MemberRoster;
        public TroopRoster PrisonRoster => Party.PrisonRoster;
        public Hero LeaderHero => _leader != null && _leader.PartyBelongedTo == this ? _leader : null;
        Hero InParty(Hero h) => h != null && h.PartyBelongedTo == this ? h : null;
        public Hero EffectiveScout => InParty(_scout) ?? LeaderHero;
        public Hero EffectiveQuartermaster => InParty(_quartermaster) ?? LeaderHero;
        public Hero EffectiveEngineer => InParty(_engineer) ?? LeaderHero;
        public Hero EffectiveSurgeon => InParty(_surgeon) ?? LeaderHero;
        public void SetPartyScout(Hero hero) => _scout = hero;
        public void SetPartyQuartermaster(Hero hero) => _quartermaster = hero;
        public void SetPartyEngineer(Hero hero) => _engineer = hero;
        public void SetPartySurgeon(Hero hero) => _surgeon = hero;

        public bool IsMainParty => this == MainParty;
        public bool IsLordParty => PartyComponent is LordPartyComponent;
        public bool IsCaravan => PartyComponent is CaravanPartyComponent;
        public bool IsMilitia => PartyComponent is MilitiaPartyComponent;
        public bool IsVillager => PartyComponent is VillagerPartyComponent;
        public bool IsBandit => PartyComponent is BanditPartyComponent;
        public bool IsBanditBossParty => PartyComponent is BanditPartyComponent b && b.IsBossParty;

        public int InventoryCapacity => (int)Campaign.Current.Models.InventoryCapacityModel.CalculateInventoryCapacity(this).ResultNumber;
        public float TotalWeightCarried => ItemRoster.TotalWeight;
        public float FoodChange => -(MemberRoster.TotalManCount + PrisonRoster.TotalManCount) / 20f;

        public void SetCustomHomeSettlement(Settlement settlement) => HomeSettlement = settlement;
        public void SetPartyObjective(PartyObjective objective) => Objective = objective;
        public void AddElementToMemberRoster(CharacterObject element, int numberToAdd, bool insertAtFront = false) => Party.AddElementToMemberRoster(element, numberToAdd, insertAtFront);
    }
}

namespace TaleWorlds.CampaignSystem.Settlements.Buildings
{
    public class Building
    {
        public string Name;
        public int CurrentLevel;
        public int ConstructionCost;
        public int GetConstructionCost() => ConstructionCost * (CurrentLevel + 1);
    }
}

namespace TaleWorlds.CampaignSystem.Settlements
{
    public class Settlement : MBObjectBase
    {
        public static MBReadOnlyList<Settlement> All => MBObjectManager.Instance.GetObjectTypeList<Settlement>();
        public static Settlement CurrentSettlement => MobileParty.MainParty?.CurrentSettlement;

        public TextObject Name;
        public Vec3 Position;
        public Clan OwnerClan { get; set; }
        public CultureObject Culture { get; set; }
        public Town Town { get; }
        public Village Village { get; }
        public bool IsHideout { get; }
        public PartyBase Party { get; }
        public ItemRoster ItemRoster { get; } = new ItemRoster();
        public List<MobileParty> Parties { get; } = new List<MobileParty>();
        public MilitiaPartyComponent MilitiaPartyComponent { get; set; }
        public int Gold { get; set; }

        public Settlement(string id, Town town = null, Village village = null, bool isHideout = false)
        {
            StringId = id;
            Name = new TextObject(id);
            Town = town;
            Village = village;
            IsHideout = isHideout;
            if (town != null) town.Settlement = this;
            if (village != null) village.Settlement = this;
            Party = new PartyBase(this);
        }

        public bool IsTown => Town != null && Town.IsTown;
        public bool IsCastle => Town != null && !Town.IsTown;
        public bool IsVillage => Village != null;
        public List<Village> BoundVillages => All.Where(s => s.Village != null && s.Village.Bound == this).Select(s => s.Village).ToList();
        public List<Hero> Notables => Hero.AllAliveHeroes.Where(h => h.IsNotable && h.CurrentSettlement == this).ToList();
        public List<Hero> HeroesWithoutParty => Hero.AllAliveHeroes.Where(h => h.PartyBelongedTo == null && h.StayingInSettlement == this).ToList();
    }

    public class Town
    {
        Hero _governor;
        public static IEnumerable<Town> AllTowns => Settlement.All.Where(s => s.IsTown).Select(s => s.Town);
        public Settlement Settlement { get; internal set; }
        public bool IsTown { get; }
        public Town(bool isTown) { IsTown = isTown; }

        public Hero Governor
        {
            get => _governor;
            set
            {
                if (_governor != null) _governor.GovernorOf = null;
                _governor = value;
                if (value != null)
                {
                    value.GovernorOf = this;
                    value.StayingInSettlement = Settlement;
                }
            }
        }
        public MobileParty GarrisonParty { get; set; }
        public List<Building> Buildings { get; } = new List<Building>();
        public float FoodStocks { get; set; }
        public float FoodChange { get; set; }
        public float FoodStocksLimit { get; set; } = 100f;
        public float FoodStocksUpperLimit() => FoodStocksLimit;
        public float Prosperity { get; set; } = 3000f;
        public float Loyalty { get; set; } = 70f;
        public float Militia { get; set; }
        public int TradeTaxAccumulated { get; set; }
        public float ProsperityChange => Campaign.Current.Models.SettlementProsperityModel.CalculateProsperityChange(this).ResultNumber;
        public int GetNumberOfTroops() => GarrisonParty?.MemberRoster.TotalManCount ?? 0;
        /// <summary>
        /// This stub returns the item's base value whatever the client or direction of trade; the
        /// game prices by the town's market, so buying and selling differ.
        /// </summary>
        public int GetItemPrice(EquipmentElement itemRosterElement, MobileParty clientParty = null, bool isSelling = false) => itemRosterElement.Item.Value;
    }

    public class Village
    {
        public Settlement Settlement { get; internal set; }
        public Settlement Bound { get; set; }
        public Settlement TradeBound { get; private set; }
        public Village(Settlement bound, Settlement tradeBound) { Bound = bound; TradeBound = tradeBound; }
        /// <summary>
        /// As in Town, the price is the item's base value here, with clientParty and isSelling
        /// ignored, unlike the game's market pricing.
        /// </summary>
        public int GetItemPrice(EquipmentElement itemRosterElement, MobileParty clientParty = null, bool isSelling = false) => itemRosterElement.Item.Value;
    }
}

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class GiveGoldAction
    {
        /// <summary>
        /// disableNotification is ignored in this stub, which never shows a message; the game can
        /// report the transfer to the player unless it is disabled.
        /// </summary>
        public static void ApplyBetweenCharacters(Hero giverHero, Hero recipientHero, int amount, bool disableNotification = false)
        {
            if (giverHero != null) giverHero.Gold -= amount;
            if (recipientHero != null) recipientHero.Gold += amount;
        }
        public static void ApplyForCharacterToSettlement(Hero giverHero, Settlement settlement, int goldAmount, bool disableNotification = false)
        {
            giverHero.Gold -= goldAmount;
            lock (settlement) settlement.Gold += goldAmount;
        }
    }

    public static class EnterSettlementAction
    {
        public static void ApplyForCharacterOnly(Hero hero, Settlement settlement) => hero.StayingInSettlement = settlement;
        public static void ApplyForParty(MobileParty party, Settlement settlement)
        {
            party.CurrentSettlement = settlement;
            settlement.Parties.Add(party);
            CampaignEvents.SettlementEntered.Invoke(party, settlement, party.LeaderHero);
        }
    }

    public static class LeaveSettlementAction
    {
        public static void ApplyForCharacterOnly(Hero hero) => hero.StayingInSettlement = null;
        public static void ApplyForParty(MobileParty party)
        {
            Settlement settlement = party.CurrentSettlement;
            if (settlement == null) return;
            settlement.Parties.Remove(party);
            party.CurrentSettlement = null;
            CampaignEvents.OnSettlementLeftEvent.Invoke(party, settlement);
        }
    }

    public static class SellPrisonersAction
    {
        /// <summary>Takes the sold troops out of the seller's prison and pays its leader.</summary>
        public static void ApplyForSelectedPrisoners(PartyBase sellerParty, PartyBase buyerParty, TroopRoster prisoners)
        {
            int gold = 0;
            foreach (TroopRosterElement e in prisoners.GetTroopRoster())
            {
                sellerParty.PrisonRoster.AddToCounts(e.Character, -e.Number);
                // This stub pays a fixed price per man by tier and takes nothing from buyerParty;
                // the game sets the price with its ransom value model.
                gold += e.Number * (e.Character.Tier + 1) * 20;
            }
            if (sellerParty.LeaderHero != null) sellerParty.LeaderHero.Gold += gold;
        }
    }

    public static class DisbandPartyAction
    {
        public static void ApplyDisband(MobileParty party)
        {
            CampaignEvents.OnPartyDisbandedEvent.Invoke(party, party.CurrentSettlement);
            party.RemoveParty();
        }
    }

    public static class TakePrisonerAction
    {
        public static void Apply(PartyBase capturerParty, Hero prisoner)
        {
            prisoner.PartyBelongedTo?.MemberRoster.RemoveTroop(prisoner.CharacterObject);
            prisoner.StayingInSettlement = null;
            // No campaign event is raised in this stub; the game announces the capture to its
            // listeners.
            prisoner.ChangeState(Hero.CharacterStates.Prisoner);
            capturerParty.PrisonRoster.AddToCounts(prisoner.CharacterObject, 1);
        }
    }

    public static class EndCaptivityAction
    {
        public static void ApplyByReleasing(Hero prisoner)
        {
            prisoner.PartyBelongedToAsPrisoner?.PrisonRoster.RemoveTroop(prisoner.CharacterObject);
            // As with TakePrisonerAction, this stub raises no event for the release, which the
            // game does.
            prisoner.ChangeState(Hero.CharacterStates.Active);
        }
    }
}

namespace TaleWorlds.CampaignSystem.Encounters
{
    using TaleWorlds.CampaignSystem.Actions;

    public static class PlayerEncounter
    {
        public static PartyBase EncounteredParty { get; internal set; }
        public static void LeaveSettlement() => LeaveSettlementAction.ApplyForParty(MobileParty.MainParty);
    }

    public static class EncounterManager
    {
        /// <summary>
        /// This stub ignores attackerParty and only records the defender; the game opens an
        /// encounter between the two parties.
        /// </summary>
        public static void StartPartyEncounter(PartyBase attackerParty, PartyBase defenderParty) => PlayerEncounter.EncounteredParty = defenderParty;
    }
}

namespace TaleWorlds.CampaignSystem.MapEvents
{
    public class MapEvent { }
}
