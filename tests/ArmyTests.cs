/*
 * Checks the mod's army rules through the patched game models on the example world: influence
 * costs for calling parties carry factors for the king and the marshal, armies lose cohesion
 * faster, and a marshal inside another lord's army is steered to follow it. Each test starts a
 * fresh world with Start and advances it with PassDay.
 */
using TaleWorlds.CampaignSystem;
using Xunit;
using static MarshalMod.Tests.TestGame;

namespace MarshalMod.Tests
{
    public class ArmyTests
    {
        [Fact]
        public void KingPaysKingsRateForEachPartyHeCalls()
        {
            Start();
            float influence = ClanNamed("dey Meroc").Influence;

            new Army(PartyOf("dey Meroc"), "besieging Pravend").AddParty(PartyOf("dey Tomas"));

            Assert.Equal(influence - 45, ClanNamed("dey Meroc").Influence); // (10 + 150 / 10) x 1.8
        }

        [Fact]
        public void CallingCostsMarshalKingAndOthersTheirFactors()
        {
            Campaign campaign = Start();
            MarshalCampaignBehavior.marshalList["Vlandia"] = "dey Tomas";
            var model = campaign.Models.ArmyManagementCalculationModel;

            // The caller is the main party each time, so the three costs differ only by the called
            // party: dey Tomas as marshal, dey Meroc as king and dey Folcun as neither. The
            // marshal entry must be set first.
            Assert.Equal(14, model.CalculatePartyInfluenceCost(PartyOf("dey Tomas"), MobileParty.MainParty));
            Assert.Equal(25, model.CalculatePartyInfluenceCost(PartyOf("dey Meroc"), MobileParty.MainParty));
            Assert.Equal(49, model.CalculatePartyInfluenceCost(PartyOf("dey Folcun"), MobileParty.MainParty));
        }

        [Fact]
        public void ArmyLosesCohesionHalfAgainFaster()
        {
            Campaign campaign = Start();
            Army army = new Army(PartyOf("dey Meroc"), "besieging Pravend");
            army.AddParty(PartyOf("dey Folcun"));

            campaign.PassDay();

            // One daily tick with the patched cohesion change must leave the two-party army at
            // exactly 97.
            Assert.Equal(97f, army.Cohesion);
        }

        [Fact]
        public void MarshalInAnotherLordsArmyScoresFollowingIt()
        {
            Campaign campaign = Start();
            MarshalCampaignBehavior.marshalList["Vlandia"] = "dey Tomas";
            Army army = new Army(PartyOf("dey Meroc"), "besieging Pravend");
            army.AddParty(PartyOf("dey Tomas"));
            army.AddParty(PartyOf("dey Folcun"));

            campaign.PassDay();

            // Tomas, the marshal, must score following Meroc's party with no AI behaviour, while
            // Folcun, in the same army but not marshal, gets no such score.
            Assert.Equal(new AIBehaviorTuple(PartyOf("dey Meroc"), AiBehavior.None, false), PartyOf("dey Tomas").BestBehavior);
            Assert.Null(PartyOf("dey Folcun").BestBehavior.Party);
        }
    }
}
