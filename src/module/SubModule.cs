/*
 * Module entry point: on load it applies every Harmony patch in the assembly under the id
 * "MarshalMod", and at game start it adds MarshalCampaignBehavior, but only in campaign games.
 */
using System;
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

using System.Windows.Forms;
using TaleWorlds.Localization;
using TaleWorlds.SaveSystem;

namespace MarshalMod
{
    public class SubModule : MBSubModuleBase
    {
        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();

            
            try
            {
                // If patching fails, a message box shows the error and loading goes on without the
                // patches.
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
            // Custom battles and other game types that are not campaigns get no behavior.
            if (game.GameType is Campaign)
            {
                CampaignGameStarter campaignGameStarter = (CampaignGameStarter)gameStarterObject;
                campaignGameStarter.AddBehavior(new MarshalCampaignBehavior());
            }
        }
    }
}
