/*
 * Checks what loading SubModule.xml and starting a campaign do: the mod's Harmony postfixes on
 * three game methods, the main-menu message, and the session-launch setup of the marshal list that
 * the daily ticks then fill.
 */
using System.Linq;
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.GameComponents.Map;
using Xunit;
using static MarshalMod.Tests.TestGame;

namespace MarshalMod.Tests
{
    public class ModuleTests
    {
        [Fact]
        public void LoadingSubModuleXmlPatchesAllThreeTargets()
        {
            // Reading LoadOutput runs TestGame's static constructor, which loads the module once
            // for the whole run.
            Assert.NotNull(LoadOutput);
            foreach (var target in new[] {
                AccessTools.Method(typeof(DefaultArmyManagementCalculationModel), "CalculatePartyInfluenceCost"),
                AccessTools.Method(typeof(DefaultArmyManagementCalculationModel), "CalculateCohesionChange"),
                AccessTools.Method(typeof(Kingdom), "InitializeKingdom") })
            {
                Assert.Contains(Harmony.GetPatchInfo(target).Postfixes, patch => patch.owner == "MarshalMod");
            }
        }

        [Fact]
        public void MainMenuDisplaysLoadedMessage()
        {
            Assert.Equal("Marshal Mod Loaded!", LoadOutput.Trim());
        }

        [Fact]
        public void SessionLaunchGivesEveryKingdomAnEmptyMarshalAndTheTicksReachTheBehaviour()
        {
            Campaign campaign = Start();
            // The keys follow the order in which the example's kingdoms were made, and each starts
            // with an empty marshal.
            Assert.Equal(new[] { "Vlandia", "Sturgia", "Khuzait" }, MarshalCampaignBehavior.marshalList.Keys);
            Assert.All(MarshalCampaignBehavior.marshalList.Values, marshal => Assert.Equal("", marshal));

            campaign.PassDay();

            // After one day Khuzait's marshal is Khergit, while Vlandia holds an election.
            Assert.Equal("Khergit", MarshalCampaignBehavior.marshalList["Khuzait"]);
            Assert.Contains("Vlandia has elected", Output);
        }
    }
}
