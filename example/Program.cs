// The start: plays the game's part (Mount & Blade II: Bannerlord, not here) through the stand-in in stubs/.
using System;
using System.IO;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace MarshalMod.Example
{
    /// <summary>
    /// Runs a small campaign from the command line and prints what the armies and their influence
    /// costs come to. The first argument is the number of days (default 30) and the second, if
    /// given, sets the game language. Submodules are loaded, the world is built and the campaign
    /// started before any day passes, because the campaign's constructor sets Campaign.Current,
    /// which the world's lists are read from. On day 3 the first kingdom's ruler gathers an army,
    /// and on day 10 the run reports influence costs, cohesion and the parties' AI choices. The
    /// campaign is then saved, loaded back and each kingdom's clans are listed.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // int.Parse throws on an argument that is not a whole number.
            int days = args.Length > 0 ? int.Parse(args[0]) : 30;
            if (args.Length > 1)
            {
                BannerlordConfig.Language = args[1];
            }
            Module.CurrentModule.LoadSubModules(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SubModule.xml"));
            Campaign campaign = CreateWorld();
            Module.CurrentModule.StartCampaign(campaign);
            // Vlandia is first because InitializeKingdom appends each kingdom in the order
            // CreateWorld makes them.
            Kingdom vlandia = Kingdom.All[0];
            Army army = null;
            for (int day = 1; day <= days; day++)
            {
                Console.WriteLine("-- Day " + day);
                if (day == 3)
                {
                    Clan king = vlandia.RulingClan;
                    float influence = king.Influence;
                    army = new Army(PartyOf(king), "besieging Pravend");
                    // This skips the king himself, the mercenary Company of the Boar and the
                    // player's clan, leaving dey Tomas and dey Folcun. With the default model they
                    // cost 10 + 150/10 = 25 and 10 + 120/10 = 22, so Derthert pays 47 of his 300.
                    foreach (Clan vassal in vlandia.Clans.Where(c => c != king && !c.IsUnderMercenaryService && c.Leader != Hero.MainHero))
                    {
                        army.AddParty(PartyOf(vassal));
                    }
                    // The influence read before the army was formed minus what is left gives only
                    // what AddParty charged.
                    Console.WriteLine(king.Leader.Name + " gathers an army of his vassals for " + (influence - king.Influence) + " influence");
                }
                if (day == 10)
                {
                    foreach (Clan clan in vlandia.Clans.Where(c => c.Leader != Hero.MainHero))
                    {
                        // The cost depends on the called party, so with the player's 40 troops the
                        // default model asks 10 + 40/10 = 14 of every clan.
                        int cost = campaign.Models.ArmyManagementCalculationModel.CalculatePartyInfluenceCost(PartyOf(clan), MobileParty.MainParty);
                        Console.WriteLine(clan.Leader.Name + " (" + clan.Name + ") would pay " + cost + " influence to call " + Hero.MainHero.Name);
                    }
                    // Cohesion starts at 100 and, under the default model alone, drops by the 3
                    // parties on each of days 3 to 9, giving 79 here.
                    Console.WriteLine("The army's cohesion: " + army.Cohesion);
                    // BestBehavior is a struct, so a party with no scored behavior has a null
                    // Party and is left out.
                    foreach (MobileParty party in army.Parties.Where(p => p.BestBehavior.Party != null))
                    {
                        Console.WriteLine(party.LeaderHero.Name + "'s AI keeps to " + party.BestBehavior.Party.LeaderHero.Name + "'s army");
                    }
                }
                campaign.PassDay();
            }
            // The same temp file is written over on every run.
            string savePath = Path.Combine(Path.GetTempPath(), "MarshalMod.sav");
            // Save throws if a pending kingdom decision's type is not defined by a
            // SaveableTypeDefiner in a loaded submodule.
            campaign.Save(savePath);
            campaign.Load(savePath);
            Console.WriteLine("Saved and loaded " + savePath);
            foreach (Kingdom kingdom in Kingdom.All)
            {
                // Influence printed here is after every day has passed, so it includes anything
                // the loaded behaviors changed.
                Console.WriteLine(kingdom.Name + ": " + string.Join(", ", kingdom.Clans.Select(c => c.Name + " (" + c.Leader.Name + ", " + c.Influence + ")")));
            }
        }

        // Two kingdoms of five and three clans and one of a single clan; the player a vassal of the first.
        public static Campaign CreateWorld()
        {
            // This must come first: the constructor sets Campaign.Current, which AddKingdom and
            // AddClan register into.
            Campaign campaign = new Campaign();
            Kingdom vlandia = AddKingdom("Vlandia");
            vlandia.RulingClan = AddClan(vlandia, "dey Meroc", "Derthert", 200, 300f);
            AddClan(vlandia, "dey Tomas", "Tomas", 150, 220f);
            AddClan(vlandia, "dey Folcun", "Folcun", 120, 180f);
            // The player's party becomes MainParty, so Hero.MainHero is the Player hero from here
            // on.
            campaign.MainParty = PartyOf(AddClan(vlandia, "Playerclan", "Player", 40, 50f));
            AddClan(vlandia, "Company of the Boar", "Boar", 60, 30f).IsUnderMercenaryService = true;
            Kingdom sturgia = AddKingdom("Sturgia");
            sturgia.RulingClan = AddClan(sturgia, "Rurikovich", "Raganvad", 180, 260f);
            AddClan(sturgia, "Togovich", "Godun", 110, 150f);
            AddClan(sturgia, "Vyshkovich", "Varcheg", 90, 120f);
            Kingdom khuzait = AddKingdom("Khuzait");
            khuzait.RulingClan = AddClan(khuzait, "Khergit", "Monchug", 170, 240f);
            return campaign;
        }

        public static Kingdom AddKingdom(string name)
        {
            Kingdom kingdom = new Kingdom();
            kingdom.InitializeKingdom(new TextObject(name));
            return kingdom;
        }

        public static Clan AddClan(Kingdom kingdom, string name, string leaderName, int troops, float influence)
        {
            Clan clan = new Clan(name, kingdom) { Influence = influence };
            clan.Leader = new Hero(leaderName, clan);
            // The party registers itself in MobileParty.All, and with a leader it counts as a lord
            // party whose AI thinks each hour.
            new MobileParty(clan.Leader, troops);
            return clan;
        }

        /// <summary>
        /// Throws if no party has the clan's current leader as its LeaderHero.
        /// </summary>
        public static MobileParty PartyOf(Clan clan) => MobileParty.All.First(party => party.LeaderHero == clan.Leader);
    }
}
