/*
 * Drives the mod's marshal-selection decision in two ways: whole, through a day's tick that runs
 * the stub's KingdomElection, and method by method. The method tests cover candidate choice,
 * applying the outcome, influence costs, outcome text, abstaining and the merit cap. Decisions are
 * proposed by dey Meroc, the clan of Vlandia's leader. The Outcome alias is the decision's nested
 * outcome type, which holds the candidate Marshal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Election;
using Xunit;
using static MarshalMod.Tests.TestGame;
using Outcome = MarshalMod.NewMarshalSelectionKingdomDecision.MarshalSelectionDecisionOutcome;

namespace MarshalMod.Tests
{
    public class ElectionTests
    {
        private static NewMarshalSelectionKingdomDecision VlandiaDecision() => new NewMarshalSelectionKingdomDecision(ClanNamed("dey Meroc"));

        private static Outcome OutcomeFor(string clanName) => new Outcome(ClanNamed(clanName).Leader);

        [Fact]
        public void DayWithAnElectionEndsWithAnElectedMarshalAndPaidSupport()
        {
            Campaign campaign = Start();

            // One day is enough to hold an election, because Start leaves every marshal entry
            // empty.
            campaign.PassDay();

            Clan marshal = ClanNamed(MarshalCampaignBehavior.marshalList["Vlandia"]);
            // The winner must be one of the three Vlandian candidates found in the candidate test.
            Assert.Contains(marshal.Name.ToString(), new[] { "dey Tomas", "dey Folcun", "Playerclan" });
            Assert.Contains("Vlandia has elected " + marshal.Leader.Name + " as the new marshal ", Output);
            // Tomas and Folcun start at 220 and 180, and each one's drop must be one of the
            // support costs priced in the cost test, 0 being a neutral stance.
            Assert.Contains(220f - ClanNamed("dey Tomas").Influence, new[] { 0f, 7f, 15f, 25f });
            Assert.Contains(180f - ClanNamed("dey Folcun").Influence, new[] { 0f, 7f, 15f, 25f });
            // The stub charges the player's clan nothing as a supporter, so its influence must
            // stay at 50.
            Assert.Equal(50f, ClanNamed("Playerclan").Influence);
        }

        [Fact]
        public void CandidatesAreTheThreeStrongestVassalsElseAnyNonMercenaryClan()
        {
            Start();
            // A fourth Vlandian clan supplies a candidate to fill the gap once Tomas is taken out.
            Example.Program.AddClan(KingdomNamed("Vlandia"), "dey Arromanc", "Arromanc", 30, 10f);
            Func<NewMarshalSelectionKingdomDecision, string[]> candidates =
                decision => decision.DetermineInitialCandidates().Select(o => ((Outcome)o).Marshal.Name.ToString()).ToArray();

            Assert.Equal(new[] { "Tomas", "Folcun", "Player" }, candidates(VlandiaDecision()));
            // A prisoner drops out of the candidates, so Arromanc moves up to third.
            ClanNamed("dey Tomas").Leader.IsPrisoner = true;
            Assert.Equal(new[] { "Folcun", "Player", "Arromanc" }, candidates(VlandiaDecision()));
            // Khergit's kingdom yields a single candidate, its leader Monchug.
            Assert.Equal(new[] { "Monchug" }, candidates(new NewMarshalSelectionKingdomDecision(ClanNamed("Khergit"))));
        }

        [Fact]
        public void ChosenHeroBecomesClanLeaderAndHisClanTheMarshal()
        {
            Start();
            // Alein joins dey Tomas as a member but is not its leader.
            Hero heir = new Hero("Alein", ClanNamed("dey Tomas"));

            // Applying the outcome makes Alein the leader and records the clan's name, not the
            // hero's, as Vlandia's marshal.
            VlandiaDecision().ApplyChosenOutcome(new Outcome(heir));

            Assert.Same(heir, ClanNamed("dey Tomas").Leader);
            Assert.Equal("dey Tomas", MarshalCampaignBehavior.marshalList["Vlandia"]);
        }

        [Fact]
        public void SupportCostsByWeightAndTheRulersChoiceByItsWinChanceGap()
        {
            Start();
            NewMarshalSelectionKingdomDecision decision = VlandiaDecision();
            Outcome tomas = OutcomeFor("dey Tomas"), folcun = OutcomeFor("dey Folcun");
            // Tomas leads with 0.75 against Folcun's 0.25, a gap of 0.5.
            var winChances = new List<Tuple<DecisionOutcome, float>> { Tuple.Create<DecisionOutcome, float>(tomas, 0.75f), Tuple.Create<DecisionOutcome, float>(folcun, 0.25f) };

            // Backing Tomas costs more the stronger the weight: 0 to stay neutral, 7, 15, then 25
            // to push fully.
            Assert.Equal(new[] { 0, 7, 15, 25 }, new[] { Supporter.SupportWeights.StayNeutral, Supporter.SupportWeights.SlightlyFavor, Supporter.SupportWeights.StronglyFavor, Supporter.SupportWeights.FullyPush }
                .Select(weight => decision.GetInfluenceCost(tomas, weight, winChances)));
            // The ruler choosing the favourite pays nothing, while choosing Folcun, who trails by
            // 0.5, costs 250.
            Assert.Equal(0, decision.GetInfluenceCost(tomas, Supporter.SupportWeights.Choose, winChances));
            Assert.Equal(250, decision.GetInfluenceCost(folcun, Supporter.SupportWeights.Choose, winChances));
        }

        [Fact]
        public void OutcomeTextTellsTheSupportStatus()
        {
            Start();
            NewMarshalSelectionKingdomDecision decision = VlandiaDecision();
            Func<KingdomDecision.SupportStatus, string> text = status => decision.GetChosenOutcomeText(OutcomeFor("dey Tomas"), status).ToString();

            Assert.Equal("Vlandia has elected Tomas as the new marshal with majority support.", text(KingdomDecision.SupportStatus.Majority));
            Assert.Equal("Vlandia has elected Tomas as the new marshal despite majority support against it.", text(KingdomDecision.SupportStatus.Minority));
            Assert.Equal("Vlandia has elected Tomas as the new marshal with equal support on both sides.", text(KingdomDecision.SupportStatus.Equal));
        }

        [Fact]
        public void SupporterWhoFavoursNoCandidateAbstains()
        {
            Start();
            NewMarshalSelectionKingdomDecision decision = VlandiaDecision();
            List<DecisionOutcome> candidates = decision.DetermineInitialCandidates().ToList();
            Hero folcun = ClanNamed("dey Folcun").Leader;
            foreach (Outcome candidate in candidates)
            {
                // InitialMerit is set first, as StartElection does before asking for support.
                candidate.InitialMerit = decision.CalculateMeritOfOutcome(candidate);
                folcun.Relations[candidate.Marshal] = -100;
            }

            // With relations of -100 to every candidate, Folcun backs none: he gives a null
            // outcome and StayNeutral, which StartElection skips without adding merit or charging
            // influence.
            Assert.Null(decision.DetermineSupport(new Supporter(folcun.Clan), candidates, out Supporter.SupportWeights weight, true));
            Assert.Equal(Supporter.SupportWeights.StayNeutral, weight);
        }

        [Fact]
        public void MeritIsCappedAtTen()
        {
            Start();
            // Even a relation of 1000 must yield a merit of exactly 10.
            ClanNamed("dey Folcun").Leader.Relations[ClanNamed("dey Tomas").Leader] = 1000;

            Assert.Equal(10f, VlandiaDecision().CalculateMeritOfOutcomeForClan(ClanNamed("dey Folcun"), OutcomeFor("dey Tomas")));
        }
    }
}
