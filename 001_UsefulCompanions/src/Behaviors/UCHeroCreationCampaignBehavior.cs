/*
 * Assigns starting skill levels to a hero from the traits of a template character, which is the
 * hero's own character by default. DeriveSkillsFromTraits builds one integer per skill. Each
 * fighting-style trait adds or subtracts fixed and level-scaled amounts, and the highest style or
 * Fighter level sets a flat base through the three byte multipliers. Scouting, craft and social
 * traits feed the non-combat skills. Occupation, noble, minor-faction and wanderer checks then
 * adjust those numbers before SetSkill writes each one, and SetSkill only fills skills the hero
 * does not already have.
 */
using TaleWorlds.Core;
using MountAndBlade.CampaignBehaviors;
using TaleWorlds.CampaignSystem;

namespace UsefulCompanions.Behaviors {
    class UCHeroCreationCampaignBehavior : CampaignBehaviorBase, IHeroCreationCampaignBehavior
    {
        /// <summary>
        /// Points per level of the governing fighting level: 30 for one-handed, two-handed and
        /// polearm, and 25 for bow, crossbow and throwing. The byte values promote to int when
        /// multiplied.
        /// </summary>
        private byte fightClose = 30;
        private byte fightRange = 25;
        /// <summary>
        /// Set to 20, this is the per-level rate for athletics, riding and every non-combat trait.
        /// It is also the base of the half (10) and quarter (5) scouting bonuses.
        /// </summary>
        private byte nonfighting = 20;

        /// <summary>
        /// No events are subscribed and SyncData stores nothing, so the only state is the three
        /// multipliers fixed at construction.
        /// </summary>
        public override void RegisterEvents() {}
        public override void SyncData(IDataStore dataStore) {}

        /// <summary>
        /// Writes a level only when the hero has none yet (a value of 0 or less) and the computed
        /// level is positive. Existing skills are never lowered or replaced, and negative sums from
        /// style penalties are dropped.
        /// </summary>
        private void SetSkill(Hero hero, SkillObject skill, int skillLevel)
        {
            if (hero.GetSkillValue(skill) <= 0 && skillLevel > 0) hero.HeroDeveloper.SetInitialSkillLevel(skill, skillLevel);
        }

        public void DeriveSkillsFromTraits(Hero hero, CharacterObject templateCharacter = null)
        {
            // Without a template the hero's own traits are read. The occupation, noble and
            // wanderer checks below always use the hero itself, not the template.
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
            int traitLevel = 0;

            // This becomes the highest of Fighter and every style trait level that is above zero.
            // It scales the flat base added to all eight combat skills after the style blocks.
            int fightingSkillValues = templateCharacter.GetTraitLevel(DefaultTraits.Fighter);

            traitLevel = templateCharacter.GetTraitLevel(DefaultTraits.KnightFightingSkills);
            if(traitLevel > 0)
            {
                fightingSkillValues = traitLevel > fightingSkillValues ? traitLevel : fightingSkillValues;
                riding += 50;
                oneHanded += 10;
                polearm += 20;
                bow -= 30;
                crossbow -= 30;
                throwing -= 30;
                athletics += 10;
            }

            traitLevel = templateCharacter.GetTraitLevel(DefaultTraits.CavalryFightingSkills);
            if(traitLevel > 0)
            {
                fightingSkillValues = traitLevel > fightingSkillValues ? traitLevel : fightingSkillValues;
                riding += 50;
                // Cavalry at level 2 gives polearm +15, throwing +35 and crossbow -50, next to the
                // fixed riding +50.
                polearm += (5 + traitLevel * 5);
                throwing += (25 + traitLevel * 5);
                bow -= 20;
                crossbow -= (30 + traitLevel * 10);
                twoHanded -= 20;
                athletics -= 10;
            }

            traitLevel = templateCharacter.GetTraitLevel(DefaultTraits.HorseArcherFightingSkills);
            if(traitLevel > 0)
            {
                fightingSkillValues = traitLevel > fightingSkillValues ? traitLevel : fightingSkillValues;
                riding += 35 + traitLevel * 5;
                bow += 35 + traitLevel * 5;
                polearm -= 20;
                twoHanded -= 10;
                crossbow -= 10;
                throwing -= 20 + traitLevel * 10;
                athletics -= 10;
            }

            traitLevel = templateCharacter.GetTraitLevel(DefaultTraits.ArcherFIghtingSkills);
            if(traitLevel > 0)
            {
                fightingSkillValues = traitLevel > fightingSkillValues ? traitLevel : fightingSkillValues;
                twoHanded -= 25 + traitLevel * 5;
                polearm -= 25 + traitLevel * 5;
                riding -= 25 + traitLevel * 5;
                crossbow -= 20;
                throwing -= 20;
                bow += 50 + traitLevel * 10;
                athletics += 15 + traitLevel * 5;
            }

            traitLevel = templateCharacter.GetTraitLevel(DefaultTraits.CrossbowmanStyle);
            if(traitLevel > 0)
            {
                fightingSkillValues = traitLevel > fightingSkillValues ? traitLevel : fightingSkillValues;
                crossbow += 50 + traitLevel * 10;
                throwing -= 15 + traitLevel * 5;
                polearm -= 15 + traitLevel * 5;
                twoHanded -= 10;
                bow -= 20;
                athletics -= 10;
                riding -= 20;
            }

            traitLevel = templateCharacter.GetTraitLevel(DefaultTraits.HuscarlFightingSkills);
            if(traitLevel > 0)
            {
                fightingSkillValues = traitLevel > fightingSkillValues ? traitLevel : fightingSkillValues;
                twoHanded += 50;
                polearm += 15 + traitLevel * 5;
                bow -= 15 + traitLevel * 5;
                crossbow -= 15 + traitLevel * 5;
                throwing -= 10;
                athletics += 5 + traitLevel * 5;
                riding -= 30;
            }

            traitLevel = templateCharacter.GetTraitLevel(DefaultTraits.PeltastFightingSkills);
            if(traitLevel > 0)
            {
                fightingSkillValues = traitLevel > fightingSkillValues ? traitLevel : fightingSkillValues;
                throwing += 35 + traitLevel * 5;
                athletics += 25 + traitLevel * 5;
                oneHanded += 20;
                twoHanded -= 20;
                polearm -= 20;
                bow -= 15 + traitLevel * 5;
                crossbow -= 15 + traitLevel * 5;
                riding -= 10;
            }

            traitLevel = templateCharacter.GetTraitLevel(DefaultTraits.HopliteFightingSkills);
            if(traitLevel > 0)
            {
                fightingSkillValues = traitLevel > fightingSkillValues ? traitLevel : fightingSkillValues;
                polearm += 20 + traitLevel * 5;
                oneHanded += 10 + traitLevel * 5;
                twoHanded -= 10;
                athletics -= 10;
                bow -= 15 + traitLevel * 5;
                crossbow -= 15 + traitLevel * 5;
                riding -= 10;
            }

            // The boss trait adds fixed bonuses but, unlike the style traits, does not raise
            // fightingSkillValues.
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

            // scoutSkill tracks the highest scouting-type trait level. Each such trait also adds
            // half of nonfighting per level (10) to one skill and a quarter (5) to another, using
            // integer division.
            int scoutingNonFight = 0;
            int scoutSkill = 0;
            int rogue = templateCharacter.GetTraitLevel(DefaultTraits.RogueSkills) * nonfighting;

            traitLevel = templateCharacter.GetTraitLevel(DefaultTraits.WoodsScoutSkills);
            if (traitLevel > 0)
            {
                scoutSkill = traitLevel > scoutSkill ? traitLevel : scoutSkill;
                bow += traitLevel * nonfighting / 2;
                athletics += traitLevel * nonfighting / 4;
            }

            traitLevel = templateCharacter.GetTraitLevel(DefaultTraits.HillScoutSkills);
            if (traitLevel > 0)
            {
                scoutSkill = traitLevel > scoutSkill ? traitLevel : scoutSkill;
                scoutingNonFight += traitLevel * nonfighting / 2;
                riding += traitLevel * nonfighting / 4;
            }

            traitLevel = templateCharacter.GetTraitLevel(DefaultTraits.SteppeScoutSkills);
            if (traitLevel > 0)
            {
                scoutSkill = traitLevel > scoutSkill ? traitLevel : scoutSkill;
                scoutingNonFight += traitLevel * nonfighting / 2;
                riding += traitLevel * nonfighting / 4;
            }

            traitLevel = templateCharacter.GetTraitLevel(DefaultTraits.DesertScoutSkills);
            if (traitLevel > 0)
            {
                scoutSkill = traitLevel > scoutSkill ? traitLevel : scoutSkill;
                rogue += traitLevel * nonfighting / 2;
                riding += traitLevel * nonfighting / 4;
            }

            traitLevel = templateCharacter.GetTraitLevel(DefaultTraits.MarshesLore);
            if (traitLevel > 0)
            {
                scoutSkill = traitLevel > scoutSkill ? traitLevel : scoutSkill;
                rogue += traitLevel * nonfighting / 2;
                athletics += traitLevel * nonfighting / 4;
            }
            // Example: Hill level 2 and Steppe level 1 give 20 + 10 from their halves, plus 2 * 20
            // from the highest level, so scouting is 70.
            scoutingNonFight += scoutSkill * nonfighting;

            int engineering = templateCharacter.GetTraitLevel(DefaultTraits.Siegecraft) * nonfighting;
            int medicine = templateCharacter.GetTraitLevel(DefaultTraits.Surgery) * nonfighting;
            int crafting = templateCharacter.GetTraitLevel(DefaultTraits.Blacksmith) * nonfighting;

            //Manager
            traitLevel = templateCharacter.GetTraitLevel(DefaultTraits.Manager);
            int trade = traitLevel * nonfighting;
            int steward = traitLevel * nonfighting;

            //Politician
            traitLevel = templateCharacter.GetTraitLevel(DefaultTraits.Politician);
            int charm = traitLevel * nonfighting;
            // Leadership takes half the Politician rate, then Commander's full rate if that is
            // larger. Politician 2 and Commander 1 give max(20, 20) = 20.
            int leadership = traitLevel * nonfighting / 2;

            //Commander
            traitLevel = templateCharacter.GetTraitLevel(DefaultTraits.Commander);
            int tactics = traitLevel * nonfighting;
            if (traitLevel * nonfighting > leadership)
            {
                leadership = traitLevel * nonfighting;
            }

            // Occupation replaces charm and trade outright instead of adding to them. The
            // fightingSkillValues set here no longer changes the combat sums, which are already
            // computed; it only moves the wanderer thresholds below.
            switch (hero.CharacterObject.Occupation)
            {
                case Occupation.Merchant:
                    fightingSkillValues = 3;
                    charm = 100;
                    trade = 110;
                    steward -= 10;
                    break;
                case Occupation.GangLeader:
                    fightingSkillValues = 6;
                    charm = 100;
                    trade = 100;
                    rogue += 120;
                    break;
                case Occupation.Artisan:
                case Occupation.Headman:
                case Occupation.RuralNotable:
                    fightingSkillValues = 4;
                    charm = 100;
                    trade = 100;
                    // If the hero is a rural notable, trade drops from 100 to 80.
                    if (hero.IsRuralNotable)
                    {
                        trade -= 20;
                    }
                    break;
                case Occupation.Preacher:
                    fightingSkillValues = 2;
                    charm = 75;
                    trade = 80;
                    leadership += 30;
                    break;
            }

            //SergeantCommand
            traitLevel = templateCharacter.GetTraitLevel(DefaultTraits.SergeantCommandSkills);
            // SergeantCommand sets minimums rather than adding bonuses. Level 3 lifts leadership
            // to at least 45 and tactics to at least 30, while level 0 only lifts values that are
            // below zero.
            if (leadership < traitLevel * 15)
            {
                leadership = traitLevel * 15;
            }
            if (tactics < traitLevel * 10)
            {
                tactics = traitLevel * 10;
            }

            if (hero.IsNoble)
            {
                leadership += 10;
                trade -= 10;
                riding += 20;
            }

            // Nobles pass both checks, so their riding gains 20 + 50 = 70 in total.
            if(hero.IsNoble || hero.IsMinorFactionHero)
            {
                riding += 50;
            }

            // Wanderers keep a combat skill only if their style bonuses left it at or above the
            // flat base; anything lower becomes a small MBRandom.RandomInt(5) value. Example:
            // Fighter 2 and Archer 1 give bow 60 + 50 = 110, which is kept against 50, while
            // two-handed -30 + 60 = 30 is below 60 and is randomized.
            if (hero.IsWanderer)
            {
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

            // Each write is independent of the others, and any skill whose result is 0 or less
            // stays as it was.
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
            SetSkill(hero, DefaultSkills.Engineering, engineering);
            SetSkill(hero, DefaultSkills.Charm, charm);
            SetSkill(hero, DefaultSkills.Leadership, leadership);
            SetSkill(hero, DefaultSkills.Tactics, tactics);
            SetSkill(hero, DefaultSkills.Steward, steward);
            SetSkill(hero, DefaultSkills.Trade, trade);
            SetSkill(hero, DefaultSkills.Crafting, crafting);
            SetSkill(hero, DefaultSkills.Medicine, medicine);
        }
    }
}
