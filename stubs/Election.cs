// Stand-in for the game's API (Mount & Blade II: Bannerlord), written from MarshalMod's calls: not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.Election
{
    /// <summary>
    /// When the player's clan is the chooser, this stub only prints the choose texts and still
    /// takes the outcome from GetQueriedDecisionOutcome, unlike the game, which lets the player
    /// pick on its decision screen.
    /// </summary>
    public abstract class KingdomDecision
    {
        protected KingdomDecision(Clan proposerClan) { ProposerClan = proposerClan; }

        public enum SupportStatus { Majority, Minority, Equal }

        public Clan ProposerClan { get; }
        public Kingdom Kingdom => ProposerClan.Kingdom;
        public abstract bool IsKingsVoteAllowed { get; }

        public abstract bool IsAllowed();
        public abstract int GetProposalInfluenceCost();
        public abstract TextObject GetGeneralTitle();
        public abstract TextObject GetSupportTitle();
        public abstract TextObject GetChooseTitle();
        public abstract TextObject GetSupportDescription();
        public abstract TextObject GetChooseDescription();
        public abstract float CalculateMeritOfOutcome(DecisionOutcome candidateOutcome);
        public abstract float CalculateMeritOfOutcomeForClan(Clan clan, DecisionOutcome candidateOutcome);
        public abstract IEnumerable<DecisionOutcome> DetermineInitialCandidates();
        public abstract Clan DetermineChooser();
        public abstract IEnumerable<Supporter> DetermineSupporters();
        public abstract DecisionOutcome DetermineSupport(Supporter supporter, List<DecisionOutcome> possibleOutcomes, out Supporter.SupportWeights supportWeightOfSelectedOutcome, bool calculateRelationshipEffect);
        public abstract void DetermineSponsors(List<DecisionOutcome> possibleOutcomes);
        public abstract void ApplyChosenOutcome(DecisionOutcome chosenOutcome);
        public abstract int GetInfluenceCost(DecisionOutcome decisionOutcome, Supporter.SupportWeights supportWeight, List<Tuple<DecisionOutcome, float>> winChances);
        public abstract TextObject GetSecondaryEffects();
        public abstract void ApplySecondaryEffects(List<DecisionOutcome> possibleOutcomes, DecisionOutcome chosenOutcome);
        public abstract TextObject GetChosenOutcomeText(DecisionOutcome chosenOutcome, SupportStatus supportStatus);
        public abstract List<DecisionOutcome> SortDecisionOutcomes(List<DecisionOutcome> possibleOutcomes);
        public abstract DecisionOutcome GetQueriedDecisionOutcome(List<DecisionOutcome> possibleOutcomes);
    }

    public abstract class DecisionOutcome
    {
        public float InitialMerit { get; set; }
        public float Merit { get; set; }
        public Clan SponsorClan { get; private set; }

        public void SetSponsor(Clan sponsorClan) { SponsorClan = sponsorClan; }

        public abstract TextObject GetDecisionTitle();
        public abstract TextObject GetDecisionDescription();
        public abstract string GetDecisionLink();
        public abstract ImageIdentifier GetDecisionImageIdentifier();
    }

    public class Supporter
    {
        public Supporter(Clan clan) { Clan = clan; }

        public enum SupportWeights { Choose, StayNeutral, SlightlyFavor, StronglyFavor, FullyPush }

        public Clan Clan { get; }
    }

    // The game's running of a decision, without its voting screen: the player's clan abstains.
    public class KingdomElection
    {
        private readonly KingdomDecision _decision;

        public KingdomElection(KingdomDecision decision) { _decision = decision; }

        public void StartElection()
        {
            List<DecisionOutcome> outcomes = _decision.DetermineInitialCandidates().ToList();
            if (outcomes.Count == 0)
            {
                return;
            }
            _decision.DetermineSponsors(outcomes);
            foreach (DecisionOutcome outcome in outcomes)
            {
                outcome.InitialMerit = _decision.CalculateMeritOfOutcome(outcome);
            }
            bool shown = _decision.Kingdom == Hero.MainHero.Clan.Kingdom;
            if (shown)
            {
                Display(_decision.GetGeneralTitle());
                foreach (DecisionOutcome outcome in outcomes)
                {
                    Display(outcome.GetDecisionTitle() + ": " + outcome.GetDecisionDescription());
                }
                Display(_decision.GetSecondaryEffects());
            }
            foreach (Supporter supporter in _decision.DetermineSupporters())
            {
                // A player-clan supporter only gets the support texts here and adds no merit and
                // pays nothing, unlike the game, which asks the player for a support weight on its
                // voting screen.
                if (supporter.Clan == Hero.MainHero.Clan)
                {
                    Display(_decision.GetSupportTitle());
                    Display(_decision.GetSupportDescription());
                    continue;
                }
                DecisionOutcome supported = _decision.DetermineSupport(supporter, outcomes, out Supporter.SupportWeights weight, true);
                if (supported != null)
                {
                    supported.Merit += weight - Supporter.SupportWeights.StayNeutral;
                    supporter.Clan.Influence -= _decision.GetInfluenceCost(supported, weight, WinChances(outcomes));
                }
            }
            outcomes = _decision.SortDecisionOutcomes(outcomes);
            Clan chooser = _decision.DetermineChooser();
            if (chooser == Hero.MainHero.Clan)
            {
                Display(_decision.GetChooseTitle());
                Display(_decision.GetChooseDescription());
            }
            DecisionOutcome chosen = _decision.GetQueriedDecisionOutcome(outcomes);
            List<Tuple<DecisionOutcome, float>> winChances = WinChances(outcomes);
            chooser.Influence -= _decision.GetInfluenceCost(chosen, Supporter.SupportWeights.Choose, winChances);
            float share = winChances.Find(chance => chance.Item1 == chosen).Item2;
            KingdomDecision.SupportStatus status = share > 0.5f ? KingdomDecision.SupportStatus.Majority
                : share < 0.5f ? KingdomDecision.SupportStatus.Minority : KingdomDecision.SupportStatus.Equal;
            _decision.ApplyChosenOutcome(chosen);
            _decision.ApplySecondaryEffects(outcomes, chosen);
            Display(_decision.GetChosenOutcomeText(chosen, status));
        }

        private static List<Tuple<DecisionOutcome, float>> WinChances(List<DecisionOutcome> outcomes)
        {
            float totalMerit = outcomes.Sum(outcome => outcome.Merit);
            return outcomes.Select(outcome => Tuple.Create(outcome, totalMerit > 0f ? outcome.Merit / totalMerit : 1f / outcomes.Count)).ToList();
        }

        private static void Display(TextObject text) => Display(text.ToString());

        private static void Display(string text) => InformationManager.DisplayMessage(new InformationMessage(text));
    }
}
