using TaleWorlds.Core;
using MountAndBlade.CampaignBehaviors;
using TaleWorlds.CampaignSystem;

namespace UsefulCompanions.Behaviors {
    /// <summary>
    /// Gives a hero starting skills worked out from the template's traits, the hero's occupation
    /// and the hero's status.
    /// </summary>
    class UCHeroCreationCampaignBehavior : CampaignBehaviorBase, IHeroCreationCampaignBehavior
    {
        private byte fightClose = 30;
        private byte fightRange = 25;
        private byte nonfighting = 20;

        public override void RegisterEvents() {}
        public override void SyncData(IDataStore dataStore) {}

        private void SetSkill(Hero hero, SkillObject skill, int skillLevel)
        {
            // This only sets skills that are still zero or below and only uses positive levels, so
            // skills a hero already has are never overwritten, and a zero or negative result
            // leaves the skill as it is.
            if (hero.GetSkillValue(skill) <= 0 && skillLevel > 0) hero.HeroDeveloper.SetInitialSkillLevel(skill, skillLevel);
        }

        public void DeriveSkillsFromTraits(Hero hero, CharacterObject templateCharacter = null)
        {
            // With no template, the hero's own traits are used.
            if(templateCharacter == null)
            {
                templateCharacter = hero.CharacterObject;
            }

            int oneHanded = 0;
            int twoHanded = 0;
            int polearm = 0;
            int bow = 0;
            int crossbow = 0;
            int throwing = 0;
            int athletics = 0;
            int riding = 0;
            int traitLevelOver2 = 0;

            // fightingSkillValues ends up as the highest of Fighter and every fighting style trait
            // above zero. It later scales all weapon, athletics and riding values.
            int fightingSkillValues = templateCharacter.GetTraitLevel(DefaultTraits.Fighter);

            traitLevelOver2 = templateCharacter.GetTraitLevel(DefaultTraits.KnightFightingSkills);
            if(traitLevelOver2 > 0)
            {
                fightingSkillValues = traitLevelOver2 > fightingSkillValues ? traitLevelOver2 : fightingSkillValues;
                riding += 50;
                oneHanded += 10;
                polearm += 20;
                bow -= 30;
                crossbow -= 30;
                throwing -= 30;
                athletics += 10;
            }

            traitLevelOver2 = templateCharacter.GetTraitLevel(DefaultTraits.CavalryFightingSkills);
            if(traitLevelOver2 > 0)
            {
                fightingSkillValues = traitLevelOver2 > fightingSkillValues ? traitLevelOver2 : fightingSkillValues;
                riding += 50;
                polearm += (5 + traitLevelOver2 * 5);
                throwing += (25 + traitLevelOver2 * 5);
                bow -= 20;
                crossbow -= (30 + traitLevelOver2 * 10);
                twoHanded -= 20;
                athletics -= 10;
            }

            traitLevelOver2 = templateCharacter.GetTraitLevel(DefaultTraits.HorseArcherFightingSkills);
            if(traitLevelOver2 > 0)
            {
                fightingSkillValues = traitLevelOver2 > fightingSkillValues ? traitLevelOver2 : fightingSkillValues;
                riding += 35 + traitLevelOver2 * 5;
                bow += 35 + traitLevelOver2 * 5;
                polearm -= 20;
                twoHanded -= 10;
                crossbow -= 10;
                throwing -= 20 + traitLevelOver2 * 10;
                athletics -= 10;
            }

            traitLevelOver2 = templateCharacter.GetTraitLevel(DefaultTraits.ArcherFIghtingSkills);
            if(traitLevelOver2 > 0)
            {
                fightingSkillValues = traitLevelOver2 > fightingSkillValues ? traitLevelOver2 : fightingSkillValues;
                twoHanded -= 25 + traitLevelOver2 * 5;
                polearm -= 25 + traitLevelOver2 * 5;
                riding -= 25 + traitLevelOver2 * 5;
                crossbow -= 20;
                throwing -= 20;
                bow += 50 + traitLevelOver2 * 10;
                athletics += 15 + traitLevelOver2 * 5;
            }

            traitLevelOver2 = templateCharacter.GetTraitLevel(DefaultTraits.CrossbowmanStyle);
            if(traitLevelOver2 > 0)
            {
                fightingSkillValues = traitLevelOver2 > fightingSkillValues ? traitLevelOver2 : fightingSkillValues;
                crossbow += 50 + traitLevelOver2 * 10;
                throwing -= 15 + traitLevelOver2 * 5;
                polearm -= 15 + traitLevelOver2 * 5;
                twoHanded -= 10;
                bow -= 20;
                athletics -= 10;
                riding -= 20;
            }

            traitLevelOver2 = templateCharacter.GetTraitLevel(DefaultTraits.HuscarlFightingSkills);
            if(traitLevelOver2 > 0)
            {
                fightingSkillValues = traitLevelOver2 > fightingSkillValues ? traitLevelOver2 : fightingSkillValues;
                twoHanded += 50;
                polearm += 15 + traitLevelOver2 * 5;
                bow -= 15 + traitLevelOver2 * 5;
                crossbow -= 15 + traitLevelOver2 * 5;
                throwing -= 10;
                athletics += 5 + traitLevelOver2 * 5;
                riding -= 30;
            }

            traitLevelOver2 = templateCharacter.GetTraitLevel(DefaultTraits.PeltastFightingSkills);
            if(traitLevelOver2 > 0)
            {
                fightingSkillValues = traitLevelOver2 > fightingSkillValues ? traitLevelOver2 : fightingSkillValues;
                throwing += 35 + traitLevelOver2 * 5;
                athletics += 25 + traitLevelOver2 * 5;
                oneHanded += 20;
                twoHanded -= 20;
                polearm -= 20;
                bow -= 15 + traitLevelOver2 * 5;
                crossbow -= 15 + traitLevelOver2 * 5;
                riding -= 10;
            }

            traitLevelOver2 = templateCharacter.GetTraitLevel(DefaultTraits.HopliteFightingSkills);
            if(traitLevelOver2 > 0)
            {
                fightingSkillValues = traitLevelOver2 > fightingSkillValues ? traitLevelOver2 : fightingSkillValues;
                polearm += 20 + traitLevelOver2 * 5;
                oneHanded += 10 + traitLevelOver2 * 5;
                twoHanded -= 10;
                athletics -= 10;
                bow -= 15 + traitLevelOver2 * 5;
                crossbow -= 15 + traitLevelOver2 * 5;
                riding -= 10;
            }

            if(templateCharacter.GetTraitLevel(DefaultTraits.BossFightingSkills) > 0)
            {
                oneHanded += 135;
                twoHanded += 10;
                polearm += 10;
            }

            // The level's flat values add to the per-style sums above. With a level of 2, melee
            // gets 60, ranged 50, athletics and riding 40.
            oneHanded += fightingSkillValues * fightClose;
            twoHanded += fightingSkillValues * fightClose;
            polearm += fightingSkillValues * fightClose;
            bow += fightingSkillValues * fightRange;
            crossbow += fightingSkillValues * fightRange;
            throwing += fightingSkillValues * fightRange;
            athletics += fightingSkillValues * nonfighting;
            riding += fightingSkillValues * nonfighting;

            int scoutingNonFight = 0;
            int scoutSkill = 0;
            // Roguery starts at 20 per RogueSkills level, and the desert and marsh scout traits
            // add to it.
            int rogue = templateCharacter.GetTraitLevel(DefaultTraits.RogueSkills) * nonfighting;

            traitLevelOver2 = templateCharacter.GetTraitLevel(DefaultTraits.WoodsScoutSkills);
            if (traitLevelOver2 > 0)
            {
                scoutSkill = traitLevelOver2 > scoutSkill ? traitLevelOver2 : scoutSkill;
                // Integer division: a WoodsScout level of 3 adds 3 * 20 / 2 = 30 to bow and 60 / 4
                // = 15 to athletics.
                bow += traitLevelOver2 * nonfighting / 2;
                athletics += traitLevelOver2 * nonfighting / 4;
            }

            traitLevelOver2 = templateCharacter.GetTraitLevel(DefaultTraits.HillScoutSkills);
            if (traitLevelOver2 > 0)
            {
                scoutSkill = traitLevelOver2 > scoutSkill ? traitLevelOver2 : scoutSkill;
                scoutingNonFight += traitLevelOver2 * nonfighting / 2;
                riding += traitLevelOver2 * nonfighting / 4;
            }

            traitLevelOver2 = templateCharacter.GetTraitLevel(DefaultTraits.SteppeScoutSkills);
            if (traitLevelOver2 > 0)
            {
                scoutSkill = traitLevelOver2 > scoutSkill ? traitLevelOver2 : scoutSkill;
                scoutingNonFight += traitLevelOver2 * nonfighting / 2;
                riding += traitLevelOver2 * nonfighting / 4;
            }

            traitLevelOver2 = templateCharacter.GetTraitLevel(DefaultTraits.DesertScoutSkills);
            if (traitLevelOver2 > 0)
            {
                scoutSkill = traitLevelOver2 > scoutSkill ? traitLevelOver2 : scoutSkill;
                rogue += traitLevelOver2 * nonfighting / 2;
                riding += traitLevelOver2 * nonfighting / 4;
            }

            traitLevelOver2 = templateCharacter.GetTraitLevel(DefaultTraits.MarshesLore);
            if (traitLevelOver2 > 0)
            {
                scoutSkill = traitLevelOver2 > scoutSkill ? traitLevelOver2 : scoutSkill;
                rogue += traitLevelOver2 * nonfighting / 2;
                athletics += traitLevelOver2 * nonfighting / 4;
            }
            // Scouting gets 20 per level of the highest scout trait, on top of the half-rate
            // amounts from the hill and steppe traits. Hill 2 alone gives 20 + 40 = 60.
            scoutingNonFight += scoutSkill * nonfighting;

            int engineeringFromTraitLevelUint8 = templateCharacter.GetTraitLevel(DefaultTraits.Siegecraft) * nonfighting;
            int medicineFromTraitLevelUint8 = templateCharacter.GetTraitLevel(DefaultTraits.Surgery) * nonfighting;
            int craftingFromTraitLevelUint8 = templateCharacter.GetTraitLevel(DefaultTraits.Blacksmith) * nonfighting;

            //Manager
            traitLevelOver2 = templateCharacter.GetTraitLevel(DefaultTraits.Manager);
            int tradeFromTraitLevelUint8 = traitLevelOver2 * nonfighting;
            int stewardFromTraitLevelUint8 = traitLevelOver2 * nonfighting;

            //Politician
            traitLevelOver2 = templateCharacter.GetTraitLevel(DefaultTraits.Politician);
            int charmFromTraitLevelUint8 = traitLevelOver2 * nonfighting;
            // Politician gives leadership at half rate (level 2 gives 20). Commander replaces it
            // below only if its full-rate value is higher.
            int leadershipFromTraitLevelUint8 = traitLevelOver2 * nonfighting / 2;

            //Commander
            traitLevelOver2 = templateCharacter.GetTraitLevel(DefaultTraits.Commander);
            int tacticsFromTraitLevelUint8 = traitLevelOver2 * nonfighting;
            if (traitLevelOver2 * nonfighting > leadershipFromTraitLevelUint8)
            {
                leadershipFromTraitLevelUint8 = traitLevelOver2 * nonfighting;
            }

            // The switch reads the hero's own occupation, not the template's. The
            // fightingSkillValues it sets come after the weapon values are fixed, so they only
            // move the wanderer thresholds below.
            switch (hero.CharacterObject.Occupation)
            {
                case Occupation.Merchant:
                    fightingSkillValues = 3;
                    charmFromTraitLevelUint8 = 100;
                    tradeFromTraitLevelUint8 = 110;
                    // Merchants and the Preacher raise the trait-based values, and the other cases
                    // fix them outright.
                    stewardFromTraitLevelUint8 -= 10;
                    break;
                case Occupation.GangLeader:
                    fightingSkillValues = 6;
                    charmFromTraitLevelUint8 = 100;
                    tradeFromTraitLevelUint8 = 100;
                    rogue += 120;
                    break;
                case Occupation.Artisan:
                case Occupation.Headman:
                case Occupation.RuralNotable:
                    fightingSkillValues = 4;
                    charmFromTraitLevelUint8 = 100;
                    tradeFromTraitLevelUint8 = 100;
                    if (hero.IsRuralNotable)
                    {
                        // Rural notables end up with trade 80 instead of 100.
                        tradeFromTraitLevelUint8 -= 20;
                    }
                    break;
                case Occupation.Preacher:
                    fightingSkillValues = 2;
                    charmFromTraitLevelUint8 = 75;
                    tradeFromTraitLevelUint8 = 80;
                    leadershipFromTraitLevelUint8 += 30;
                    break;
            }

            //SergeantCommand
            traitLevelOver2 = templateCharacter.GetTraitLevel(DefaultTraits.SergeantCommandSkills);
            // SergeantCommand sets floors of 15 per level for leadership and 10 per level for
            // tactics. These are raised values only, never lowered.
            if (leadershipFromTraitLevelUint8 < traitLevelOver2 * 15)
            {
                leadershipFromTraitLevelUint8 = traitLevelOver2 * 15;
            }
            if (tacticsFromTraitLevelUint8 < traitLevelOver2 * 10)
            {
                tacticsFromTraitLevelUint8 = traitLevelOver2 * 10;
            }

            // Nobles get 20 riding here and another 50 in the next check, 70 in total. Minor
            // faction heroes get only the 50.
            if (hero.IsNoble)
            {
                leadershipFromTraitLevelUint8 += 10;
                tradeFromTraitLevelUint8 -= 10;
                riding += 20;
            }

            // This check is separate from the noble one, so the two bonuses add up for nobles.
            if(hero.IsNoble || hero.IsMinorFactionHero)
            {
                riding += 50;
            }

            if (hero.IsWanderer)
            {
                // A wanderer's skill below the threshold from the current fightingSkillValues is
                // replaced by a random value from 0 to 4. RandomInt(5) never returns 5.
                if (oneHanded < fightingSkillValues * fightClose)
                {
                    oneHanded = MBRandom.RandomInt(5);
                }
                if (twoHanded < fightingSkillValues * fightClose)
                {
                    twoHanded = MBRandom.RandomInt(5);
                }
                if (polearm < fightingSkillValues * fightClose)
                {
                    polearm = MBRandom.RandomInt(5);
                }
                if (bow < fightingSkillValues * fightRange)
                {
                    bow = MBRandom.RandomInt(5);
                }
                if (crossbow < fightingSkillValues * fightRange)
                {
                    crossbow = MBRandom.RandomInt(5);
                }
                if (throwing < fightingSkillValues * fightRange)
                {
                    throwing = MBRandom.RandomInt(5);
                }
                if (athletics < fightingSkillValues * nonfighting)
                {
                    athletics = MBRandom.RandomInt(5);
                }
                if (riding < fightingSkillValues * nonfighting)
                {
                    riding = MBRandom.RandomInt(5);
                }
            }

            // Skill values are passed through without clamping, so negative results are dropped by
            // SetSkill.
            SetSkill(hero, DefaultSkills.OneHanded, oneHanded);
            SetSkill(hero, DefaultSkills.TwoHanded, twoHanded);
            SetSkill(hero, DefaultSkills.Polearm, polearm);
            SetSkill(hero, DefaultSkills.Bow, bow);
            SetSkill(hero, DefaultSkills.Crossbow, crossbow);
            SetSkill(hero, DefaultSkills.Throwing, throwing);
            SetSkill(hero, DefaultSkills.Athletics, athletics);
            SetSkill(hero, DefaultSkills.Riding, riding);
            SetSkill(hero, DefaultSkills.Roguery, rogue);

            SetSkill(hero, DefaultSkills.Scouting, scoutingNonFight);
            SetSkill(hero, DefaultSkills.Engineering, engineeringFromTraitLevelUint8);
            SetSkill(hero, DefaultSkills.Charm, charmFromTraitLevelUint8);
            SetSkill(hero, DefaultSkills.Leadership, leadershipFromTraitLevelUint8);
            SetSkill(hero, DefaultSkills.Tactics, tacticsFromTraitLevelUint8);
            SetSkill(hero, DefaultSkills.Steward, stewardFromTraitLevelUint8);
            SetSkill(hero, DefaultSkills.Trade, tradeFromTraitLevelUint8);
            SetSkill(hero, DefaultSkills.Crafting, craftingFromTraitLevelUint8);
            SetSkill(hero, DefaultSkills.Medicine, medicineFromTraitLevelUint8);
        }
    }
}
