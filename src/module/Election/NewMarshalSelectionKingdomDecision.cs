/*
 * Runs a kingdom vote that picks a Marshal from the leaders of the strongest clans, and records
 * the winner's clan name per kingdom in MarshalCampaignBehavior.marshalList.
 * DetermineInitialCandidates yields up to three candidate outcomes, and DetermineSponsors ties
 * each one to its candidate's clan. DetermineSupport lets each voting clan back the outcome with
 * the highest CalculateMeritOfOutcomeForClan score, at a level drawn by
 * CalculateSupportLevel_Marshal. The ruling clan is the chooser, and ApplyChosenOutcome writes the
 * result. The merit score reads marshalList, so the clan last recorded as Marshal is scored down
 * in the next vote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using HarmonyLib;
using Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Election;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.SaveSystem;

namespace MarshalMod
{
    /// <summary>
    /// Marks the decision type for the save system so that a pending vote can be saved with the
    /// campaign.
    /// </summary>
    [SaveableClass(8299174)]
    public class NewMarshalSelectionKingdomDecision : KingdomDecision
    {
        /// <summary>
        /// The clan that proposed the vote; it is also passed to the base constructor.
        /// </summary>
        public Clan _proposerClan;

        public NewMarshalSelectionKingdomDecision(Clan proposerClan) : base(proposerClan)
        {
            _proposerClan = proposerClan;
        }
        public override bool IsAllowed()
        {
            return true;
        }
        /// <summary>
        /// Flat influence price of proposing this vote, whatever the kingdom's size.
        /// </summary>
        public override int GetProposalInfluenceCost()
        {
            return 5;
        }

        public override TextObject GetGeneralTitle()
        {
            TextObject result = new TextObject("{=ZZZZA001}Marshal of {KINGDOM_NAME}");
            result.SetTextVariable("KINGDOM_NAME", Kingdom.Name);
            return result;
        }

        public override TextObject GetSupportTitle()
        {
            TextObject result = new TextObject("{=ZZZZA002}Vote for the next Marshal of {KINGDOM_NAME}");
            result.SetTextVariable("KINGDOM_NAME", Kingdom.Name);
            return result;
        }

        public override TextObject GetChooseTitle()
        {
            TextObject result = new TextObject("{=ZZZZA003}Choose the next Marshal of {KINGDOM_NAME}");
            result.SetTextVariable("KINGDOM_NAME", Kingdom.Name);
            return result;
        }

        public override TextObject GetSupportDescription()
        {
            TextObject result = new TextObject("{=ZZZZA004}{KINGDOM_NAME} will decide who will be the next Marshal. You can pick your stance regarding this decision.");
            result.SetTextVariable("KINGDOM_NAME", Kingdom.Name);
            return result;
        }

        public override TextObject GetChooseDescription()
        {
            TextObject result = new TextObject("{=ZZZZA002}Choose the next Marshal of {KINGDOM_NAME}");
            result.SetTextVariable("KINGDOM_NAME", Kingdom.Name);
            return result;
        }

        public override bool IsKingsVoteAllowed => true;

        /// <summary>
        /// Sums each clan's merit for the outcome, skipping the clan led by the player, on top of a
        /// base of 1. Each clan term is capped at 10, so a kingdom of five such clans gives at most
        /// 51.
        /// </summary>
        public override float CalculateMeritOfOutcome(DecisionOutcome candidateOutcome) //for AI voter
        {            
            float merit = 1f; //Base merit

            foreach (Clan t in Kingdom.Clans)
            {
                if (t.Leader != Hero.MainHero)
                    merit += CalculateMeritOfOutcomeForClan(t, candidateOutcome);
            }
            return merit;
        }
        /// <summary>
        /// Scores a candidate for one voting clan. It maps the candidate clan's strength onto a
        /// line, then scales it by the voter's relation to the candidate's leader, a random factor,
        /// an incumbent penalty and a player-candidate factor, and caps it at 10. Any exception
        /// shows a message box, and the method returns whatever merit had built up, still capped.
        /// </summary>
        public override float CalculateMeritOfOutcomeForClan(Clan clan, DecisionOutcome candidateOutcome)
        {            
            float merit = 0f;
            try
            {
                Hero marshalCandidate = ((MarshalSelectionDecisionOutcome)candidateOutcome).Marshal;
                if (marshalCandidate.Clan != null)
                {
                    // Strengths of all clans in the kingdom, ruling and mercenary clans included,
                    // sorted descending so that First is the maximum and Last the minimum.
                    List<float> kingdomTotalStrengths = Kingdom.Clans.Select(t => Campaign.Current.Models.DiplomacyModel.GetClanStrength(t)).OrderByDescending(t => t).ToList();

                    // factor1 spreads the strength range over 6 merit points and factor2 is an
                    // offset. With strengths 1000 and 400, factor1 = 6/600 = 0.01 and factor2 =
                    // 6/(2-10) = -0.75, so the strongest clan scores 9.25 and the weakest 3.25
                    // before the multipliers below.
                    var factor1 = (6 / (kingdomTotalStrengths.First() - kingdomTotalStrengths.Last()));
                    var factor2 = 6f / (2 - factor1 * kingdomTotalStrengths.First());
                    merit += Campaign.Current.Models.DiplomacyModel.GetClanStrength(marshalCandidate.Clan) * factor1 + factor2;

                    if (marshalCandidate.Clan != null)
                    {
                        // Relation acts as a percentage: a relation of 20 multiplies merit by 1.2,
                        // and a relation of -50 halves it.
                        merit *= (100 + clan.Leader.GetRelation(marshalCandidate.Clan.Leader)) / 100f;
                    }

                    // The factor lies between 2/3 and 1, so identical inputs can give different
                    // merits on each call.
                    merit *= (2 + MBRandom.RandomFloatRanged(1)) / 3; //Random bit

                    // Appending "" turns the names into strings to match marshalList's keys and
                    // values. If the candidate's kingdom has no entry, the indexer throws and the
                    // catch below handles it.
                    if (marshalCandidate.Clan.Name + "" == MarshalCampaignBehavior.marshalList[marshalCandidate.Clan.Kingdom.Name + ""])
                    {
                        // The clan that ApplyChosenOutcome recorded as current Marshal is scaled
                        // by the configured MeritReduceFactor.
                        merit *= Values.Instance.MeritReduceFactor; //try make him willing to change
                    }
                    // A candidate led by the player is scaled by the configured PlayerCheatEffort.
                    if (marshalCandidate.Clan.Leader == Hero.MainHero) //possible cheating
                    {
                        merit *= Values.Instance.PlayerCheatEffort;
                    }
                }
            } catch (Exception e)
            {
                MessageBox.Show("Error on CalculateMeritOfOutcomeForClan" + e.Message);
            }

            // Only the top is capped, so a weak candidate can score below zero. For example, a
            // clan of strength 0 in a kingdom whose weakest clan also has strength 0 gets 0 +
            // 6/(2-6) = -1.5 before the multipliers.
            return Math.Min(merit, 10); //cap it. Too strong is boring. Enough to overrule opinion.
        }

        /// <summary>
        /// Candidates are the leaders of the up to three strongest clans that are neither
        /// mercenaries nor the ruling clan. A clan whose leader is a prisoner is kept but ranked
        /// with strength 0.
        /// </summary>
        public override IEnumerable<DecisionOutcome> DetermineInitialCandidates()
        {
            Dictionary<Clan, float> clanStrengths = new Dictionary<Clan, float>();
            foreach (Clan clan in Kingdom.Clans)
            {
                if (!clan.IsUnderMercenaryService && clan != Kingdom.RulingClan)
                {
                    float clanStrength = 0f;
                    if (!clan.Leader.IsPrisoner)
                    {
                        clanStrength = Campaign.Current.Models.DiplomacyModel.GetClanStrength(clan);
                    }
                    clanStrengths.Add(clan, clanStrength);
                }
            }

            // Fallback used when every clan is mercenary or ruling: the ruling clan becomes
            // eligible, and clans with imprisoned leaders keep their real strength here.
            if (clanStrengths.Count <= 0)
            {
                foreach (Clan clan in Kingdom.Clans)
                {
                    if (!clan.IsUnderMercenaryService) //Exclude mercenaries only
                    {
                        float clanStrength = 0f;
                        clanStrength = Campaign.Current.Models.DiplomacyModel.GetClanStrength(clan);
                        clanStrengths.Add(clan, clanStrength);
                    }
                }

            }
            IEnumerable<KeyValuePair<Clan, float>> clansByStrength = from t in clanStrengths
                                                                     orderby t.Value descending
                                                                     select t;
            // If fewer than three clans are eligible, fewer candidates are yielded, and a kingdom
            // with none eligible yields no candidates.
            IEnumerable<KeyValuePair<Clan, float>> strongestClans = clansByStrength.Take(3); //Try generate a Marshal list close to original
            foreach (KeyValuePair<Clan, float> candidate in strongestClans)
            {
                yield return new MarshalSelectionDecisionOutcome(candidate.Key.Leader);
            }
            yield break;
        }

        /// <summary>
        /// The ruling clan makes the final choice.
        /// </summary>
        public override Clan DetermineChooser()
        {
            return Kingdom.RulingClan;
        }

        /// <summary>
        /// Every clan except the ruling clan and mercenaries votes, which matches the clans
        /// excluded from candidacy in the first pass above.
        /// </summary>
        public override IEnumerable<Supporter> DetermineSupporters()
        {
            foreach (Clan clan in Kingdom.Clans)
            {
                if (clan != Kingdom.RulingClan && !clan.IsUnderMercenaryService)
                {
                    yield return new Supporter(clan);
                }
            }
            yield break;
        }
        /// <summary>
        /// Picks the outcome with the highest merit for this clan, keeping only merits strictly
        /// above 0. With outcomes scoring 4, 7 and 7, the first 7 wins, because later equal merits
        /// do not replace it.
        /// </summary>
        public override DecisionOutcome DetermineSupport(Supporter supporter, List<DecisionOutcome> possibleOutcomes, out Supporter.SupportWeights supportWeightOfSelectedOutcome, bool calculateRelationshipEffect)
        {
            supportWeightOfSelectedOutcome = Supporter.SupportWeights.SlightlyFavor;
            DecisionOutcome result = null;
            float bestMerit = 0f;
            foreach (DecisionOutcome decisionOutcome in possibleOutcomes)
            {
                float merit = CalculateMeritOfOutcomeForClan(supporter.Clan, decisionOutcome);
                if (merit > bestMerit)
                {
                    bestMerit = merit; 
                    result = decisionOutcome; //Use best merit as the decision. Calculate the support level afterward by fixed rule.
                }
            }

            // The level comes from a fresh merit calculation with new random factors, so it can
            // differ from the score that picked the outcome. A null result also ends up as
            // StayNeutral.
            supportWeightOfSelectedOutcome = CalculateSupportLevel_Marshal(result, supporter.Clan);
            if (supportWeightOfSelectedOutcome == Supporter.SupportWeights.StayNeutral)
            {
                // Returning null leaves this supporter without a chosen outcome.
                return null; //Force abstain when neutral. Vanilla cannot do it.
            }
            return result;
        }

        /// <summary>
        /// Tries support levels from the highest enum value down to 2 and returns the first one
        /// that passes both a random test and an influence test; otherwise it returns StayNeutral.
        /// An outcome whose InitialMerit is not positive always gets StayNeutral.
        /// </summary>
        protected Supporter.SupportWeights CalculateSupportLevel_Marshal(DecisionOutcome selectedOutcome, Clan clan)
        {
            if (selectedOutcome != null && selectedOutcome.InitialMerit > 0f)//DecisionOutcome main vote attraction calculation
            {
                int supportWeightCount = Enum.GetValues(typeof(Supporter.SupportWeights)).Length;
                float clanInfluence = clan.Influence; 
                float sponsorRelation = 0f;
                if (selectedOutcome.SponsorClan != null)
                {
                    sponsorRelation = MathF.Clamp(clan.Leader.GetRelation(selectedOutcome.SponsorClan.Leader) * 2 / 60, -2f, 2f);
                }
                float merit = CalculateMeritOfOutcomeForClan(clan, selectedOutcome);
                // Worked example with merit 6 and 120 influence: a level costing 25 passes with
                // chance 6/15 = 0.4, provided influence exceeds 25*(10-6) = 100. If it fails,
                // merit grows to 7.8, and a level costing 15 then has chance 0.52 and needs
                // influence above 15*2.2 = 33. Once merit reaches 10 the influence threshold is 0
                // or below.
                for (int supportWeight = supportWeightCount - 1; supportWeight > 1; supportWeight--)
                {
                    if (supportWeight != 1 && supportWeight != 0)
                    {
                        int influenceCostOfSupport = GetInfluenceCostOfSupport_Marshal((Supporter.SupportWeights)supportWeight);
                        if (MBRandom.RandomFloat < merit / 15 && clanInfluence > influenceCostOfSupport * (10 - merit)) // adjust to a smaller degree of support due to tighter "budget", but still mostly support. Influence check is not in vanilla
                        {
                            return (Supporter.SupportWeights)supportWeight;
                        }
                        merit *= 1.3f;
                    }
                }
            }
            return Supporter.SupportWeights.StayNeutral;
        }

        /// <summary>
        /// Fixed influence price for each level, the same as in GetInfluenceCost. It is used here
        /// only to size the influence threshold above.
        /// </summary>
        private int GetInfluenceCostOfSupport_Marshal(Supporter.SupportWeights supportWeight)
        {
            switch (supportWeight)
            {
                case Supporter.SupportWeights.Choose:
                case Supporter.SupportWeights.StayNeutral:
                    return 0; //Neutral can just abstain
                case Supporter.SupportWeights.SlightlyFavor:
                    return 7;
                case Supporter.SupportWeights.StronglyFavor:
                    return 15; //Earlier, the high cost making not only total support the rational move by even supporter with 0 merit. Now adjust for supporter leaning towards their candidate even if their candidate not popular.
                case Supporter.SupportWeights.FullyPush:
                    return 25;
                default:
                    throw new ArgumentOutOfRangeException("supportWeight", supportWeight, null);
            }
        }

        /// <summary>
        /// Each outcome is sponsored by its candidate's own clan.
        /// </summary>
        public override void DetermineSponsors(List<DecisionOutcome> possibleOutcomes)
        {
            foreach (DecisionOutcome decisionOutcome in possibleOutcomes)
            {
                decisionOutcome.SetSponsor(((MarshalSelectionDecisionOutcome)decisionOutcome).Marshal.Clan);
            }
        }

        /// <summary>
        /// If the winner is not already head of his clan, he is made clan leader first. His clan
        /// name is then stored under the kingdom name, and the next vote's merit calculation reads
        /// it.
        /// </summary>
        public override void ApplyChosenOutcome(DecisionOutcome chosenOutcome)
        {
            Hero hero = ((MarshalSelectionDecisionOutcome)chosenOutcome).Marshal;
            if (hero != hero.Clan.Leader)
            {
                ChangeClanLeaderAction.ApplyWithSelectedNewLeader(hero.Clan, hero);                
            }            

            MarshalCampaignBehavior.marshalList[hero.Clan.Kingdom.Name + ""] = hero.Clan.Name + "";
        }

        /// <summary>
        /// Choose is priced by the win-chance gap to the likeliest outcome. Picking the likeliest
        /// is free, and picking one at 0.25 when the leader stands at 0.5 costs 0.25*100*5 = 125.
        /// Other levels use fixed prices.
        /// </summary>
        public override int GetInfluenceCost(DecisionOutcome decisionOutcome, Supporter.SupportWeights supportWeight, List<Tuple<DecisionOutcome, float>> winChances)
        {
            int influenceCost;
            switch (supportWeight)
            {
                case Supporter.SupportWeights.Choose: //quote from AfterRule Clan Merit system for attractiveness adjusting. Highest merit given bonus of considerable-but-most-likely-not-enough influence. Lower supports need lower payment, proportional to difference in % attraction.
                    Tuple<DecisionOutcome, float> likeliestOutcome = winChances.MaxBy((Tuple<DecisionOutcome, float> x) => x.Item2);
                    if (likeliestOutcome.Item1 == decisionOutcome)
                    {
                        influenceCost = 0;
                    }
                    else
                    {
                        float winChance = winChances.Find((Tuple<DecisionOutcome, float> x) => x.Item1 == decisionOutcome).Item2;
                        influenceCost = (int)((likeliestOutcome.Item2 - winChance) * 100 * 5);
                    }
                    break;
                case Supporter.SupportWeights.StayNeutral:
                    influenceCost = 0;
                    break;
                case Supporter.SupportWeights.SlightlyFavor:
                    influenceCost = 7; //see above
                    break;
                case Supporter.SupportWeights.StronglyFavor:
                    influenceCost = 15; //see above
                    break;
                case Supporter.SupportWeights.FullyPush:
                    influenceCost = 25; //see above
                    break;
                default:
                    throw new ArgumentOutOfRangeException("supportWeight", supportWeight, null);
            }
            return influenceCost;
        }

        public override TextObject GetSecondaryEffects()
        {
            return new TextObject("{=!}All supporters gains some relation with each other.");
        }

        public override void ApplySecondaryEffects(List<DecisionOutcome> possibleOutcomes, DecisionOutcome chosenOutcome)
        {
        }

        /// <summary>
        /// Any support status other than Majority or Minority falls through to the equal-support
        /// text, and KING is filled from the elected Marshal's character.
        /// </summary>
        public override TextObject GetChosenOutcomeText(DecisionOutcome chosenOutcome, KingdomDecision.SupportStatus supportStatus)
        {
            TextObject result;
            if (supportStatus == KingdomDecision.SupportStatus.Majority)
            {
                result = new TextObject("{=ZZZZA005}{KINGDOM} has elected {KING.NAME} as the new marshal with majority support.");
            }
            else if (supportStatus == KingdomDecision.SupportStatus.Minority)
            {
                result = new TextObject("{=ZZZZA006}{KINGDOM} has elected {KING.NAME} as the new marshal despite majority support against it.");
            }
            else
            {
                result = new TextObject("{=ZZZZA007}{KINGDOM} has elected {KING.NAME} as the new marshal with equal support on both sides.");
            }
            result.SetTextVariable("KINGDOM", Kingdom.Name);
            Helpers.StringHelpers.SetCharacterProperties("KING", ((MarshalSelectionDecisionOutcome)chosenOutcome).Marshal.CharacterObject, null, result);
            return result;
        }

        /// <summary>
        /// Orders outcomes by Merit, highest first.
        /// </summary>
        public override List<DecisionOutcome> SortDecisionOutcomes(List<DecisionOutcome> possibleOutcomes)
        {
            return (from k in possibleOutcomes
                    orderby k.Merit descending
                    select k).ToList<DecisionOutcome>();
        }

        /// <summary>
        /// Returns the highest-merit outcome, or null when the list is empty.
        /// </summary>
        public override DecisionOutcome GetQueriedDecisionOutcome(List<DecisionOutcome> possibleOutcomes)
        {
            return ((from k in possibleOutcomes
                     orderby k.Merit descending
                     select k).ToList<DecisionOutcome>()).FirstOrDefault<DecisionOutcome>();
        }

        /// <summary>
        /// Outcome naming one hero as the proposed Marshal. The hero is a saved field, so a pending
        /// vote keeps its candidates.
        /// </summary>
        [SaveableClass(248)]
        internal class MarshalSelectionDecisionOutcome : DecisionOutcome
        {
            public override TextObject GetDecisionTitle()
            {
                TextObject characterName = new TextObject("{=4G3Aeqna}{KING.NAME}");
                StringHelpers.SetCharacterProperties("KING", Marshal.CharacterObject, characterName);
                return characterName;
            }

            public override TextObject GetDecisionDescription()
            {
                TextObject textObject = new TextObject("{=ZZZZA008}{KING.NAME} should be Marshal");
                StringHelpers.SetCharacterProperties("KING", Marshal.CharacterObject, textObject);
                return textObject;
            }

            /// <summary>
            /// The outcome supplies no link and no image.
            /// </summary>
            public override string GetDecisionLink()
            {
                return null;
            }

            public override ImageIdentifier GetDecisionImageIdentifier()
            {
                return null;
            }

            [SaveableField(100)]
            public readonly Hero Marshal;

            public MarshalSelectionDecisionOutcome(Hero marshal)
            {
                Marshal = marshal;
            }
        }
    }
}
