using System;
using System.IO;
using System.Linq;
using MarshalMod.Example;
using TaleWorlds.CampaignSystem;
using TaleWorlds.MountAndBlade;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MarshalMod.Tests
{
    // The game's part in the tests: the module is loaded once for the run, as Harmony's patches are per process.
    static class TestGame
    {
        public static readonly string LoadOutput;
        private static StringWriter _output;

        /// <summary>
        /// Console is redirected before loading, so the module's load message is kept in
        /// LoadOutput.
        /// </summary>
        static TestGame()
        {
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Module.CurrentModule.LoadSubModules(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SubModule.xml"));
            LoadOutput = output.ToString();
        }

        /// <summary>
        /// Output is set only by Start; it is null before the first Start.
        /// </summary>
        public static string Output => _output.ToString();

        // The example's world, started through the module; what is displayed from then on is kept in Output.
        public static Campaign Start()
        {
            Campaign campaign = Program.CreateWorld();
            MarshalCampaignBehavior.marshalList.Clear();
            Module.CurrentModule.StartCampaign(campaign);
            _output = new StringWriter();
            Console.SetOut(_output);
            return campaign;
        }

        public static Kingdom KingdomNamed(string name) => Kingdom.All.First(kingdom => kingdom.Name.ToString() == name);

        public static Clan ClanNamed(string name) => Campaign.Current.Clans.First(clan => clan.Name.ToString() == name);

        public static MobileParty PartyOf(string clanName) => Program.PartyOf(ClanNamed(clanName));
    }
}
