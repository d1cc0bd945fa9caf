// Stand-in for the game's world data (the host's part): a few towns with notables and markets, a
// castle with a village, a hideout, the player's clan with companions, a war party and a caravan,
// another clan with its lord, cultures with wanderer templates, troops and items.
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Buildings;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.ObjectSystem;

namespace Host
{
    public class World
    {
        public CultureObject North, South;
        public Kingdom NorthKingdom, SouthKingdom;
        public Clan PlayerClan, RivalClan;
        public Hero MainHero, CompanionA, CompanionB, CompanionC, CompanionD, RivalLord, Merchant, Headman;
        public CharacterObject Recruit, Soldier, Looter, NorthScoutTemplate, NorthFighterTemplate, SouthTraderTemplate;
        public ItemObject Grain, Fish, Sword, Armor, Horse, Mule;
        public Settlement TownNorth, TownSouth, TownFar, CastleNorth, CastleSouth, VillageA, Hideout;
        public MobileParty MainParty, WarParty, Caravan, RivalParty;

        /// <summary>Traits of the game's data that the defaults don't name.</summary>
        public static readonly TraitObject Surgeon, EngineerSkills, ScoutSkills;

        static World()
        {
            Surgeon = new TraitObject("Surgeon");
            EngineerSkills = new TraitObject("EngineerSkills");
            ScoutSkills = new TraitObject("ScoutSkills");
        }

        static T Add<T>(T o) => MBObjectManager.Instance.RegisterObject(o);

        public World()
        {
            North = Add(new CultureObject("north"));
            South = Add(new CultureObject("south"));
            NorthKingdom = Add(new Kingdom("north_kingdom"));
            SouthKingdom = Add(new Kingdom("south_kingdom"));

            Recruit = Troop("north_recruit", North, 1, Occupation.Soldier);
            Soldier = Troop("north_soldier", North, 3, Occupation.Soldier);
            Looter = Troop("looter", null, 1, Occupation.Bandit);
            foreach (var c in new[] { North, South })
                for (int tier = 2; tier <= 6; tier += 2) Troop(c.StringId + "_mercenary_t" + tier, c, tier, Occupation.Mercenary);

            Grain = Add(new ItemObject("grain", 10) { IsFood = true });
            Fish = Add(new ItemObject("fish", 20) { IsFood = true });
            Sword = Add(new ItemObject("sword", 200) { Weight = 2f, WeaponComponent = new ItemComponent() });
            Armor = Add(new ItemObject("armor", 300) { Weight = 10f, ArmorComponent = new ItemComponent() });
            Horse = Add(new ItemObject("horse", 500) { Weight = 0f, HorseComponent = new ItemComponent() });
            Mule = Add(new ItemObject("mule", 100) { Weight = 0f, HorseComponent = new ItemComponent(), IsPackAnimal = true });
            foreach (var id in new[] { "companion_armor", "companion_weapon", "companion_horse" }) Add(new ItemModifier { StringId = id });

            NorthScoutTemplate = Template("north_scout", North, DefaultSkills.Scouting, 80, DefaultTraits.WoodsScoutSkills, 2);
            NorthFighterTemplate = Template("north_fighter", North, DefaultSkills.OneHanded, 80, DefaultTraits.Fighter, 2);
            SouthTraderTemplate = Template("south_trader", South, DefaultSkills.Trade, 90, DefaultTraits.Manager, 2);

            PlayerClan = Clan.PlayerClan = Add(new Clan("player_clan") { Tier = 2 });
            RivalClan = Add(new Clan("rival_clan") { Kingdom = SouthKingdom, Tier = 3 });
            MainHero = Hero.MainHero = NewHero("main_hero", Occupation.Lord, PlayerClan, North);
            MainHero.Gold = 2000;
            PlayerClan.Leader = MainHero;
            CompanionA = NewHero("companion_a", Occupation.Wanderer, PlayerClan, North);
            CompanionB = NewHero("companion_b", Occupation.Wanderer, PlayerClan, North);
            CompanionC = NewHero("companion_c", Occupation.Wanderer, PlayerClan, South);
            CompanionD = NewHero("companion_d", Occupation.Wanderer, PlayerClan, South);
            RivalLord = NewHero("rival_lord", Occupation.Lord, RivalClan, South);
            RivalClan.Leader = RivalLord;

            TownNorth = NewTown("town_north", true, PlayerClan, North, 0, 0);
            TownSouth = NewTown("town_south", true, RivalClan, South, 40, 0);
            TownFar = NewTown("town_far", true, RivalClan, North, 300, 0);
            CastleNorth = NewTown("castle_north", false, PlayerClan, North, 20, 20);
            CastleSouth = NewTown("castle_south", false, RivalClan, South, 60, 20);
            VillageA = Add(new Settlement("village_a", village: new Village(CastleNorth, TownSouth)) { OwnerClan = PlayerClan, Culture = North, Position = new Vec3 { x = 15, y = 25 } });
            Hideout = Add(new Settlement("hideout_forest", isHideout: true) { Culture = North, Position = new Vec3 { x = 10, y = 50 } });

            TownNorth.ItemRoster.AddToCounts(Grain, 100);
            TownNorth.ItemRoster.AddToCounts(Fish, 50);
            VillageA.ItemRoster.AddToCounts(Grain, 50);
            Merchant = NewHero("merchant_north", Occupation.Merchant, null, North);
            Merchant.StayingInSettlement = TownNorth;
            Headman = NewHero("headman_a", Occupation.Headman, null, North);
            Headman.StayingInSettlement = VillageA;
            NewHero("merchant_south", Occupation.Merchant, null, South).StayingInSettlement = TownSouth;

            MainParty = MobileParty.MainParty = MobileParty.Create("main_party", new LordPartyComponent(), MainHero, PlayerClan);
            MainParty.AddElementToMemberRoster(CompanionA.CharacterObject, 1);
            MainParty.AddElementToMemberRoster(Recruit, 20);
            MainParty.ItemRoster.AddToCounts(Grain, 30);

            WarParty = PlayerClan.CreateNewMobileParty(CompanionB);
            WarParty.AddElementToMemberRoster(CompanionC.CharacterObject, 1);
            WarParty.AddElementToMemberRoster(Soldier, 20);
            WarParty.SetPartyScout(CompanionC);
            WarParty.SetCustomHomeSettlement(TownNorth);

            Caravan = MobileParty.Create("caravan_d", new CaravanPartyComponent(), CompanionD, PlayerClan);
            Caravan.AddElementToMemberRoster(Recruit, 10);
            Caravan.PartyTradeGold = 5000;

            RivalParty = MobileParty.Create("rival_party", new LordPartyComponent(), RivalLord, RivalClan);
            RivalParty.AddElementToMemberRoster(Soldier, 20);

            for (int i = 0; i < 3; i++)
            {
                var bandits = MobileParty.Create("looters_" + i, new BanditPartyComponent(), null, null);
                bandits.AddElementToMemberRoster(Looter, 8);
                EnterSettlementAction.ApplyForParty(bandits, Hideout);
            }
        }

        CharacterObject Troop(string id, CultureObject culture, int tier, Occupation occupation)
            => Add(new CharacterObject(id) { Culture = culture, Tier = tier, Level = tier * 5 + 1, Occupation = occupation });

        CharacterObject Template(string id, CultureObject culture, SkillObject skill, int value, TraitObject trait, int level)
        {
            var t = Add(new CharacterObject(id) { Culture = culture, Occupation = Occupation.Wanderer, IsTemplate = true, Age = 22 });
            t.SetSkillValue(skill, value);
            t.SetTraitLevel(trait, level);
            t.BattleEquipment[EquipmentIndex.WeaponItemBeginSlot] = new EquipmentElement(Sword);
            t.BattleEquipment[EquipmentIndex.Body] = new EquipmentElement(Armor);
            t.BattleEquipment[EquipmentIndex.Horse] = new EquipmentElement(Horse);
            culture.NotableAndWandererTemplates.Add(t);
            return t;
        }

        public Hero NewHero(string id, Occupation occupation, Clan clan, CultureObject culture)
        {
            var c = Add(new CharacterObject(id) { Occupation = occupation, Culture = culture, Level = 10 });
            var h = Add(new Hero(id, c) { Clan = clan, Level = 10 });
            foreach (SkillObject s in Skills.All) h.SetSkillValue(s, 20);
            return h;
        }

        Settlement NewTown(string id, bool isTown, Clan owner, CultureObject culture, float x, float y)
        {
            var s = Add(new Settlement(id, new Town(isTown)) { OwnerClan = owner, Culture = culture, Position = new Vec3 { x = x, y = y } });
            s.Town.FoodStocks = 80f;
            s.Town.FoodChange = 2f;
            s.Town.Militia = 100f;
            s.Town.Buildings.Add(new Building { Name = "walls", ConstructionCost = 500 });
            s.Town.GarrisonParty = MobileParty.Create(id + "_garrison", new GarrisonPartyComponent(), null, owner);
            s.Town.GarrisonParty.AddElementToMemberRoster(Soldier, 10);
            EnterSettlementAction.ApplyForParty(s.Town.GarrisonParty, s);
            var militia = MobileParty.Create(id + "_militia", new MilitiaPartyComponent(), null, owner);
            militia.AddElementToMemberRoster(Recruit, 10);
            s.MilitiaPartyComponent = (MilitiaPartyComponent)militia.PartyComponent;
            return s;
        }
    }
}
