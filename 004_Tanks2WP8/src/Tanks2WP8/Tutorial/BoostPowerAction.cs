/*
 * A tutorial step that points the player to the menu. It shows the options tooltip and lets the
 * settings open. When the HUD raises ShowState, it disables the settings again, hides the tooltip
 * and finishes.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using MelneLor.Controls;
using Tanks2Engine.Actions;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.GameUI;
#endregion

namespace Tanks2WP8.Tutorial
{
    public class BoostPowerAction : ScriptAction
    {
        public override void StartAction(IScriptContext context)
        {
            context.Dialog.Title = "BOOST POWER";
            context.Dialog.Text = "To speed things up, you can buy power with coins. Tap the MENU button to open the menu.";
            context.Dialog.PrimaryButtonText = string.Empty;
            context.Dialog.SecondaryButtonText = string.Empty;
            context.Dialog.UpdateLayout(true);

            context.HudControl.ShowOptionsTooltip();

            context.HudControl.ShowState += (sender, args) =>
            {
                context.HudControl.CanOpenSettings = false;
                context.HudControl.HideOptionsTooltip();
                IsDone = true;
            };

            // Enabling settings is what lets the menu open at this step. The ShowState handler
            // above switches it back off.
            context.HudControl.CanOpenSettings = true;

        }
    }
}
