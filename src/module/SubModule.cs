using System;
using HarmonyLib;
using MarshalMod.CampaignMaster;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.Utilities;

using System.Windows.Forms;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.SaveSystem;
using TaleWorlds.CampaignSystem.Roster;

namespace MarshalMod
{
    public class SubModule : MBSubModuleBase
    {
        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();

            
            try
            {
                new Harmony("MarshalMod").PatchAll();                
            }
            catch (Exception exception)
            {
                MessageBox.Show("harmony NOT Patched: " + exception.Message);                
            }
            
        }

        protected override void OnBeforeInitialModuleScreenSetAsRoot()
        {
            InformationManager.DisplayMessage(new InformationMessage("Marshal Mod Loaded!", Colors.Green));
        }

        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            base.OnGameStart(game, gameStarterObject);
            if (game.GameType is Campaign)
            {
                CampaignGameStarter campaignGameStarter = (CampaignGameStarter)gameStarterObject;
                campaignGameStarter.AddBehavior(new MarshalCampaignBehavior());
            }
        }
    }
}
