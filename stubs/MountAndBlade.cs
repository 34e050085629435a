// Stand-in for the game's API (Mount & Blade II: Bannerlord), written from MarshalMod's calls: not the game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad() { }
        protected internal virtual void OnBeforeInitialModuleScreenSetAsRoot() { }
        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject) { }
    }

    public static class BannerlordConfig
    {
        public static string Language { get; set; } = "English";
    }

    // The game's module loader.
    public class Module
    {
        public static Module CurrentModule { get; } = new Module();
        internal List<MBSubModuleBase> SubModules { get; } = new List<MBSubModuleBase>();

        public void LoadSubModules(string subModuleXmlPath)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(subModuleXmlPath);
            string folder = Path.GetDirectoryName(Path.GetFullPath(subModuleXmlPath));
            foreach (XmlElement element in xml.SelectNodes("/Module/SubModules/SubModule"))
            {
                Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, element["DLLName"].GetAttribute("value")));
                MBSubModuleBase subModule = (MBSubModuleBase)Activator.CreateInstance(assembly.GetType(element["SubModuleClassType"].GetAttribute("value"), true));
                SubModules.Add(subModule);
                subModule.OnSubModuleLoad();
            }
            foreach (MBSubModuleBase subModule in SubModules)
            {
                // The game calls this when its initial screen is set as root, not at the end of
                // loading submodules as this stub does.
                subModule.OnBeforeInitialModuleScreenSetAsRoot();
            }
        }

        public void StartCampaign(Campaign campaign)
        {
            CampaignGameStarter starter = new CampaignGameStarter();
            foreach (MBSubModuleBase subModule in SubModules)
            {
                // This stub makes a new Game around the campaign for each submodule, unlike the
                // game, which passes its one current Game to every submodule.
                subModule.OnGameStart(new Game(campaign), starter);
            }
            campaign.Behaviors = starter.Behaviors;
            foreach (CampaignBehaviorBase behavior in starter.Behaviors)
            {
                behavior.RegisterEvents();
            }
            CampaignEvents.OnSessionLaunchedEvent.Invoke(starter);
        }
    }
}
