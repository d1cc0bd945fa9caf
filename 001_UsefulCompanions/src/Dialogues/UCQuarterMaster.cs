/*
 * Automates food buying for the player's party through its quartermaster, under three dialogue
 * settings: days of food to hold, percent of clan gold to spend, and variety for morale versus
 * cheapest. Each setter changes one setting, then Refresh republishes the text variables for all
 * three. SupplyShopping computes the food shortfall and plans purchases in two passes over market
 * foods sorted by price, within the remaining carry weight and gold. It then moves the items, pays
 * the settlement and grants Trade XP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using NoHarmony2;
using static NoHarmony2.FileManager;

namespace UsefulCompanions.Dialogues
{
	public class UCQuarterMaster
	{
		public bool active = false;
		/// <summary>
		/// Days of consumption to stock; any value other than 7, 14 or 21 shows the 28-day text.
		/// </summary>
		public byte sDays = 14;
		/// <summary>
		/// Percent of clan gold purchases may use; values other than 1, 5 or 10 display as 20%.
		/// </summary>
		public byte goldMax = 5;
		/// <summary>
		/// True spreads purchases across food types; false buys cheapest first.
		/// </summary>
		public bool improveM = true;

		public bool QMainCondition() {
			Hero personTalkingTo = Hero.OneToOneConversationHero;
			return MobileParty.MainParty.EffectiveQuartermaster == personTalkingTo;
		}

		public void Refresh() {
			if (sDays == 7)
				GameTexts.SetVariable("UC_QM_DAYS", "{=UCDqs019}I buy for 7 days of food");
			else if (sDays == 14)
				GameTexts.SetVariable("UC_QM_DAYS", "{=UCDqs020}I buy for 14 days of food");
			else if (sDays == 21)
				GameTexts.SetVariable("UC_QM_DAYS", "{=UCDqs021}I buy for 21 days of food");
			else
				GameTexts.SetVariable("UC_QM_DAYS", "{=UCDqs022}I buy for 28 days of food");

			if (goldMax == 1)
				GameTexts.SetVariable("UC_QM_GOLD", "{=UCDqs023}I use 1% of your gold at maximum for my purchases.");
			else if (goldMax == 5)
				GameTexts.SetVariable("UC_QM_GOLD", "{=UCDqs024}I use 5% of your gold at maximum for my purchases.");
			else if (goldMax == 10)
				GameTexts.SetVariable("UC_QM_GOLD", "{=UCDqs025}I use 10% of your gold at maximum for my purchases.");
			else
				GameTexts.SetVariable("UC_QM_GOLD", "{=UCDqs026}I use 20% of your gold at maximum for my purchases.");

			if (improveM)
				GameTexts.SetVariable("UC_QM_MORAL", "{=UCDqs027}I try to maximize party's moral.");
			else
				GameTexts.SetVariable("UC_QM_MORAL", "{=UCDqs028}I always buy the cheapest.");
		}

		public void SwitchMoralBoost() {
			improveM = !improveM;
			Refresh();
		}

		public void SetDay(byte nbDays) {
			sDays = nbDays;
			Refresh();
		}

		public void SetGold(byte nGold) {
			goldMax = nGold;
			Refresh();
		}

		public void SupplyShopping(MobileParty mp, Settlement marketplace) {
			// Runs only for the main party at a town or village whose market holds some food.
			if (mp != MobileParty.MainParty || !(marketplace.IsTown || marketplace.IsVillage) || marketplace.ItemRoster.FoodVariety == 0) {
				return;
			}
			float foodCons = -mp.FoodChange;
			// Eating 3 a day for 14 days with 30 held leaves 42 - 30 = 12 to buy.
			int nbFood = (int)(sDays * foodCons) - mp.ItemRoster.TotalFood;
			// Integer percent: 10000 clan gold at 5 gives a budget of 500.
			int maxGold = mp.LeaderHero.Clan.Gold * goldMax / 100;
			float maxWeight = mp.InventoryCapacity - mp.TotalWeightCarried;

			Dictionary<ItemObject, ushort> nbFoodParty = new Dictionary<ItemObject, ushort>();
			List<Tuple<ItemObject, ushort, ushort>> nbFoodMarket = new List<Tuple<ItemObject, ushort, ushort>>();

			
			foreach (ItemRosterElement elt in mp.ItemRoster) {
				if (!elt.IsEmpty && elt.EquipmentElement.Item.IsFood) {
					if (nbFoodParty.ContainsKey(elt.EquipmentElement.Item)) {
						continue;
					}
					nbFoodParty.Add(elt.EquipmentElement.Item, (ushort)elt.Amount);

					// Per-food share is foodCons * sDays / 3.5, so 3 a day over 14 days gives 12.
					// In morale mode a stack of 20 adds 8 back to the shortfall, so surplus of one
					// food does not cover others. Only the first stack of each item is recorded.
					if (improveM && elt.Amount > (foodCons * sDays / 3.5))
						nbFood += (int)Math.Floor(elt.Amount - (foodCons * sDays / 3.5));
				}
			}

			// Nothing is bought and no XP is given when stock already covers the target.
			if (nbFood <= 0)
				return;

			int nbFRMax = 0, nbFRPar = 0, nbFRMar = 0;
			foreach (ItemRosterElement elt in marketplace.ItemRoster) {
				if (!elt.IsEmpty && elt.EquipmentElement.Item.IsFood) {
					if (marketplace.IsVillage)
						nbFoodMarket.Add(new Tuple<ItemObject, ushort, ushort>(elt.EquipmentElement.Item, (ushort)elt.Amount, (ushort)marketplace.Village.GetItemPrice(elt.EquipmentElement, mp)));
					else
						nbFoodMarket.Add(new Tuple<ItemObject, ushort, ushort>(elt.EquipmentElement.Item, (ushort)elt.Amount, (ushort)marketplace.Town.GetItemPrice(elt.EquipmentElement, mp)));

					if (nbFoodParty.ContainsKey(elt.EquipmentElement.Item) && nbFoodParty[elt.EquipmentElement.Item] < (foodCons * sDays / 3.5))
						nbFRPar += nbFoodParty[elt.EquipmentElement.Item];
					else
						nbFRMax++;

					if (elt.Amount < nbFood / marketplace.ItemRoster.FoodVariety) {
						nbFRPar += nbFood / Math.Max((marketplace.ItemRoster.FoodVariety - elt.Amount), 1);
						nbFRMar++;
					}
				}
			}
			// Per-item target: shortfall 12, counter 4, three market foods and two uncovered give
			// (12 + 4) / (3 + 2) = 3.
			nbFRPar = (int)Math.Floor((double)(nbFood + nbFRPar) / Math.Max((marketplace.ItemRoster.FoodVariety + nbFRMax), 1));
			nbFoodMarket = nbFoodMarket.OrderBy(t => t.Item3).ToList();

			Dictionary<ItemObject, Tuple<ushort, ushort>> plannedBuy = new Dictionary<ItemObject, Tuple<ushort, ushort>>();
			int tradeXp = 0;
			for (byte i = 0; i < nbFoodMarket.Count && nbFood > 0; i++) {
				int maxBuy;
				if (improveM) {
					ushort inParty = 0;
					if (nbFoodParty.ContainsKey(nbFoodMarket[i].Item1))
						inParty = nbFoodParty[nbFoodMarket[i].Item1];
					maxBuy = Math.Min(nbFRPar - inParty, nbFood);
				} else
					maxBuy = nbFood;
				// When the next food costs under 10% more (20 then 21), up to half the amount is
				// left for it, limited to that food's stock.
				if (!improveM && i + 1 < nbFoodMarket.Count && nbFoodMarket[i + 1].Item3 < nbFoodMarket[i].Item3 * 1.1)
					maxBuy -= Math.Min(nbFoodMarket[i + 1].Item2, maxBuy / 2);
				maxBuy = Math.Max(0, maxBuy);
				maxBuy = Math.Min(maxBuy, nbFoodMarket[i].Item2);

				if (maxBuy > nbFoodMarket[i].Item2) maxBuy = nbFoodMarket[i].Item2;
				// Weight and gold budgets shrink after each planned buy, so later foods get less
				// room.
				if ((maxBuy * nbFoodMarket[i].Item1.Weight) > maxWeight) maxBuy = (int)(maxWeight / nbFoodMarket[i].Item1.Weight);
				if ((maxBuy * nbFoodMarket[i].Item3) > maxGold) maxBuy = maxGold / nbFoodMarket[i].Item3;

				if (maxBuy > 0) {
					plannedBuy.Add(nbFoodMarket[i].Item1, new Tuple<ushort, ushort>((ushort)maxBuy, nbFoodMarket[i].Item3));
					nbFood -= (ushort)maxBuy;
					maxWeight -= (maxBuy * nbFoodMarket[i].Item1.Weight);
					maxGold -= (maxBuy * nbFoodMarket[i].Item3);
				}
			}

			bool over = false;
			// The second pass spreads the remaining shortfall; in morale mode each food is capped
			// by dividing it among foods not counted as scarce or uncovered.
			int maxFoodBuy = nbFood / Math.Max(marketplace.ItemRoster.FoodVariety - nbFRMar - nbFRMax, 1);
			foreach (Tuple<ItemObject, ushort, ushort> elt in nbFoodMarket) {
				if (over || nbFood <= 0) {
					break;
				}

				ushort planned = 0;
				if (plannedBuy.ContainsKey(elt.Item1))
					planned = plannedBuy[elt.Item1].Item1;
				if (nbFoodParty.ContainsKey(elt.Item1)) {
					// Skips foods already well stocked: in morale mode when held plus planned
					// passes the share or held exceeds twice the target, otherwise past 90% of the
					// full need.
					if ((improveM && (nbFoodParty[elt.Item1] + planned > foodCons * sDays / 3.5 || nbFoodParty[elt.Item1] > nbFRPar * 2)) || (!improveM && nbFoodParty[elt.Item1] + planned > (foodCons * sDays) * 0.9)) {
						continue;
					}
				}

				int maxBuy = Math.Min(elt.Item2 - planned, nbFood);
				if (improveM)
					maxBuy = Math.Min(elt.Item2 - planned, maxFoodBuy);

				if (plannedBuy.ContainsKey(elt.Item1))
					planned = plannedBuy[elt.Item1].Item1;
				else
					planned = 0;

				// Running out of weight or gold buys what fits, shows a quartermaster message and
				// ends the pass after this food.
				if ((maxBuy * elt.Item1.Weight) > maxWeight) {
					maxBuy = (int)(maxWeight / elt.Item1.Weight);
					over = true;
					InformationManager.DisplayMessage(new InformationMessage(mp.EffectiveQuartermaster.Name?.ToString() + new TextObject("{=UCDqs029} : No carry capacity left for supplies.")));
				}
				if ((maxBuy * elt.Item3) > maxGold) {
					maxBuy = maxGold / elt.Item3;
					over = true;
					InformationManager.DisplayMessage(new InformationMessage(mp.EffectiveQuartermaster.Name?.ToString() + new TextObject("{=UCDqs030} : I need more funds to buy supplies.")));
				}

				if (maxBuy > 0) {
					if (plannedBuy.ContainsKey(elt.Item1))
						plannedBuy[elt.Item1] = new Tuple<ushort, ushort>((ushort)Math.Min(plannedBuy[elt.Item1].Item1 + maxBuy, elt.Item2),  elt.Item3);
					else
						plannedBuy.Add(elt.Item1, new Tuple<ushort, ushort>((ushort)Math.Min(maxBuy, elt.Item2), elt.Item3));

					nbFood -= (ushort)maxBuy;
					maxWeight -= maxBuy * elt.Item1.Weight;
					maxGold -= maxBuy * elt.Item3;
				}
			}

			try {
				// Each planned food moves from market to party and is paid at amount times unit
				// price; 10 units at 20 cost 200 and earn 40 Trade XP.
				foreach (KeyValuePair<ItemObject, Tuple<ushort, ushort>> elt in plannedBuy) {
					mp.ItemRoster.Add(new ItemRosterElement(elt.Key, elt.Value.Item1));
					marketplace.ItemRoster.Remove(new ItemRosterElement(elt.Key, elt.Value.Item1));
					GiveGoldAction.ApplyForCharacterToSettlement(mp.LeaderHero, marketplace, elt.Value.Item1 * elt.Value.Item2, true);
					tradeXp += elt.Value.Item1 * elt.Value.Item2 / 5;
				}
			} catch (Exception) {
				InformationManager.DisplayMessage(new InformationMessage(mp.EffectiveQuartermaster.Name + " couldn't buy food."));
				NHLoader.instance.NHFiles.Log(LogLvl.DEBUG, "Quarter Master couldn't buy food.");
			}
			MobileParty.MainParty.EffectiveQuartermaster?.AddSkillXp(DefaultSkills.Trade, tradeXp);
		}
	}
}
