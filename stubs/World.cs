// Stand-in for the game's API (Mount & Blade II: Bannerlord), written from MarshalMod's calls: not the game.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem
{
    public class Kingdom
    {
        public static List<Kingdom> All => Campaign.Current.Kingdoms;
        public TextObject Name { get; private set; }
        public Clan RulingClan { get; set; }
        public IEnumerable<Clan> Clans => Campaign.Current.Clans.Where(clan => clan.Kingdom == this);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitializeKingdom(TextObject name)
        {
            Name = name;
            All.Add(this);
        }
    }

    public class Clan
    {
        public Clan(string name, Kingdom kingdom)
        {
            Name = new TextObject(name);
            Kingdom = kingdom;
            Campaign.Current.Clans.Add(this);
        }

        public TextObject Name { get; }
        public Kingdom Kingdom { get; set; }
        public Hero Leader { get; set; }
        public float Influence { get; set; }
        public bool IsUnderMercenaryService { get; set; }
    }

    public class Hero
    {
        public Hero(string name, Clan clan)
        {
            Name = new TextObject(name);
            Clan = clan;
            CharacterObject = new CharacterObject(Name);
        }

        public static Hero MainHero => MobileParty.MainParty.LeaderHero;
        public TextObject Name { get; }
        public Clan Clan { get; }
        public CharacterObject CharacterObject { get; }
        public bool IsHumanPlayerCharacter => this == MainHero;
        public bool IsPrisoner { get; set; }
        public bool IsFactionLeader => Clan.Kingdom?.RulingClan == Clan && Clan.Leader == this;
        public Dictionary<Hero, int> Relations { get; } = new Dictionary<Hero, int>();

        public int GetRelation(Hero otherHero) => Relations.TryGetValue(otherHero, out int relation) ? relation : 0;
    }

    public class CharacterObject
    {
        public CharacterObject(TextObject name) { Name = name; }
        public TextObject Name { get; }
    }

    public class MobileParty
    {
        public MobileParty(Hero leaderHero, int troops)
        {
            LeaderHero = leaderHero;
            IsLordParty = leaderHero != null;
            Troops = troops;
            All.Add(this);
        }

        public static List<MobileParty> All => Campaign.Current.MobileParties;
        public static MobileParty MainParty => Campaign.Current.MainParty;
        // Null once the leader is taken from the party, which stays a lord party.
        public Hero LeaderHero { get; set; }
        public int Troops { get; }
        public bool IsLordParty { get; }
        public Army Army { get; internal set; }
        public bool IsJoiningArmy { get; internal set; }
        // What the party's AI took in its last hourly think.
        public AIBehaviorTuple BestBehavior { get; internal set; }
    }

    public class Army
    {
        private readonly string _behaviorText;

        public Army(MobileParty leaderParty, string behaviorText)
        {
            LeaderParty = leaderParty;
            _behaviorText = behaviorText;
            leaderParty.Army = this;
            Parties.Add(leaderParty);
            Campaign.Current.Armies.Add(this);
        }

        public MobileParty LeaderParty { get; }
        public List<MobileParty> Parties { get; } = new List<MobileParty>();
        public float Cohesion { get; set; } = 100f;

        public TextObject GetBehaviorText(bool setWithLink = false) => new TextObject(_behaviorText);

        public void AddParty(MobileParty party)
        {
            LeaderParty.LeaderHero.Clan.Influence -= Campaign.Current.Models.ArmyManagementCalculationModel.CalculatePartyInfluenceCost(LeaderParty, party);
            party.Army = this;
            party.IsJoiningArmy = true;
            Parties.Add(party);
        }

        public void DisbandArmy()
        {
            foreach (MobileParty party in Parties)
            {
                party.Army = null;
                party.IsJoiningArmy = false;
            }
            Campaign.Current.Armies.Remove(this);
        }
    }

    public class PartyThinkParams
    {
        public Dictionary<AIBehaviorTuple, float> AIBehaviorScores { get; } = new Dictionary<AIBehaviorTuple, float>();
    }

    public struct AIBehaviorTuple
    {
        public AIBehaviorTuple(MobileParty party, AiBehavior aiBehavior, bool willGatherArmy)
        {
            Party = party;
            AiBehavior = aiBehavior;
            WillGatherArmy = willGatherArmy;
        }

        public readonly MobileParty Party;
        public readonly AiBehavior AiBehavior;
        public readonly bool WillGatherArmy;
    }

    public enum AiBehavior { None }
}

namespace TaleWorlds.CampaignSystem.ComponentInterfaces
{
    public class DiplomacyModel
    {
        public float GetClanStrength(Clan clan) => MobileParty.All.Where(party => party.LeaderHero?.Clan == clan).Sum(party => party.Troops);
    }

    public abstract class ArmyManagementCalculationModel
    {
        public abstract int CalculatePartyInfluenceCost(MobileParty armyLeaderParty, MobileParty party);
        public abstract float CalculateCohesionChange(Army army, StatExplainer explanation = null);
    }
}

namespace TaleWorlds.CampaignSystem.SandBox.GameComponents.Map
{
    public class DefaultArmyManagementCalculationModel : ArmyManagementCalculationModel
    {
        /// <summary>
        /// The stub uses a fixed cost of 10 plus one per ten troops of the called party, while the
        /// game's default model takes more into account.
        /// </summary>
        public override int CalculatePartyInfluenceCost(MobileParty armyLeaderParty, MobileParty party) => 10 + party.Troops / 10;
        /// <summary>
        /// In the stub an army loses one cohesion per party each day, while the game's default
        /// model weighs more factors.
        /// </summary>
        public override float CalculateCohesionChange(Army army, StatExplainer explanation = null) => -army.Parties.Count;
    }
}

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class ChangeClanLeaderAction
    {
        public static void ApplyWithSelectedNewLeader(Clan clan, Hero newLeader) { clan.Leader = newLeader; }
    }
}
