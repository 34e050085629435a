/*
 * Changes the campaign's army rules around one marshal clan per kingdom. Harmony postfixes rescale
 * the influence cost of calling a party into an army and the army cohesion change, and a campaign
 * behavior keeps track of which clan is marshal in each kingdom. That behavior stores two
 * dictionaries keyed by kingdom name: one holds the marshal clan's name, the other the clock day
 * of that kingdom's last marshal decision. Each clan's daily tick decides whether to open a new
 * marshal decision. The global daily tick advances the clock, grants the marshal influence and
 * posts status messages, while the AI hourly tick steers the marshal toward its army's leader.
 * Values holds the tuning numbers that all of these read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.SaveSystem;
using TaleWorlds.CampaignSystem.Election;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using System.Windows.Forms;

using Module = TaleWorlds.MountAndBlade.Module;
using TaleWorlds.MountAndBlade;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.Library;


namespace MarshalMod
{
    /// <summary>
    /// Postfix on the army-management model's per-party influence cost, applied after the base game
    /// has computed its value.
    /// </summary>
    [HarmonyPatch(typeof(TaleWorlds.CampaignSystem.SandBox.GameComponents.Map.DefaultArmyManagementCalculationModel), "CalculatePartyInfluenceCost")]
    class CalculatePartyInfluenceCostPatch
	{ 
        [HarmonyPostfix]
        static void Postfix(ref MobileParty armyLeaderParty, MobileParty party, ref int __result)
        {
            try
            {
                if (armyLeaderParty.LeaderHero.Clan.Name.ToString() == MarshalCampaignBehavior.marshalList[armyLeaderParty.LeaderHero.Clan.Kingdom.Name.ToString()])
                {
                    __result = (int)((Values.Instance.MarshalArmyInfluenceCostFactor) * __result);
                }
                else if (armyLeaderParty.LeaderHero.IsFactionLeader)
                {
                    __result = (int)((Values.Instance.KingArmyInfluenceCostFactor) * __result);
                }
                else
                {
                    __result = (int)((Values.Instance.NotMarshalArmyInfluenceCostFactor) * __result);
                }
            }
            catch (Exception exception)
            {
                
                // A missing marshalList key or a null hero, clan or kingdom lands here; a Windows
                // Forms dialog is shown and __result keeps the base game's value.
                MessageBox.Show("Error in CalculatePartyInfluenceCostPatch: " + exception.Message);
            }
        }
	}

    /// <summary>
    /// Postfix on the army cohesion change; every result is multiplied by CohesionCostFactor, so
    /// with 1.5 a daily change of -2 becomes -3 and a gain of +2 becomes +3.
    /// </summary>
    [HarmonyPatch(typeof(TaleWorlds.CampaignSystem.SandBox.GameComponents.Map.DefaultArmyManagementCalculationModel), "CalculateCohesionChange")]
    class CalculateCohesionChangePatch
    {
        [HarmonyPostfix]
        static void Postfix(Army army, StatExplainer explanation, ref float __result)
        {
            __result = Values.Instance.CohesionCostFactor * __result;
        }
    }

    /// <summary>
    /// Runs after a kingdom is initialized so that a newly created kingdom gets its dictionary
    /// entries before the patches or ticks index them.
    /// </summary>
    [HarmonyPatch(typeof(Kingdom), "InitializeKingdom")]
    class InitializeKingdomPatch
    {
        [HarmonyPostfix]
        static void Postfix(ref Kingdom __instance)
        {
            try
            {
                // A separate behavior instance is created just to call InitializeKingdom; its
                // timerList belongs to that instance, so only the static marshalList entry is
                // shared with the behavior whose events run.
                MarshalCampaignBehavior marshalCampaign = new MarshalCampaignBehavior();
                marshalCampaign.InitializeKingdom(__instance);
            }
            catch (Exception exception)
            {

                MessageBox.Show("Error in CalculatePartyInfluenceCostPatch: " + exception.Message);
            }
        }
    }

    /// <summary>
    /// Campaign behavior that holds the marshal state per kingdom and drives elections, rewards and
    /// messages from campaign events.
    /// </summary>
    class MarshalCampaignBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Kingdom name to the clock value at which that kingdom's last marshal decision was
        /// opened; entries added at session launch or kingdom init start at 0.
        /// </summary>
        Dictionary<string, int> timerList = new Dictionary<string, int>();
        /// <summary>
        /// Kingdom name to marshal clan name, where "" means no marshal yet. Keys and values are
        /// display names from ToString, so equal names share an entry. Static so the patches can
        /// read it without an instance; SyncData replaces it on load.
        /// </summary>
        public static Dictionary<string, string> marshalList = new Dictionary<string, string>();
        /// <summary>
        /// Day counter that starts at MinElectionCycle, gains one per daily tick and is saved; term
        /// lengths are measured as clock minus a timerList entry.
        /// </summary>
        int clock = Values.Instance.MinElectionCycle;

        /// <summary>
        /// The listeners are non-serialized, so they are attached each time this runs instead of
        /// being stored in the save.
        /// </summary>
        public override void RegisterEvents()
        {
            CampaignEvents.DailyTickClanEvent.AddNonSerializedListener(this, new Action<Clan>(this.NewMarshalDailyTickClan));
            CampaignEvents.DailyTickEvent.AddNonSerializedListener(this, new Action(this.OnDailyTick));
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, new Action<CampaignGameStarter>(this.OnSessionLaunched));
            CampaignEvents.HourlyTickEvent.AddNonSerializedListener(this, new Action(this.OnHourlyTick));
            CampaignEvents.AiHourlyTickEvent.AddNonSerializedListener(this, new Action<MobileParty, PartyThinkParams>(this.AiHourlyTick));

        }

        /// <summary>
        /// Adds entries for every kingdom existing at session start; entries already loaded from a
        /// save are left as they are.
        /// </summary>
        private void OnSessionLaunched(CampaignGameStarter obj)
        {
            foreach (var kingdom in Kingdom.All)
            {
                if (!timerList.ContainsKey(kingdom.Name.ToString()))
                {
                    timerList.Add(kingdom.Name.ToString(), 0);
                }

                if (!marshalList.ContainsKey(kingdom.Name.ToString()))
                {
                    marshalList.Add(kingdom.Name.ToString(), "");
                }
            }
        }

        /// <summary>
        /// Same add-if-missing step as OnSessionLaunched, for a single kingdom.
        /// </summary>
        public void InitializeKingdom(Kingdom kingdom)
        {
            if (!timerList.ContainsKey(kingdom.Name.ToString()))
            {
                timerList.Add(kingdom.Name.ToString(), 0);
            }

            if (!marshalList.ContainsKey(kingdom.Name.ToString()))
            {
                marshalList.Add(kingdom.Name.ToString(), "");
            }
        }

        /// <summary>
        /// Saves and loads the clock and both dictionaries under fixed keys; on load the loaded
        /// objects replace the fields, including the static marshalList.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
            dataStore.SyncData("clock", ref clock);
            dataStore.SyncData<Dictionary<string, int>>("timerList", ref timerList);
            dataStore.SyncData<Dictionary<string, string>>("marshalList", ref marshalList);
        }

        /// <summary>
        /// Called once per clan per day. A kingdom without a timerList entry only gets one set to
        /// the current clock. Otherwise checks run in order: a single-clan kingdom, the
        /// minimum-cycle election, the maximum-term election, then a captured marshal. Each branch
        /// that opens a decision returns, so a clan's tick opens at most one. Each check has its
        /// own try, so one failing check does not stop the next.
        /// </summary>
        private void NewMarshalDailyTickClan(Clan clan)
        {
            try
            {
                bool leaderIsPlayer = clan.Leader.IsHumanPlayerCharacter;
                int timer;
                if (clan.Kingdom != null)
                {
                    if (timerList.TryGetValue(clan.Kingdom.Name.ToString(),out timer))
                    {
                        if (!timerList.ContainsKey(clan.Kingdom.Name.ToString()))
                        {
                            InformationManager.DisplayMessage(new InformationMessage("Error on timerList.ContainsKey " + clan.Kingdom.Name.ToString()));
                            timerList.Add(clan.Kingdom.Name.ToString(), 0);
                        }
                        if (!marshalList.ContainsKey(clan.Kingdom.Name.ToString()))
                        {
                            InformationManager.DisplayMessage(new InformationMessage("Error on marshalList.ContainsKey " + clan.Kingdom.Name.ToString()));
                            marshalList.Add(clan.Kingdom.Name.ToString(), "");
                        }
                        try
                        {
                            // With no rival clan, this clan is written as marshal directly with no
                            // decision and the later checks are skipped; this repeats every day
                            // for that clan.
                            if (clan.Kingdom.Clans.Count() == 1)
                            {
                                // Only the player's own kingdom gets the notice, in Chinese when
                                // the game language setting is Simplified Chinese and in English
                                // otherwise; the other messages below follow the same pattern.
                                if (clan.Kingdom == Hero.MainHero.Clan.Kingdom)
                                {
                                    if (BannerlordConfig.Language == "简体中文")
                                    {
                                        InformationManager.DisplayMessage(new InformationMessage("你的王国只有你一个家族，因此你将成为临时元帅"));
                                    }
                                    else
                                    {
                                        InformationManager.DisplayMessage(new InformationMessage("No other clan in your kindom, you will be the " + clan.Kingdom.Name.ToString() + " temporary marshal"));

                                    }
                                }
                                marshalList[clan.Kingdom.Name.ToString()] = clan.Name.ToString();
                                return;
                            }
                        }
                        catch (Exception exception)
                        {
                            MessageBox.Show("Error on NewMarshalDailyTickClan.tmp election " +
                                                    "  exception.Message : " + exception.Message +
                                                    "   exception.StackTrace : " + exception.StackTrace);
                        }
                        try
                        {
                            // Example: MinElectionCycle 5, last election at clock 10. At clock 15
                            // the difference is 5 and nothing happens; at clock 16 the party scan
                            // runs. Entries added at launch start at 0, so they pass as soon as
                            // the clock exceeds 5.
                            if (clock - timerList[clan.Kingdom.Name.ToString()] > Values.Instance.MinElectionCycle)
                            {
                                foreach (var Party in MobileParty.All)
                                {
                                    if (Party.IsLordParty && Party.LeaderHero != null && Party.LeaderHero.Clan.Kingdom != null)
                                    {
                                        if (clan.Kingdom == Party.LeaderHero.Clan.Kingdom)
                                        {
                                            // Matches the party led by the marshal clan's own
                                            // leader, or any clan leader's party when no marshal
                                            // is set. An election opens only if that party is not
                                            // commanding an army, so a marshal who is leading an
                                            // army keeps the post until the maximum term or
                                            // capture.
                                            if ((Party.LeaderHero.Clan.Name.ToString() == marshalList[Party.LeaderHero.Clan.Kingdom.Name.ToString()] || marshalList[Party.LeaderHero.Clan.Kingdom.Name.ToString()] == "") && Party.LeaderHero.Clan.Leader == Party.LeaderHero)
                                            {
                                                if (Party.Army != null)
                                                {
                                                    if (Party.Army.LeaderParty != Party)
                                                    {
                                                        timerList[clan.Kingdom.Name.ToString()] = clock;
                                                        // The timer is reset before the decision is added,
                                                        // so this kingdom waits a full cycle again whatever
                                                        // the decision's outcome. AssignNewMarshal reads the
                                                        // kingdom from the clan it gets, so passing
                                                        // RulingClan targets the same kingdom.
                                                        AssignNewMarshal(clan.Kingdom.RulingClan);
                                                        return;

                                                    }
                                                }
                                                else
                                                {
                                                    timerList[clan.Kingdom.Name.ToString()] = clock;
                                                    AssignNewMarshal(clan.Kingdom.RulingClan);
                                                    return;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            MessageBox.Show("Error on NewMarshalDailyTickClan.normal election " +
                                                    "  exception.Message : " + exception.Message +
                                                    "   exception.StackTrace : " + exception.StackTrace);
                        }
                        try
                        {
                            // Forced re-election: with MaxElectionCycle 25, a term recorded at
                            // clock 10 is reopened at clock 36, here only if the earlier branch
                            // did not already return.
                            if (clock - timerList[clan.Kingdom.Name.ToString()] > Values.Instance.MaxElectionCycle)
                            {
                                if (clan.Kingdom == Hero.MainHero.Clan.Kingdom)
                                {
                                    if (BannerlordConfig.Language == "简体中文")
                                    {
                                        InformationManager.DisplayMessage(new InformationMessage("元帅任期过长，王国开始准备新的元帅选举"));
                                    }
                                    else
                                    {
                                        InformationManager.DisplayMessage(new InformationMessage("The marshal served too long, and the kingdom began to prepare for a new marshal election"));

                                    }
                                }
                                timerList[clan.Kingdom.Name.ToString()] = clock;
                                AssignNewMarshal(clan.Kingdom.RulingClan);
                                return;
                            }
                        }
                        catch (Exception exception)
                        {
                            MessageBox.Show("Error on NewMarshalDailyTickClan.term to long " +
                                                    "  exception.Message : " + exception.Message +
                                                    "   exception.StackTrace : " + exception.StackTrace);
                        }
                        // Runs only on the marshal clan's own tick; a captured marshal leader
                        // triggers an election even before the minimum cycle has passed.
                        if (clan.Leader.IsPrisoner && clan.Name.ToString() == marshalList[clan.Kingdom.Name.ToString()])
                        {
                            if (clan.Kingdom == Hero.MainHero.Clan.Kingdom)
                            {
                                if (BannerlordConfig.Language == "简体中文")
                                {
                                    InformationManager.DisplayMessage(new InformationMessage("元帅被俘虏，王国开始准备新的元帅选举"));
                                }
                                else
                                {
                                    InformationManager.DisplayMessage(new InformationMessage("The marshal is captured and the kingdom begins to prepare for a new marshal election"));

                                }
                            }
                            timerList[clan.Kingdom.Name.ToString()] = clock;
                            AssignNewMarshal(clan.Kingdom.RulingClan);
                            return;
                        }

                    }
                    else
                    {
                        // The kingdom had no timer, so today is recorded and both election windows
                        // count from now; marshalList is not touched here.
                        timerList.Add(clan.Kingdom.Name.ToString(), clock);
                    }
                }
            }
            catch (Exception exception)
            {

                MessageBox.Show("Error on NewMarshalDailyTickClan" +
                                                "   exception.Message : " + exception.Message +
                                                "   exception.StackTrace : " + exception.StackTrace);
            }
        }

        /// <summary>
        /// Advances the clock, then walks all lord parties that belong to a kingdom. Rulers in the
        /// player's kingdom get their army activity reported. Every marshal clan leader's party
        /// gains influence and is reported to the player when relevant.
        /// </summary>
        private void OnDailyTick()
        {
            clock = clock + 1;
            foreach(var Party in MobileParty.All) 
            {
                if (Party.IsLordParty && Party.LeaderHero != null && Party.LeaderHero.Clan.Kingdom != null)
                {
                    // Only rulers of the player's kingdom other than the player are reported, and
                    // the text depends on whether they lead the army or follow another party's
                    // army.
                    if (Party.LeaderHero.Clan.Kingdom == Hero.MainHero.Clan.Kingdom && Party.LeaderHero.IsFactionLeader && Party != MobileParty.MainParty)
                    {
                        if (Party.Army != null)
                        {
                            if (Party.Army.LeaderParty == Party)
                            {
                                if(BannerlordConfig.Language == "简体中文")
                                {
                                    InformationManager.DisplayMessage(new InformationMessage(
                                        Party.LeaderHero.Clan.Leader.Name +
                                        "作为" +
                                        Party.LeaderHero.Clan.Kingdom.Name +
                                        "的领袖，正带领军团" +
                                        Party.Army.GetBehaviorText(false)));
                                }
                                else 
                                {
                                    InformationManager.DisplayMessage(new InformationMessage(
                                        Party.LeaderHero.Clan.Leader.Name +
                                        ", the leader of " +
                                        Party.LeaderHero.Clan.Kingdom.Name +
                                        ", now is leading the army " +
                                        Party.Army.GetBehaviorText(false)));
                                }
                            }
                            else 
                            {
                                if(BannerlordConfig.Language == "简体中文") 
                                {
                                    InformationManager.DisplayMessage(new InformationMessage(
                                        Party.LeaderHero.Clan.Leader.Name +
                                        "作为" +
                                        Party.LeaderHero.Clan.Kingdom.Name +
                                        "的领袖，加入了" +
                                        Party.Army.LeaderParty.LeaderHero.Name +
                                        "的军团,随军团正" +
                                        Party.Army.GetBehaviorText(false)));
                                }
                                else 
                                {
                                    InformationManager.DisplayMessage(new InformationMessage(
                                        Party.LeaderHero.Clan.Leader.Name +
                                        ", the leader of " +
                                        Party.LeaderHero.Clan.Kingdom.Name +
                                        ", joined " +
                                        Party.Army.LeaderParty.LeaderHero.Name +
                                        "'s Army, now is " +
                                        Party.Army.GetBehaviorText(false)));
                                }
                            }

                        }
                    }
                    // The indexer needs a marshalList entry for every kingdom that has a lord
                    // party; OnSessionLaunched and the kingdom patch add these entries.
                    if (Party.LeaderHero.Clan.Name.ToString() == marshalList[Party.LeaderHero.Clan.Kingdom.Name.ToString()] && Party.LeaderHero.Clan.Leader == Party.LeaderHero)
                    {
                        // Applies to marshals of every kingdom, AI or player. With the default
                        // InfuenceGain of 10, twenty days as marshal add 200 influence.
                        Party.LeaderHero.Clan.Influence = Party.LeaderHero.Clan.Influence + Values.Instance.InfuenceGain;
                        if (Party == MobileParty.MainParty)
                        {
                            if (BannerlordConfig.Language == "简体中文")
                            {
                                InformationManager.DisplayMessage(new InformationMessage(
                                    "你," +
                                    Party.LeaderHero.Clan.Leader.Name +
                                    ",作为" +
                                    Party.LeaderHero.Clan.Kingdom.Name +
                                    "的元帅，威名传遍大陆，获得影响力:" +
                                    Values.Instance.InfuenceGain.ToString() +
                                    "点"));
                            }
                            else
                            {
                                InformationManager.DisplayMessage(new InformationMessage(
                                    "You, " +
                                    Party.LeaderHero.Clan.Leader.Name +
                                    ", the " +
                                    Party.LeaderHero.Clan.Kingdom.Name +
                                    " marshal, fame spread throughout the continent, gaining influence : " +
                                    Values.Instance.InfuenceGain.ToString()));
                            }
                            
                        }
                        else 
                        {
                            // AI marshals are reported only in the player's kingdom, with
                            // different text for leading an army and for having none yet.
                            if (Party.LeaderHero.Clan.Kingdom == Hero.MainHero.Clan.Kingdom)
                            {
                                if (Party.Army != null && Party.Army.LeaderParty == Party)
                                {
                                    if (BannerlordConfig.Language == "简体中文")
                                    {
                                        InformationManager.DisplayMessage(new InformationMessage(
                                            Party.LeaderHero.Clan.Leader.Name +
                                            "作为" +
                                            Party.LeaderHero.Clan.Kingdom.Name +
                                            "的元帅，正带领军团" +
                                            Party.Army.GetBehaviorText(false)));
                                    }
                                    else
                                    {
                                        InformationManager.DisplayMessage(new InformationMessage(
                                            Party.LeaderHero.Clan.Leader.Name +
                                            ", the " +
                                            Party.LeaderHero.Clan.Kingdom.Name +
                                            " marshal, is leading the army " +
                                            Party.Army.GetBehaviorText(false)));
                                    }
                                }
                                else
                                {
                                    if (BannerlordConfig.Language == "简体中文")
                                    {
                                        InformationManager.DisplayMessage(new InformationMessage(
                                        Party.LeaderHero.Clan.Leader.Name +
                                        ",作为" +
                                        Party.LeaderHero.Clan.Kingdom.Name +
                                        "的元帅没有召集军团，还在为接下来的战争做准备"));
                                    }
                                    else
                                    {
                                        InformationManager.DisplayMessage(new InformationMessage(
                                        Party.LeaderHero.Clan.Leader.Name +
                                        ", the " +
                                        Party.LeaderHero.Clan.Kingdom.Name +
                                        " marshal, hasn't led an army yet, and preparations are being made for the coming war"
                                        ));
                                    }
                                }
                            }       
                        }
                    }
                }
            }
        }

        private void OnHourlyTick()
        {

        }

        /// <summary>
        /// Acts only for a marshal clan leader's party that is already in an army. It must be on
        /// its way to join, or in an army led by another party.
        /// </summary>
        public void AiHourlyTick(MobileParty mobileParty, PartyThinkParams p)
        {
            if (mobileParty.IsLordParty && mobileParty.LeaderHero != null && mobileParty.LeaderHero.Clan.Kingdom != null && mobileParty.Army != null)
            {
                if (mobileParty.LeaderHero.Clan.Name.ToString() == marshalList[mobileParty.LeaderHero.Clan.Kingdom.Name.ToString()] && mobileParty.LeaderHero.Clan.Leader == mobileParty.LeaderHero)
                {
                    if (mobileParty.IsJoiningArmy || mobileParty.Army.LeaderParty != mobileParty)
                    {
                        // Adds a score of 1 for a behavior aimed at the army leader's party with
                        // AiBehavior.None to this party's AI options for the hour.
                        float score = 1f;
                        AiBehavior aiBehavior = AiBehavior.None;
                        AIBehaviorTuple armyLeaderBehavior = new AIBehaviorTuple(mobileParty.Army.LeaderParty, aiBehavior, false);
                        p.AIBehaviorScores.Add(armyLeaderBehavior, score);
                    }
                }
            }
        }
        /// <summary>
        /// Queues a NewMarshalSelectionKingdomDecision on the current campaign, built from the
        /// ruling clan of the given clan's kingdom, with true as AddDecision's second argument.
        /// </summary>
        void AssignNewMarshal(Clan clan)
        {
            Campaign.Current.AddDecision(new NewMarshalSelectionKingdomDecision(clan.Kingdom.RulingClan), true);
        }
    }
    /// <summary>
    /// Registers the decision type and its outcome type with the save system so pending marshal
    /// decisions can be written and read. The base id and class ids must stay the same for existing
    /// saves to load.
    /// </summary>
    public class CustomSaveDefiner : SaveableTypeDefiner
    {
        public CustomSaveDefiner() : base(454208334)
        {
        }

        protected override void DefineClassTypes()
        {
            base.AddClassDefinition(typeof(NewMarshalSelectionKingdomDecision), 7899174);
            base.AddClassDefinition(typeof(NewMarshalSelectionKingdomDecision.MarshalSelectionDecisionOutcome), 770202);
        }

        protected override void DefineBasicTypes()
        {
        }

    }
    /// <summary>
    /// Lazily created single instance holding the tuning numbers. Its properties are settable, and
    /// the defaults below apply until something sets them.
    /// </summary>
    public class Values
    {
        private static Values _instance = null;
        public static Values Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Values();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Minimum and maximum term lengths, both counted in clock days.
        /// </summary>
        public int MinElectionCycle { get; set; } = 5;
        public int MaxElectionCycle { get; set; } = 25;
        /// <summary>
        /// Multipliers on the base influence cost of adding a party to an army: for the marshal's
        /// army, the ruler's army and all other armies.
        /// </summary>
        public float MarshalArmyInfluenceCostFactor { get; set; } = 1;
        public float KingArmyInfluenceCostFactor { get; set; } = 1.8f;
        public float NotMarshalArmyInfluenceCostFactor { get; set; } = 3.5f;
        /// <summary>
        /// Multiplier on the daily army cohesion change in CalculateCohesionChangePatch.
        /// </summary>
        public float CohesionCostFactor { get; set; } = 1.5f;
        /// <summary>
        /// Influence added each day to the clan of each marshal's leading party.
        /// </summary>
        public float InfuenceGain { get; set; } = 10f;
        public float MeritReduceFactor { get; set; } = 0.9f;
        public float PlayerCheatEffort { get; set; } = 1f;

    
    }
}
