/*
 * Runs the mod's daily campaign behaviour over the example world and checks when marshal elections
 * start and what is displayed. The cases are a kingdom made after launch, the player marshal's
 * daily pay, a lone clan as temporary marshal, and the election triggers: a marshal leading no
 * army, serving too long or captured. The marshal list's save and load and the Chinese texts are
 * checked too. Output holds only what was displayed since the test's Start.
 */
using System.Collections.Generic;
using System.IO;
using MarshalMod.Example;
using TaleWorlds.CampaignSystem;
using TaleWorlds.MountAndBlade;
using Xunit;
using static MarshalMod.Tests.TestGame;

namespace MarshalMod.Tests
{
    public class MarshalTests
    {
        /// <summary>
        /// Tomas as a marshal leading an army keeps the first day free of an election, which the
        /// trigger tests build on.
        /// </summary>
        private static Campaign StartWithTomasMarshalLeadingAnArmy()
        {
            Campaign campaign = Start();
            MarshalCampaignBehavior.marshalList["Vlandia"] = "dey Tomas";
            new Army(PartyOf("dey Tomas"), "raiding Sargot");
            return campaign;
        }

        [Fact]
        public void KingdomCreatedAfterLaunchGetsItsMarshalEntryAndATimerFromTheCurrentClock()
        {
            Campaign campaign = Start();
            Kingdom aserai = Program.AddKingdom("Aserai");
            aserai.RulingClan = Program.AddClan(aserai, "Banu Hulyan", "Unqid", 130, 200f);
            Program.AddClan(aserai, "Banu Sarran", "Nahasa", 70, 100f);
            // The new kingdom has an empty entry at once, before any day passes.
            Assert.Equal("", MarshalCampaignBehavior.marshalList["Aserai"]);

            // No election in six days but one on the seventh: the new kingdom's timer counts from
            // the clock when it was made, not from launch.
            for (int day = 1; day <= 6; day++)
            {
                campaign.PassDay();
            }
            Assert.DoesNotContain("Aserai has elected", Output);
            campaign.PassDay();
            Assert.Contains("Aserai has elected", Output);
        }

        [Fact]
        public void DailyTickShowsTheKingsArmyAndPaysThePlayerMarshal()
        {
            Campaign campaign = Start();
            MarshalCampaignBehavior.marshalList["Vlandia"] = "Playerclan";
            new Army(PartyOf("dey Meroc"), "besieging Pravend");
            float influence = ClanNamed("Playerclan").Influence;

            campaign.PassDay();

            // The player as marshal gains 10 influence a day, the same amount the message names.
            Assert.Equal(influence + 10, ClanNamed("Playerclan").Influence);
            Assert.Contains("You, Player, the Vlandia marshal, fame spread throughout the continent, gaining influence : 10", Output);
            // The army led from dey Meroc's party is announced with its leader and purpose text.
            Assert.Contains("Derthert, the leader of Vlandia, now is leading the army besieging Pravend", Output);
        }

        [Fact]
        public void LordPartyWithoutItsLeaderLeavesTheTicksAndElectionsRunning()
        {
            Campaign campaign = Start();
            // A lord's party with a null LeaderHero must not stop the daily ticks, so Sturgia
            // still holds its election within six days.
            PartyOf("dey Folcun").LeaderHero = null;

            for (int day = 1; day <= 6; day++)
            {
                campaign.PassDay();
            }

            Assert.Contains("Sturgia has elected", Output);
        }

        [Fact]
        public void LoneClanIsTemporaryMarshalAndThePlayerIsTold()
        {
            Campaign campaign = Start();
            // With Khergit gone, the player's clan is Khuzait's only clan, so it becomes marshal
            // with no election.
            ClanNamed("Khergit").Kingdom = null;
            ClanNamed("Playerclan").Kingdom = KingdomNamed("Khuzait");

            campaign.PassDay();

            Assert.Equal("Playerclan", MarshalCampaignBehavior.marshalList["Khuzait"]);
            Assert.Contains("you will be the Khuzait temporary marshal", Output);
            Assert.DoesNotContain("Khuzait has elected", Output);
        }

        [Fact]
        public void MarshalLeadingNoArmyAfterMinElectionCycleBringsAnElection()
        {
            Campaign campaign = StartWithTomasMarshalLeadingAnArmy();
            // No election is held while Tomas leads his army, and disbanding the army brings one
            // the next day.
            campaign.PassDay();
            Assert.DoesNotContain("Vlandia has elected", Output);

            PartyOf("dey Tomas").Army.DisbandArmy();
            campaign.PassDay();
            Assert.Contains("Vlandia has elected", Output);
        }

        [Fact]
        public void MarshalServingPastMaxElectionCycleBringsAnElection()
        {
            Campaign campaign = StartWithTomasMarshalLeadingAnArmy();
            // Twenty days keep Tomas in office, and the twenty-first brings the served-too-long
            // message and an election in the same tick.
            for (int day = 1; day <= 20; day++)
            {
                campaign.PassDay();
            }
            Assert.DoesNotContain("Vlandia has elected", Output);

            campaign.PassDay();
            Assert.Contains("The marshal served too long, and the kingdom began to prepare for a new marshal election", Output);
            Assert.Contains("Vlandia has elected", Output);
        }

        [Fact]
        public void CapturedMarshalBringsAnElection()
        {
            Campaign campaign = StartWithTomasMarshalLeadingAnArmy();
            // The marshal clan's leader being a prisoner brings the captured message and the
            // election within one tick.
            ClanNamed("dey Tomas").Leader.IsPrisoner = true;

            campaign.PassDay();

            Assert.Contains("The marshal is captured and the kingdom begins to prepare for a new marshal election", Output);
            Assert.Contains("Vlandia has elected", Output);
        }

        [Fact]
        public void SaveWithAPendingElectionAndLoadBringsTheMarshalsBack()
        {
            Campaign campaign = Start();
            campaign.PassDay();
            var marshals = new Dictionary<string, string>(MarshalCampaignBehavior.marshalList);
            // A pending decision is added so that the save holds one alongside the marshal list.
            campaign.AddDecision(new NewMarshalSelectionKingdomDecision(ClanNamed("dey Meroc")), true);
            string path = Path.GetTempFileName();

            campaign.Save(path);
            // Clearing the static list first shows that Load, not leftover state, restores each
            // kingdom's marshal.
            MarshalCampaignBehavior.marshalList.Clear();
            campaign.Load(path);

            Assert.Equal(marshals, MarshalCampaignBehavior.marshalList);
        }

        [Fact]
        public void ChineseLanguageShowsTheChineseTexts()
        {
            Campaign campaign = Start();
            new Army(PartyOf("dey Meroc"), "besieging Pravend");
            // Language is static and shared by every test, so finally puts it back even if the
            // tick throws. Tests run one at a time, so no other test sees the change.
            BannerlordConfig.Language = "简体中文";
            try
            {
                campaign.PassDay();
            }
            finally
            {
                BannerlordConfig.Language = "English";
            }
            Assert.Contains("Derthert作为Vlandia的领袖，正带领军团besieging Pravend", Output);
        }
    }
}
