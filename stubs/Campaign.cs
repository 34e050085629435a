// Stand-in for the game's API (Mount & Blade II: Bannerlord), written from MarshalMod's calls: not the game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.Election;
using TaleWorlds.CampaignSystem.SandBox.GameComponents.Map;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.SaveSystem;

namespace TaleWorlds.CampaignSystem
{
    public class Campaign : GameType
    {
        private readonly List<KingdomDecision> _decisions = new List<KingdomDecision>();
        internal readonly MbEvent<Action> DailyTick = new MbEvent<Action>();
        internal readonly MbEvent<Action> HourlyTick = new MbEvent<Action>();
        internal readonly MbEvent<Action<Clan>> DailyTickClan = new MbEvent<Action<Clan>>();
        internal readonly MbEvent<Action<CampaignGameStarter>> SessionLaunched = new MbEvent<Action<CampaignGameStarter>>();
        internal readonly MbEvent<Action<MobileParty, PartyThinkParams>> AiHourlyTick = new MbEvent<Action<MobileParty, PartyThinkParams>>();

        public Campaign() { Current = this; }

        public static Campaign Current { get; private set; }
        public GameModels Models { get; } = new GameModels();
        public List<Kingdom> Kingdoms { get; } = new List<Kingdom>();
        public List<Clan> Clans { get; } = new List<Clan>();
        public List<MobileParty> MobileParties { get; } = new List<MobileParty>();
        public List<Army> Armies { get; } = new List<Army>();
        public MobileParty MainParty { get; set; }
        internal List<CampaignBehaviorBase> Behaviors { get; set; } = new List<CampaignBehaviorBase>();

        public void AddDecision(KingdomDecision decision, bool ignoreInfluenceCost)
        {
            if (!decision.IsAllowed())
            {
                return;
            }
            if (!ignoreInfluenceCost)
            {
                decision.ProposerClan.Influence -= decision.GetProposalInfluenceCost();
            }
            _decisions.Add(decision);
        }

        // One day of the game.
        public void PassDay()
        {
            for (int hour = 0; hour < 24; hour++)
            {
                HourlyTick.Invoke();
                foreach (MobileParty party in MobileParties.Where(p => p.IsLordParty && p != MainParty).ToList())
                {
                    PartyThinkParams thinkParams = new PartyThinkParams();
                    AiHourlyTick.Invoke(party, thinkParams);
                    party.BestBehavior = thinkParams.AIBehaviorScores.OrderByDescending(score => score.Value).Select(score => score.Key).FirstOrDefault();
                }
            }
            DailyTick.Invoke();
            foreach (Clan clan in Clans.ToList())
            {
                DailyTickClan.Invoke(clan);
            }
            foreach (Army army in Armies.ToList())
            {
                army.Cohesion += Models.ArmyManagementCalculationModel.CalculateCohesionChange(army);
                if (army.Cohesion <= 0f)
                {
                    army.DisbandArmy();
                }
            }
            List<KingdomDecision> decisions = _decisions.ToList();
            _decisions.Clear();
            foreach (KingdomDecision decision in decisions)
            {
                new KingdomElection(decision).StartElection();
            }
        }

        public void Save(string path)
        {
            HashSet<Type> definedTypes = new HashSet<Type>();
            foreach (Type definerType in Module.CurrentModule.SubModules.Select(s => s.GetType().Assembly).Distinct()
                .SelectMany(a => a.GetTypes()).Where(t => t.IsSubclassOf(typeof(SaveableTypeDefiner))))
            {
                SaveableTypeDefiner definer = (SaveableTypeDefiner)Activator.CreateInstance(definerType);
                definer.DefineClassTypes();
                definer.DefineBasicTypes();
                definedTypes.UnionWith(definer.DefinedTypes);
            }
            KingdomDecision undefined = _decisions.FirstOrDefault(d => !definedTypes.Contains(d.GetType()));
            if (undefined != null)
            {
                throw new InvalidOperationException(undefined.GetType() + " is not a defined saveable type");
            }
            DataStore dataStore = new DataStore(new Dictionary<string, object>(), true);
            SyncBehaviors(dataStore);
            using (FileStream file = File.Create(path))
            {
                // The stub writes only the behaviors' synced values with BinaryFormatter, whereas
                // the game saves the whole campaign in its own save format.
                new BinaryFormatter().Serialize(file, dataStore.Values);
            }
        }

        public void Load(string path)
        {
            using (FileStream file = File.OpenRead(path))
            {
                SyncBehaviors(new DataStore((Dictionary<string, object>)new BinaryFormatter().Deserialize(file), false));
            }
        }

        private void SyncBehaviors(IDataStore dataStore)
        {
            foreach (CampaignBehaviorBase behavior in Behaviors)
            {
                behavior.SyncData(dataStore);
            }
        }
    }

    public class GameModels
    {
        public DiplomacyModel DiplomacyModel { get; } = new DiplomacyModel();
        public ArmyManagementCalculationModel ArmyManagementCalculationModel { get; } = new DefaultArmyManagementCalculationModel();
    }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();
        public abstract void SyncData(IDataStore dataStore);
    }

    public interface IDataStore
    {
        void SyncData<T>(string key, ref T data);
    }

    internal class DataStore : IDataStore
    {
        private readonly bool _isSaving;

        public DataStore(Dictionary<string, object> values, bool isSaving) { Values = values; _isSaving = isSaving; }

        public Dictionary<string, object> Values { get; }

        public void SyncData<T>(string key, ref T data)
        {
            if (_isSaving)
            {
                Values[key] = data;
            }
            else
            {
                data = (T)Values[key];
            }
        }
    }

    public class CampaignGameStarter : IGameStarter
    {
        internal List<CampaignBehaviorBase> Behaviors { get; } = new List<CampaignBehaviorBase>();

        public void AddBehavior(CampaignBehaviorBase campaignBehavior) { Behaviors.Add(campaignBehavior); }
    }

    public static class CampaignEvents
    {
        public static MbEvent<Action> DailyTickEvent => Campaign.Current.DailyTick;
        public static MbEvent<Action> HourlyTickEvent => Campaign.Current.HourlyTick;
        public static MbEvent<Action<Clan>> DailyTickClanEvent => Campaign.Current.DailyTickClan;
        public static MbEvent<Action<CampaignGameStarter>> OnSessionLaunchedEvent => Campaign.Current.SessionLaunched;
        public static MbEvent<Action<MobileParty, PartyThinkParams>> AiHourlyTickEvent => Campaign.Current.AiHourlyTick;
    }

    public class MbEvent<T> where T : Delegate
    {
        private readonly List<T> _listeners = new List<T>();

        /// <summary>
        /// The owner is ignored here, whereas the game keeps it so that all of an owner's listeners
        /// can be cleared together.
        /// </summary>
        public void AddNonSerializedListener(object owner, T action) { _listeners.Add(action); }

        public void Invoke(params object[] arguments)
        {
            foreach (T listener in _listeners.ToList())
            {
                listener.DynamicInvoke(arguments);
            }
        }
    }
}
